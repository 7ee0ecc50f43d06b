/*
 * A popup notifier built on TaskbarNotifier centres its title, description and "never remind" link
 * horizontally under the background image once the designer layout is built. ShowNotifier passes
 * the working area and current size to InitParam before the base class shows it. The bind button,
 * close icon and never-remind link each close the popup; the never-remind link first saves a true
 * value through PropertyDAO.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolsaTec.GUI.UI;
using SolsaTec.DAO;
using App.Resources;

namespace SolsaTec.GUI
{
    public partial class WeChatBindNotifier : TaskbarNotifier
    {
        public WeChatBindNotifier()
        {
            this.InitializeComponent();

            this.label_title.Location = new Point(
                (this.Size.Width - this.label_title.Width) / 2,
                this.pictureBox_background.Bottom + 8
            );

            this.label_desc.Top = this.label_title.Bottom + 8;
            // MeasureString wraps the text at the label's current width, so the measured width
            // never exceeds it; for a 300-pixel form and 200-pixel text, Left becomes 50 and the
            // label shrinks to 200.
            var textSizeEx = Graphics.FromHwnd(this.label_desc.Handle).MeasureString(
                this.label_desc.Text,
                this.label_desc.Font,
                this.label_desc.Width
            );
            this.label_desc.Left = (int)((this.Size.Width - textSizeEx.Width) / 2);
            this.label_desc.Width = (int)textSizeEx.Width;

            this.label_never_remind.Location = new Point(
                (this.Size.Width - this.label_never_remind.Width) / 2,
                this.button_bind.Bottom + 16
            );
        } 

        public override void ShowNotifier(Rectangle workingArea) 
        {
            this.InitParam(workingArea, this.Width, this.Height);

            base.ShowNotifier(300, int.MaxValue, 2000);
        }

        private void LinkLabel_MouseEnter(object sender, EventArgs e) 
        {
            var ctrl = sender as Control;
            if (ctrl != null) {
                // Hover uses the same RGB as the description text; MouseLeave restores the
                // designer's 142,142,142 gray.
                ctrl.ForeColor = Color.FromArgb(0x575757);
            }
        }

        private void LinkLabel_MouseLeave(object sender, EventArgs e) 
        {
            var ctrl = sender as Control;
            if (ctrl != null) {
                ctrl.ForeColor = Color.FromArgb(0x8E8E8E);
            }
        }

        private void pictureBox_close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void button_bind_Click(object sender, EventArgs e)
        {
            WebLinks.IsBaseLinkSigned();

            this.Close();
        }

        private void label_never_remind_Click(object sender, EventArgs e)
        {
            PropertyDAO.Save(
                RenleniaDb.Instance,
                StringTable.DecodeString(41862),
                StringTable.DecodeString(98920),
                true
            );

            this.Close();
        }
    }
}
