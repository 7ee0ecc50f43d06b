/*
 * Reports an explicit list of files, then the contents of each folder tree, through caller-set
 * handlers using SharpZipLib's scanner event types. Every handler's ContinueRunning is copied into
 * the shared _continueRunning flag, and a false value stops all remaining loops and recursion.
 * Files and sub-folders matching a fixed pattern filter are left out of the folder walk. When a
 * folder listing or a file callback fails, the matching failure handler is called if set;
 * otherwise the exception is rethrown.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using App.Resources;
using Pri.LongPath;

namespace SolsaTec.CustomZip
{
    public class NSFileSystemScanner
    {
        /// <summary>
        /// Shared by all instances and matched against full paths. A match drops a file from the
        /// callbacks and drops a sub-folder, with everything beneath it, from the walk.
        /// </summary>
        private static readonly IScanFilter
            _defaultScanFilter = new PatternScanFilter(StringTable.DecodeString(9719));

        public event EventHandler<DirectoryEventArgs> ProcessDirectory;
        /// <summary>
        /// Unlike ProcessDirectory, these are plain delegate fields that callers assign directly;
        /// any left null is simply not called.
        /// </summary>
        public ProcessFileHandler ProcessFile;
        public CompletedFileHandler CompletedFile;
        public DirectoryFailureHandler DirectoryFailure;
        public FileFailureHandler FileFailure;

        private readonly IEnumerable<string> _filePaths;
        private readonly IEnumerable<string> _folderPaths;

        /// <summary>
        /// Set true by Scan and overwritten after each handler call; it is the single stop signal
        /// checked by every loop.
        /// </summary>
        private bool _continueRunning;

        public NSFileSystemScanner(IEnumerable<string> filePaths, IEnumerable<string> folderPaths)
        {
            _filePaths = filePaths;
            _folderPaths = folderPaths;
        }

        /// <summary>
        /// Returns whether a handler existed, and callers rethrow when it did not; the handler's
        /// ContinueRunning replaces the flag, so a failure handler can also stop the scan.
        /// </summary>
        private bool OnDirectoryFailure(string directory, Exception e)
        {
            bool result = DirectoryFailure != null;
            if (result)
            {
                var args = new ScanFailureEventArgs(directory, e);
                DirectoryFailure(this, args);
                _continueRunning = args.ContinueRunning;
            }
            return result;
        }

        private bool OnFileFailure(string file, Exception e)
        {
            bool result = FileFailure != null;
            if (result)
            {
                var args = new ScanFailureEventArgs(file, e);
                FileFailure(this, args);
                _continueRunning = args.ContinueRunning;
            }
            return result;
        }

        private void OnProcessFile(string file)
        {
            if (ProcessFile != null)
            {
                var args = new ScanEventArgs(file);
                ProcessFile(this, args);
                _continueRunning = args.ContinueRunning;
            }
        }

        private void OnCompletedFile(string file)
        {
            if (CompletedFile != null)
            {
                var args = new ScanEventArgs(file);
                CompletedFile(this, args);
                _continueRunning = args.ContinueRunning;
            }
        }

        private void OnProcessDirectory(string directory, bool hasMatchingFiles)
        {
            // Copies the event to a local before the null check, so an unsubscribe between check
            // and call cannot cause a call on null.
            EventHandler<DirectoryEventArgs> handler = ProcessDirectory;
            if (handler != null)
            {
                var args = new DirectoryEventArgs(directory, hasMatchingFiles);
                handler(this, args);
                _continueRunning = args.ContinueRunning;
            }
        }

        /// <summary>
        /// Begin scanning the file and folder paths provided.
        /// </summary>
        public void Scan()
        {
            // Reset here so a scanner stopped by a handler earlier starts fresh on the next Scan.
            _continueRunning = true;
            ScanPaths();
        }

        /// <summary>
        /// Scan the file paths, then recursively scan the folder paths.
        /// </summary>
        private void ScanPaths()
        {
            // Recursively scans START
            foreach (string file in _filePaths)
            {
                // Empty entries are skipped with no callback; explicit files are not run through
                // the default filter.
                if (!string.IsNullOrEmpty(file))
                {
                    OnProcessFile(file);
                    if (!_continueRunning)
                    {
                        break;
                    }
                }
            }

            // Folders are skipped once a stop has been requested during the file loop or an
            // earlier folder.
            foreach (string folder in _folderPaths)
            {
                if (!_continueRunning)
                {
                    break;
                }
                RecursiveScan(folder);
            }
            // Recursively scans END 
        }

        private void RecursiveScan(string folder)
        {
            try
            {
                // Filtered files are set to null in place rather than removed, and the later loop
                // skips them through its empty check.
                string[] allFiles = Directory.GetFiles(folder);
                /* filter out ignored files. */
                bool pathNotIgnored = false;
                for (int i = 0; i < allFiles.Length; ++i)
                {
                    string path = allFiles[i];
                    if (_defaultScanFilter.IsMatch(path))
                    {
                        allFiles[i] = null;
                    }
                    else
                    {
                        pathNotIgnored = true;
                    }
                }

                // Called even when every file was filtered out, with false, so the handler sees
                // each visited folder; its files are processed only when at least one survived the
                // filter.
                OnProcessDirectory(folder, pathNotIgnored);

                if (_continueRunning && pathNotIgnored)
                {
                    foreach (var file in allFiles)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(file))
                            {
                                OnProcessFile(file);
                                if (!_continueRunning)
                                {
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure on one file is reported and the loop moves on to the next
                            // file unless the handler asks to stop; with no handler the exception propagates.
                            if (!OnFileFailure(file, e)) { throw; }
                            if (!_continueRunning)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Covers the file listing, the directory handler and handled file failures. When a
                // handler deals with it, execution falls through to the sub-folders, which are
                // still scanned unless the stop flag is clear.
                if (!OnDirectoryFailure(folder, e)) { throw; }
            }

            /* recursive part. */
            if (_continueRunning)
            {
                // Depth-first: each sub-folder is fully scanned before the next one is listed.
                try
                {
                    var subDirs = Directory.GetDirectories(folder);
                    foreach (string subDir in subDirs)
                    {
                        if (!_defaultScanFilter.IsMatch(subDir))
                        {
                            RecursiveScan(subDir);
                            if (!_continueRunning)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure listing sub-folders is reported against this folder and ends the
                    // walk of its remaining sub-folders; an exception thrown out of a deeper call
                    // is reported here for this folder as well.
                    if (!OnDirectoryFailure(folder, e)) { throw; }
                }
            }
        }
    }
}
