/*
 * Opens a modal file history dialog for an item dropped on this drag-and-drop wizard, but only
 * when the item is not an existing directory. The wizard hides while the dialog is open and closes
 * once the dialog returns.
 */
#region Using Directives

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using App.Resources;
using SolsaTec.Common;
using SyvoNor;
using SolsaTec.GUI.DragDropWizard;
using SolsaTec.ContextMenuHandle.FileHistory;
using Pri.LongPath;

#endregion Using Directives
namespace SolsaTec.GUI.DragDropWizard
{
    public class ViewFileHistoryWizard : DragDropWizard
    {
        public ViewFileHistoryWizard()
        {
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewFileHistoryWizard));
            ((System.ComponentModel.ISupportInitialize)(this.pic_Tips)).BeginInit();
            this.SuspendLayout();
            resources.ApplyResources(this.label1, "label1");
            resources.ApplyResources(this.pic_Tips, "pic_Tips");
            this.pic_Tips.Image = LocalizedResources.view_file_history;
            resources.ApplyResources(this.label2, "label2");
            resources.ApplyResources(this.pan_DragDrop, "pan_DragDrop");
            resources.ApplyResources(this, "$this");
            this.Name = "ViewFileHistoryWizard";
            ((System.ComponentModel.ISupportInitialize)(this.pic_Tips)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void SelectComplete(RenleniaPath nsPath)
        {
            // When a directory is dropped, nothing happens and the wizard stays open for another
            // drop.
            if (!Directory.Exists(nsPath.ToAbsolutePath()))
            {
                this.Hide();
                var dr = new FileHistoryForm(nsPath).ShowDialog();
                this.Close();
            }
        }
    }
}
