/*
 * Modal dialog that asks for the account password before installing or uninstalling the filter
 * driver, choosing which by the flag given to the constructor. One BackgroundWorker runs in two
 * stages: first with the password to verify it against the API endpoint, then, once the password
 * is accepted, with no argument to apply the driver change. The shared _task field tells both the
 * DoWork and RunWorkerCompleted handlers which stage is running, so it must be set before each
 * RunWorkerAsync call. When the driver stage succeeds the dialog closes with DialogResult.OK, and
 * failures show a red message.
 */
using App.Resources;
using log4net;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaTec.GUI
{
    public class ConfirmFilterDriverOpDialog : Form
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ConfigurationForm));

        /// <summary>
        /// True selects install and false uninstall. It is fixed at construction and read by both
        /// the layout code and the worker.
        /// </summary>
        private readonly bool _isEnableAction;
        private readonly BackgroundWorker _worker;

        /// <summary>
        /// Authenticate is the enum's default value, so the first worker run always verifies the
        /// password.
        /// </summary>
        private enum OperationStage
        {
            Authenticate,
            ApplyDriver,
        }

        private OperationStage _task;
        /// <summary>
        /// Kept after the first run so the completion handler can store its hash or check it
        /// against the local hash when the server is unreachable.
        /// </summary>
        private string _confirmedPassword;

        private IContainer components;
        private TextBox passwordTextBox;
        private Button confirmButton;
        private Button cancelButton;
        private Panel alertPanel;
        private ExLabel alertContentLabel;
        private Label alertTitleLabel;
        private Label notificationLabel;
        private Label bottomLabel;

        public ConfirmFilterDriverOpDialog(bool isEnableAction)
        {
            InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            _isEnableAction = isEnableAction;
            if (isEnableAction)
            {
                this.bottomLabel.Hide();
            }
            else
            {
                this.alertPanel.Hide();
                // The alert panel is hidden, so the form shrinks by the gap between the two
                // bottoms. For example, with alertPanel.Bottom 200 and bottomLabel.Bottom 120, the
                // height drops by 80.
                this.Height -= this.alertPanel.Bottom - this.bottomLabel.Bottom;
            }
            _worker = new BackgroundWorker();
            // Both stages share these two handlers, which branch on _task.
            _worker.DoWork += CheckPasswordOrInstallDriver;
            _worker.RunWorkerCompleted += CheckPasswordOrInstallDriverCompleted;
        }

        private void CheckPasswordOrInstallDriverCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker can finish after the dialog was closed, and touching disposed controls
            // would throw, so the result is dropped.
            if (IsDisposed)
            {
                return;
            }
            if (e.Error != null)
            {
                if (e.Error is SolsaTec.Connection.RequestException)
                {
                    Connection.RequestException re = (SolsaTec.Connection.RequestException)e.Error;
                    // Status 500 or above counts as a server failure, so 503 reports a connection
                    // problem while 401 is treated as a wrong password.
                    if (re.ReturnCode >= System.Net.HttpStatusCode.InternalServerError)
                    {
                        SetNotificationText(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, true);
                    }
                    else
                    {
                        SetNotificationText(LocalizedResources.WRONG_PASSWORD, true);
                        this.passwordTextBox.Clear();
                        this.passwordTextBox.Focus();
                    }
                }
                else if (e.Error is SolsaTec.Connection.RemoteException)
                {
                    // Server unreachable: the password is compared with the locally saved hash. A
                    // match continues with verified false, so that hash is not stored again.
                    if (PwdHashHelper.VerifyPasswordAgainstLocalDb(_confirmedPassword))
                    {
                        MarkPasswordPass(false);
                    }
                    else
                    {
                        SetNotificationText(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, true);
                    }
                }
                else
                {
                    LOG.Error("failed to check password", e.Error);
                    throw (e.Error);
                }
                // Input was disabled by OnConfirmButtonClicked, and is re-enabled here after the
                // error branches above.
                this.passwordTextBox.Enabled = true;
                this.confirmButton.Enabled = true;
            }
            else
            {
                // On the first completion _task is still Authenticate. MarkPasswordPass switches
                // it before starting the driver stage.
                if (_task == OperationStage.Authenticate)
                {
                    MarkPasswordPass(true);
                    return;
                }
                else
                {
                    OnInstallationCompleted();
                }
            }
        }

        /// <summary>
        /// verified is true only when the server accepted the password. Only then is its hash saved
        /// locally for later checks without the server.
        /// </summary>
        private void MarkPasswordPass(bool verified = true)
        {
            if (verified)
            {
                PwdHashHelper.StorePwdHashToLocalDbAsync(_confirmedPassword);
            }
            string msg = _isEnableAction
                ? LocalizedResources.INSTALLING_FILTER_DRIVER
                : LocalizedResources.UNINSTALLING_FILTER_DRIVER;
            this.SetNotificationText(msg, false);
            // _task must change before RunWorkerAsync, or the worker would verify the password
            // again instead of applying the driver.
            _task = OperationStage.ApplyDriver;
            _worker.RunWorkerAsync();
        }

        private void OnInstallationCompleted()
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void SetNotificationText(String text, bool alertRed)
        {
            this.notificationLabel.Text = text;
            this.notificationLabel.ForeColor = alertRed ? Color.Red : SystemColors.ControlText;
        }

        private void CheckPasswordOrInstallDriver(object sender, DoWorkEventArgs e)
        {
            if (_task == OperationStage.Authenticate)
            {
                // The argument is the password passed by OnConfirmButtonClicked. A rejected
                // credential surfaces as an exception in e.Error.
                string password = e.Argument.ToString();
                AccountApi.VerifyCredential(SyncSession.GetInstance().ApiEndpoint, password, null);
            }
            else
            {
                if (_isEnableAction)
                {
                    bool driverInstallOk = DriverUtils.InstallDriver();
                    bool driverServiceEnableOk = DriverUtils.EnableDriverService(null);
                    RenleniaGUI.Instance.StartDriverEventPipeServer();
                    bool updateCapsOk = global::SolsaTec.Driver.DriverNotifier.Instance.UpdatePathCaps();

                    // Only the install result decides the startup setting. The other steps run
                    // whatever it returns.
                    if (driverInstallOk)
                    {
                        SyncSession.GetInstance().LaunchAtStartup = true;
                    }
                }
                else
                {
                    bool driverUninstalled = DriverUtils.UninstallDriver();
                    DriverUtils.DisableDriverService();
                    // Launch-at-startup is cleared only when the uninstall reports success.
                    if (driverUninstalled)
                    {
                        SyncSession.GetInstance().LaunchAtStartup = false;
                    }
                }
            }
        }

        private void OnConfirmButtonClicked(object sender, EventArgs e)
        {
            _confirmedPassword = this.passwordTextBox.Text;
            // Empty input is rejected without starting the worker.
            if (string.IsNullOrEmpty(_confirmedPassword))
            {
                SetNotificationText(LocalizedResources.INVALID_INPUT_DATA, true);
                return;
            }
            SetNotificationText(LocalizedResources.AUTHENTICATING, false);
            this.passwordTextBox.Enabled = false;
            this.confirmButton.Enabled = false;
            // Runs the stage held in _task, with the password as the worker argument.
            _worker.RunWorkerAsync(_confirmedPassword);
        }

        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ConfirmFilterDriverOpDialog_Shown(object sender, EventArgs e)
        {
            this.passwordTextBox.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Positions and texts come from the form's resource file through ApplyResources.
        /// AcceptButton maps Enter to confirm and CancelButton maps Escape to cancel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfirmFilterDriverOpDialog));
            this.passwordTextBox = new TextBox();
            this.confirmButton = new Button();
            this.cancelButton = new Button();
            this.alertPanel = new Panel();
            this.alertContentLabel = new ExLabel();
            this.alertTitleLabel = new Label();
            this.bottomLabel = new Label();
            this.notificationLabel = new Label();
            this.alertPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            // 
            // confirmButton
            // 
            resources.ApplyResources(this.confirmButton, "confirmButton");
            this.confirmButton.Name = "confirmButton";
            this.confirmButton.UseVisualStyleBackColor = true;
            this.confirmButton.Click += new EventHandler(this.OnConfirmButtonClicked);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.OnCancelButtonClicked);
            // 
            // alertPanel
            // 
            this.alertPanel.Controls.Add(this.alertContentLabel);
            this.alertPanel.Controls.Add(this.alertTitleLabel);
            resources.ApplyResources(this.alertPanel, "alertPanel");
            this.alertPanel.Name = "alertPanel";
            // 
            // alertContentLabel
            // 
            resources.ApplyResources(this.alertContentLabel, "alertContentLabel");
            this.alertContentLabel.Name = "alertContentLabel";
            // 
            // alertTitleLabel
            // 
            resources.ApplyResources(this.alertTitleLabel, "alertTitleLabel");
            this.alertTitleLabel.Name = "alertTitleLabel";
            // 
            // bottomLabel
            // 
            resources.ApplyResources(this.bottomLabel, "bottomLabel");
            this.bottomLabel.Name = "bottomLabel";
            // 
            // notificationLabel
            // 
            resources.ApplyResources(this.notificationLabel, "notificationLabel");
            this.notificationLabel.Name = "notificationLabel";
            // 
            // ConfirmFilterDriverOpDialog
            // 
            this.AcceptButton = this.confirmButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.bottomLabel);
            this.Controls.Add(this.notificationLabel);
            this.Controls.Add(this.alertPanel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.confirmButton);
            this.Controls.Add(this.passwordTextBox);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Name = "ConfirmFilterDriverOpDialog";
            this.Shown += new EventHandler(this.ConfirmFilterDriverOpDialog_Shown);
            this.alertPanel.ResumeLayout(false);
            this.alertPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
