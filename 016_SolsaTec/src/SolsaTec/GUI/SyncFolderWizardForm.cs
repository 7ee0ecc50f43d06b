/*
 * Runs a multi-step wizard window that sets up a sync folder: picking a local folder, confirming
 * it after a disk scan, choosing who may access it, and then creating or updating the folder's
 * record through the account API. The constructor used fixes the mode and whether the
 * folder-picking step exists. The Shown handler then either shows the picker or calls NavigateTo,
 * which fills the description control and moves to the confirm or ACL step. Every step change goes
 * through MoveStepTo, which records the step that the Next and Cancel handlers switch on. The
 * final request runs on a BackgroundWorker started by RestoreLocalSync, and its completion handler
 * either reports an error or shows the success step.
 */
using System;
using System.Windows.Forms;
using SyvoNor.Utils;
using System.ComponentModel;
using SolsaTec.Common;
using Pri.LongPath;
using System.Drawing;
using System.Collections.Generic;
using log4net;
using SolsaTec.Shared;
using Renlenia.Common.Exceptions;
using SolsaTec.Extensions;
using SolsaTec.Connection;
using SolsaTec.GUI.UI;
using App.Resources;

namespace SolsaTec.GUI {
    /// <summary>
    /// Each designer-built child control stands for one wizard step, and MoveStepTo keeps only the
    /// current step's control visible.
    /// </summary>
    public class SyncFolderWizardForm : Form {
        /// <summary>
        /// After construction this holds CREATE_PRIVATE, CREATE_AND_INVITE or INVITE_ON_EXIST; the
        /// SELECT_ values are accepted only by the first constructor, which maps them to a CREATE_
        /// value.
        /// </summary>
        private readonly SyncFolderWizardMode mode;

        // Used in MODE_SELECT_INVITE or MODE_SELECT_PRIVATE
        private readonly bool selectFolderStep;

        /// <summary>
        /// Steps the wizard can show; Select2 exists only when selectFolderStep is true.
        /// </summary>
        private enum WizardStep {
            Select2, Confirm, Acl, Success, Error
        }

        /// <summary>
        /// Holds the step MoveStepTo last displayed, not the one after it; both button handlers
        /// dispatch on it.
        /// </summary>
        private WizardStep nextStep;
        /// <summary>
        /// Set only by the INVITE_ON_EXIST constructor; its id and magic identify the sandbox to
        /// update. In the other modes it stays null, which makes NavigateTo skip the root-path
        /// check.
        /// </summary>
        private SandboxInfo syncFolderInfo;

        /// <summary>
        /// SELECT_PRIVATE and SELECT_INVITE request a wizard with a folder picker; the other three
        /// values name the mode the wizard actually runs in.
        /// </summary>
        public enum SyncFolderWizardMode {
            SELECT_PRIVATE, SELECT_INVITE, CREATE_PRIVATE, CREATE_AND_INVITE,

            INVITE_ON_EXIST
        }

        /// <summary>
        /// Local folder being set up; stays null until the user picks a folder when the wizard
        /// starts with the picker.
        /// </summary>
        private string syncFolderPath;
        /// <summary>
        /// Created anew for each submission and kept so that RestoreLocalSync can refuse a second
        /// submit while one is still running.
        /// </summary>
        private BackgroundWorker worker;

        private IContainer components;
        private SyncFolderCreateConfirmControl syncFolderConfirmControl;
        private Button nextSetupBtn;
        private Button cancelBtn;
        private SyncFolderACLControl syncFolderACLControl;
        private EtchedLine etchedLine2;
        private SyncFolderDescControl syncFolderDescControl;
        private SyncFolderCreateSuccessControl syncFolderDoneControl;
        private Label lblBannerText;
        private Label lblBannerSubText;
        private Button rejectBtn;
        private EtchedLine etchedLine1;
        private SyncFolderCreateControl syncFolderCreateControl;
        private Panel pictureBox1;
        private ExLabel stateLabel;

        /// <summary>
        /// Every public constructor chains here first, so all child controls exist before the
        /// constructor body configures them.
        /// </summary>
        private SyncFolderWizardForm() {
            InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(LocalizedResources.APP_ICON_FILE_NAME);
        }

