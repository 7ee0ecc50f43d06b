/*
 * A settings panel that shows how much disk the cache uses and edits three settings: a cache size
 * limit, a maximum cache age in days, and a new cache root folder. On Load it reads the two limits
 * from the property store, falling back to 10 and 30. It also starts a background worker that adds
 * up four directory sizes, and it shows the current user root. The slider, the spinner and the
 * Change button keep the private fields in step with the controls. A host calls TrySave to store
 * the two limits, and uses IsCacheDirChanged and NewCacheDir to act on a chosen folder, since this
 * panel moves no data itself.
 */
using log4net;
using Pri.LongPath;
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Windows.Forms;
using Directory = System.IO.Directory;
using DriveInfo = System.IO.DriveInfo;
using DriveNotFoundException = System.IO.DriveNotFoundException;
using File = System.IO.File;
using IOException = System.IO.IOException;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;
using SyvoNor.Utils;

namespace SolsaTec.GUI
{
    public class StorageConfigPanel : UserControl
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(StorageConfigPanel));
        /// <summary>
        /// Runs CalculateCacheUsage off the UI thread, so walking large directories does not freeze
        /// the panel; it is started from Load and from the refresh button.
        /// </summary>
        private readonly BackgroundWorker _bw;
        /// <summary>
        /// Holds the trackbar value, which the code treats as a percent of the temp drive's total
        /// size, kept within the trackbar's 1..50 range.
        /// </summary>
        private int _cacheSizeGBytes;
        private int _maxCacheAgeDays;
        /// <summary>
        /// The root captured at Load; together with _newCacheDir it decides IsCacheDirChanged.
        /// </summary>
        private string _oldCacheDir;
        private string _newCacheDir;

        private IContainer components;
        private Label _cacheUsageLabel;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private TrackBar cacheSizeTrackBar;
        private Label _cacheSizeHintLabel;
        private NumericUpDown numericUpDown1;
        private ExLabel exLabel1;
        private Button _refreshCacheButton;
        private TextBox _currentCacheRootTextBox;
        private Label label5;
        private Button _changeButton;
        private Label label6;

        public StorageConfigPanel()
        {
            InitializeComponent();
            this._bw = new BackgroundWorker();
            this._bw.DoWork += (BW_DoWork);
            this._bw.RunWorkerCompleted += (BW_RunWorkCompleted);
        }

        private void BW_DoWork(object sender, DoWorkEventArgs e)
        {
            long cacheUsage = CalculateCacheUsage();
            e.Result = cacheUsage;
        }

        private void BW_RunWorkCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            // The worker can finish after the panel is closed, so this returns before touching any
            // disposed label.
            if (this.IsDisposed) return;
            if (e.Error != null)
            {
                _log.Error(StringTable.DecodeString(99517), e.Error);
                throw e.Error;
            }
            var cacheUsage = (long)e.Result;
            this._cacheUsageLabel.Text = BasicUtils.ToShortFormatSize(cacheUsage);
        }

        private void LoadConfigValues(object sender, EventArgs e)
        {
            if (BasicUtils.IsDesignMode())
                return;

            // The placeholder text stays until BW_RunWorkCompleted writes the formatted total.
            this._cacheUsageLabel.Text = LocalizedResources.CALCULATING;
            // BackgroundWorker throws InvalidOperationException if RunWorkerAsync is called while
            // it is still running, so a run already in progress is left to finish.
            if (!this._bw.IsBusy) this._bw.RunWorkerAsync();

            bool parseCondition =
                Int32.TryParse(PropertyDAO.Get(RenleniaDb.Instance,
                StringTable.DecodeString(41862),
                StringTable.DecodeString(41875))?.Value,
                out this._cacheSizeGBytes);

            // A missing or unparsable property makes TryParse leave 0, and a stored value of zero
            // or less is treated the same way, so either falls back to 10.
            if (this._cacheSizeGBytes <= 0) this._cacheSizeGBytes = 10;

            // The value is clamped to the trackbar Maximum of 50; no lower clamp is needed because
            // the value is at least 1 by this point.
            this.cacheSizeTrackBar.Value =
                _cacheSizeGBytes > cacheSizeTrackBar.Maximum
                ? cacheSizeTrackBar.Maximum : _cacheSizeGBytes;
            var driveInfo = new DriveInfo(UserDataPathHelper.PATH_APP_TEMP);
            // For example, a value of 10 on a drive of 500 GB gives a limit of 0.10 × 500 GB = 50
            // GB, which the hint label then shows.
            double iniLimit =
                (cacheSizeTrackBar.Value / 100.0) * driveInfo.TotalSize;
            this._cacheSizeHintLabel.Text = String.Format(
                StringTable.DecodeString(99618),
                cacheSizeTrackBar.Value,
                BasicUtils.ToShortFormatSize(iniLimit));

            parseCondition =
                Int32.TryParse(PropertyDAO.Get(RenleniaDb.Instance,
                StringTable.DecodeString(41862),
                StringTable.DecodeString(41922))?.Value,
                out this._maxCacheAgeDays);
            // As with the size limit, a missing, unparsable or non-positive age becomes 30 days,
            // and the next step clamps it to the spinner's maximum of 60.
            if (this._maxCacheAgeDays <= 0) this._maxCacheAgeDays = 30;

            this.numericUpDown1.Value =
                _maxCacheAgeDays > numericUpDown1.Maximum
                ? numericUpDown1.Maximum : _maxCacheAgeDays;

            // Both roots start out equal, so IsCacheDirChanged stays false until a folder is
            // accepted in ChangeButton_Click.
            this._oldCacheDir = SignedInUsers.Instance.UserRootPath;
            this._newCacheDir = this._oldCacheDir;
            this._currentCacheRootTextBox.Text = this._oldCacheDir;
        }

        /// <summary>
        /// Static and free of control access because it runs on the worker thread. It adds the
        /// sandbox placeholder total to the recursive sizes of three directories.
        /// </summary>
        private static long CalculateCacheUsage()
        {
            //ask sandbox for the placeholder cache usage, this is the first one
            long sandboxPlaceholderCacheUsage
                = PlaceholderCacheCleaner.SumAllPlaceholderSandboxDirSize();

            //the download cache part
            long downloadCacheUsage =
                DirectoryUtils.CalculateDirSizeRecursively(
                new DirectoryInfo(UserDataPathHelper.PATH_APP_TEMP));

            //the delta cache part
            long deltaCacheUsage =
                DirectoryUtils.CalculateDirSizeRecursively(
                new DirectoryInfo(UserDataPathHelper.PATH_DLCACHE_DIR));

            //the web-edited files part
            long webEditedCacheUsage =
                DirectoryUtils.CalculateDirSizeRecursively(
                new DirectoryInfo(DirectoryUtils.PATH_WEB_EDIT_DIR));
            long totalCacheUsage =
                sandboxPlaceholderCacheUsage +
                downloadCacheUsage +
                deltaCacheUsage +
                webEditedCacheUsage;

            return totalCacheUsage;
        }

        private void cacheSizeTrackBar_Scroll(object sender, EventArgs e)
        {
            var driveInfo = new DriveInfo(UserDataPathHelper.PATH_APP_TEMP);
            // This repeats the percent calculation from LoadConfigValues, so the hint updates live
            // as the slider moves.
            this._cacheSizeGBytes = this.cacheSizeTrackBar.Value;
            double valueInBytes =
                (_cacheSizeGBytes / 100.0) * driveInfo.TotalSize;
            this._cacheSizeHintLabel.Text = String.Format(
                StringTable.DecodeString(99618),
                cacheSizeTrackBar.Value,
                BasicUtils.ToShortFormatSize(valueInBytes));
        }

        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            // The spinner has no decimal places, so converting to an integer loses nothing.
            this._maxCacheAgeDays = Decimal.ToInt32(numericUpDown1.Value);
        }

        /// <summary>
        /// Writes both limits under the same section and keys that LoadConfigValues reads, as
        /// decimal strings that TryParse can read back. It returns false if either field is not
        /// positive or if SQLite throws; any other exception propagates to the caller.
        /// </summary>
        public bool TrySave()
        {
            if (this._cacheSizeGBytes <= 0 || this._maxCacheAgeDays <= 0)
            {
                return false;
            }

            try
            {
                PropertyDAO.Save(RenleniaDb.Instance,
                    StringTable.DecodeString(41862),
                    StringTable.DecodeString(41875),
                    _cacheSizeGBytes.ToString());

                PropertyDAO.Save(RenleniaDb.Instance,
                    StringTable.DecodeString(41862),
                    StringTable.DecodeString(41922),
                    _maxCacheAgeDays.ToString());
                return true;
            }
            catch (SQLiteException ex)
            {
                _log.Warn(StringTable.DecodeString(99639), ex);
                return false;
            }
        }

        private void RefreshCacheButton_Click(object sender, EventArgs e)
        {
            // Ignores clicks while a calculation is already running, for the same reason as in
            // LoadConfigValues.
            if (!_bw.IsBusy)
            {
                this._cacheUsageLabel.Text = LocalizedResources.CALCULATING;
                _bw.RunWorkerAsync();
            }
        }

        private void CurrentCacheRootTextBox_TextChanged(object sender, EventArgs e)
        {
            // The text box is read-only, so this fires only when code sets Text, at Load or after
            // a folder is accepted.
            this._newCacheDir = this._currentCacheRootTextBox.Text;
        }

        private void ChangeButton_Click(object sender, EventArgs e)
        {
            using (var fbd = new FolderBrowserDialog())
            {
                // The dialog opens at the root shown now.
                fbd.SelectedPath = this._currentCacheRootTextBox.Text;
                var result = fbd.ShowDialog();
                if (result == DialogResult.OK)
                {
                    if (!String.IsNullOrEmpty(fbd.SelectedPath))
                    {
                        // The checks run in order: NTFS drive, writable, empty, and not a sandbox
                        // folder. The first one that fails shows a warning and returns, leaving
                        // _newCacheDir unchanged.
                        if (!DirectoryUtils.IsOnNTFSPartition(fbd.SelectedPath, true))
                        {
                            var warnResult = MessageBox.Show(
                                LocalizedResources.CANNOT_UPDATE_CACHE_LOCATION_TARGET_DRIVE_IS_NOT_NTFS,
                                LocalizedResources.WARNING,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            return;
                        }

                        if (!DirectoryUtils.DirectoryCanWrite(fbd.SelectedPath))
                        {
                            var error = MessageBox.Show(
                                String.Format(LocalizedResources.NO_PERMISSION_TO_WRITE, fbd.SelectedPath),
                                LocalizedResources.WARNING,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            return;
                        }

                        if (!DirectoryUtils.IsDirectoryEmpty(fbd.SelectedPath))
                        {
                            MessageBox.Show(
                                String.Format(LocalizedResources.UNABLE_TO_SETA_NEW_CACHE_PATH_DESTINATION_FOLDER_IS_NOT_EMPTY,
                                            fbd.SelectedPath),
                                LocalizedResources.WARNING,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            return;
                        }
                        if (SandboxManager.HasSandboxForPath(fbd.SelectedPath))
                        {
                            var warnResult = MessageBox.Show(
                                String.Format(LocalizedResources.CAN_NOT_SET_CACHE_ROOT_TO_SYNC_FOLDER,
                                fbd.SelectedPath), LocalizedResources.WARNING,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        this._newCacheDir = fbd.SelectedPath;
                        // Setting Text also raises TextChanged, which writes the same path to
                        // _newCacheDir again.
                        this._currentCacheRootTextBox.Text = this._newCacheDir;
                    }
                }
            }
        }

        public string NewCacheDir { get { return _newCacheDir; } }

        /// <summary>
        /// The compare ignores case, so "C:\Cache" and "c:\cache" count as unchanged. An empty old
        /// or new path also returns false.
        /// </summary>
        public bool IsCacheDirChanged()
        {
            if (String.IsNullOrEmpty(this._newCacheDir) ||
                String.IsNullOrEmpty(this._oldCacheDir) ||
                this._oldCacheDir.Equals(_newCacheDir,
                            StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls from resources, sets the trackbar range to 1..50 and
        /// the spinner to 1..60 with a default of 30, and wires all handlers, including Load to
        /// LoadConfigValues.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(StorageConfigPanel));
            this._cacheUsageLabel = new Label();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.cacheSizeTrackBar = new TrackBar();
            this._cacheSizeHintLabel = new Label();
            this.numericUpDown1 = new NumericUpDown();
            this.exLabel1 = new ExLabel();
            this._refreshCacheButton = new Button();
            this._currentCacheRootTextBox = new TextBox();
            this.label5 = new Label();
            this._changeButton = new Button();
            this.label6 = new Label();
            ((ISupportInitialize)this.cacheSizeTrackBar).BeginInit();
            ((ISupportInitialize)this.numericUpDown1).BeginInit();
            this.SuspendLayout();
            //
            // _cacheUsageLabel
            //
            resources.ApplyResources(this._cacheUsageLabel, StringTable.DecodeString(99775));
            this._cacheUsageLabel.Name = StringTable.DecodeString(99775);
            //
            // label1
            //
            resources.ApplyResources(this.label1, StringTable.DecodeString(85023));
            this.label1.Name = StringTable.DecodeString(85023);
            //
            // label2
            //
            resources.ApplyResources(this.label2, StringTable.DecodeString(84981));
            this.label2.Name = StringTable.DecodeString(84981);
            //
            // label3
            //
            resources.ApplyResources(this.label3, StringTable.DecodeString(84941));
            this.label3.Name = StringTable.DecodeString(84941);
            //
            // label4
            //
            resources.ApplyResources(this.label4, StringTable.DecodeString(84364));
            this.label4.Name = StringTable.DecodeString(84364);
            //
            // cacheSizeTrackBar
            //
            resources.ApplyResources(this.cacheSizeTrackBar, StringTable.DecodeString(99802));
            this.cacheSizeTrackBar.LargeChange = 10;
            this.cacheSizeTrackBar.Maximum = 50;
            this.cacheSizeTrackBar.Minimum = 1;
            this.cacheSizeTrackBar.Name = StringTable.DecodeString(99802);
            this.cacheSizeTrackBar.TickFrequency = 5;
            this.cacheSizeTrackBar.Value = 1;
            this.cacheSizeTrackBar.Scroll += new EventHandler(this.cacheSizeTrackBar_Scroll);
            //
            // _cacheSizeHintLabel
            //
            resources.ApplyResources(this._cacheSizeHintLabel, StringTable.DecodeString(99819));
            this._cacheSizeHintLabel.Name = StringTable.DecodeString(99819);
            //
            // numericUpDown1
            //
            resources.ApplyResources(this.numericUpDown1, StringTable.DecodeString(99842));
            this.numericUpDown1.Maximum = new decimal(new int[] { 60, 0, 0, 0 });
            this.numericUpDown1.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown1.Name = StringTable.DecodeString(99842);
            this.numericUpDown1.Value = new decimal(new int[] { 30, 0, 0, 0 });
            this.numericUpDown1.ValueChanged += new EventHandler(this.numericUpDown1_ValueChanged);
            //
            // exLabel1
            //
            resources.ApplyResources(this.exLabel1, StringTable.DecodeString(99859));
            this.exLabel1.Name = StringTable.DecodeString(99859);
            //
            // _refreshCacheButton
            //
            resources.ApplyResources(this._refreshCacheButton, StringTable.DecodeString(99876));
            this._refreshCacheButton.Name = StringTable.DecodeString(99876);
            this._refreshCacheButton.UseVisualStyleBackColor = true;
            this._refreshCacheButton.Click += new EventHandler(this.RefreshCacheButton_Click);
            //
            // _currentCacheRootTextBox
            //
            resources.ApplyResources(this._currentCacheRootTextBox, StringTable.DecodeString(99897));
            this._currentCacheRootTextBox.Name = StringTable.DecodeString(99897);
            this._currentCacheRootTextBox.ReadOnly = true;
            this._currentCacheRootTextBox.TextChanged += new EventHandler(this.CurrentCacheRootTextBox_TextChanged);
            //
            // label5
            //
            resources.ApplyResources(this.label5, StringTable.DecodeString(84024));
            this.label5.Name = StringTable.DecodeString(84024);
            //
            // _changeButton
            //
            resources.ApplyResources(this._changeButton, StringTable.DecodeString(99928));
            this._changeButton.Name = StringTable.DecodeString(99928);
            this._changeButton.UseVisualStyleBackColor = true;
            this._changeButton.Click += new EventHandler(this.ChangeButton_Click);
            //
            // label6
            //
            resources.ApplyResources(this.label6, StringTable.DecodeString(85063));
            this.label6.Name = StringTable.DecodeString(85063);
            //
            // StorageConfigPanel
            //
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.label6);
            this.Controls.Add(this._currentCacheRootTextBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this._changeButton);
            this.Controls.Add(this._refreshCacheButton);
            this.Controls.Add(this.exLabel1);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this._cacheSizeHintLabel);
            this.Controls.Add(this._cacheUsageLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cacheSizeTrackBar);
            this.Name = StringTable.DecodeString(99949);
            this.Load += new EventHandler(this.LoadConfigValues);
            ((ISupportInitialize)this.cacheSizeTrackBar).EndInit();
            ((ISupportInitialize)this.numericUpDown1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
