/*
 * Shows a fixed-size crash guidance dialog whose read-only text box displays a decoded string. It
 * offers buttons to package logs through FeedbackHelper or to copy that same string to the
 * clipboard. Layout and captions come from the form's resource file, applied in
 * InitializeComponent.
 */
using App.Resources;
using log4net;
using SolsaTec.Helpers;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SolsaTec.GUI {
  public class CrashGuideDialog : Form {
    static ILog logger = LogManager.GetLogger(typeof(CrashGuideDialog));

    public CrashGuideDialog() {
      InitializeComponent();
      Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
    }

    private void CrashGuideDialog_Load(object sender, EventArgs e) {
      this.TextBoxMessage.Text = StringTable.DecodeString(84093);
    }

    private void BtnPackageLog_Click(object sender, EventArgs e) {
      FeedbackHelper.PackageLog();
    }


    private void BtnCopyPath_Click(object sender, EventArgs e) {
      try {
        // Copies the same decoded string that the load handler puts in TextBoxMessage, so the
        // clipboard matches what the user sees. If another process holds the clipboard, the
        // resulting ExternalException is only logged.
        Clipboard.SetText(StringTable.DecodeString(84093));
      } catch (ExternalException ex) {
        if (logger.IsInfoEnabled) logger.Info("Clipboard copy failed.", ex);
      }
    }

    private IContainer components;
    private Label LabelTitle;
    private Label LabelDescription;
    private Label LabelSteps;
    private Button BtnPackageLog;
    private Button BtnCopyPath;
    private TextBox TextBoxMessage;
    private Label LabelLogPath;
    private Panel PanelIcon;

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(CrashGuideDialog));
      this.LabelTitle = new Label();
      this.LabelDescription = new Label();
      this.LabelSteps = new Label();
      this.BtnPackageLog = new Button();
      this.BtnCopyPath = new Button();
      this.TextBoxMessage = new TextBox();
      this.LabelLogPath = new Label();
      this.PanelIcon = new Panel();
      this.SuspendLayout();
      resources.ApplyResources(this.LabelTitle, StringTable.DecodeString(84328));
      this.LabelTitle.Name = StringTable.DecodeString(84328);
      resources.ApplyResources(this.LabelDescription, StringTable.DecodeString(84347));
      this.LabelDescription.Name = StringTable.DecodeString(84347);
      resources.ApplyResources(this.LabelSteps, StringTable.DecodeString(84364));
      this.LabelSteps.Name = StringTable.DecodeString(84364);
      resources.ApplyResources(this.BtnPackageLog, StringTable.DecodeString(84377));
      this.BtnPackageLog.Name = StringTable.DecodeString(84377);
      this.BtnPackageLog.UseVisualStyleBackColor = true;
      this.BtnPackageLog.Click += new EventHandler(this.BtnPackageLog_Click);
      resources.ApplyResources(this.BtnCopyPath, StringTable.DecodeString(84406));
      this.BtnCopyPath.Name = StringTable.DecodeString(84406);
      this.BtnCopyPath.UseVisualStyleBackColor = true;
      this.BtnCopyPath.Click += new EventHandler(this.BtnCopyPath_Click);
      resources.ApplyResources(this.TextBoxMessage, StringTable.DecodeString(84449));
      this.TextBoxMessage.BackColor = Color.White;
      this.TextBoxMessage.BorderStyle = BorderStyle.None;
      this.TextBoxMessage.Name = StringTable.DecodeString(84449);
      this.TextBoxMessage.ReadOnly = true;
      resources.ApplyResources(this.LabelLogPath, StringTable.DecodeString(84492));
      this.LabelLogPath.Name = StringTable.DecodeString(84492);
      resources.ApplyResources(this.PanelIcon, StringTable.DecodeString(84509));
      this.PanelIcon.BackgroundImage = LocalizedResources.Error;
      this.PanelIcon.Name = StringTable.DecodeString(84509);
      resources.ApplyResources(this, StringTable.DecodeString(80455));
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.White;
      this.Controls.Add(this.PanelIcon);
      this.Controls.Add(this.LabelLogPath);
      this.Controls.Add(this.TextBoxMessage);
      this.Controls.Add(this.BtnCopyPath);
      this.Controls.Add(this.BtnPackageLog);
      this.Controls.Add(this.LabelSteps);
      this.Controls.Add(this.LabelDescription);
      this.Controls.Add(this.LabelTitle);
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = StringTable.DecodeString(84522);
      this.Load += new EventHandler(this.CrashGuideDialog_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
