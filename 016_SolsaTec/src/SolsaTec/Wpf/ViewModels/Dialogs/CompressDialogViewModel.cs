/*
 * Packs a chosen set of files and folders into one zip archive behind a progress dialog.
 * Initiazlie must run first: it stores the sources and target path, walks the folder trees to
 * total the file count and byte size, and creates the cancellation source. CompressAsync then
 * builds and saves the archive on a worker task, and the zip library's save-progress events update
 * the bound percentage, byte count and current entry name. Closing before completion asks for
 * confirmation, and a yes cancels the token the save was given; any failure deletes the archive
 * path and a matching temporary file.
 */
using Humanizer;
using SolsaTec.Wpf.Controls.Dialogs;
using SolsaTec.Wpf.Languages;
using SyvoNor.Utils;
using SolsaTec.Common;
using SyvoNor.Providers.Common;
using Renlenia.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Unity;
using Pri.LongPath;
using MessageBox = SolsaTec.Legacy.Utils.UiUtils.MessageBox;

// ReSharper disable InconsistentNaming

namespace SolsaTec.Wpf.ViewModels.Dialogs
{
    public class CompressDialogViewModel : DialogViewModel
    {
        public CompressDialogViewModel(IUnityContainer container) : base(container)
        {
        }

        private float _compressPercentage;

        public float CompressPercentage
        {
            get { return _compressPercentage; }
            set { SetProperty(ref _compressPercentage, value); }
        }

        private string _currentCompressFilename = "";

        public string CurrentCompressFilename
        {
            get { return _currentCompressFilename; }
            set { SetProperty(ref _currentCompressFilename, value); }
        }

        /// <summary>
        /// Starts true and is set true again by Initiazlie; CompressAsync switches it to false once
        /// the real work begins.
        /// </summary>
        private bool _isWaitingDownload = true;

        public bool IsWaitingDownload
        {
            get { return _isWaitingDownload; }
            set { SetProperty(ref _isWaitingDownload, value); }
        }

        private long _totalSize;

        public long TotalSize
        {
            get { return _totalSize; }
            set { SetProperty(ref _totalSize, value); }
        }

        private long _compressedSize;

        public long CompressedSize
        {
            get { return _compressedSize; }
            set { SetProperty(ref _compressedSize, value); }
        }

        private int _compressFilesCount;

        public int CompressFilesCount
        {
            get { return _compressFilesCount; }
            set { SetProperty(ref _compressFilesCount, value); }
        }

        private List<string> _filePaths;
        private List<string> _folderPaths;
        private string _zipFilepath;
        private CancellationTokenSource _cancelSource;
        /// <summary>
        /// Set only after CompressInternal finishes without throwing; OnClosing reads it to let the
        /// window close without a prompt.
        /// </summary>
        private bool _compressComplete;
        /// <summary>
        /// Recorded just before the worker starts so DeleteTemporaryFile only touches files created
        /// during this run.
        /// </summary>
        private DateTime _compressStartTimeUtc;

        /// <summary>
        /// True only when the user answered yes to the cancel prompt in OnClosing.
        /// </summary>
        public bool Cancelled { get; private set; } = false;

        public void Initiazlie(List<string> filePaths, List<string> folderPaths, string zipFilePath)
        {
            Preconditions.CheckNotNull(filePaths);
            Preconditions.CheckNotNull(folderPaths);
            Preconditions.CheckNotNull(zipFilePath);
            // Empty entries are rejected so every path handed to FileInfo and DirectoryInfo below
            // is non-empty.
            Preconditions.CheckArgument(folderPaths.TrueForAll(x => !string.IsNullOrEmpty(x)));
            Preconditions.CheckArgument(filePaths.TrueForAll(x => !string.IsNullOrEmpty(x)));

            _filePaths = filePaths;
            _folderPaths = folderPaths;
            _zipFilepath = zipFilePath;

            // Loose files count once each, and each folder adds every file in its whole tree, e.g.
            // 2 files plus a folder holding 3 files and a subfolder with 1 gives 6.
            CompressFilesCount = filePaths.Count + _folderPaths.Select(x => new DirectoryInfo(x)).Sum(x => GetDirectoryFilesCount(x));
            CurrentCompressFilename = UiStringResource.CompressDialog_WaitingDowloading;
            CompressPercentage = 0.0f;
            IsWaitingDownload = true;

            // Bytes are read from disk, so the listed paths must exist; e.g. files of 100 and 200
            // bytes plus a 700-byte folder tree give 1000.
            TotalSize = _filePaths.Select(x => new FileInfo(x)).Sum(x => x.Length);
            TotalSize += _folderPaths.Select(x => new DirectoryInfo(x)).Sum(x => GetDirectorySize(x));
            _cancelSource = new CancellationTokenSource();
        }

