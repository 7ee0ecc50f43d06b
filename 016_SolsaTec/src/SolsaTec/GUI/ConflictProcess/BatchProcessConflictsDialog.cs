/*
 * Offers a choice of how to resolve a batch of conflicting files and directories, then carries it
 * out on a BackgroundWorker so the form stays responsive. The radio buttons set two flags. Confirm
 * starts the worker, which runs the chosen file strategy over every file conflict group and then
 * the chosen directory strategy over every directory conflict group, checking for cancellation
 * before each group. On completion the dialog closes with OK, or with Abort after logging an
 * exception. Cancel requests cancellation and closes at once. Both dictionaries are keyed by the
 * source path that the conflicting copies belong to.
 */
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Context;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SolsaTec.GUI.ConflictProcess
{
    public class BatchProcessConflictsDialog : Form
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(BatchProcessConflictsDialog));

        /// <summary>
        /// Created once in the constructor and reused; its IsBusy state guards both Confirm and
        /// Cancel.
        /// </summary>
        private readonly BackgroundWorker backgroundWorker;
        private readonly Dictionary<string, ConflictFileEntry> conflictFileDict;
        private readonly Dictionary<string, ConflictDirEntry> conflictDirDict;
        /// <summary>
        /// True keeps the newest file of each group; false recycles the marked copies instead. It
        /// starts true to match rbKeepNewest being checked in InitializeComponent.
        /// </summary>
        private bool keepNewest = true;
        /// <summary>
        /// True merges conflict directories into the source directory; false only recycles them. It
        /// starts true to match rbMergeDirs being checked in InitializeComponent.
        /// </summary>
        private bool mergeDirectories = true;

        private IContainer components = null;
        private Label label;
        private GroupBox gbFileConflicts;
        private RadioButton rbKeepCopies;
        private RadioButton rbKeepNewest;
        private Button btnConfirm;
        private Button btnCancel;
        private GroupBox gbDirConflicts;
        private RadioButton rbMergeDirs;
        private RadioButton rbTakeZip;

        public BatchProcessConflictsDialog(Dictionary<string, ConflictFileEntry> conflictFileDict, Dictionary<string, ConflictDirEntry> conflictDirDict)
        {
            this.conflictFileDict = conflictFileDict;
            this.conflictDirDict = conflictDirDict;
            // Must run before the label text is set, because it creates the label.
            this.InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            int fileConflictsCount = conflictFileDict.Keys.Count;
            int dirConflictsCount = conflictDirDict.Keys.Count;
            // The counts are the number of conflict groups (dictionary keys), not the number of
            // individual conflicting copies.
            this.label.Text = string.Format(LocalizedResources.HOW_TO_HANDLE_CONFLICTS_SELECTED, fileConflictsCount, dirConflictsCount);
            backgroundWorker = new BackgroundWorker();
            // Cancellation is enabled on the worker; the work loops check for it between conflict groups.
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += this.BackgroundWorkerDoWork;
            backgroundWorker.RunWorkerCompleted += this.BackgroundWorkerOnRunWorkerCompleted;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork has returned or thrown.
        /// </summary>
        private void BackgroundWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the form was disposed while the worker ran, setting DialogResult or calling Close
            // on it is skipped.
            if (IsDisposed)
            {
                return;
            }
            // An exception thrown anywhere in DoWork, including from ConflictsProcessor calls,
            // arrives here and ends the dialog with Abort.
            if (e.Error != null)
            {
                logger.Error(e.Error.Message, e.Error);
                DialogResult = DialogResult.Abort;
                Close();
                return;
            }
            // After a cancellation the Cancel button has already called Close, so nothing more is
            // done.
            if (e.Cancelled)
            {
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Runs on the worker thread. Files are always handled before directories, and a
        /// cancellation seen between the two phases skips the directory phase entirely.
        /// </summary>
        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            if (keepNewest)
            {
                KeepNewestFile();
            }
            else
            {
                KeepCopiedFile();
            }
            if (backgroundWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            if (mergeDirectories)
            {
                MergeDirectories();
            }
            else
            {
                MergeDirectoriesWithZip();
            }
            // A cancellation requested during the directory phase is still reported, so the
            // completed handler does not close with OK.
            e.Cancel = backgroundWorker.CancellationPending;
        }

        private void rbKeepNewest_CheckedChanged(object sender, EventArgs e)
        {
            if (!keepNewest)
            {
                keepNewest = true;
            }
        }

        private void rbKeepCopies_CheckedChanged(object sender, EventArgs e)
        {
            if (keepNewest)
            {
                keepNewest = false;
            }
        }

        private void rbMergeDirs_CheckedChanged(object sender, EventArgs e)
        {
            if (!mergeDirectories)
            {
                mergeDirectories = true;
            }
        }

        private void rbTakeZip_CheckedChanged(object sender, EventArgs e)
        {
            if (mergeDirectories)
            {
                mergeDirectories = false;
            }
        }

        /// <summary>
        /// RunWorkerAsync throws if the worker is already running, so a second click while it is
        /// busy is ignored.
        /// </summary>
        private void btnConfirm_Click(object sender, EventArgs e)
        {
            if (!backgroundWorker.IsBusy)
            {
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending; the conflict group being processed finishes
        /// before the loops notice it.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (backgroundWorker.IsBusy)
            {
                backgroundWorker.CancelAsync();
            }
            Close();
        }

        #region file conflict to keep newest

        /// <summary>
        /// 对文件冲突，保留最新版本，将其他冲突文件移回收站。
        /// </summary>
        private void KeepNewestFile()
        {
            // In each group the file that FileInfoDateTimeComparer sorts first is kept. Every
            // other copy goes to the recycle bin, and the kept file is then moved to the key path.
            foreach (var srcFilePath in conflictFileDict.Keys)
            {
                if (backgroundWorker.CancellationPending)
                    return;
                // Reset for each group, so a failure in one group does not stop later groups from
                // being moved.
                bool hasError = false;
                // 临时保存
                var conflictEntry = conflictFileDict[srcFilePath];
                var conflictFiles = new List<FileInfo>();
                // 载入冲突文件对象
                foreach (var c in conflictEntry.ConflictFiles)
                {
                    conflictFiles.Add(new FileInfo(c));
                }
                // 排序
                conflictFiles.Sort(new FileInfoDateTimeComparer());
                // 拿出最新的文件
                var newest = conflictFiles[0];
                // 删除剩余文件
                for (int i = 1; i < conflictFiles.Count; i++)
                {
                    // A failed deletion leaves the kept file where it is.
                    if (!ConflictsProcessor.DeleteFileToRecycleBin(conflictFiles[i].FullName))
                        hasError = true;
                }
                // The source path is expanded and compared case-insensitively, so a kept file
                // already at the source path is not moved onto itself. Only IOException is caught,
                // logged, and skipped; other exceptions end the worker with Abort.
                try
                {
                    // 重命名文件
                    // 同名条件是 文件名相同且在同一目录下
                    if (!hasError && !newest.FullName.Equals(Path.GetFullPath(srcFilePath), StringComparison.InvariantCultureIgnoreCase))
                        newest.MoveTo(srcFilePath);
                }
                catch (System.IO.IOException ex)
                {
                    logger.Warn(string.Format(StringTable.DecodeString(121565), newest, srcFilePath), ex);
                }
            }
        }

        private void KeepCopiedFile()
        {
            // Sends every conflicting copy whose name without extension contains one of
            // ConflictsProcessor.ConflictSymbols to the recycle bin. Copies without such a symbol
            // are left untouched.
            foreach (var srcFilePath in conflictFileDict.Keys)
            {
                if (backgroundWorker.CancellationPending)
                    return;
                foreach (var filePath in conflictFileDict[srcFilePath].ConflictFiles)
                {
                    var conflictFileName = Path.GetFileNameWithoutExtension(filePath);

                    foreach (var symbol in ConflictsProcessor.ConflictSymbols)
                    {
                        if (conflictFileName.Contains(symbol))
                        {
                            ConflictsProcessor.DeleteFileToRecycleBin(filePath);
                        }
                    }
                }
            }
        }

        #endregion

        #region dir conflict to take all copy in zip


        /// <summary> 
        /// 保留多个版本
        /// </summary>
        private void MergeDirectoriesWithZip()
        {
            // Only hands each group's conflict directories to
            // ConflictsProcessor.RemoveDirsToRecycleBin; the source directory is not touched here.
            foreach (var entry in conflictDirDict.Values)
            {
                if (backgroundWorker.CancellationPending)
                    return;
                ConflictsProcessor.RemoveDirsToRecycleBin(entry.ConflictDirs);
            }
        }

        #endregion

        #region dir conflict to take all in same directory

        /// <summary>
        /// 对指定文件夹删除保留最新版本，移动冲突文件夹下的内容到目录形成合并文件夹，将其他冲突文件夹移到回收站
        /// </summary>
        private void MergeDirectories()
        {
            // 对每个目录
            foreach (var srcDirPair in conflictDirDict)
            {
                if (backgroundWorker.CancellationPending)
                    return;
                var srcDir = srcDirPair.Key;
                var conflictDirs = srcDirPair.Value.ConflictDirs;

                // 如果没有源目录，创建新目录
                if (!Directory.Exists(srcDir))
                {
                    // The source directory is created when it is missing, so each conflict
                    // directory has a destination to merge into.
                    var dir = Directory.CreateDirectory(srcDir);
                }

                // 遍历所有冲突目录
                foreach (var conflictDir in conflictDirs)
                {
                    // Each copy is merged before it is recycled, so its contents land in the
                    // source directory. Copies are processed in the order the entry lists them.
                    ConflictsProcessor.MergeDirectories(conflictDir, srcDir);

                    // 去掉多余的文件夹
                    ConflictsProcessor.DeleteDirectoryToRecycleBin(conflictDir);
                }
            }
        }

        #endregion // end fo dir conflict to take all in same directory

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each control takes its text and layout from the form's resources under its own name.
        /// Layout is suspended while the controls are added and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BatchProcessConflictsDialog));
            this.label = new Label();
            this.gbFileConflicts = new GroupBox();
            this.rbKeepCopies = new RadioButton();
            this.rbKeepNewest = new RadioButton();
            this.btnConfirm = new Button();
            this.btnCancel = new Button();
            this.gbDirConflicts = new GroupBox();
            this.rbMergeDirs = new RadioButton();
            this.rbTakeZip = new RadioButton();
            this.gbFileConflicts.SuspendLayout();
            this.gbDirConflicts.SuspendLayout();
            this.SuspendLayout();
            // 
            // label
            // 
            resources.ApplyResources(this.label, StringTable.DecodeString(109984));
            this.label.Name = StringTable.DecodeString(109984);
            // 
            // gbFileConflicts
            // 
            resources.ApplyResources(this.gbFileConflicts, StringTable.DecodeString(121630));
            this.gbFileConflicts.Controls.Add(this.rbKeepCopies);
            this.gbFileConflicts.Controls.Add(this.rbKeepNewest);
            this.gbFileConflicts.Name = StringTable.DecodeString(121630);
            this.gbFileConflicts.TabStop = false;
            // 
            // rbKeepCopies
            // 
            resources.ApplyResources(this.rbKeepCopies, StringTable.DecodeString(121649));
            this.rbKeepCopies.Name = StringTable.DecodeString(121649);
            this.rbKeepCopies.UseVisualStyleBackColor = true;
            this.rbKeepCopies.CheckedChanged += new EventHandler(this.rbKeepCopies_CheckedChanged);
            // 
            // rbKeepNewest
            // 
            resources.ApplyResources(this.rbKeepNewest, StringTable.DecodeString(121688));
            this.rbKeepNewest.Checked = true;
            this.rbKeepNewest.Name = StringTable.DecodeString(121688);
            this.rbKeepNewest.TabStop = true;
            this.rbKeepNewest.UseVisualStyleBackColor = true;
            this.rbKeepNewest.CheckedChanged += new EventHandler(this.rbKeepNewest_CheckedChanged);
            // 
            // btnConfirm
            // 
            resources.ApplyResources(this.btnConfirm, StringTable.DecodeString(121727));
            this.btnConfirm.Name = StringTable.DecodeString(121727);
            this.btnConfirm.UseVisualStyleBackColor = true;
            this.btnConfirm.Click += new EventHandler(this.btnConfirm_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, StringTable.DecodeString(113376));
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = StringTable.DecodeString(113376);
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // gbDirConflicts
            // 
            resources.ApplyResources(this.gbDirConflicts, StringTable.DecodeString(121740));
            this.gbDirConflicts.Controls.Add(this.rbMergeDirs);
            this.gbDirConflicts.Controls.Add(this.rbTakeZip);
            this.gbDirConflicts.Name = StringTable.DecodeString(121740);
            this.gbDirConflicts.TabStop = false;
            // 
            // rbMergeDirs
            // 
            resources.ApplyResources(this.rbMergeDirs, StringTable.DecodeString(121759));
            this.rbMergeDirs.Checked = true;
            this.rbMergeDirs.Name = StringTable.DecodeString(121759);
            this.rbMergeDirs.TabStop = true;
            this.rbMergeDirs.UseVisualStyleBackColor = true;
            this.rbMergeDirs.CheckedChanged += new EventHandler(this.rbMergeDirs_CheckedChanged);
            // 
            // rbTakeZip
            // 
            resources.ApplyResources(this.rbTakeZip, StringTable.DecodeString(121788));
            this.rbTakeZip.Name = StringTable.DecodeString(121788);
            this.rbTakeZip.UseVisualStyleBackColor = true;
            this.rbTakeZip.CheckedChanged += new EventHandler(this.rbTakeZip_CheckedChanged);
            // 
            // BatchProcessConflictsDialog
            // 
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.gbDirConflicts);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnConfirm);
            this.Controls.Add(this.gbFileConflicts);
            this.Controls.Add(this.label);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.DecodeString(121827);
            this.gbFileConflicts.ResumeLayout(false);
            this.gbFileConflicts.PerformLayout();
            this.gbDirConflicts.ResumeLayout(false);
            this.gbDirConflicts.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
