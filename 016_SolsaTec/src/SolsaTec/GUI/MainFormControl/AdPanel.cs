/*
 * A 480 by 100 UserControl that lets mouse hit testing fall through its body. WndProc lets the
 * base class classify WM_NCHITTEST and rewrites any client-area answer to transparent, so Windows
 * passes the hit to the window beneath. SetMainForm only stores the owning form reference.
 */
using System.Windows.Forms;
using SyvoNor.Utils;

namespace SolsaTec.GUI.MainFormControl
{
    public class AdPanel : UserControl
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private MainForm _mainForm;

        public AdPanel()
        {
            this.InitializeComponent();
        }

        public void SetMainForm(MainForm form)
        {
            this._mainForm = form;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WinAPIUtils.MessageParam.WM_NCHITTEST)
            {
                base.WndProc(ref m);
                // Only an HTCLIENT result is rewritten. Other codes from the base pass through
                // unchanged, and every other message goes straight to the base handler.
                if (m.Result == WinAPIUtils.MessageParam.HTCLIENT)
                {
                    m.Result = WinAPIUtils.MessageParam.HTTRANSPARENT;
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }



        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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

            this.SuspendLayout();
            // 
            // AdPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Name = "AdPanel";
            this.Size = new System.Drawing.Size(480, 100);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
