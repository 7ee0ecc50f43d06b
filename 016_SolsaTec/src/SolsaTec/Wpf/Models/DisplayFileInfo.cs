/*
 * Describes a file-system path for display. The constructor probes the disk once and stores
 * whether the path exists, the name of its parent folder, its file name and an icon type, and the
 * getters only read these back. The type is Folder whenever a directory exists at the path.
 * Otherwise ResolveTypeicon maps the extension through the static FileTypeMap table, and
 * certainFile decides whether a missing or unmatched extension means an unknown file or a folder.
 */
using SyvoNor.Utils;
using Pri.LongPath;
using System.Collections.Generic;
using System.Linq;

namespace  SolsaTec.Wpf.Models
{
    public class DisplayFileInfo
    {
        private readonly string directory;
        private readonly string fileName;
        private readonly string filePath;
        private readonly FileType type;
        private readonly bool exists;
        public DisplayFileInfo(string filePath, bool certainFile = false)
        {
            this.filePath = filePath;
            // Both kinds of entry count, so Exists is true for folders as well as files.
            exists = File.Exists(filePath) || Pri.LongPath.Directory.Exists(filePath);
            // This is the last segment of the parent path, not the full parent path: for
            // C:\a\b\Report.PDF it is "b".
            directory = Path.GetFileName(Path.GetDirectoryName(filePath));
            fileName = Path.GetFileName(filePath);
            // A real directory wins over the extension, so a folder named x.zip is still Folder;
            // for C:\a\b\Report.PDF the extension ".PDF" resolves to Pdf.
            type = Pri.LongPath.Directory.Exists(filePath)
                ? FileType.Folder
                : ResolveTypeicon(Path.GetExtension(filePath), certainFile);
        }

        public string Directory => directory;
        public string FileName => fileName;
        public string FilePath => filePath;
        public FileType FileType => type;
        public bool Exists => exists;

        /// <summary>
        /// Every call scans this table linearly. Some extensions sit under several types (md under
        /// Code, Md and Txt; c and cs under Code and Program), and the lookup takes whichever entry
        /// enumeration reaches first.
        /// </summary>
        static readonly Dictionary<FileType, string[]> FileTypeMap =
            new Dictionary<FileType, string[]>
            {
                [FileType.Folder] = new[] { "" },
                [FileType.Ai] = new[] { "ai" },
                [FileType.Apk] = new[] { "apk" },
                [FileType.Audio] = new[]
                {
                    "aiff",
                    "aif",
                    "aifc",
                    "cda",
                    "mid",
                    "midi",
                    "mpa"
                },
                [FileType.Code] = new[]
                {
                    "asm",
                    "c",
                    "tpl",
                    "tlp",
                    "cs",
                    "csv",
                    "json",
                    "h",
                    "c++",
                    "cpp",
                    "class",
                    "cmd",
                    "css",
                    "dart",
                    "dc",
                    "scad",
                    "java",
                    "js",
                    "log",
                    "htm",
                    "html",
                    "md"
                },
                [FileType.Dwg] = new[] { "dwg" },
                [FileType.Eps] = new[] { "eps" },
                [FileType.Excel] = new[] { "xlr", "xle" },
                [FileType.Gif] = new[] { "gif" },
                [FileType.Image] = new[]
                {
                    "bmp",
                    "jpg",
                    "jpeg",
                    "png",
                    "webp"
                },
                [FileType.Iso] = new[] { "iso" },
                [FileType.Md] = new[] { "md" },
                [FileType.Pdf] = new[] { "pdf" },
                [FileType.Ppt] = new[] { "ppt", "pptx" },
                [FileType.Program] = new[] { "c", "cs" },
                [FileType.Ps] = new[] { "ps" },
                [FileType.Svg] = new[] { "svg" },
                [FileType.Unknown] = new[] { "" },
                [FileType.Tiff] = new[] { "tiff" },
                [FileType.Txt] = new[] { "txt", "md" },
                [FileType.Video] = new[]
                {
                    "3g2",
                    "3gp",
                    "asf",
                    "avi",
                    "flv",
                    "m2ts",
                    "m4v",
                    "mkv",
                    "mov"
                },
                [FileType.Word] = new[] { "doc", "docx" },
                [FileType.Zip] = new[] { "7z", "rar", "zip" }
            };

        private static FileType ResolveTypeicon(string extension, bool certainFile)
        {
            // With no extension, a path the caller marked as a file is Unknown, and any other path
            // is taken as a folder that is not on disk.
            if (string.IsNullOrEmpty(extension)) return certainFile ? FileType.Unknown : FileType.Folder;
            // Table keys have no dot and are lower case, so ".PDF" becomes "pdf".
            var _extension = extension.TrimStart('.').ToLower();
            var matchedItem = FileTypeMap.Where(x => x.Value.Contains(_extension))
                .Select(x => x.Key)
                .FirstOrDefault();
            // When nothing matches, the result is default(FileType). Unless the caller marked a
            // file, an extension that StringUtils rejects then makes the path a Folder;
            // StringUtils receives the extension with its dot still on.
            if (matchedItem == default && !certainFile && !SyvoNor.Utils.StringUtils.PossibleFileExtension(extension))
            {
                matchedItem = FileType.Folder;
            }
            return matchedItem;
        }
    }
}
