/*
 * Shows a borderless prompt in the bottom-right corner of the screen asking the user to install a
 * given .NET Framework version, and on confirmation launches a local installer. The constructor
 * builds the controls, places the form and fills the message from the upgrade target. The download
 * handler closes the dialog, starts the installer, and logs any failure instead of throwing it.
 */
using App.Resources;
using log4net;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using Pri.LongPath;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaTec.GUI {
    public class UpgradeDotNetDialog : Form {
        readonly DotNetUpgradeTarget upgradeTarget;

        readonly string netFxInstallerPath;

        private IContainer components = null;
        private Button btnDownload;
        private PicButton btnCancel;
        private PicButton picButton2;
        private PicButton picButton1;
        private Label lblMessage;

        public UpgradeDotNetDialog(DotNetUpgradeTarget upgradeTarget, String netFxInstallerPath) {
            InitializeComponent();
            ShowInTaskbar = false;
            var workingArea = Screen.GetWorkingArea(this);
            // This relies on InitializeComponent having already set Size. For example, with a
            // working-area right edge of 1920 and a width of 400, X = 1920 − 400 − 10 = 1510,
            // leaving a 10-pixel margin from the edges.
            this.Location = new Point(workingArea.Right - Size.Width - 10, workingArea.Bottom - Size.Height - 10);

            this.upgradeTarget = upgradeTarget;
            this.netFxInstallerPath = netFxInstallerPath;

            this.lblMessage.Text = String.Format(LocalizedResources.PLEASE_UPGRDE_NET_FRAMEWORK, this.getVersionString(upgradeTarget));
        }

        private String getVersionString(DotNetUpgradeTarget target) {
            switch (target) {
                case DotNetUpgradeTarget.NET40:
                    return LocalizedResources.PLEASE_UPGRDE_NET_FRAMEWORK_VERSION_40;
                case DotNetUpgradeTarget.KB2468871:
                    return LocalizedResources.PLEASE_UPGRDE_NET_FRAMEWORK_VERSION_40_KB2468871;
                case DotNetUpgradeTarget.NET462:
                    return LocalizedResources.PLEASE_UPGRDE_NET_FRAMEWORK_VERSION_462;
                default:
                    // An unrecognised target gives empty version text, so the message still
                    // formats.
                    return "";
            }
        }

        private void btnDownload_Click(object sender, EventArgs e) {
            btnDownload.Enabled = false;
            // Close does not end this method, so the installer still starts after the dialog
            // hides.
            this.Close();
            if (File.Exists(this.netFxInstallerPath)) {
                try {
                    // The process is started without waiting for it to finish. The switches
                    // request progress-only UI and no automatic reboot.
                    var fxProcess = Process.Start(this.netFxInstallerPath, "/passive /norestart");
                } catch (Win32Exception ex) {
                    // 1223 is the Win32 code for a cancelled operation, which is what a declined
                    // elevation prompt produces. It is logged as Info rather than Error.
                    if (ex.NativeErrorCode == 1223) {
                        _logger.Info("UAC权限错误", ex);
                    } else {
                        _logger.Error($"下载 .net Framework {this.upgradeTarget}失败", ex);
                    }
                } catch (Exception ex) {
                    _logger.Error($"下载 .net Framework {this.upgradeTarget}失败", ex);
                }
            } else {
                // A missing installer is only logged, and the user sees nothing.
                _logger.Warn("下载 .NET Framework 失败, 本地安装程序不存在." + this.netFxInstallerPath + " 不存在.");
            }
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(UpgradeDotNetDialog));

        private void btnCancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ApplyResources loads each control's layout and text from the form's resources.
        /// SuspendLayout and ResumeLayout batch these changes.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UpgradeDotNetDialog));
            this.btnDownload = new Button();
            this.lblMessage = new Label();
            this.picButton1 = new PicButton();
            this.btnCancel = new PicButton();
            this.picButton2 = new PicButton();
            this.SuspendLayout();
            //
            // btnDownload
            //
            resources.ApplyResources(this.btnDownload, StringTable.DecodeString(100888));
            this.btnDownload.BackColor = SystemColors.Highlight;
            this.btnDownload.ForeColor = SystemColors.HighlightText;
            this.btnDownload.Name = StringTable.DecodeString(100888);
            this.btnDownload.UseVisualStyleBackColor = false;
            this.btnDownload.Click += new EventHandler(this.btnDownload_Click);
            //
            // lblMessage
            //
            resources.ApplyResources(this.lblMessage, StringTable.DecodeString(100911));
            this.lblMessage.Name = StringTable.DecodeString(100911);
            //
            // picButton1
            //
            resources.ApplyResources(this.picButton1, StringTable.DecodeString(100928));
            this.picButton1.BackColor = Color.Transparent;
            this.picButton1.FlatAppearance.BorderSize = 0;
            this.picButton1.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.picButton1.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.picButton1.HoverImage = null;
            this.picButton1.Name = StringTable.DecodeString(100928);
            this.picButton1.NormalImage = null;
            this.picButton1.PressImage = null;
            this.picButton1.UseVisualStyleBackColor = false;
            //
            // btnCancel
            //
            resources.ApplyResources(this.btnCancel, StringTable.DecodeString(80503));
            this.btnCancel.BackColor = Color.Transparent;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btnCancel.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.btnCancel.HoverImage = null;
            this.btnCancel.Name = StringTable.DecodeString(80503);
            this.btnCancel.NormalImage = null;
            this.btnCancel.PressImage = null;
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            //
            // picButton2
            //
            resources.ApplyResources(this.picButton2, StringTable.DecodeString(100949));
            this.picButton2.BackColor = Color.Transparent;
            this.picButton2.FlatAppearance.BorderSize = 0;
            this.picButton2.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.picButton2.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.picButton2.HoverImage = null;
            this.picButton2.Name = StringTable.DecodeString(100949);
            this.picButton2.NormalImage = null;
            this.picButton2.PressImage = null;
            this.picButton2.UseVisualStyleBackColor = false;
            //
            // UpgradeDotNetDialog
            //
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ButtonHighlight;
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.picButton1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.picButton2);
            this.Controls.Add(this.btnDownload);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = StringTable.DecodeString(100970);
            this.ResumeLayout(false);
        }
    }
}