        /// <summary>
        /// Picker flow: the folder is not known yet, so only the create control's sharing mode and,
        /// for invites, the banner texts are set here.
        /// </summary>
        public SyncFolderWizardForm(SyncFolderWizardMode mode)
            : this() {
            Preconditions
                .CheckState(mode == SyncFolderWizardMode.SELECT_INVITE
                    || mode == SyncFolderWizardMode.SELECT_PRIVATE);
            selectFolderStep = true;

            if (mode == SyncFolderWizardMode.SELECT_INVITE) {
                this.mode = SyncFolderWizardMode.CREATE_AND_INVITE;

                syncFolderCreateControl.SetSyncMode(
                    SyncFolderCreateControl.Mode.Share);
                SetInvite();
            }
            else {
                this.mode = SyncFolderWizardMode.CREATE_PRIVATE;
                syncFolderCreateControl.SetSyncMode(
                    SyncFolderCreateControl.Mode.Private);
            }
        }

        /// <summary>
        /// Flow for a folder that is already known: no picker step, and the Shown handler goes
        /// straight to NavigateTo.
        /// </summary>
        public SyncFolderWizardForm(string syncFolderPath,
            SyncFolderWizardMode mode) : this() {
            Preconditions
                .CheckState(mode == SyncFolderWizardMode.CREATE_AND_INVITE
                    || mode == SyncFolderWizardMode.CREATE_PRIVATE);
            SetDefaultSyncFolderPath(syncFolderPath);
            this.mode = mode;
        }

        /// <summary>
        /// Flow for changing access to an existing sync folder; a null or empty path is stored as
        /// null so NavigateTo skips the root-path check.
        /// </summary>
        public SyncFolderWizardForm(SandboxInfo syncFolderInfo,
            string syncFolderPath, SyncFolderWizardMode mode) : this() {
            Preconditions.CheckState(mode == SyncFolderWizardMode.INVITE_ON_EXIST);
            this.syncFolderInfo = syncFolderInfo;
            this.mode = mode;
            if (string.IsNullOrEmpty(syncFolderPath)) {
                this.syncFolderPath = null;
            }
            else {
                this.syncFolderPath = syncFolderPath;
            }
        }

        private static ILog LOG =
            LogManager.GetLogger(typeof(SyncFolderWizardForm));

        /// <summary>
        /// Called once per invite flow: by the first constructor for SELECT_INVITE, or by
        /// NavigateTo when there is no picker step.
        /// </summary>
        private void SetInvite() {
            this.Text = LocalizedResources.INVITE_FRIEND_TO_SYNC;
            this.lblBannerText.Text = LocalizedResources.INVITE_FRIEND_TO_SYNC;
            this.lblBannerSubText.Text = LocalizedResources.INVITE_FRIEND_TO_SYNC_SUB_TITLE;
        }

        private void SetDefaultSyncFolderPath(
            string syncFolderPath) {
            this.syncFolderPath = syncFolderPath;
        }

        /// <summary>
        /// Runs once the window is first displayed. The designer starts the banner with the
        /// shared-folder image, so the private mode swaps it here. With a picker, the wizard waits
        /// for SelectCompleted before NavigateTo is called.
        /// </summary>
        private void SyncFolderWizardForm_Shown(object sender,
            EventArgs e) {
            if (this.mode == SyncFolderWizardMode.CREATE_PRIVATE) {
                this.pictureBox1.BackgroundImage = LocalizedResources.sync_folder_64px;
            }
            if (this.selectFolderStep) {
                if (this.mode == SyncFolderWizardMode.CREATE_PRIVATE) {
                    this.Text = LocalizedResources.CREATE_SYNC_FOLDER;
                }
                syncFolderCreateControl.SelectCompleted +=
                    new Action<string>(this.SelectFoldeCompletedHandler);
                MoveStepTo(WizardStep.Select2);
            }
            else {
                NavigateTo();
            }
        }

