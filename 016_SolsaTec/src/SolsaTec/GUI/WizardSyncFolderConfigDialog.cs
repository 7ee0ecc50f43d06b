/*
 * Lets the user choose, for each entry of a list of SandboxInfo objects, whether it syncs to a
 * local disk folder or stays online. The dialog edits the results of Clone rather than the
 * caller's entries, and callers read them back through SandboxInfoList. On load, each entry
 * becomes a checkable ListView row whose Tag holds its SandboxInfo. Selecting a row runs
 * UpdatePanel, which records SelectedItem and switches the group box between local-path and online
 * controls. The sync-to-disk and online buttons act on every checked row, and the set-location
 * button acts only on SelectedItem; after each change, UpdateItem refreshes the row and
 * UpdatePanel refreshes the panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.Common;
using SyvoNor.Utils;
using Pri.LongPath;

namespace SolsaTec.GUI {
    /// <summary>
    /// Only the OK button sets DialogResult.OK; the constructor presets Cancel, so closing any
    /// other way reports Cancel.
    /// </summary>
    public class WizardSyncFolderConfigDialog : Form {
        /// <summary>
        /// Row last shown in the panel, set only by UpdatePanel; it stays null until a row is
        /// selected, which OnLoad triggers for the first row.
        /// </summary>
        private ListViewItem SelectedItem { get; set; }
        /// <summary>
        /// May be null; when present it is passed along with this dialog's disk-synced sandboxes to
        /// SyncFolderHomeSettingDialog.
        /// </summary>
        private readonly List<NSSandbox> syncedSandbox;
        private readonly List<SandboxInfo> sandboxInfoList;
        /// <summary>
        /// Created on the first draw of column 0 and reused on every later header draw.
        /// </summary>
        private CheckBox headerCheckBox;

        public WizardSyncFolderConfigDialog(List<SandboxInfo> infoList)
            : this(infoList, null) {
        }

        /// <summary>
        /// Preconditions.CheckArgument requires infoList to be non-null and non-empty.
        /// </summary>
        public WizardSyncFolderConfigDialog(List<SandboxInfo> infoList, List<NSSandbox> syncedSandbox) {
            InitializeComponent();
            // The add order fixes the indices GetImageIndex returns: 0 is private on disk, 1
            // private online, 2 shared on disk, 3 shared online.
            syncFolderSmallImgList.Images.Add(LocalizedResources.sync_folder_disk_48px);
            syncFolderSmallImgList.Images.Add(LocalizedResources.sync_folder_online);
            syncFolderSmallImgList.Images.Add(LocalizedResources.shared_folder_disk);
            syncFolderSmallImgList.Images.Add(LocalizedResources.shared_folder_online);
            this.Icon = CustomizationManager.Instance.GetIcon("icon16px_svg_16");
            Preconditions.CheckArgument(infoList != null && infoList.Count > 0, "created");
            DialogResult = DialogResult.Cancel;
            this.syncedSandbox = syncedSandbox;
            sandboxInfoList = infoList.Select((c) => c.Clone()).ToList();
        }

        /// <summary>
        /// Returns the same list instance the dialog edits, not a fresh list, so callers see every
        /// change made here.
        /// </summary>
        public List<SandboxInfo> SandboxInfoList {
            get {
                return sandboxInfoList;
            }
        }

        #region Event Handlers

        /// <summary>
        /// Adds one row per entry in list order, then selects row 0. That raises
        /// ItemSelectionChanged, which fills the panel, and SelectedIndexChanged, which checks the
        /// row.
        /// </summary>
        private void OnLoad(object sender, EventArgs e) {
            foreach (var sandboxInfo in SandboxInfoList) {
                var item = syncSettingsListView.Items.Add(CreateListViewItem(sandboxInfo));
            }
            if (syncSettingsListView.Items.Count > 0) {
                syncSettingsListView.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// Deselection events are ignored, so the panel keeps the last selected row when nothing is
        /// selected.
        /// </summary>
        private void OnItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) {
            if (e.IsSelected) {
                UpdatePanel(e.Item);
            }
        }

        /// <summary>
        /// The dialog starts from the current local path if the entry has a Sandbox; the row and
        /// panel change only if that dialog returns OK.
        /// </summary>
        private void OnSetLocalButtonClick(object sender, EventArgs e) {
            var sandboxInfo = (SandboxInfo)SelectedItem.Tag;
            string folder = null;
            if (sandboxInfo.Sandbox != null) {
                folder = sandboxInfo.Sandbox.LocalAbsPath;
            }
            // This local shadows the field, so this.syncedSandbox below is the constructor
            // argument; every entry now syncing to disk is listed first.
            var syncedSandbox = SandboxInfoList.Where((c) => c.IsSyncToDisk).Select((c) => c.Sandbox).ToList();
            if (this.syncedSandbox != null) {
                syncedSandbox.AddRange(this.syncedSandbox);
            }
            var dlg = new SyncFolderHomeSettingDialog(sandboxInfo.Name, folder, syncedSandbox);
            if (dlg.ShowDialog() == DialogResult.OK) {
                var newPath = dlg.SelectedPath;
                sandboxInfo.SetSyncLocation(newPath);
                UpdateItem(SelectedItem);
                UpdatePanel(SelectedItem);
            }
        }

        /// <summary>
        /// Gives each checked row without a sync location a default folder under GetDefaultSyncPath
        /// named after the entry; rows that already have a location are only refreshed.
        /// </summary>
        private void OnSyncToDiskButtonClick(object sender, EventArgs e) {
            var count = syncSettingsListView.CheckedItems.Count;
            // Used as a set of lower-cased folder names assigned during this click; the values are
            // always null.
            var existingPath = new Dictionary<string, string>(count);

            for (var i = 0; i < count; i++) {
                var item = syncSettingsListView.CheckedItems[i];
                var sandboxInfo = item.Tag as SandboxInfo;
                if (sandboxInfo != null) {
                    if (!sandboxInfo.IsSyncLocationSet) {

                        var name = sandboxInfo.Name;
                        var number = 0;

                        var validname = name.ToLowerInvariant();

                        // number stays 0 if the plain name is unused; otherwise it counts up from
                        // 1. Example: "Docs" then "docs" gives the second entry
                        // GetFolderNameWithNumber("docs", 1).
                        while (existingPath.ContainsKey(validname)) {
                            validname = DirectoryUtils.GetFolderNameWithNumber(name, ++number).ToLowerInvariant();
                        }

                        // The folder keeps the entry's original casing; only the dictionary key is
                        // lower-cased.
                        if (number != 0) {
                            name = DirectoryUtils.GetFolderNameWithNumber(name, number);
                        }

                        var path = Path.Combine(DirectoryUtils.GetDefaultSyncPath(), name);
                        // An existing folder on disk is avoided separately; that adjusted path is
                        // not recorded in existingPath.
                        if (Directory.Exists(path)) {
                            path = DirectoryUtils.GetUniqueNewFolderPath(path);
                        }
                        sandboxInfo.SetSyncLocation(path);

                        // Add throws on a duplicate key, but the loop above guarantees validname
                        // is new.
                        existingPath.Add(validname, null);
                    }
                    UpdateItem(item);
                    // Runs for each checked row, so the last checked row ends up as SelectedItem.
                    UpdatePanel(item);
                }
            }
        }

        /// <summary>
        /// Clears the location of every checked row, returning it to online; the last such row is
        /// left in the panel.
        /// </summary>
        private void OnCouldlButtomClick(object sender, EventArgs e) {
            for (var i = 0; i < syncSettingsListView.CheckedItems.Count; i++) {
                var item = syncSettingsListView.CheckedItems[i];
                var sandboxInfo = item.Tag as SandboxInfo;
                if (sandboxInfo != null) {
                    sandboxInfo.ClearSyncLocation();
                    UpdateItem(item);
                    UpdatePanel(item);
                }
            }
        }

        private void OnCancelButtonClick(object sender, EventArgs e) {
            Close();
        }

        private void OnOkButtonClick(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
            Close();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Also records item as SelectedItem for later set-location clicks. The disk branch reads
        /// Sandbox.LocalAbsPath and shows the online button; the other branch shows the online
        /// label and the sync-to-disk button.
        /// </summary>
        private void UpdatePanel(ListViewItem item) {
            SelectedItem = item;
            var sandboxInfo = (SandboxInfo)item.Tag;
            syncFolderSettingGroupBox.Visible = true;
            syncFolderSettingGroupBox.Text = LocalizedResources.SYNC_FOLDER_COLON + sandboxInfo.Name;
            if (sandboxInfo.IsSyncToDisk) {
                localLocationLabel.Visible = true;
                couldLocationLabel.Visible = false;
                localLocationTextBox.Visible = true;
                localLocationTextBox.Text = sandboxInfo.Sandbox.LocalAbsPath;
                setLocalLocationButton.Visible = true;
                syncToDiskButton.Visible = false;
                couldButton.Visible = true;
            } else {
                localLocationLabel.Visible = false;
                couldLocationLabel.Visible = true;
                localLocationTextBox.Visible = false;
                setLocalLocationButton.Visible = false;
                couldButton.Visible = false;
                syncToDiskButton.Visible = true;
            }
        }

        /// <summary>
        /// Sub-item 2 is the status cell built last in CreateListViewItem: name is 0, owner is 1.
        /// </summary>
        private void UpdateItem(ListViewItem item) {
            var sandboxInfo = (SandboxInfo)item.Tag;
            var subitem = item.SubItems[2];
            if (sandboxInfo.IsSyncToDisk) {
                item.ImageIndex = GetImageIndex(sandboxInfo);
                subitem.Text = LocalizedResources.SYNC_TO_DISK;
                subitem.ForeColor = Color.Green;
            } else {
                item.ImageIndex = GetImageIndex(sandboxInfo);
                subitem.Text = LocalizedResources.SYNC_TO_ONLINE;
                subitem.ForeColor = Color.Red;
            }
        }

        private int GetImageIndex(SandboxInfo sandboxInfo) {
            var retval = 0;
            if (sandboxInfo.IsPrivate) {
                retval = sandboxInfo.IsSyncToDisk ? 0 : 1;
            } else {
                retval = sandboxInfo.IsSyncToDisk ? 2 : 3;
            }
            return retval;
        }

        /// <summary>
        /// Builds three cells: name with icon, owner display name, and status.
        /// UseItemStyleForSubItems is false so that the status cell's own color and bold font
        /// apply.
        /// </summary>
        private ListViewItem CreateListViewItem(SandboxInfo sandboxInfo) {
            var name = new ListViewItem();
            name.UseItemStyleForSubItems = false;
            name.ImageIndex = GetImageIndex(sandboxInfo);
            name.Text = sandboxInfo.Name;

            var owner = new ListViewItem.ListViewSubItem();
            owner.Text = sandboxInfo.DisplayOwnerName;
            name.SubItems.Add(owner);

            var where = new ListViewItem.ListViewSubItem();
            if (sandboxInfo.IsSyncToDisk) {
                where.Text = LocalizedResources.SYNC_TO_DISK;
                where.ForeColor = Color.Green;
            } else {
                where.Text = LocalizedResources.SYNC_TO_ONLINE;
                where.ForeColor = Color.Red;
            }
            where.Font = new Font(@"微软雅黑", 10.5F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            var subitem = name.SubItems.Add(where);
            name.Tag = sandboxInfo;
            return name;
        }

        /// <summary>
        /// Reached only from the header check box click.
        /// </summary>
        private void SelectAllItems(bool check) {
            for (var i = 0; i < syncSettingsListView.Items.Count; i++) {
                syncSettingsListView.Items[i].Checked = check;
            }
        }

        /// <summary>
        /// OwnerDraw is on, so rows and cells request default drawing; only the header is drawn
        /// here.
        /// </summary>
        private void OnDrawItem(object sender, DrawListViewItemEventArgs e) {
            e.DrawDefault = true;
        }

        private void OnDrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
            e.DrawDefault = true;
        }

        /// <summary>
        /// For column 0, places headerCheckBox inside the header at (3, 0), with the header's
        /// height and its preferred width plus one. It is added to the list's controls only once,
        /// brought to front, and the column text is drawn after it. Other columns draw by default.
        /// </summary>
        private void OnDrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) {
            if (e.ColumnIndex == 0) {
                if (headerCheckBox == null) {
                    headerCheckBox = new CheckBox();
                    headerCheckBox.Click += OnHeaderCheckBoxClick;
                }
                Visible = true;

                syncSettingsListView.SuspendLayout();
                e.DrawBackground();

                headerCheckBox.BackColor = Color.Transparent;
                headerCheckBox.UseVisualStyleBackColor = true;

                headerCheckBox.SetBounds(e.Bounds.X, e.Bounds.Y,
                headerCheckBox.GetPreferredSize(new Size(e.Bounds.Width, e.Bounds.Height)).Width,
                headerCheckBox.GetPreferredSize(new Size(e.Bounds.Width, e.Bounds.Height)).Width);

                // This size replaces the one given by SetBounds just above.
                headerCheckBox.Size = new System.Drawing.Size(headerCheckBox.GetPreferredSize(new Size(e.Bounds.Width - 1, e.Bounds.Height)).Width + 1, e.Bounds.Height);
                headerCheckBox.Location = new System.Drawing.Point(3, 0);

                if (!syncSettingsListView.Controls.Contains(headerCheckBox)) {
                    syncSettingsListView.Controls.Add(headerCheckBox);
                }
                headerCheckBox.Show();
                headerCheckBox.BringToFront();

                e.DrawText(TextFormatFlags.VerticalCenter);

                syncSettingsListView.ResumeLayout(true);
            } else {
                e.DrawDefault = true;
            }
        }

        /// <summary>
        /// Selecting a row also checks it, so a clicked row joins the checked-row button actions.
        /// Deselecting never unchecks a row.
        /// </summary>
        private void OnListViewSelectedIndexChanged(object sender, EventArgs e) {
            foreach (ListViewItem item in syncSettingsListView.SelectedItems) {
                item.Checked = true;
            }
        }

        /// <summary>
        /// The box's state after the click decides whether all rows are checked or unchecked.
        /// </summary>
        private void OnHeaderCheckBoxClick(object sender, EventArgs e) {
            var cb = sender as CheckBox;
            if (cb != null) {
                SelectAllItems(cb.Checked);
            }
        }



        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Texts, sizes and positions come from the resource file through ApplyResources. The
        /// list's OwnerDraw flag makes the draw handlers above run, and the handlers are wired
        /// here.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardSyncFolderConfigDialog));
            this.syncSettingsListView = new System.Windows.Forms.ListView();
            this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.ownerColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.locationColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.syncFolderSmallImgList = new System.Windows.Forms.ImageList(this.components);
            this.syncFolderSettingGroupBox = new System.Windows.Forms.GroupBox();
            this.syncToDiskButton = new System.Windows.Forms.Button();
            this.couldButton = new System.Windows.Forms.Button();
            this.couldLocationLabel = new System.Windows.Forms.Label();
            this.setLocalLocationButton = new System.Windows.Forms.Button();
            this.localLocationTextBox = new System.Windows.Forms.TextBox();
            this.localLocationLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.syncFolderSettingGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // syncSettingsListView
            // 
            resources.ApplyResources(this.syncSettingsListView, "syncSettingsListView");
            this.syncSettingsListView.CheckBoxes = true;
            this.syncSettingsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumnHeader,
            this.ownerColumnHeader,
            this.locationColumnHeader});
            this.syncSettingsListView.FullRowSelect = true;
            this.syncSettingsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.syncSettingsListView.MultiSelect = false;
            this.syncSettingsListView.Name = "syncSettingsListView";
            this.syncSettingsListView.OwnerDraw = true;
            this.syncSettingsListView.SmallImageList = this.syncFolderSmallImgList;
            this.syncSettingsListView.UseCompatibleStateImageBehavior = false;
            this.syncSettingsListView.View = System.Windows.Forms.View.Details;
            this.syncSettingsListView.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.OnDrawColumnHeader);
            this.syncSettingsListView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.OnDrawItem);
            this.syncSettingsListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.OnDrawSubItem);
            this.syncSettingsListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.OnItemSelectionChanged);
            this.syncSettingsListView.SelectedIndexChanged += new System.EventHandler(this.OnListViewSelectedIndexChanged);
            // 
            // nameColumnHeader
            // 
            resources.ApplyResources(this.nameColumnHeader, "nameColumnHeader");
            // 
            // ownerColumnHeader
            // 
            resources.ApplyResources(this.ownerColumnHeader, "ownerColumnHeader");
            // 
            // locationColumnHeader
            // 
            resources.ApplyResources(this.locationColumnHeader, "locationColumnHeader");
            // 
            // syncFolderSmallImgList
            // 
            this.syncFolderSmallImgList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            resources.ApplyResources(this.syncFolderSmallImgList, "syncFolderSmallImgList");
            this.syncFolderSmallImgList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // syncFolderSettingGroupBox
            // 
            resources.ApplyResources(this.syncFolderSettingGroupBox, "syncFolderSettingGroupBox");
            this.syncFolderSettingGroupBox.Controls.Add(this.syncToDiskButton);
            this.syncFolderSettingGroupBox.Controls.Add(this.couldButton);
            this.syncFolderSettingGroupBox.Controls.Add(this.couldLocationLabel);
            this.syncFolderSettingGroupBox.Controls.Add(this.setLocalLocationButton);
            this.syncFolderSettingGroupBox.Controls.Add(this.localLocationTextBox);
            this.syncFolderSettingGroupBox.Controls.Add(this.localLocationLabel);
            this.syncFolderSettingGroupBox.Name = "syncFolderSettingGroupBox";
            this.syncFolderSettingGroupBox.TabStop = false;
            // 
            // syncToDiskButton
            // 
            resources.ApplyResources(this.syncToDiskButton, "syncToDiskButton");
            this.syncToDiskButton.Name = "syncToDiskButton";
            this.syncToDiskButton.UseVisualStyleBackColor = true;
            this.syncToDiskButton.Click += new System.EventHandler(this.OnSyncToDiskButtonClick);
            // 
            // couldButton
            // 
            resources.ApplyResources(this.couldButton, "couldButton");
            this.couldButton.Name = "couldButton";
            this.couldButton.UseVisualStyleBackColor = true;
            this.couldButton.Click += new System.EventHandler(this.OnCouldlButtomClick);
            // 
            // couldLocationLabel
            // 
            resources.ApplyResources(this.couldLocationLabel, "couldLocationLabel");
            this.couldLocationLabel.Name = "couldLocationLabel";
            // 
            // setLocalLocationButton
            // 
            resources.ApplyResources(this.setLocalLocationButton, "setLocalLocationButton");
            this.setLocalLocationButton.Name = "setLocalLocationButton";
            this.setLocalLocationButton.UseVisualStyleBackColor = true;
            this.setLocalLocationButton.Click += new System.EventHandler(this.OnSetLocalButtonClick);
            // 
            // localLocationTextBox
            // 
            resources.ApplyResources(this.localLocationTextBox, "localLocationTextBox");
            this.localLocationTextBox.Name = "localLocationTextBox";
            this.localLocationTextBox.ReadOnly = true;
            // 
            // localLocationLabel
            // 
            resources.ApplyResources(this.localLocationLabel, "localLocationLabel");
            this.localLocationLabel.Name = "localLocationLabel";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // WizardSyncFolderConfigDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.syncFolderSettingGroupBox);
            this.Controls.Add(this.syncSettingsListView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizardSyncFolderConfigDialog";
            this.Load += new System.EventHandler(this.OnLoad);
            this.syncFolderSettingGroupBox.ResumeLayout(false);
            this.syncFolderSettingGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView syncSettingsListView;
        private System.Windows.Forms.ImageList syncFolderSmallImgList;
        private System.Windows.Forms.ColumnHeader nameColumnHeader;
        private System.Windows.Forms.ColumnHeader ownerColumnHeader;
        private System.Windows.Forms.ColumnHeader locationColumnHeader;
        private System.Windows.Forms.GroupBox syncFolderSettingGroupBox;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label localLocationLabel;
        private System.Windows.Forms.Button setLocalLocationButton;
        private System.Windows.Forms.TextBox localLocationTextBox;
        /// <summary>
        /// couldButton runs OnCouldlButtomClick to clear locations, while syncToDiskButton assigns
        /// default ones; UpdatePanel shows one or the other.
        /// </summary>
        private System.Windows.Forms.Label couldLocationLabel;
        private System.Windows.Forms.Button couldButton;
        private System.Windows.Forms.Button syncToDiskButton;

        #endregion
    }
}
