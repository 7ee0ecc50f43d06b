/*
 * A header strip for the main form, holding a logo plus settings, minimize and close buttons. The
 * minimize and close buttons act on the MainForm passed to SetMainForm, so that call must come
 * before either is clicked. WndProc turns client-area hit tests outside the logo's bounds into
 * transparent answers, so the window beneath handles those mouse hits. Clicking the logo opens a
 * signed default page, and hovering over it shows a hand cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.GUI.UI;
using SyvoNor.Utils;
namespace SolsaTec.GUI.MainFormControl
{
    public class HeaderPanel : UserControl
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private MainForm _mainForm;

        private PicButton _configurationButton;

        private System.Windows.Forms.PictureBox _logoPictureBox;
        private System.Windows.Forms.Panel _panel;
        private PicButton _closeButton;
        private PicButton _minButton;

        public HeaderPanel()
        {
            this.InitializeComponent();
            // The logo image comes from CustomizationManager under a key produced by
            // StringTable.DecodeString. It is set after InitializeComponent, so it replaces any
            // image the designer resources applied.
            this._logoPictureBox.Image = CustomizationManager.Instance.GetImage(StringTable.DecodeString(21760));
        }

        public void SetMainForm(MainForm form)
        {
            this._mainForm = form;
        }

        private void _closeButton_Clicked(object sender, EventArgs e) {
            // _mainForm is null until SetMainForm is called, so a click before then throws.
            this._mainForm.Close();
        }

        private void _minButton_Clicked(object sender, EventArgs e)
        {
           this._mainForm.WindowState = FormWindowState.Minimized;
        }

        private void _configurationButton_Click(object sender, EventArgs e)
        {
            RenleniaGUI.Instance.AsyncShowConfigurationForm();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WinAPIUtils.MessageParam.WM_NCHITTEST)
            {
                base.WndProc(ref m);
                //算在这个位置，如果他是一个客户端的位置的话.

                if (m.Result == WinAPIUtils.MessageParam.HTCLIENT)
                {
                    // NeedTransparent is true only inside the logo's bounds. That area stays a
                    // client hit, while the rest of the header reports transparent.
                    if (this.NeedTransparent(m.LParam) == false)
                    {
                        //不需要透明 就汇报他是一个透明的了
                        m.Result = WinAPIUtils.MessageParam.HTTRANSPARENT;
                    }
                }
            }

            else
            {
                base.WndProc(ref m);
            }
        }

        private void _logoPictureBox_MouseClick(object sender, MouseEventArgs e)
        {
            bool opened = WebLinks.OpenSignedUrl(WebLinks.GetDefaultPageUrl());
        }

        private bool NeedTransparent(IntPtr lParam)
        {
            // The hit-test lParam holds screen coordinates. They are converted to this control's
            // client space because the logo's Bounds are relative to this control, its parent.
            Point point = this.PointToClient(WinAPIUtils.ConvertLParamToScreenPos(lParam));
            return this._logoPictureBox.Bounds.Contains(point);
        }

        private void _logoPictureBox_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void _logoPictureBox_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }




        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeaderPanel));
            this._panel = new System.Windows.Forms.Panel();
            this._configurationButton = new SolsaTec.GUI.UI.PicButton();
            this._minButton = new SolsaTec.GUI.UI.PicButton();
            this._closeButton = new SolsaTec.GUI.UI.PicButton();
            this._logoPictureBox = new System.Windows.Forms.PictureBox();
            this._panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._logoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // Panel
            // 
            resources.ApplyResources(this._panel, "_panel");
            this._panel.Controls.Add(this._configurationButton);
            this._panel.Controls.Add(this._minButton);
            this._panel.Controls.Add(this._closeButton);
            this._panel.Name = "_panel";
            // 
            // SettingButton
            // 
            resources.ApplyResources(this._configurationButton, "_configurationButton");
            this._configurationButton.BackColor = System.Drawing.Color.Transparent;
            this._configurationButton.BackgroundImage = LocalizedResources.mainForm_settings;
            this._configurationButton.FlatAppearance.BorderSize = 0;
            this._configurationButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this._configurationButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this._configurationButton.HoverImage = LocalizedResources.mainForm_settings_hover;
            this._configurationButton.Name = "_configurationButton";
            this._configurationButton.NormalImage = LocalizedResources.mainForm_settings;
            this._configurationButton.PressImage = null;
            this._configurationButton.UseVisualStyleBackColor = true;
            this._configurationButton.Click += new System.EventHandler(this._configurationButton_Click);
            // 
            // MinButton
            // 
            resources.ApplyResources(this._minButton, "_minButton");
            this._minButton.BackColor = System.Drawing.Color.Transparent;
            this._minButton.BackgroundImage = LocalizedResources.mainForm_minimize;
            this._minButton.FlatAppearance.BorderSize = 0;
            this._minButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this._minButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this._minButton.HoverImage = LocalizedResources.mainForm_minimize_hover;
            this._minButton.Name = "_minButton";
            this._minButton.NormalImage = LocalizedResources.mainForm_minimize;
            this._minButton.PressImage = null;
            this._minButton.UseVisualStyleBackColor = true;
            this._minButton.Click += new System.EventHandler(this._minButton_Clicked);
            // 
            // CloseButton
            // 
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.BackColor = System.Drawing.Color.Transparent;
            this._closeButton.BackgroundImage = LocalizedResources.mainForm_close;
            this._closeButton.FlatAppearance.BorderSize = 0;
            this._closeButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this._closeButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this._closeButton.HoverImage = LocalizedResources.mainForm_close_hover;
            this._closeButton.Name = "_closeButton";
            this._closeButton.NormalImage = LocalizedResources.mainForm_close;
            this._closeButton.PressImage = null;
            this._closeButton.UseVisualStyleBackColor = true;
            this._closeButton.Click += new System.EventHandler(this._closeButton_Clicked);
            // 
            // LogoPictureBox
            // 
            resources.ApplyResources(this._logoPictureBox, "_logoPictureBox");
            this._logoPictureBox.Name = "_logoPictureBox";
            this._logoPictureBox.TabStop = false;
            this._logoPictureBox.MouseLeave += new System.EventHandler(this._logoPictureBox_MouseLeave);
            this._logoPictureBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this._logoPictureBox_MouseClick);
            this._logoPictureBox.MouseEnter += new System.EventHandler(this._logoPictureBox_MouseEnter);
            // 
            // HeaderPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this._logoPictureBox);
            this.Controls.Add(this._panel);
            this.DoubleBuffered = true;
            resources.ApplyResources(this, "$this");
            this.Name = "HeaderPanel";
            this._panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._logoPictureBox)).EndInit();
            this.ResumeLayout(false);
        }
        

        #endregion
    }
}