        /// <summary>
        /// Precondition: syncFolderPath is set (except in INVITE_ON_EXIST, where syncFolderInfo
        /// must be set). Fills the description control for the mode, resets the ACL control to
        /// default permissions, then shows the ACL step for an existing folder or the confirm step
        /// with a disk scan for a new one.
        /// </summary>
        private void NavigateTo() {
            switch (this.mode) {
                case SyncFolderWizardMode.INVITE_ON_EXIST:
                    if (!selectFolderStep) {
                        SetInvite();
                    }
                    // The existing folder's name and description are prefilled, so
                    // RestoreLocalSync sends them back unchanged unless the user edits them.
                    this.syncFolderDescControl.LoadForDefaultSandbox(
                        this.syncFolderInfo.IsDefaultSyncFolder);
                    this.syncFolderDescControl.SyncFolderName =
                        this.syncFolderInfo.Name;
                    this.syncFolderDescControl.SyncFolderDesc =
                        this.syncFolderInfo.Desc;
                    break;

                case SyncFolderWizardMode.CREATE_PRIVATE:
                    this.Text = LocalizedResources.CREATE_SYNC_FOLDER;
                    // Shortened with a limit of 30, the same bound RestoreLocalSync checks on the
                    // name before submitting.
                    this.syncFolderDescControl.SyncFolderName =
                        StringUtils.ShortenString(
                            Path.GetFileName(syncFolderPath), 30);
                    break;

                case SyncFolderWizardMode.CREATE_AND_INVITE:
                    if (!selectFolderStep) {
                        SetInvite();
                    }
                    // A path that already has a sandbox ends the wizard on the Error step, before
                    // any ACL setup or disk scan; the private mode does not run this check.
                    if (SandboxManager.HasSandboxForPath(this.syncFolderPath)) {
                        MoveStepTo(WizardStep.Error);
                        return;
                    }
                    this.syncFolderDescControl.LoadForDefaultSandbox(false);
                    this.syncFolderDescControl.SyncFolderName =
                        StringUtils.ShortenString(
                            Path.GetFileName(syncFolderPath), 30);
                    break;

                // SELECT_ modes cannot get here because the first constructor replaces them with
                // CREATE_ modes.
                default:
                    throw new FatalException(
                        "impossible code branch, wizard mode="
                        + this.mode);
            }
            // Both values are present only in INVITE_ON_EXIST with a non-empty path; the ACL
            // control learns whether the path is the sandbox's root.
            if (this.syncFolderInfo != null && this.syncFolderPath != null) {
                var synfoPath = RenleniaPath.FromAbsolutePath(
                    this.syncFolderInfo.Sandbox, this.syncFolderPath);
                syncFolderACLControl.IsRootPath = synfoPath.IsRoot;
            }
            syncFolderACLControl.LoadACL(SandboxACL.GetDefaultPerm());
            // An existing folder skips the scan. For a new folder, Next stays disabled until
            // ScanFinishedHandler decides whether to enable it.
            if (this.mode == SyncFolderWizardMode.INVITE_ON_EXIST) {
                MoveStepTo(WizardStep.Acl);
            }
            else {
                this.nextSetupBtn.Enabled = false;
                this.MoveStepTo(WizardStep.Confirm);
                syncFolderConfirmControl.SyncFolderPath =
                    this.syncFolderPath;
                // The handler is attached before ScanDisk starts, so the scan result is not
                // missed.
                syncFolderConfirmControl.ScanFinished +=
                    new SyncFolderCreateConfirmControl.ScanFinishHandle(
                        this.ScanFinishedHandler);
                syncFolderConfirmControl.ScanDisk();
            }
        }

        /// <summary>
        /// Raised by the create control when the user picks a folder. BeginInvoke runs the body on
        /// the UI thread after the current event finishes. A non-zero ValidateSyncPath result
        /// leaves the wizard on Select2; zero stores the path and continues with NavigateTo.
        /// </summary>
        private void SelectFoldeCompletedHandler(string syncFolder) {
            this.BeginInvoke(
                new EventHandler(
                    delegate(Object _sender, EventArgs _e) {
                        List<NSSandbox> sandboxes = SandboxRegistry.Instance.Sandboxes;
                        if (SandboxManager.ValidateSyncPath(syncFolder, sandboxes, true) != 0)
                        {
                            return;
                        }

                        this.SetDefaultSyncFolderPath(syncFolder);
                        this.NavigateTo();
                    }));
        }

