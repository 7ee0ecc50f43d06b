/*
 * Offers two choices for a sync folder. OK opens ConfirmDeleteOnServerForm, and mDelete closes at
 * once. Both paths end with DialogResult Yes.
 */
using System.Windows.Forms;
using SolsaTec.Common;
using log4net;
using System;
using App.Resources;

namespace SolsaTec.GUI.FolderMoved {
    public partial class DeleteSyncFolderForm : Form {
        private readonly NSSandbox sandbox;
        private static readonly ILog logger = LogManager.GetLogger(typeof(DeleteSyncFolderForm));
        private DeleteSyncFolderForm() {
            InitializeComponent();
            Icon = CustomizationManager.Instance.GetIcon("star");
            // Cancel gets focus first, so pressing Enter does not start a deletion.
            mCancel.Select();
        }

        public DeleteSyncFolderForm(NSSandbox sandbox, String name)
            : this() {
            this.sandbox = sandbox;
            // The mDesc resource text is a format string whose {0} receives the folder name.
            this.mDesc.Text = String.Format(this.mDesc.Text, name);
        }

        private void DeleteClicked(object sender, EventArgs e) {
            // Only a Yes from the server confirmation closes this form; No or Cancel leaves it
            // open.
            if (new ConfirmDeleteOnServerForm(sandbox).ShowDialog() == DialogResult.Yes) {
                DialogResult = DialogResult.Yes;
                Close();
            }
        }

        private void CancelClicked(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void RemoveFolderClicked(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Yes;
            this.Close();
        }
    }
}
