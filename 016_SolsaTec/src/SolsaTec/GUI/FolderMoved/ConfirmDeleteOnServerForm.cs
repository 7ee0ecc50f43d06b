/*
 * Asks the user to confirm deleting a sandbox on the server, then runs the delete on a
 * BackgroundWorker so the UI stays responsive. RemoveClicked starts the worker and locks the OK
 * button. DeleteOnServerAction calls AccountApi and hands back its bool. DeleteOnServerCompleted
 * turns the outcome into a DialogResult or a message. Success closes the form with Yes, and an
 * in-app denial closes it with Cancel.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SolsaTec.Connection;
using log4net;
using SolsaTec.Common;
using App.Resources;

namespace SolsaTec.GUI.FolderMoved {
    public partial class ConfirmDeleteOnServerForm : Form {
        private readonly ILog logger = LogManager.GetLogger(typeof(ConfirmDeleteOnServerForm));

        /// <summary>
        /// Set only by the public constructor; its Identifier is what the server request deletes.
        /// </summary>
        private NSSandbox deleted;

        private ConfirmDeleteOnServerForm() {
            InitializeComponent();
            Icon = CustomizationManager.Instance.GetIcon("star");
        }

        public ConfirmDeleteOnServerForm(NSSandbox sandbox)
            : this() {
            this.deleted = sandbox;
        }

        private void CancelClicked(object sender, EventArgs e) {
            // No tells the caller nothing was deleted; DeleteSyncFolderForm only acts on Yes.
            DialogResult = DialogResult.No;
            Close();
        }

        private void RemoveClicked(object sender, EventArgs e) {
            // The worker is created on the UI thread, so RunWorkerCompleted is raised back on it
            // and may touch controls directly.
            var deleteOnServerWorker = new BackgroundWorker();
            deleteOnServerWorker.DoWork += this.DeleteOnServerAction;
            deleteOnServerWorker.RunWorkerCompleted += this.DeleteOnServerCompleted;
            deleteOnServerWorker.RunWorkerAsync();
            this.mOk.Text = LocalizedResources.DELETING;
            // Disabling OK stops a second click from starting a parallel delete request.
            this.mOk.Enabled = false;
        }

        private void DeleteOnServerAction(object sender,
                DoWorkEventArgs e) {
            // Runs off the UI thread; any exception thrown here arrives in the completion handler
            // as e.Error.
            e.Result = AccountApi.DeleteOnServer(deleted.Identifier);
        }

        private void DeleteOnServerCompleted(object sender,
                RunWorkerCompletedEventArgs e) {
            // The form may be closed before the worker finishes, so its controls must not be
            // touched then.
            if (IsDisposed) return;
            if (e.Error != null) {
                if (logger.IsDebugEnabled) {
                    logger.Debug("FailedToDeleteFolderOnServer", e.Error);
                }
                // Only this error code closes the dialog, with Cancel; other errors show a
                // connection message and leave it open.
                if (e.Error is RequestException
                    && (e.Error as RequestException).ErrorCode.Equals("OPERATION_DENIED_IN_APP")) {
                    DialogResult dr = MessageBox.Show(LocalizedResources.CAN_NOT_DELETE_DEFAULT_SYNC_FOLDER, LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DialogResult = DialogResult.Cancel;
                    Close();
                    return;
                }
                logger.Warn(e.Error);
                DialogResult dr2 = MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            var success = (bool)e.Result;
            if (success) {
                this.DialogResult = DialogResult.Yes;
                this.Close();
                return;
            }
            // A false result restores the button so the user can retry.
            this.mOk.Text = LocalizedResources.DELETE;
            this.mOk.Enabled = true;
        }

        private void OnCheckBoxCheckedChanged(object sender, EventArgs e) {
            // The ticked checkbox is what enables the delete button.
            mOk.Enabled = mCheckBox.Checked;
        }
    }
}
