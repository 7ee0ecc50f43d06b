using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI.FolderMoved {
  partial class FolderMovedDetailForm {
    private IContainer components = null;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(FolderMovedDetailForm));
      this.btnSetup = new Button();
      this.btnCancel = new Button();
      this.labelMovedFolder = new Label();
      this.radioRebindFolder = new RadioButton();
      this.radioDeleteSyncFolder = new RadioButton();
      this.panelIcon = new Panel();
      this.labelPrompt = new Label();
      this.btnNow = new Button();
      this.labelAutoRetry = new Label();
      this.SuspendLayout();
      //
      // btnSetup
      //
      resources.ApplyResources(this.btnSetup, StringTable.DecodeString(83781));
      this.btnSetup.Name = StringTable.DecodeString(83781);
      this.btnSetup.UseVisualStyleBackColor = true;
      this.btnSetup.Click += new System.EventHandler(this.btnSetup_Click);
      //
      // btnCancel
      //
      resources.ApplyResources(this.btnCancel, StringTable.DecodeString(83794));
      this.btnCancel.Name = StringTable.DecodeString(83794);
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      //
      // labelMovedFolder
      //
      resources.ApplyResources(this.labelMovedFolder, StringTable.DecodeString(84024));
      this.labelMovedFolder.Name = StringTable.DecodeString(84024);
      //
      // radioRebindFolder
      //
      resources.ApplyResources(this.radioRebindFolder, StringTable.DecodeString(120496));
      this.radioRebindFolder.Name = StringTable.DecodeString(120496);
      this.radioRebindFolder.TabStop = true;
      this.radioRebindFolder.UseVisualStyleBackColor = true;
      //
      // radioDeleteSyncFolder
      //
      resources.ApplyResources(this.radioDeleteSyncFolder, StringTable.DecodeString(120513));
      this.radioDeleteSyncFolder.Name = StringTable.DecodeString(120513);
      this.radioDeleteSyncFolder.TabStop = true;
      this.radioDeleteSyncFolder.UseVisualStyleBackColor = true;
      //
      // panelIcon
      //
      this.panelIcon.BackgroundImage = LocalizedResources.folder_ask;
      resources.ApplyResources(this.panelIcon, StringTable.DecodeString(84509));
      this.panelIcon.Name = StringTable.DecodeString(84509);
      //
      // labelPrompt
      //
      resources.ApplyResources(this.labelPrompt, StringTable.DecodeString(84364));
      this.labelPrompt.Name = StringTable.DecodeString(84364);
      //
      // btnNow
      //
      resources.ApplyResources(this.btnNow, StringTable.DecodeString(87083));
      this.btnNow.Name = StringTable.DecodeString(87083);
      this.btnNow.UseVisualStyleBackColor = true;
      this.btnNow.Click += new System.EventHandler(this.btnNow_Click);
      //
      // labelAutoRetry
      //
      resources.ApplyResources(this.labelAutoRetry, StringTable.DecodeString(120534));
      this.labelAutoRetry.Name = StringTable.DecodeString(120534);
      //
      // FolderMovedDetailForm
      //
      resources.ApplyResources(this, StringTable.DecodeString(80455));
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.White;
      this.Controls.Add(this.labelAutoRetry);
      this.Controls.Add(this.btnNow);
      this.Controls.Add(this.labelPrompt);
      this.Controls.Add(this.panelIcon);
      this.Controls.Add(this.radioDeleteSyncFolder);
      this.Controls.Add(this.radioRebindFolder);
      this.Controls.Add(this.labelMovedFolder);
      this.Controls.Add(this.btnSetup);
      this.Controls.Add(this.btnCancel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = StringTable.DecodeString(120559);
      this.FormClosing += new FormClosingEventHandler(this.FolderMovedDetailForm_FormClosing);
      this.Load += new System.EventHandler(this.FolderMovedDetailForm_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private Button btnSetup;
    private Button btnCancel;
    private Label labelMovedFolder;
    private RadioButton radioRebindFolder;
    private RadioButton radioDeleteSyncFolder;
    private Panel panelIcon;
    private Label labelPrompt;
    private Button btnNow;
    private Label labelAutoRetry;
  }
}
