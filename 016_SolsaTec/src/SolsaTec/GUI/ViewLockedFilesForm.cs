/*
 * Shows a dialog listing files locked across the registered sandboxes. The constructor starts a
 * background worker that asks each sandbox in SandboxRegistry for its locked files, wraps each one
 * in a LockedFileEntry and stores it in a dictionary keyed by its display path. When the worker
 * completes, the list view is filled from that dictionary, or a "no locked files" prompt and tick
 * image are shown when it is empty. Selecting a row enables Open. Opening a file that exists
 * locally shows it in Explorer; otherwise a web link to its parent folder is opened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using App.Resources;
using SolsaTec.DAO;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using Path = Pri.LongPath.Path;
using File = Pri.LongPath.File;
using SyvoNor.Utils;

namespace SolsaTec.GUI
{
    public class ViewLockedFilesForm : Form
    {
        private BackgroundWorker libWorker;

        /// <summary>
        /// Written only by the worker and read only in the completion handler; keyed by NsAbsPath,
        /// so two entries with the same display path keep only the later one.
        /// </summary>
        private readonly Dictionary<string, LockedFileEntry> _lockedFiles;

        /// <summary>
        /// Computes everything once at construction: the local path, the display path, whether the
        /// file exists, and, for missing files only, the parent folder path used for the web link.
        /// </summary>
        private class LockedFileEntry
        {
            private readonly LockInfo _lockInfo;
            private readonly bool _exists;
            private readonly Common.RenleniaPath _nsPath;
            private readonly string _lfAbsPath;
            private readonly string _nsAbsPath;

            public LockedFileEntry(Common.NSSandbox sb, string nsAbsPath, LockInfo lockInfo)
            {
                _lockInfo = lockInfo;
                // Converts the sandbox-relative path into a filesystem path for existence checks,
                // icons and tooltips.
                _lfAbsPath = Common.RenleniaPath
                    .FromRenleniaPath(sb, nsAbsPath)
                    .ToAbsolutePath();
                // Builds the display path from the sandbox folder name followed by the relative
                // path with slashes turned into backslashes. For example, folder "Docs" and
                // "/a/b.txt" give "Docs\a\b.txt".
                _nsAbsPath = Path.GetFileName(sb.LocalAbsPath)
                             + nsAbsPath.Replace('/', '\\');
                // Existence is checked only here, so the row colour and the Open behaviour reflect
                // the state at search time.
                if (File.Exists(AbsPath))
                {
                    _exists = true;
                    return;
                }
                _exists = false;
                // Only missing files get NsPath, which points at the parent folder; for existing
                // files it stays null and is never read.
                var parentDir = Path.GetDirectoryName(AbsPath);
                _nsPath = Common.RenleniaPath.FromAbsolutePath(sb, parentDir);
            }

            public LockInfo LockInfo
            {
                get { return _lockInfo; }
            }

            public bool Exists
            {
                get { return _exists; }
            }

            public Common.RenleniaPath NsPath
            {
                get { return _nsPath; }
            }

            public string AbsPath
            {
                get { return _lfAbsPath; }
            }

            public string NsAbsPath
            {
                get { return _nsAbsPath; }
            }
        }

        public const string WhatIsLockedFileUrl = "http://help.cloudsync.example/?p=1129";

        private IContainer components;
        private Button btnClose;
        private Label lblDescription;
        private ImageList LvImageList;
        private ListView lvLockedFiles;
        private ColumnHeader colFileName;
        private ColumnHeader colPath;
        private ColumnHeader colLockOwner;
        private ColumnHeader colLockTime;
        private Button btnOpen;
        private LinkLabel lnkInfo;
        private ExLabel LblPrompt;
        private PictureBox picLoading;
        private LinkLabel lnkWhatIsLockedFile;

        public ViewLockedFilesForm()
        {
            _lockedFiles = new Dictionary<string, LockedFileEntry>();
            InitializeComponent();
            Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            LblPrompt.Text = LocalizedResources.SEARCHING_CONFLICTS;
            lvLockedFiles.MultiSelect = false;
            btnOpen.Enabled = false;
            // Enter triggers Open, which returns early when nothing is selected.
            AcceptButton = btnOpen;
            // The search starts immediately, so the form can appear while it runs with the loading
            // image showing.
            libWorkerInit();
        }

        private void libWorkerInit()
        {
            libWorker = new BackgroundWorker();
            libWorker.WorkerSupportsCancellation = true;
            libWorker.DoWork += libWorker_DoWork;
            libWorker.RunWorkerCompleted += libWorker_RunWorkerCompleted;
            libWorker.RunWorkerAsync();
        }

        private void libWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            searchLockedFiles(e);
        }

        private void libWorker_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            // The form may already be closed and disposed when the search finishes, so its
            // controls must not be touched.
            if (IsDisposed)
            {
                return;
            }
            // Errors are only logged; the entries collected before the failure are still listed.
            if (e.Error != null)
            {
                log.Warn(e.Error);
            }
            fillLvLockedFiles();
        }

        private static readonly ILog log = LogManager.GetLogger(
            typeof(ViewLockedFilesForm));

        private void searchLockedFiles(DoWorkEventArgs e)
        {
            foreach (var sb in SandboxRegistry.Instance.Contexts)
            {
                if (libWorker.CancellationPending)
                {
                    e.Cancel = true;
                }
                // Null sandboxes and sandboxes that return no locked-file collection are skipped.
                var journals = sb?.GetAllLockedFiles();
                if (journals == null)
                {
                    continue;
                }
                foreach (var kvp in journals)
                {
                    var wrapper = new LockedFileEntry(sb.Name, kvp.Key, kvp.Value);
                    // The indexer overwrites duplicate keys rather than throwing, unlike Add.
                    _lockedFiles[wrapper.NsAbsPath] = wrapper;
                }
            }
        }

        private void fillLvLockedFiles()
        {
            if (_lockedFiles.Count == 0)
            {
                lvLockedFiles.Visible = false;
                picLoading.Image = LocalizedResources.Tick;
                LblPrompt.Text = LocalizedResources.NO_LOCKED_FILES_AFTER_SEARCH;
                return;
            }
            picLoading.Visible = LblPrompt.Visible = false;
            lvLockedFiles.View = View.Details;
            lvLockedFiles.FullRowSelect = true;
            lvLockedFiles.SmallImageList = LvImageList;
            foreach (var entry in _lockedFiles)
            {
                var w = entry.Value;
                var lockInfo = w.LockInfo;
                var filename = Path.GetFileName(w.AbsPath);
                var ext = Path.GetExtension(filename);
                // Caches one icon per extension, keyed by the extension string, so rows with the
                // same type share one image.
                if (LvImageList.Images.IndexOfKey(ext) == -1)
                {
                    var icon = WinAPIUtils.GetLargerIcon(ext, false);
                    LvImageList.Images.Add(ext, icon.ToBitmap());
                }
                // Missing files are drawn in red. UseItemStyleForSubItems false keeps that colour
                // in the name column only.
                var lvItem = new ListViewItem(filename)
                {
                    UseItemStyleForSubItems = false,
                    ImageKey = ext,
                    Tag = w,
                    ToolTipText = w.AbsPath,
                    ForeColor = w.Exists ? Color.Black : Color.Red
                };
                lvItem.SubItems.Add(w.NsAbsPath);
                // Shows the localized "you" when the lock's user name equals the current session's
                // ApiEndpoint, otherwise the lock owner's nickname.
                var lockOwner = SyncSession.GetInstance().ApiEndpoint == w.LockInfo.UserName
                    ? LocalizedResources.YOU : w.LockInfo.NickName;

                lvItem.SubItems.Add(lockOwner);
                // LockedTime holds Unix epoch seconds, which are converted to local time before
                // formatting.
                var lockTime = DateTimeUtils.UnixEpochSecondsToLocalTime(
                    lockInfo.LockedTime);
                lvItem.SubItems.Add(lockTime.ToString(StringTable.DecodeString(99342)));
                lvLockedFiles.Items.Add(lvItem);
            }
        }

        private void _clickCloseBtn(object sender, EventArgs e)
        {
            // Asks a running search to stop before the form closes. The completion handler then
            // sees the disposed form and returns.
            if (libWorker.IsBusy)
            {
                libWorker.CancelAsync();
                btnClose.Enabled = false;
            }
            Close();
        }

        private void _clickOpenBtn(object sender, EventArgs e)
        {
            if (lvLockedFiles.SelectedIndices.Count <= 0)
            {
                return;
            }
            // MultiSelect is off, so the first selected index is the only one.
            var index = lvLockedFiles.SelectedIndices[0];
            if (!(lvLockedFiles.Items[index].Tag is LockedFileEntry))
            {
                return;
            }
            var lfw = (LockedFileEntry)lvLockedFiles.Items[index].Tag;

            if (index < 0)
            {
                return;
            }
            // Existing files open in Explorer. Missing ones open a signed web URL for the parent
            // folder that LockedFileEntry stored in NsPath.
            if (lfw.Exists)
            {
                ShellHelper.OpenPathInExplorer(lfw.AbsPath, true);
                return;
            }
            var ok = WebLinks.OpenSignedUrl(WebLinks.GetPathUrl(lfw.NsPath));
        }

        private void _clickWhatIsLinkLabel(object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            var ok = WebLinks.OpenUrl(StringTable.DecodeString(109915));
        }

        private void _selectedIndexChanged(object sender, EventArgs e)
        {
            // Open is enabled only while a row is selected.
            var e1 = lvLockedFiles.SelectedIndices.Count > 0;
            btnOpen.Enabled = e1;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the image list, so the cached icons are released along with the
            // form.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, then applies layout and text from the form's resources by control
        /// name, and wires the click, double-click and selection handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(ViewLockedFilesForm));
            btnClose = new Button();
            lblDescription = new Label();
            LvImageList = new ImageList(components);
            lvLockedFiles = new ListView();
            colFileName = new ColumnHeader();
            colPath = new ColumnHeader();
            colLockOwner = new ColumnHeader();
            colLockTime = new ColumnHeader();
            btnOpen = new Button();
            lnkInfo = new LinkLabel();
            LblPrompt = new ExLabel();
            picLoading = new PictureBox();
            lnkWhatIsLockedFile = new LinkLabel();
            ((ISupportInitialize)picLoading).BeginInit();
            SuspendLayout();
            // btnClose
            resources.ApplyResources(btnClose, StringTable.DecodeString(83794));
            btnClose.Name = StringTable.DecodeString(83794);
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += _clickCloseBtn;
            // lblDescription
            resources.ApplyResources(lblDescription, StringTable.DecodeString(109984));
            lblDescription.Name = StringTable.DecodeString(109984);
            // LvImageList
            LvImageList.ColorDepth = ColorDepth.Depth24Bit;
            resources.ApplyResources(LvImageList, StringTable.DecodeString(110003));
            LvImageList.TransparentColor = Color.Transparent;
            // lvLockedFiles
            resources.ApplyResources(lvLockedFiles, StringTable.DecodeString(110026));
            lvLockedFiles.AllowDrop = true;
            lvLockedFiles.Columns.AddRange(new ColumnHeader[]
            {
                colFileName,
                colPath,
                colLockOwner,
                colLockTime
            });
            lvLockedFiles.Name = StringTable.DecodeString(110026);
            lvLockedFiles.UseCompatibleStateImageBehavior = false;
            lvLockedFiles.SelectedIndexChanged += _selectedIndexChanged;
            lvLockedFiles.DoubleClick += _clickOpenBtn;
            // columns
            resources.ApplyResources(colFileName, StringTable.DecodeString(110073));
            resources.ApplyResources(colPath, StringTable.DecodeString(110090));
            resources.ApplyResources(colLockOwner, StringTable.DecodeString(110107));
            resources.ApplyResources(colLockTime, StringTable.DecodeString(110124));
            // btnOpen
            resources.ApplyResources(btnOpen, StringTable.DecodeString(110141));
            btnOpen.Name = StringTable.DecodeString(110141);
            btnOpen.UseVisualStyleBackColor = true;
            btnOpen.Click += _clickOpenBtn;
            // lnkInfo
            resources.ApplyResources(lnkInfo, StringTable.DecodeString(110158));
            lnkInfo.Name = StringTable.DecodeString(110158);
            // LblPrompt
            resources.ApplyResources(LblPrompt, StringTable.DecodeString(110175));
            LblPrompt.Name = StringTable.DecodeString(110175);
            // picLoading
            resources.ApplyResources(picLoading, StringTable.DecodeString(104692));
            picLoading.Image = LocalizedResources.loading_detail;
            picLoading.Name = StringTable.DecodeString(104692);
            picLoading.TabStop = false;
            // lnkWhatIsLockedFile
            resources.ApplyResources(lnkWhatIsLockedFile, StringTable.DecodeString(110206));
            lnkWhatIsLockedFile.Name = StringTable.DecodeString(110206);
            lnkWhatIsLockedFile.TabStop = true;
            lnkWhatIsLockedFile.LinkClicked += _clickWhatIsLinkLabel;
            // ViewLockedFilesForm
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lnkWhatIsLockedFile);
            Controls.Add(LblPrompt);
            Controls.Add(picLoading);
            Controls.Add(lnkInfo);
            Controls.Add(btnOpen);
            Controls.Add(lvLockedFiles);
            Controls.Add(btnClose);
            Controls.Add(lblDescription);
            FormBorderStyle = FormBorderStyle.Fixed3D;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.DecodeString(110221);
            ((ISupportInitialize)picLoading).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
