using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace SolsaTec.CustomZip
{
    /// <summary>
    /// Zips the given files and folders (walked by NSFileSystemScanner) into one archive, each
    /// entry named by its path below basePath. The FastZipEvents hear of every file and failure
    /// and can stop the run by clearing ContinueRunning.
    /// </summary>
    public class NSZip
    {
        private readonly FastZipEvents events;

        public NSZip(FastZipEvents events)
        {
            this.events = events;
        }

        public void CreateZip(string zipFileName, string basePath, IEnumerable<string> files, IEnumerable<string> folders)
        {
            using (var output = new ZipOutputStream(File.Create(zipFileName)))
            {
                var scanner = new NSFileSystemScanner(files, folders);
                scanner.ProcessFile = (sender, e) =>
                {
                    if (events != null && !events.OnProcessFile(e.Name))
                    {
                        e.ContinueRunning = false;
                        return;
                    }
                    AddFile(output, basePath, e.Name);
                };
                scanner.FileFailure = (sender, e) =>
                    e.ContinueRunning = events != null && events.OnFileFailure(e.Name, e.Exception);
                scanner.DirectoryFailure = (sender, e) =>
                    e.ContinueRunning = events != null && events.OnDirectoryFailure(e.Name, e.Exception);
                scanner.Scan();
            }
        }

        private static void AddFile(ZipOutputStream output, string basePath, string file)
        {
            var relative = file.Substring(basePath.Length).TrimStart('\\', '/');
            var info = new FileInfo(file);
            output.PutNextEntry(new ZipEntry(ZipEntry.CleanName(relative)) { DateTime = info.LastWriteTime, Size = info.Length });
            using (var input = info.OpenRead())
            {
                input.CopyTo(output);
            }
            output.CloseEntry();
        }
    }
}
