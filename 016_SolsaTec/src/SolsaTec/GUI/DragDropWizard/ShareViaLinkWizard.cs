/*
 * Wizard form that takes a dropped path and opens a modal link-sharing window for it, after
 * loading localized layout and a customized icon.
 */
using System.ComponentModel;
using System.Drawing;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.ContextMenuHandle;
using SolsaTec.ContextMenuHandle.ResourceShare;

namespace SolsaTec.GUI.DragDropWizard
{
    public class ShareViaLinkWizard : DragDropWizard
    {
        public ShareViaLinkWizard()
        {
            this.InitializeComponent();
            this.Icon = CustomizationManager.Instance
                .GetIcon(StringTable.DecodeString(28069));
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShareViaLinkWizard));
            ((System.ComponentModel.ISupportInitialize)(this.pic_Tips)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            // 
            // pic_Tips
            // 
            resources.ApplyResources(this.pic_Tips, "pic_Tips");
            this.pic_Tips.Image = LocalizedResources.get_share_link;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            // 
            // pan_DragDrop
            // 
            resources.ApplyResources(this.pan_DragDrop, "pan_DragDrop");
            // 
            // ShareViaLinkWizard
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "ShareViaLinkWizard";
            ((System.ComponentModel.ISupportInitialize)(this.pic_Tips)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        protected override void SelectComplete(RenleniaPath nsPath)
        {
            // Hidden rather than closed so it stays hidden while the modal dialog for the path
            // runs, then closed once that dialog returns.
            this.Hide();
            new PubByLinkWindow(nsPath).ShowDialog();
            this.Close();
        }
    }
}
