/*
 * Models one conflict entry: a file or folder path wrapped in a DisplayFileInfo, a bindable
 * selection flag, and the sibling paths whose names carry a conflict symbol. The constructor picks
 * the folder search or the file search from the info's FileType. Both searches scan only the
 * parent directory, with one wildcard query per symbol in ConflictsProcessor.ConflictSymbols.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prism.Mvvm;
using LongPath = Pri.LongPath;

namespace SolsaTec.Wpf.Models
{
    public class ConflictItem : BindableBase
    {
        private bool isSelected;
        private readonly DisplayFileInfo info;
        private readonly List<string> conflictItemPaths;

        public bool IsSelected
        {
            get => isSelected;
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            set => SetProperty(ref isSelected, value);
        }

        public DisplayFileInfo Info => info;

        public List<string> ConflictItemPaths => conflictItemPaths;


        public ConflictItem(string filePath, bool certainFile = false)
        {
            info              = new DisplayFileInfo(filePath, certainFile);
            // ToList runs the lazy iterator here, so the disk is scanned once at construction and
            // later reads see a fixed list.
            conflictItemPaths = Info.FileType == FileType.Folder
                                    ? FindConflictFolder(filePath).ToList()
                                    : FindConflictFile(filePath).ToList();
        }

        /// <summary>
        /// Get file list with same file name.
        /// </summary>
        /// <param name="path">Absolute path of file.</param>
        /// <returns>Files list including file found at provided path.</returns>
        private static IEnumerable<string> FindConflictFile(string path)
        {
            string filename  = LongPath.Path.GetFileNameWithoutExtension(path);
            string extension = LongPath.Path.GetExtension(path);
            string directory = LongPath.Path.GetDirectoryName(path);
            foreach (string symbol in SolsaTec.Context.ConflictsProcessor.ConflictSymbols)
            {
                // For C:\a\report.docx and a symbol S, the pattern is reportS*.docx, searched in
                // C:\a only, not in subfolders.
                string     filepattern   = $"{filename}{symbol}*{extension}";
                IEnumerable<string> files = LongPath.Directory.GetFiles(directory, filepattern, SearchOption.TopDirectoryOnly);
                foreach (var conflict in files)
                {
                    yield return conflict;
                }
            }

            // The original path comes last, and only if it exists as a file, so a deleted original
            // leaves just its copies.
            if (LongPath.File.Exists(path))
            {
                yield return path;
            }
        }

        /// <summary>
        /// Get directory list with same folder name.
        /// </summary>
        /// <param name="path">Absolute path of file directory</param>
        /// <returns>Directories list with conflicting copies of the folder.</returns>
        private static IEnumerable<string> FindConflictFolder(string path)
        {
            string foldername = LongPath.Path.GetFileName(path);
            string directory  = LongPath.Path.GetDirectoryName(path);
            // Unlike the file search, this never adds the original folder itself to the result.
            foreach (string symbol in SolsaTec.Context.ConflictsProcessor.ConflictSymbols)
            {
                string     directoryName = $"{foldername}{symbol}*";
                IEnumerable<string> directories = LongPath.Directory.GetDirectories(directory, directoryName, SearchOption.TopDirectoryOnly);
                foreach (var conflict in directories)
                {
                    yield return conflict;
                }
            }
        }
    }
}
