/*
 * Builds a zip archive in two phases: AddFiles queues directory and file entries in memory, and
 * Save streams them in order into a new file, reading each source file only then. Both methods
 * lock the same object, so queued entries cannot change during a save from another thread. Save
 * reports each written entry through SaveProgress and reports failures through ZipError before
 * rethrowing.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

#endregion

namespace SolsaTec.Common
{
    public class DotNetZipFile : IDisposable
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(typeof(DotNetZipFile));
        private readonly ICollection<DotNetZipEntry> entries = new List<DotNetZipEntry>();
        private readonly object syncRoot = new object();

        public DotNetZipFile(System.Text.Encoding encoding)
        {
            // ZipStrings.CodePage is a static SharpZipLib setting, so this changes the entry-name
            // encoding for every archive in the process, not just this one.
            ZipStrings.CodePage = encoding.CodePage;
        }

        /// <summary>
        ///     打包过程中发生错误
        /// </summary>
        public event EventHandler<Exception> ZipError;

        /// <summary>
        ///     打包进度通知
        /// </summary>
        public event EventHandler<SaveProgressEventArgs> SaveProgress;

        /// <summary>
        ///     生成 zip 文件
        /// </summary>
        /// <param name="targetFilePath">目标文件路径</param>
        /// <param name="cancellationToken">用来取消操作的 cancellationToken</param>
        /// <exception cref="IOException"></exception>
        /// <exception cref="UnauthorizedAccessException"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        /// <exception cref="PathTooLongException"></exception>
        public void Save(string targetFilePath, CancellationToken cancellationToken)
        {
            lock (syncRoot)
            {
                try
                {
                    // File.Create replaces any existing file at the target path.
                    using (var fs = File.Create(targetFilePath))
                    {
                        // One buffer is reused to copy every source file.
                        byte[] buffer = new byte[128*1024]; // 128k
                        using (var zipstream = new ZipOutputStream(fs))
                        {
                            int entriesSaved = 0;
                            int entriesTotal = entries.Count;
                            foreach (var entry in entries)
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    // Cancellation returns without raising ZipError or throwing;
                                    // the using blocks still close both streams, so the target
                                    // keeps only the entries already written.
                                    return;
                                }

                                // Directory entries get a header and no data, since only file
                                // entries copy a source stream.
                                zipstream.PutNextEntry(entry.ZipEntry);
                                if (entry.IsFile)
                                {
                                    using (var fileStream = File.OpenRead(entry.FileSourcePath))
                                    {
                                        StreamUtils.Copy(fileStream, zipstream, buffer);
                                    }
                                }
                                zipstream.CloseEntry();
                                entriesSaved++;

                                // Raised on the saving thread while the lock is held; with three
                                // entries, for example, the handler sees 1 of 3, 2 of 3, then 3 of
                                // 3.
                                SaveProgress?.Invoke(this, new SaveProgressEventArgs(entry, entriesSaved, entriesTotal));
                            }
                        }
                    }
                }
                catch (Exception error)
                {
                    LOGGER.Warn("Unable to compress file", error);
                    ZipError?.Invoke(this, error);
                    // Rethrows with the original stack so callers still see the failure; a partly
                    // written target file is left on disk.
                    throw;
                }
            }
        }

        /// <summary>
        ///     在压缩文件中为文件添加条目,可放入指定的目录
        /// </summary>
        public void AddFiles(IEnumerable<string> filePaths, string directoryPathInArchive)
        {
            lock (syncRoot)
            {
                if (!string.IsNullOrEmpty(directoryPathInArchive))
                {
                    var directoryEntry = DotNetZipEntry.CreateDirectoryEntry(directoryPathInArchive);
                    // The directory entry is added once per name, compared ignoring case; file
                    // entries below are appended without such a check.
                    if (!entries.Any(x => x.Name.Equals(directoryEntry.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        entries.Add(directoryEntry);
                    }
                }
                foreach (var filePath in filePaths)
                {
                    string entryInArchivePath = Path.GetFileName(filePath);
                    if (!string.IsNullOrEmpty(directoryPathInArchive))
                    {
                        // For "docs" and a source "C:\data\a.txt" the entry name is "docs"
                        // combined with "a.txt", while the full source path is kept for reading at
                        // save time.
                        entryInArchivePath = Path.Combine(directoryPathInArchive, Path.GetFileName(filePath));
                    }

                    entries.Add(DotNetZipEntry.CreateFileEntry(entryInArchivePath, filePath));
                }
            }
        }

        public void Dispose()
        {
            // Only empties the queue; the static code page set in the constructor stays in effect.
            entries.Clear();
            GC.SuppressFinalize(this);
        }
    }
}
