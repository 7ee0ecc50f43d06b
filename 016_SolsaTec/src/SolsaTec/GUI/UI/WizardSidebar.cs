/*
 * A fixed-size wizard sidebar whose only content is a customizable background image, stretched to
 * fill the control.
 */
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI.UI
{
    public class WizardSidebar : UserControl
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public WizardSidebar()
        {
            this.InitializeComponent();
            // The image is looked up through CustomizationManager by a decoded string key. The
            // Stretch layout set in InitializeComponent scales it to the control's 205 by 379
            // size.
            this.BackgroundImage = CustomizationManager.Instance.GetImage(StringTable.DecodeString(40147));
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
            // WizardSidebar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.Name = "WizardSidebar";
            this.Size = new System.Drawing.Size(205, 379);
            this.ResumeLayout(false);
        }

        #endregion

    }
}
