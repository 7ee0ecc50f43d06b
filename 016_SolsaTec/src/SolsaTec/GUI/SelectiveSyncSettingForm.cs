/*
 * Provides a dialog for editing a sandbox's list of ignored paths. On load the list box is filled
 * from the IgnorePathList passed in. It is then edited through Add, which uses a reusable
 * directory picker, and through Remove. Only OK converts the entries back into a new
 * IgnorePathList, which the IgnorePathList property then returns; Cancel leaves the original
 * object in place. Entries are shown as RenleniaPathDisplayItem, which drops the leading slash
 * that OK adds back.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Helpers;
using Resources = App.Resources.LocalizedResources;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SolsaTec.GUI
{
    public class SelectiveSyncSettingForm : Form
    {
        private static ILog log = LogManager.GetLogger(typeof(SelectiveSyncSettingForm));
        /// <summary>
        /// Add refuses once the list holds this many entries, so Add alone never grows the list
        /// past 50.
        /// </summary>
        private const int MAX_IGNORE_PATH = 50;

        /// <summary>
        /// Created on the first Add and reused for later ones; released in Dispose.
        /// </summary>
        private IgnoreDirSelectForm dirSelector;
        private IgnorePathList ignorePathList;

        private IContainer components = null;
        private Label label1;
        private Button btnAdd;
        private Button btnRemove;
        private Button btn_Cancel;
        private Button btn_OK;
        private ListBox listBox_IgnoreList;

        public SelectiveSyncSettingForm(IgnorePathList ignorePathList)
        {
            GAHelper.GetInstance().TrackPageView("Selective Sync Setting");
            InitializeComponent();
            this.Icon = CustomResourcesManager.Instance.GetIcon(CustomResourcesName.CustomIconName.Logo);
            this.ignorePathList = ignorePathList;
        }

        private void SelectiveSyncSettingForm_Load(object sender, EventArgs e)
        {
            this.Text = String.Format(Resources.IGNORE_PATH_SETTING,
                Path.GetFileName(ignorePathList.Sandbox.LocalAbsPath));
            foreach (var renleniaPath in ignorePathList.Paths)
            {
                listBox_IgnoreList.Items.Add(new RenleniaPathDisplayItem(renleniaPath));
            }
        }

        /// <summary>
        /// Checks the picked path against every current entry. An exact match, or a current entry
        /// that contains the pick, aborts without adding. Current entries lying under the pick are
        /// removed, with one warning for all of them, and are replaced by the pick.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (listBox_IgnoreList.Items.Count >= MAX_IGNORE_PATH)
            {
                MessageBox.Show(String.Format(Resources.SELECTIVE_SYNC_FORM_TOO_MANY_ENTRY_TEXT, MAX_IGNORE_PATH),
                    Resources.SELECTIVE_SYNC_FORM_TOO_MANY_ENTRY_TITLE, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
            if (dirSelector == null)
            {
                dirSelector = new IgnoreDirSelectForm(ignorePathList.Sandbox);
            }

            bool hasShownDuplicatedChildMsg = false;
            if (dirSelector.ShowDialog(this) == DialogResult.OK)
            {
                RenleniaPathDisplayItem selectedPath = dirSelector.SelectedRenleniaPath;

                for (int i = 0; i < listBox_IgnoreList.Items.Count; i++)
                {
                    RenleniaPathDisplayItem currentItem = (RenleniaPathDisplayItem)listBox_IgnoreList.Items[i];
                    // If selected path is already in the list
                    if (currentItem.Equals(selectedPath))
                    {
                        MessageBox.Show(Resources.SELECTIVE_SYNC_FORM_DUPLICATED_PATH_TEXT, 
                            Resources.SELECTIVE_SYNC_FORM_DUPLICATED_PATH_TITLE, 
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        return;
                    }

                    /* If existing path is the child of selected path */
                    if (DirectoryUtils.IsDescendant(selectedPath.DisplayPath, currentItem.DisplayPath, false))
                    {
                        if (!hasShownDuplicatedChildMsg)
                        {
                            MessageBox.Show(Resources.SELECTIVE_SYNC_FORM_DUPLICATED_CHILD_TEXT,
                                Resources.SELECTIVE_SYNC_FORM_DUPLICATED_CHILD_TITLE,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            hasShownDuplicatedChildMsg = true;
                        }
                        // Decrementing i keeps the next entry, which has moved into slot i, from
                        // being skipped.
                        listBox_IgnoreList.Items.RemoveAt(i--);
                    }

                    /* If selected path is the child of existing path */
                    if (DirectoryUtils.IsDescendant(currentItem.DisplayPath, selectedPath.DisplayPath, false))
                    {
                        MessageBox.Show(String.Format(Resources.SELECTIVE_SYNC_FORM_DUPLICATED_PARENT_TEXT, currentItem.DisplayPath),
                            Resources.SELECTIVE_SYNC_FORM_DUPLICATED_PARENT_TITLE, 
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        return;
                    }
                }

                // Reaching here means no duplicate or containing entry was found.
                listBox_IgnoreList.Items.Add(selectedPath);
                this.btn_OK.Enabled = true;
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            var selectedLength = listBox_IgnoreList.SelectedItems.Count;
            for (int i = 0; i < selectedLength; i++)
            {
                // Index 0 is read each time because removing an item also drops it from
                // SelectedItems; the count is captured first since that collection shrinks.
                RenleniaPathDisplayItem item = (RenleniaPathDisplayItem)listBox_IgnoreList.SelectedItems[0];
                listBox_IgnoreList.Items.Remove(item);
            }

            if (selectedLength > 0)
            {
                this.btn_OK.Enabled = true;
            }
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            List<RenleniaPath> list = new List<RenleniaPath>(listBox_IgnoreList.Items.Count);
            foreach (RenleniaPathDisplayItem item in listBox_IgnoreList.Items)
            {
                // The item's ToString gives the display path without a leading slash, so the slash
                // is restored here; for example, a display of docs/tmp becomes /docs/tmp.
                list.Add(RenleniaPath.FromRenleniaPath(ignorePathList.Sandbox, "/" + item));
            }

            // The field is replaced rather than changed in place, so the caller's original list
            // object is left as it was.
            this.ignorePathList = new IgnorePathList(ignorePathList.Sandbox, list);

            this.DialogResult = DialogResult.OK;
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            // The picker is disposed only when this form is disposed, since it is kept across Add
            // clicks.
            if (disposing && (dirSelector != null) && !dirSelector.IsDisposed)
            {
                dirSelector.Dispose();
                dirSelector = null;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        public IgnorePathList IgnorePathList
        {
            get { return ignorePathList; }
        }

        /// <summary>
        /// Layout and text come from the form's resources. The Cancel button carries
        /// DialogResult.Cancel, and the list allows extended multi-selection, which Remove relies
        /// on to delete several entries at once.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectiveSyncSettingForm));
            this.label1 = new Label();
            this.btnAdd = new Button();
            this.btnRemove = new Button();
            this.btn_Cancel = new Button();
            this.btn_OK = new Button();
            this.listBox_IgnoreList = new ListBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnAdd
            // 
            resources.ApplyResources(this.btnAdd, "btnAdd");
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            resources.ApplyResources(this.btnRemove, "btnRemove");
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.btn_Cancel, "btn_Cancel");
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new EventHandler(this.btn_Cancel_Click);
            // 
            // btn_OK
            // 
            resources.ApplyResources(this.btn_OK, "btn_OK");
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new EventHandler(this.btn_OK_Click);
            // 
            // listBox_IgnoreList
            // 
            this.listBox_IgnoreList.FormattingEnabled = true;
            resources.ApplyResources(this.listBox_IgnoreList, "listBox_IgnoreList");
            this.listBox_IgnoreList.Name = "listBox_IgnoreList";
            this.listBox_IgnoreList.SelectionMode = SelectionMode.MultiExtended;
            // 
            // SelectiveSyncSettingForm
            // 
            this.AcceptButton = this.btn_OK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.CancelButton = this.btn_Cancel;
            this.Controls.Add(this.listBox_IgnoreList);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectiveSyncSettingForm";
            this.ShowInTaskbar = false;
            this.Load += new EventHandler(this.SelectiveSyncSettingForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Wraps a path string for display in the list box; ToString returns it, so the list shows it
    /// and OK rebuilds the full path from it.
    /// </summary>
    public class RenleniaPathDisplayItem 
    {
        private readonly String displayPath;
        
        public RenleniaPathDisplayItem(String displayPath)
        {
            this.displayPath = displayPath;
        }

        public RenleniaPathDisplayItem(RenleniaPath renleniaPath)
        {
            // Substring(1) drops the first character of the path string, e.g. /docs/tmp is shown
            // as docs/tmp.
            this.displayPath = renleniaPath.ToRenleniaPath().Substring(1);
        }

        public String DisplayPath
        {
            get { return displayPath; }
        }

        public override string ToString()
        {
            return displayPath;
        }

        /// <summary>
        /// Equality is an exact, case-sensitive comparison of the display strings, and GetHashCode
        /// uses the same string, so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            if (obj != null && obj is RenleniaPathDisplayItem)
            {
                RenleniaPathDisplayItem other = (RenleniaPathDisplayItem)obj;
                result = this.displayPath.Equals(other.displayPath);
            }
            return result;
        }

        public override int GetHashCode()
        {
            return this.displayPath.GetHashCode();
        }
    }
}