        private void CompressInternal()
        {
            // The using declaration disposes the archive object once Save has returned or thrown.
            using var dotNetZipFile = new DotNetZipFile(Encoding.Default);
            dotNetZipFile.ZipError += (_, ex) => { Logger.Error("Zip Error.", ex); };
            dotNetZipFile.SaveProgress += (_, args) => { UpdateProgress(args); };
            // Loose files are added at the archive root, while each folder is rooted under its own
            // name so its relative structure is kept.
            DoCompress(dotNetZipFile, _filePaths, string.Empty);
            foreach (string folder in _folderPaths)
            {
                // Path.GetFileName returns an empty string for a path ending in a separator, which
                // would place that folder's contents at the root.
                DoCompressFolder(dotNetZipFile, new DirectoryInfo(folder), Path.GetFileName(folder));
            }

            // Entries are only queued above; writing and the progress events happen here, and the
            // token lets OnClosing stop it.
            dotNetZipFile.Save(_zipFilepath, _cancelSource.Token);
        }

        /// <summary>
        /// Adds this folder's files under parentFolder, then recurses with the subfolder name
        /// appended, e.g. folder Docs with subfolder A yields entries under Docs and Docs\A.
        /// </summary>
        private void DoCompressFolder(DotNetZipFile zipFile, DirectoryInfo folder, string parentFolder)
        {
            FileInfo[] files = folder.GetFiles();
            DirectoryInfo[] subFolders = folder.GetDirectories();
            DoCompress(zipFile, files.Select(x => x.FullName), parentFolder);

            foreach (DirectoryInfo subFolder in subFolders)
            {
                DoCompressFolder(zipFile, subFolder, Path.Combine(parentFolder, subFolder.Name));
            }
        }

        private void DoCompress(DotNetZipFile zipFile, IEnumerable<string> paths, string parentFolder)
        {
            // The suffix test drops any file whose name ends in .DS_Store, wherever it sits in the
            // tree.
            zipFile.AddFiles(paths.Where(x => !x.EndsWith(".DS_Store")), parentFolder);
        }

        private void UpdateProgress(SaveProgressEventArgs args)
        {
            // Directory entries add no bytes and leave the shown name unchanged, but still refresh
            // the percentage below.
            if (args.CurrentZipEntry.IsFile)
            {
                var fileInfo = new FileInfo(args.CurrentZipEntry.FileSourcePath);
                // Adds the source file's length, so CompressedSize counts input bytes toward
                // TotalSize rather than bytes written to the archive.
                CompressedSize += fileInfo.Length;
                CurrentCompressFilename = args.CurrentZipEntry.Name;
            }

            // The fraction is truncated, e.g. 3 of 8 entries gives 37.5, stored as 37.
            CompressPercentage = (int)(args.EntriesSaved * 100.0f / args.EntriesTotal);
        }

        private static long GetDirectorySize(DirectoryInfo folder)
        {
            return folder.GetFiles().Sum(x => x.Length) + folder.GetDirectories().Sum(x => GetDirectorySize(x));
        }

        private static int GetDirectoryFilesCount(DirectoryInfo folder)
        {
            return folder.GetFiles().Length + folder.GetDirectories().Sum(x => GetDirectoryFilesCount(x));
        }

        public async Task CompressAsync(List<string> compressFilePaths, List<string> compressFolders, string zipfileFullPath)
        {
            IsWaitingDownload = false;

            try
            {
                _compressStartTimeUtc = DateTime.UtcNow;
                // If the token is already cancelled, Task.Run does not start the work and the
                // await throws OperationCanceledException, handled below.
                await Task.Run(CompressInternal, _cancelSource.Token);
                _compressComplete = true;
            }
            catch (Exception e)
            {
                // Both the archive and any temporary file created since the start are removed on
                // every failure, including cancellation.
                IOUtils.DeleteFileQuietly(_zipFilepath);
                DeleteTemporaryFile(_zipFilepath);
                // A cancellation is only logged, while any other error is shown to the user;
                // _compressComplete stays false in both cases.
                if (e is OperationCanceledException)
                {
                    this.Logger.Info("Compress cancelled");
                    _compressComplete = false;
                }
                else
                {
                    this.Logger.Error("下载失败。", e);
                    MessageBox.Question($"{UiStringResource.CompressDialog_ErrorTip}{Environment.NewLine}{e.Message}",
                        UiStringResource.MessageBox_TipTitle, MessageBoxButton.OK, MessageLevel.Error, false);
                }
            }

            this.CloseWindow();
        }

        private void DeleteTemporaryFile(string filename)
        {
            string directory = Path.GetDirectoryName(filename);
            if (Directory.Exists(directory))
            {
                // Only the archive's own directory is searched, not subfolders, and only the first
                // file whose name starts with "." and ends with ".db", created since this compress
                // started, is deleted.
                var fileInfo = new DirectoryInfo(directory).GetFiles().FirstOrDefault(x => 
                    x.Name.StartsWith(".") && x.Name.EndsWith(".db") && x.CreationTimeUtc >= _compressStartTimeUtc);
                if (fileInfo != null)
                {
                    IOUtils.DeleteFileQuietly(fileInfo.FullName);
                }
            }
        }

        protected override bool OnClosing()
        {
            // Returning true lets the window close; a no answer returns false, keeping the dialog
            // open while the work goes on.
            if (_compressComplete) return true;
            Cancelled = MessageBox.Question(UiStringResource.CompressDialog_ConfirmCancel, UiStringResource.MessageBox_TipTitle,
                MessageBoxButton.YesNo, MessageLevel.Warning, false) == MessageBoxResult.Yes;
            if (Cancelled)
            {
                _cancelSource.Cancel(true);
            }

            return Cancelled;
        }
    }
}