        /// <summary>
        /// OK and both size results enable Next, so a large folder does not block setup.
        /// DUPLICATE_NAME replaces Cancel and Next with the reject button, leaving only the way to
        /// the folder manager. Any other result keeps Next disabled.
        /// </summary>
        private void ScanFinishedHandler(
            SyncFolderCreateConfirmControl.ScanAndCheckResult result) {
            switch (result) {
                case SyncFolderCreateConfirmControl.ScanAndCheckResult.OK:
                case SyncFolderCreateConfirmControl.ScanAndCheckResult.TOO_MANY_FILES:
                case SyncFolderCreateConfirmControl.ScanAndCheckResult.DIR_SIZE_TOO_BIG:
                    this.nextSetupBtn.Enabled = true;
                    this.nextSetupBtn.Select();
                    break;

                case SyncFolderCreateConfirmControl.ScanAndCheckResult.DUPLICATE_NAME:
                    this.cancelBtn.Visible = false;
                    this.nextSetupBtn.Visible = false;
                    this.rejectBtn.Visible = true;
                    this.rejectBtn.Focus();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Next moves forward from the current step. On Select2 the button is captioned Cancel and
        /// closes the wizard. From Confirm, a private folder is submitted at once while an invite
        /// continues to the ACL step. Success and Error simply close.
        /// </summary>
        private void nextSetupBtnClickHandler(
            object sender, EventArgs e) {
            switch (nextStep) {
                case WizardStep.Select2:
                    this.Close();
                    break;
                case WizardStep.Confirm:
                    if (this.mode == SyncFolderWizardMode.CREATE_PRIVATE) {
                        RestoreLocalSync();
                        return;
                    }
                    else if (this.mode == SyncFolderWizardMode.CREATE_AND_INVITE) {
                        MoveStepTo(WizardStep.Acl);
                        return;
                    }
                    else {
                        throw new FatalException(
                            "impossible code branch");
                    }
                case WizardStep.Acl:
                    // Check invite range
                    if (syncFolderACLControl.SandboxACL.IsPrivate) {
                        // A still-private ACL means nobody was invited, so the warning is shown
                        // and the wizard stays on the ACL step.
                        DialogResult result = MessageBox.Show(
                            LocalizedResources.YOU_HAVE_TO_INVITE_ATLEAST_ONE_FRIEND_OR_GROUP_TO_YOUR_SYNC_FOLDER,
                            LocalizedResources.CONFIG_ERROR, MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                    else {
                        // When FinishSetup returns false, nothing is submitted and the step stays
                        // as it is.
                        if (syncFolderACLControl.FinishSetup()) {
                            RestoreLocalSync();
                        }
                    }
                    break;
                case WizardStep.Success:
                    this.Close();
                    break;
                case WizardStep.Error:
                    this.Close();
                    break;

                default:
                    throw new FatalException("unknown wizard step "
                        + nextStep.ToString());
            }
        }

        /// <summary>
        /// Cancel acts as a Back button. MoveStepTo hides it on Select2, Success and Error, so
        /// reaching those cases throws. On the ACL step of INVITE_ON_EXIST it is hidden too, which
        /// keeps Confirm unreachable in that mode.
        /// </summary>
        private void cancelBtnClickHandler(object sender,
            EventArgs e) {
            switch (nextStep) {
                case WizardStep.Select2:
                    throw new FatalException("no previous step before selecting a folder");

                case WizardStep.Confirm:
                    if (this.selectFolderStep) {
                        MoveStepTo(WizardStep.Select2);
                    }
                    else {
                        this.Close();
                    }
                    break;

                case WizardStep.Acl:
                    MoveStepTo(WizardStep.Confirm);
                    break;

                case WizardStep.Success:
                    throw new FatalException("no previous step after the sync folder is set up");

                case WizardStep.Error:
                    throw new FatalException("no previous step on error");

                default:
                    throw new FatalException("unknown wizard step "
                        + nextStep.ToString());
            }
        }

        /// <summary>
        /// Shown only after the scan reports DUPLICATE_NAME; opens the sync folder manager form and
        /// closes the wizard.
        /// </summary>
        private void rejectBtnClickHandler(object sender, EventArgs e) {
            RenleniaGUI.Instance.SyncOpenSyncFolderMngForm(-1L);
            this.Close();
        }

        /// <summary>
        /// Records the step, hides the state label and all five step controls, then shows the
        /// control and sets the button captions and visibility for the new step. The window is kept
        /// on top only while the picker is shown.
        /// </summary>
        private void MoveStepTo(WizardStep nextStep) {
            this.nextStep = nextStep;
            UpdateGUIState(ProgressState.Hidden);
            this.syncFolderACLControl.Visible = false;
            this.syncFolderDescControl.Visible = false;
            this.syncFolderDoneControl.Visible = false;
            this.syncFolderCreateControl.Visible = false;
            this.syncFolderConfirmControl.Visible = false;

            this.TopMost = (nextStep == WizardStep.Select2);

            switch (nextStep) {
                case WizardStep.Select2:
                    // Select2 can only be shown when the wizard was built with a picker.
                    Preconditions.CheckState(this.selectFolderStep);
                    this.syncFolderCreateControl.Visible = true;
                    this.cancelBtn.Visible = false;
                    this.cancelBtn.Enabled = false;
                    this.nextSetupBtn.Visible = true;
                    this.nextSetupBtn.Enabled = true;
                    this.nextSetupBtn.Text = LocalizedResources.CANCEL;
                    break;

                case WizardStep.Confirm:
                    // INVITE_ON_EXIST has no scanned folder to confirm, so it never shows this
                    // step.
                    Preconditions.CheckState(this.mode != SyncFolderWizardMode.INVITE_ON_EXIST);
                    this.syncFolderConfirmControl.Visible = true;
                    this.nextSetupBtn.Text =
                        (mode == SyncFolderWizardMode.CREATE_PRIVATE) ?
                        LocalizedResources.OK :
                        LocalizedResources.NEXT_STEP;
                    // Back is offered only when there is a picker step to return to.
                    if (this.selectFolderStep) {
                        this.cancelBtn.Text = LocalizedResources.PREVIOUS_STEP;
                        this.cancelBtn.Show();
                    }
                    else {
                        this.cancelBtn.Hide();
                    }
                    this.cancelBtn.Enabled = true;
                    break;

                case WizardStep.Acl:
                    this.syncFolderACLControl.Visible = true;
                    this.cancelBtn.Text = LocalizedResources.PREVIOUS_STEP;
                    this.nextSetupBtn.Text = LocalizedResources.NEXT_STEP;
                    // In INVITE_ON_EXIST the ACL step is the first step, so there is nothing to go
                    // back to.
                    this.cancelBtn.Visible =
                        (mode != SyncFolderWizardMode.INVITE_ON_EXIST);
                    this.nextSetupBtn.Visible = true;
                    this.nextSetupBtn.Enabled = true;
                    break;

                // The done control is set up as private, or as email or link sharing depending on
                // the ACL control's choice. For link sharing, the completion handler has already
                // set ShareUrl.
                case WizardStep.Success:
                    this.syncFolderDoneControl.Visible = true;
                    switch (this.mode) {
                        case SyncFolderWizardMode.CREATE_PRIVATE:
                            syncFolderDoneControl.Init(
                                SyncFolderCreateSuccessControl.Mode
                                .Private);
                            break;

                        case SyncFolderWizardMode.CREATE_AND_INVITE:
                        case SyncFolderWizardMode.INVITE_ON_EXIST:
                            syncFolderDoneControl.Init(
                                this.syncFolderACLControl.IsEmailShare ?
                                SyncFolderCreateSuccessControl.Mode
                                .EmailShare :
                                SyncFolderCreateSuccessControl.Mode
                                .LinkShare);
                            break;
                    }
                    nextSetupBtn.Text = LocalizedResources.FINISH;
                    cancelBtn.Visible = false;
                    nextSetupBtn.Select();
                    break;

                // Reached only from NavigateTo when the chosen path already has a sandbox; the red
                // message stays and Finish closes the wizard.
                case WizardStep.Error:
                    this.stateLabel.Text = LocalizedResources.CONFIG_ERROR;
                    this.stateLabel.ForeColor = Color.Red;
                    this.stateLabel.Visible = true;
                    this.cancelBtn.Visible = false;
                    this.nextSetupBtn.Visible = true;
                    this.nextSetupBtn.Enabled = true;
                    this.nextSetupBtn.Text = LocalizedResources.FINISH;
                    this.nextSetupBtn.Select();
                    break;

                default:
                    throw new FatalException("unknown wizard step "
                        + nextStep.ToString());
            }

        }

        /// <summary>
        /// Submits the wizard's result. A running worker makes a second click a logged no-op. Name
        /// and description are read from the description control here and handed to the worker in
        /// SyncFolderArgs. Both buttons stay disabled until WorkerRunWorkerCompletedHandler
        /// re-enables them.
        /// </summary>
        private void RestoreLocalSync() {
            if (this.worker != null) {
                if (this.worker.IsBusy) {
                    LOG.Warn("already processing");
                    return;
                }
            }
            string syncFolderName = this.syncFolderDescControl
                .SyncFolderName;

            string syncFolderDesc = this.syncFolderDescControl
                .SyncFolderDesc;
            // Limits are 30 characters for the name and 300 for the description; a longer value
            // fails the state check and nothing is sent.
            Preconditions
                .CheckState(syncFolderName.Length <= 30,
                "name too long " + syncFolderName.Length);

            Preconditions
                .CheckState(syncFolderDesc.Length <= 300,
                "desc too long " + syncFolderDesc.Length);

            this.cancelBtn.Enabled = false;
            this.nextSetupBtn.Enabled = false;
            UpdateGUIState(ProgressState.Sending);
            this.worker =
                new BackgroundWorker();
            this.worker.DoWork
                += new DoWorkEventHandler(
                    this.WorkerDoWorkHandler);
            this.worker.RunWorkerCompleted
                += new RunWorkerCompletedEventHandler(
                    this.WorkerRunWorkerCompletedHandler);
            this.worker.RunWorkerAsync(
                new SyncFolderArgs(syncFolderName,
                    syncFolderDesc));
        }

        /// <summary>
        /// Runs off the UI thread. INVITE_ON_EXIST updates the existing sandbox, found by id and
        /// magic, with the new name, description and ACL, then loads it locally. The create modes
        /// add a new sandbox and bind it to the chosen local folder. Any exception thrown here
        /// arrives as e.Error in the completion handler and skips the main-form refresh.
        /// </summary>
        private void WorkerDoWorkHandler(object sender, DoWorkEventArgs e) {
            SyncFolderArgs args = (SyncFolderArgs)e.Argument;

            if (LOG.IsDebugEnabled) {
                LOG.Debug("RestoreLocalSync, name=" + args.Name);
            }
            if (this.mode == SyncFolderWizardMode.INVITE_ON_EXIST) {
                long sandboxID = syncFolderInfo.SandboxId;
                long sandboxMagic = syncFolderInfo.SandboxMagic;
                SandboxInfo syncfolderInfo =
                    AccountApi.UpdateSandbox(
                        new SandboxIdentifier(sandboxID, sandboxMagic),
                        args.Name,
                        args.Desc,
                        this.syncFolderACLControl.SandboxACL);
                SandboxInfoExtension.LoadLocalSandbox(syncfolderInfo);
                e.Result = syncfolderInfo;
            }
            else {
                SandboxInfo sandboxInfo = AccountApi
                    .AddSandbox(
                        args.Name, args.Desc,
                        this.syncFolderACLControl.SandboxACL);
                SandboxManager.BindSandboxLocation(sandboxInfo,
                    this.syncFolderPath);
                e.Result = sandboxInfo;
            }
            RenleniaGUI.Instance.AsyncNotifyMainFormUpdateSandbox();
        }

        /// <summary>
        /// Runs on the thread that started the worker. If the form was closed while the request was
        /// in flight, the handler does nothing. Known request errors become a state-label message
        /// or a message box and leave the wizard on its current step; other errors are logged and
        /// rethrown.
        /// </summary>
        private void WorkerRunWorkerCompletedHandler(object sender,
            RunWorkerCompletedEventArgs e) {
            if (this.IsDisposed) {
                return;
            }

            if (e.Error != null) {
                if (e.Error is RequestException) {
                    RequestException exception = (RequestException) e.Error;
                    if (exception.IsInternalServerError) {
                        UpdateGUIState(ProgressState.ConnectFailed);
                    }
                    else if (exception.IsUnauthorized) {
                        UpdateGUIState(ProgressState.InvalidUser);
                    }
                    else if (exception.ErrorCode
                        .Equals(RequestException.ERROR_CODE_TOO_MANY_SANDBOXES)) {
                        UpdateGUIState(ProgressState.TooManyFolders);
                    }
                    else if (exception.ErrorCode
                        .Equals(RequestException.ERROR_CODE_TOO_MANY_COLLABORATORS)) {
                        // A null, "0" or "1" payload shows the limit message; any other payload
                        // throws.
                        if (exception.Payload == null || exception.Payload.Equals("0")) {
                            MessageBox.Show(
                                LocalizedResources.EXCEED_COLLABORATORS_LIMITS,
                                LocalizedResources.CONFIG_ERROR,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                        }
                        else if (exception.Payload.Equals("1")) {
                            MessageBox.Show(
                                LocalizedResources.EXCEED_COLLABORATORS_LIMITS,
                                LocalizedResources.CONFIG_ERROR,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                        }
                        else {
                            throw new ArgumentOutOfRangeException(
                                "unknown payload " + exception.Payload);
                        }
                    }
                    else if (exception.ErrorCode
                        .Equals(RequestException.ERROR_CODE_GROUP_SHARING_DENIED)) {
                        // The payload is inserted into the localized message as its format
                        // argument.
                        MessageBox.Show(
                            string.Format(
                                LocalizedResources.GROUP_SHARING_DENIED,
                                exception.Payload),
                            LocalizedResources.CONFIG_ERROR,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                    else if (exception.ErrorCode
                        .Equals(RequestErrorCode.ADMIN_DISABLE_CUSTOM_TO_NON_TEAM_MEMBER)) {
                        MessageBox.Show(
                            LocalizedResources.ADMIN_DISABLE_SHAREING_TO_NON_TEAM_NUMBERS);
                    }
                    else {
                        LOG.Error(LocalizedResources.UNEXPECTED_EXCEPTION, e.Error);
                        throw e.Error;
                    }
                }
                else if (e.Error is RemoteException) {
                    UpdateGUIState(ProgressState.ConnectFailed);
                }
                else {
                    LOG.Error(LocalizedResources.UNEXPECTED_EXCEPTION, e.Error);
                    throw e.Error;
                }
            }
            else {
                // as yields null if the result is not a SandboxInfo.
                SandboxInfo sandboxInfo = e.Result as SandboxInfo;
                // A share URL is set only for a shared folder that does not use email sharing, and
                // it is set before MoveStepTo(Success) calls Init on the done control.
                if (this.mode != SyncFolderWizardMode.CREATE_PRIVATE) {
                    if (!this.syncFolderACLControl.IsEmailShare) {
                        syncFolderDoneControl.ShareUrl
                            = SandboxInfoExtension.GetWebAccessUrl(sandboxInfo);
                    }
                }
                MoveStepTo(WizardStep.Success);
            }
            // Re-enabled after handled errors as well, so the user can correct the input and
            // submit again.
            this.cancelBtn.Enabled = true;
            this.nextSetupBtn.Enabled = true;
        }

        /// <summary>
        /// Each state except Hidden sets the label's text and colour and makes the label visible;
        /// Hidden only hides it.
        /// </summary>
        private void UpdateGUIState(ProgressState guiState) {
            switch (guiState) {
                case ProgressState.Sending:
                    this.stateLabel.Text = LocalizedResources.SENDING_REQUEST;
                    this.stateLabel.ForeColor = Color.Black;
                    break;

                case ProgressState.ConnectFailed:
                    this.stateLabel.Text = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                    this.stateLabel.ForeColor = Color.Red;
                    break;

                case ProgressState.InvalidUser:
                    this.stateLabel.Text = LocalizedResources.INVALID_USER_ACCOUNT;
                    this.stateLabel.ForeColor = Color.Red;
                    break;

                case ProgressState.TooManyFolders:
                    this.stateLabel.Text = LocalizedResources.TOO_MANY_SYNC_FOLDERS;
                    this.stateLabel.ForeColor = Color.Red;
                    break;

                case ProgressState.Hidden:
                    this.stateLabel.Visible = false;
                    break;

                default:
                    throw new FatalException("unknown gui state " + guiState);
            }
            if (guiState != ProgressState.Hidden) {
                this.stateLabel.Visible = true;
            }
        }

        /// <summary>
        /// Designer components are disposed only on an explicit dispose, then the base form
        /// releases the rest.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, applies sizes, positions and texts from the form's resource file,
        /// and attaches the button and Shown handlers. All step controls are added here; MoveStepTo
        /// later decides which of them is visible.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SyncFolderWizardForm));
            this.nextSetupBtn = new Button();
            this.cancelBtn = new Button();
            this.lblBannerSubText = new Label();
            this.lblBannerText = new Label();
            this.rejectBtn = new Button();
            this.pictureBox1 = new Panel();
            this.syncFolderConfirmControl = new SyncFolderCreateConfirmControl();
            this.syncFolderDescControl = new SyncFolderDescControl();
            this.syncFolderCreateControl = new SyncFolderCreateControl();
            this.etchedLine1 = new EtchedLine();
            this.etchedLine2 = new EtchedLine();
            this.syncFolderDoneControl = new SyncFolderCreateSuccessControl();
            this.syncFolderACLControl = new SyncFolderACLControl();
            this.stateLabel = new ExLabel();
            this.SuspendLayout();
            // 
            // nextSetupBtn
            // 
            resources.ApplyResources(this.nextSetupBtn, "nextSetupBtn");
            this.nextSetupBtn.Name = "nextSetupBtn";
            this.nextSetupBtn.UseVisualStyleBackColor = true;
            this.nextSetupBtn.Click += new EventHandler(this.nextSetupBtnClickHandler);
            // 
            // cancelBtn
            // 
            resources.ApplyResources(this.cancelBtn, "cancelBtn");
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new EventHandler(this.cancelBtnClickHandler);
            // 
            // lblBannerSubText
            // 
            resources.ApplyResources(this.lblBannerSubText, "lblBannerSubText");
            this.lblBannerSubText.Name = "lblBannerSubText";
            // 
            // lblBannerText
            // 
            resources.ApplyResources(this.lblBannerText, "lblBannerText");
            this.lblBannerText.Name = "lblBannerText";
            // 
            // rejectBtn
            // 
            resources.ApplyResources(this.rejectBtn, "rejectBtn");
            this.rejectBtn.Name = "rejectBtn";
            this.rejectBtn.UseVisualStyleBackColor = true;
            this.rejectBtn.Click += new EventHandler(this.rejectBtnClickHandler);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = LocalizedResources.shared_sync_folder_64px;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            // 
            // syncFolderConfirmControl
            // 
            this.syncFolderConfirmControl.BackColor = Color.White;
            resources.ApplyResources(this.syncFolderConfirmControl, "syncFolderConfirmControl");
            this.syncFolderConfirmControl.Name = "syncFolderConfirmControl";
            // 
            // syncFolderDescControl
            // 
            this.syncFolderDescControl.BackColor = Color.White;
            resources.ApplyResources(this.syncFolderDescControl, "syncFolderDescControl");
            this.syncFolderDescControl.Name = "syncFolderDescControl";
            this.syncFolderDescControl.SyncFolderDesc = "";
            this.syncFolderDescControl.SyncFolderName = "";
            // 
            // syncFolderCreateControl
            // 
            this.syncFolderCreateControl.AllowDrop = true;
            this.syncFolderCreateControl.BackgroundImage = LocalizedResources.drag_and_drop_private;
            resources.ApplyResources(this.syncFolderCreateControl, "syncFolderCreateControl");
            this.syncFolderCreateControl.Name = "syncFolderCreateControl";
            // 
            // etchedLine1
            // 
            resources.ApplyResources(this.etchedLine1, "etchedLine1");
            this.etchedLine1.Name = "etchedLine1";
            // 
            // etchedLine2
            // 
            resources.ApplyResources(this.etchedLine2, "etchedLine2");
            this.etchedLine2.Name = "etchedLine2";
            // 
            // syncFolderDoneControl
            // 
            this.syncFolderDoneControl.BackColor = Color.White;
            resources.ApplyResources(this.syncFolderDoneControl, "syncFolderDoneControl");
            this.syncFolderDoneControl.Name = "syncFolderDoneControl";
            this.syncFolderDoneControl.ShareUrl = "";
            // 
            // syncFolderACLControl
            // 
            this.syncFolderACLControl.BackColor = Color.White;
            resources.ApplyResources(this.syncFolderACLControl, "syncFolderACLControl");
            this.syncFolderACLControl.IsRootPath = false;
            this.syncFolderACLControl.Name = "syncFolderACLControl";
            // 
            // stateLabel
            // 
            resources.ApplyResources(this.stateLabel, "stateLabel");
            this.stateLabel.ForeColor = Color.Red;
            this.stateLabel.Name = "stateLabel";
            // 
            // SyncFolderWizardForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.stateLabel);
            this.Controls.Add(this.rejectBtn);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.syncFolderConfirmControl);
            this.Controls.Add(this.syncFolderDescControl);
            this.Controls.Add(this.syncFolderCreateControl);
            this.Controls.Add(this.etchedLine1);
            this.Controls.Add(this.lblBannerSubText);
            this.Controls.Add(this.lblBannerText);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.nextSetupBtn);
            this.Controls.Add(this.etchedLine2);
            this.Controls.Add(this.syncFolderDoneControl);
            this.Controls.Add(this.syncFolderACLControl);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SyncFolderWizardForm";
            this.Shown += new EventHandler(this.SyncFolderWizardForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Messages the state label can show while a request is sent or after it fails.
        /// </summary>
        private enum ProgressState {
            Sending, ConnectFailed, InvalidUser, TooManyFolders, Hidden
        }

        /// <summary>
        /// Carries the name and description captured on the UI thread into WorkerDoWorkHandler
        /// through the RunWorkerAsync argument.
        /// </summary>
        private class SyncFolderArgs {
            public string Name;
            public string Desc;

            public SyncFolderArgs(string name, string desc) {
                this.Name = name;
                this.Desc = desc;
            }
        }
    }
}
