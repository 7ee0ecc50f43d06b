/*
 * Runs the login step of a setup wizard. The page collects a server host or an email and password,
 * does the network work on a BackgroundWorker, and then either moves the wizard on or shows an
 * error. The mode field steers every handler. Enterprise first fetches server configuration for
 * the entered host and sets mode to LoggedIn, and a second Next press then does the password
 * login. Personal resets endpoints to defaults and goes straight to the password login. Next
 * always cancels navigation and starts the worker; on success BackgroundSandboxesFetched sets
 * handleForNextPage and presses Next itself, so the re-entered handler lets the wizard advance.
 */
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.DAO;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using SolsaTec.Upgrade;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaTec.GUI {
  public class LoginPage : ExternalPage {
    /// <summary>
    /// Signature of SandboxInfoLoaded; it receives the sandbox list returned after a successful
    /// password login or after an extra verification dialog.
    /// </summary>
    public delegate void SandboxInfoLoadedHandle(List<SandboxInfo> sandboxInfoList);

    /// <summary>
    /// Login stage. SetEnterpriseMode chooses Personal or Enterprise, and Enterprise becomes
    /// LoggedIn once the server configuration for the entered host has been fetched and selected.
    /// </summary>
    private enum LoginState {
      None = 0,
      Personal = 1,
      Enterprise = 2,
      LoggedIn = 3
    };

    /// <summary>
    /// Worker argument for the Enterprise step: the host typed into loginCode and whether to
    /// connect with SSL.
    /// </summary>
    private class ServerConnectArgs {
      public string Server;
      public bool UseSsl;

      public ServerConnectArgs(string server, bool useSsl) {
        this.Server = server;
        this.UseSsl = useSsl;
      }
    }

    public event SandboxInfoLoadedHandle SandboxInfoLoaded;
    private static readonly ILog LOG = LogManager.GetLogger(typeof(LoginPage));
    /// <summary>
    /// Recreated for every login attempt; a busy worker blocks a new attempt, both in
    /// LoginPage_LoginToSetting and by the precondition in LoginCredentialWorker.
    /// </summary>
    private BackgroundWorker worker;
    /// <summary>
    /// Captured on the UI thread when Next is pressed, so BackgroundSandboxesFetched can store its
    /// hash after success.
    /// </summary>
    private string password;
    private LoginState mode = LoginState.None;
    /// <summary>
    /// Set just before BackgroundSandboxesFetched presses Next itself; the next WizardNext call
    /// clears it and returns without cancelling, so the wizard advances to NextPageName.
    /// </summary>
    private bool handleForNextPage = false;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TextBox emailCt;
    private System.Windows.Forms.Label emailLabel;
    private System.Windows.Forms.Label passwordLabel;
    private System.Windows.Forms.TextBox passwordCt;
    private System.Windows.Forms.Label incorrectEnterInfo;
    private System.Windows.Forms.Label workingWithServer;
    private System.Windows.Forms.Label proxySettingLink;
    private System.Windows.Forms.Label forgetPasswordLink;
    private System.Windows.Forms.TextBox loginCode;
    private System.Windows.Forms.Label loginCodeLabel;
    private System.Windows.Forms.Panel twoCtPannel;
    private System.Windows.Forms.Label setupIfNoAccountLink;
    private System.Windows.Forms.Panel loginCodePanel;
    private System.Windows.Forms.Panel oneCtPannel;
    private System.Windows.Forms.Label EnterpriseConsumerSwitchLink;
    private System.Windows.Forms.Panel linkPanelContainer;
    private System.Windows.Forms.Label errorLabel;
    private System.Windows.Forms.Label normalUrlLink;
    private System.Windows.Forms.Label personalLoginLink;
    private System.Windows.Forms.ToolTip toolTip;
    private ExLabel tipExLabel;

    public LoginPage() {
      InitializeComponent();
      this.Name = "LoginPage";
      this.BackPageName = "StartPage";
      this.NextPageName = "ApplyUserAccountPage";
      this.mode = LoginState.None;
      // Both panels are placed where the switch link sits, so whichever one RefreshUI shows
      // appears in the same spot.
      this.loginCodePanel.Location = this.EnterpriseConsumerSwitchLink.Location;
      this.oneCtPannel.Location = this.EnterpriseConsumerSwitchLink.Location;
    }

    /// <summary>
    /// Runs each time the page becomes active; RefreshUI rebuilds labels and panels from the
    /// current mode.
    /// </summary>
    private void LoginPage_SetActive(object sender, System.ComponentModel.CancelEventArgs e) {
      this.GetWizard().Text = LocalizedResources.WIZARD_SETTING_BANNER;
      SetWizardButtons(WizardButtons.Back | WizardButtons.Next);

      this.RefreshUI();
    }

    /// <summary>
    /// Handler for Next. Every path that starts work or finds bad input sets e.Cancel so the page
    /// stays; only the handleForNextPage path lets navigation proceed.
    /// </summary>
    private void LoginPage_LoginToSetting(object sender, WizardPageEventArgs e) {
      if (this.handleForNextPage) {
        this.handleForNextPage = false;
        return;
      }

      if (this.worker != null) {
        if (this.worker.IsBusy) {
          LOG.Warn("Other login thread is busy, stop");
          e.Cancel = true;
          return;
        }
      }

      String login = this.loginCode.Text;
      String email = this.emailCt.Text;
      this.password = this.passwordCt.Text;

      // Accounts whose address ends with this suffix are rejected here, before any network call.
      if (email.EndsWith(Const.ENTERPRISE_CONSOLE_ACCOUNT, StringComparison.InvariantCultureIgnoreCase)) {
        LOG.Info("Editions are not supported on the desktop client:" + email);
        this.SetStatus(linkPanelContainer);
        e.Cancel = true;
        return;
      }

      // Personal always uses the default endpoints; None and LoggedIn fall through unchanged to
      // the password path.
      if (this.mode == LoginState.Personal) {
        EndPointManager.Instance.ResetToDefault();
      } else {
        if (this.mode == LoginState.Enterprise) {
          // CheckHostName returns Unknown for text that is neither an IP address nor a valid DNS
          // name, for example an empty box or "a b".
          if (System.Uri.CheckHostName(login) == UriHostNameType.Unknown) {
            this.SetStatus(incorrectEnterInfo);
          } else {
            this.loginCode.Enabled = false;

            // The cached SSL setting is reused only when the host matches the cached server,
            // ignoring case; any other host starts without SSL.
            String bufferedServerIP = CustomizationManager.Instance.Bean.ServerIP;
            ServerConnectArgs newConf = login.Equals(bufferedServerIP, StringComparison.OrdinalIgnoreCase) ?
              new ServerConnectArgs(login, CustomizationManager.Instance.Bean.UseSSL) :
              new ServerConnectArgs(login, false);

            LoginCredentialWorker(newConf);
          }

          // Enterprise never advances here. Navigation continues only after the worker completes,
          // mode becomes LoggedIn and the user presses Next again.
          e.Cancel = true;
          return;
        }
      }

      // Email format is checked only without custom auth; an empty password is rejected in either
      // case.
      if ((false == ClientConfigurator.Instance.UseCustomAuth && !StringUtils.IsEmailAddr(email)) ||
          string.IsNullOrEmpty(password)) {
        this.SetStatus(linkPanelContainer);
        e.Cancel = true;
        return;
      }

      // For an account already signed in locally, a message is shown and
      // RenleniaGUI.Instance.SyncExit(false) is called instead of logging in.
      if (SignedInUsers.Instance.IsUserExisting(email)) {
        DialogResult result = MessageBox.Show(LocalizedResources.ACCOUNT_EXIST_IN_LOCAL, LocalizedResources.TIPS_TITLE);
        e.Cancel = true;
        RenleniaGUI.Instance.SyncExit(false);
        return;
      }

      LoginCredentialWorker(new LoginWorkerParam(email, password));
      e.Cancel = true;
    }

    /// <summary>
    /// Takes either ServerConnectArgs or LoginWorkerParam, and LoginCredentialWorker_DoWork picks
    /// how to read it by mode, so mode must not change while the worker runs. Buttons stay disabled
    /// until the completion handler re-enables them.
    /// </summary>
    private void LoginCredentialWorker(object lgp) {
      Preconditions.CheckState(this.worker == null || !this.worker.IsBusy);
      this.worker = new BackgroundWorker();
      this.worker.DoWork += (s, a) => LoginCredentialWorker_DoWork(s, a);
      this.worker.RunWorkerCompleted += (s, a) => LoginCredentialWorker_RunWorkerCompleted(s, a);
      this.worker.RunWorkerAsync(lgp);
      this.SetStatus(workingWithServer);
      this.SetWizardButtonsEnabled(WizardButtons.None);
    }

    /// <summary>
    /// Going back leaves any foreign host for the default endpoints and resets mode, so
    /// SetEnterpriseMode's precondition holds on the next visit.
    /// </summary>
    private void LoginPage_WizardBack(object sender, WizardPageEventArgs e) {
      if (EndPointManager.Instance.IsForeignHost) {
        EndPointManager.Instance.ResetToDefault();
      }

      this.mode = LoginState.None;
    }

    /// <summary>
    /// Runs on the worker thread; exceptions from either branch reach the completion handler as
    /// e.Error.
    /// </summary>
    private void LoginCredentialWorker_DoWork(object sender, DoWorkEventArgs e) {
      if (this.mode == LoginState.Enterprise) {
        this.CheckCredentialMode(e);

        return;
      }

      this.CheckPasswordMode(e);
    }

    /// <summary>
    /// Fetches and applies the server configuration, then returns the host string, which
    /// FetchEmailFromResult later turns into the selected endpoints.
    /// </summary>
    private void CheckCredentialMode(DoWorkEventArgs e) {
      ServerConnectArgs param = e.Argument as ServerConnectArgs;
      EtpConfBean bean = AccountApi.FetchEtpConf(param.Server, param.UseSsl);
      ClientConfigurator.Instance.Apply(bean, false);

      e.Result = param.Server;
    }

    /// <summary>
    /// After the Enterprise step (mode LoggedIn), the same user with a stored token is saved again
    /// from cached values without calling the login API. Otherwise the password login supplies the
    /// name and token, and the email is used as the user id.
    /// </summary>
    private void CheckPasswordMode(DoWorkEventArgs e) {
      LoginWorkerParam param = (LoginWorkerParam)e.Argument;
      UserInfoBean userInfo;

      if (this.mode == LoginState.LoggedIn && this.IsRelogin(param.email)) {
        LOG.Debug("Relogin with same user, reuse cached info");
        string userName = CustomizationManager.Instance.Bean.UserName;
        String token = CustomizationManager.Instance.Bean.Token;
        string userId = CustomizationManager.Instance.Bean.UserID;
        SaveUser(userName, token, userId);

      } else {
        UserLoginResponse resp = AccountApi.ConsumerLoginWithPassword(param.email, param.password, null);
        SaveUser(resp.userName, resp.token, param.email);

      }

      // SyncSession.MarkShutdownRequested is called before the user info request; the returned
      // sandboxes become e.Result.
      SyncSession.MarkShutdownRequested();
      userInfo = AccountApi.GetUserInfoAndSandboxInfoList();
      e.Result = userInfo.sandboxes;
    }

    /// <summary>
    /// Switches data paths to the user, stores or clears foreign server endpoints, makes sure the
    /// databases exist, then writes the user properties in one batch. It is static, so it reads
    /// only its arguments and singletons.
    /// </summary>
    public static void SaveUser(string userName, string token, string userId) {
      UserDataPathHelper.SwitchToUser(userName);

      // With a foreign host, its selected endpoints are written as JSON to the user's server data
      // file; otherwise saved endpoint data is cleared.
      if (EndPointManager.Instance.IsForeignHost) {
        ServerEndpoints savedCert = EndPointManager.Instance.SelectedPair;
        if (null != savedCert) {

          BasicUtils.OverWriteFileByString(
            UserDataPathHelper.ETP_SERVER_DATA_FILE,
            savedCert.ToJson());
        }

      } else {
        EndPointManager.Instance.ClearSavedData();
      }

      // The databases must exist before PropertyDAO.BatchSave writes into RenleniaDb.
      CreateFilesIfNonExist();

      List<Property> props = new List<Property>();

      // Custom auth needs a non-blank user id; the precondition throws before anything is written
      // to the database.
      if (ClientConfigurator.Instance.UseCustomAuth) {
        Preconditions.CheckState(!String.IsNullOrEmpty(userId), "User's id cannot be blank");
        props.Add(new Property(Const.PROPERTY_USER_ID, userId));
      }

      // Every call makes a new random device id, the base64 of the 16 GUID bytes, so a re-login
      // also gets a new id.
      String deviceId = StringUtils.BytesToBase64String(Guid.NewGuid().ToByteArray());
      props.Add(new Property(Const.PROPERTY_USER, userName));
      props.Add(new Property(Const.PROPERTY_TOKEN, EncryptedToken.Encrypt(token)));
      props.Add(new Property(Const.PROPERTY_DEVICE_ID, deviceId));
      props.Add(new Property(Const.PROPERTY_CURRENT_VERSION, UpgradeThread.CURRENT_VERSION.ToString()));
      PropertyDAO.BatchSave(RenleniaDb.Instance, Const.USER_RELATED_PROPERTIES, props);
    }

    /// <summary>
    /// Only missing files are recreated; existing databases are left as they are.
    /// </summary>
    private static void CreateFilesIfNonExist() {
      if (!File.Exists(UserDataPathHelper.RENLENIA_DB_FILE)) {
        RenleniaDb.Instance.OverwriteDatabase();
      }

      if (!File.Exists(UserDataPathHelper.RENLENIA_EVENT_DB_FILE)) {
        EventDb.Instance.OverwriteDatabase();
      }
    }
    /// <summary>
    /// True only when the email equals the cached user name exactly (case-sensitive) and a
    /// non-empty token is cached.
    /// </summary>
    private bool IsRelogin(string emailAddress) {
      if (emailAddress.Equals(CustomizationManager.Instance.Bean.UserName)) {
        return !String.IsNullOrEmpty(CustomizationManager.Instance.Bean.Token);
      } else {
        return false;
      }
    }

    /// <summary>
    /// Back on the UI thread, and returns early if the page was disposed while the worker ran. A
    /// RequestException may be fully handled by a dialog, a RemoteException shows the
    /// incorrect-info label, and any other error is logged and rethrown.
    /// </summary>
    private void LoginCredentialWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      if (IsDisposed) {
        return;
      }

      if (e.Error != null) {
        if (e.Error is RequestException) {
          if (ResolveRequestException((RequestException)e.Error)) {
            return;
          }
        } else if (e.Error is RemoteException) {
          RemoteException remoteException = e.Error as RemoteException;
          LOG.Info(remoteException);
          this.SetStatus(incorrectEnterInfo);
          this.emailLabel.ForeColor = Color.Black;
          this.passwordLabel.ForeColor = Color.Black;
        } else {
          LOG.Error("Login unexpected exception: ", e.Error);
          throw e.Error;
        }

        // Reached on errors that no dialog finished: re-enables the host box and Back/Next so the
        // user can retry.
        this.loginCode.Enabled = true;
        SetWizardButtonsEnabled(
          WizardButtons.Back | WizardButtons.Next);

        return;
      }

      // Enterprise success selects endpoints from the returned host and sets mode to LoggedIn, so
      // RefreshUI now shows the email and password fields with the host field hidden.
      if (this.mode == LoginState.Enterprise) {
        Preconditions.CheckState(this.FetchEmailFromResult(e.Result as String));

        this.mode = LoginState.LoggedIn;
        this.loginCode.Enabled = true;
        this.RefreshUI();
        SetWizardButtonsEnabled(
          WizardButtons.Back | WizardButtons.Next);

        return;
      }

      BackgroundSandboxesFetched((List<SandboxInfo>)e.Result);
    }

    /// <summary>
    /// Maps a server error to the UI. It returns true only when a verification dialog closes with
    /// OK and has passed its sandboxes on; every other path returns false, so the caller re-enables
    /// the controls.
    /// </summary>
    private bool ResolveRequestException(RequestException re) {
      LOG.Info(re);
      this.SetStatus(null);

      // Any return code of 500 or above shows the generic incorrect-info label, whatever the error
      // code.
      if (((int)re.ReturnCode) >= 500) {
        this.SetStatus(incorrectEnterInfo);
        this.emailLabel.ForeColor = Color.Black;
        this.passwordLabel.ForeColor = Color.Black;

      } else if (Const.ERRCODE_NEED_TF_AUTH.Equals(re.ErrorCode)) {
        // Verification dialogs get the typed email and password; on OK their Sandboxes list
        // continues the normal success path.
        TwofactorAuthDialog tfDialog = new TwofactorAuthDialog(this.emailCt.Text, this.passwordCt.Text, true);

        if (tfDialog.ShowDialog() == DialogResult.OK) {
          BackgroundSandboxesFetched(tfDialog.Sandboxes);
          return true;
        }

      } else if (Const.ERRCODE_NEED_SMS_AUTH.Equals(re.ErrorCode)) {
        // The payload is JSON that carries the phone number passed to the dialog.
        NeedSmsAuthPayload payload = JsonUtils.DeserializeObject<NeedSmsAuthPayload>(re.Payload);
        SmsAuthDialog smsDialog = new SmsAuthDialog(this.emailCt.Text, this.passwordCt.Text, true, payload.phone);

        if (smsDialog.ShowDialog() == DialogResult.OK) {
          BackgroundSandboxesFetched(smsDialog.Sandboxes);
          return true;
        }

      } else if (Const.ERRCODE_NEED_WX_AUTH.Equals(re.ErrorCode)) {
        WeChatAuthDialog wcDialog = new WeChatAuthDialog(this.emailCt.Text, this.passwordCt.Text, true);

        if (wcDialog.ShowDialog() == DialogResult.OK) {
          BackgroundSandboxesFetched(wcDialog.Sandboxes);
          return true;
        }

      } else if (Const.ERRCODE_NEED_EMAIL_AUTH.Equals(re.ErrorCode)) {
        NeedEmailAuthPayload payload = JsonUtils.DeserializeObject<NeedEmailAuthPayload>(re.Payload);
        EmailAuthDialog emailDialog = new EmailAuthDialog(this.emailCt.Text, this.passwordCt.Text, true, payload.email);

        if (emailDialog.ShowDialog() == DialogResult.OK) {
          BackgroundSandboxesFetched(emailDialog.Sandboxes);
          return true;
        }

      } else if (Const.ERRCODE_NEED_SETUP_TF_AUTH.Equals(re.ErrorCode)) {
        // This dialog does not finish the login; the method falls through and returns false.
        NeedSetupTfAuthPayload payload = JsonUtils.DeserializeObject<NeedSetupTfAuthPayload>(re.Payload);
        new NeedSetupTfAuthDialog(payload.url).ShowDialog();

      } else if (Const.ERRCODE_LOGIN_FAIL.Equals(re.ErrorCode)) {
        this.SetStatus(linkPanelContainer);
        this.emailLabel.ForeColor = Color.Black;

      } else {
        // For the remaining codes, message stays null unless the code is forbidden or
        // too-many-requests with a known payload. With no message the field labels turn red;
        // otherwise a warning box is shown. In both cases the password is cleared and focused.
        string message = null;
        if (Const.ERRCODE_FORBIDDEN.Equals(re.ErrorCode)) {
          if (Const.PAYLOAD_BLOCKED_BY_HOST.Equals(re.Payload)) {
            message = LocalizedResources.NOT_IN_ACCESSIBLE_NETWORK;
          } else {
            message = LocalizedResources.YOUR_ACCOUNT_IS_DISABLED_BY_TEAM_ADMIN;
          }
        }

        if (Const.ERRCODE_TOO_MANY_REQUESTS.Equals(re.ErrorCode)) {
          if (Const.PAYLOAD_LOGIN_TOO_OFTEN.Equals(re.Payload)) {
            message = LocalizedResources.TOO_MANY_LOGIN_FAILURES;

          } else if (Const.PAYLOAD_BLOCKED_BY_ANOMALY.Equals(re.Payload)) {
            message = LocalizedResources.SUSPICIOUS_LOGIN_LOCATION;
          }
        }

        if (string.IsNullOrEmpty(message)) {
          this.emailLabel.ForeColor = Color.Red;
          this.passwordLabel.ForeColor = Color.Red;
        } else {
          MessageBox.Show(message, LocalizedResources.TIPS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        this.SetStatus(linkPanelContainer);
        this.passwordCt.Clear();
        this.passwordCt.Focus();
      }

      return false;
    }

    /// <summary>
    /// Success path for both the worker and the dialogs. handleForNextPage must be set before
    /// PressButtons, because pressing Next re-enters LoginPage_LoginToSetting, which then lets
    /// navigation proceed.
    /// </summary>
    private void BackgroundSandboxesFetched(List<SandboxInfo> sandboxes) {
      this.handleForNextPage = true;

      // Uses the password captured at the last Next press.
      PwdHashHelper.StorePwdHashToLocalDbAsync(this.password);

      // Copies the event to a local before the null check, so the handler that is invoked is the
      // one that was tested.
      SandboxInfoLoadedHandle handle = this.SandboxInfoLoaded;
      if (handle != null) {
        handle(sandboxes);
      }

      SetWizardButtonsEnabled(WizardButtons.Back | WizardButtons.Next);
      PressButtons(WizardButtons.Next);
    }

    /// <summary>
    /// Hides the three status controls and shows at most one of them; null hides them all.
    /// </summary>
    private void SetStatus(Control target) {
      this.incorrectEnterInfo.Visible = false;
      this.linkPanelContainer.Visible = false;
      this.workingWithServer.Visible = false;

      if (target != null) {
        target.Visible = true;
      }
    }

    private void proxySettingLink_Click(object sender, EventArgs e) {
      ProxyConfigDialog menu = new ProxyConfigDialog();
      DialogResult dr = menu.ShowDialog();
    }

    /// <summary>
    /// Outside Personal mode only a message is shown; the web link opens only in Personal.
    /// </summary>
    private void forgetPasswordLink_Click(object sender, EventArgs e) {
      if (this.mode != LoginState.Personal) {
        DialogResult dr = MessageBox.Show(LocalizedResources.FORGET_PASSWORD);
        return;
      }

      WebLinks.OpenBaseLinkA();
    }

    private void setupIfNoAccountLink_Click(object sender, EventArgs e) {
      bool handleFlag = WebLinks.OpenHelpLinkE();
    }

    /// <summary>
    /// Allowed only while mode is None or Personal; it throws once mode is Enterprise or LoggedIn.
    /// </summary>
    public void SetEnterpriseMode(bool isEnterprise) {
      Preconditions.CheckState(this.mode == LoginState.None || this.mode == LoginState.Personal);
      this.mode = isEnterprise ? LoginState.Enterprise : LoginState.Personal;
    }

    /// <summary>
    /// Personal shows only the email/password panel. Enterprise shows the host field and hides the
    /// credentials. None and LoggedIn show both panels with the host field hidden.
    /// </summary>
    private void RefreshUI() {
      this.SetStatus(null);
      this.emailLabel.ForeColor = Color.Black;
      this.passwordLabel.ForeColor = Color.Black;

      this.emailLabel.Text = CustomizationManager.Instance.Bean.CustomUid + LocalizedResources.COLON;

      if (this.mode == LoginState.Personal) {
        this.twoCtPannel.Hide();
        this.oneCtPannel.Show();

        Title = LocalizedResources.WIZARD_LOGIN_TITLE;

        this.personalLoginLink.Show();
        this.emailCt.Focus();

      } else {
        this.twoCtPannel.Show();

        Title = LocalizedResources.WIZARD_LOGIN_ENTERPRISE_TITLE;

        if (this.mode == LoginState.Enterprise) {
          // A cached server host is filled in, and with a cached token and user name the
          // credential boxes are filled too, so the later empty-password check sees non-empty
          // text. Without a cached host, a foreign host's app server name is used.
          if (!String.IsNullOrEmpty(CustomizationManager.Instance.Bean.ServerIP)) {
            this.loginCode.Text = CustomizationManager.Instance.Bean.ServerIP;
            if (!String.IsNullOrEmpty(CustomizationManager.Instance.Bean.Token)) {
              if (!String.IsNullOrEmpty(CustomizationManager.Instance.Bean.UserName)) {
                this.emailCt.Text = CustomizationManager.Instance.Bean.UserName;
                this.passwordCt.Text = "searchThatPhantomEmail";
              }
            }
          } else if (EndPointManager.Instance.IsForeignHost) {
            this.loginCode.Text = EndPointManager.Instance.SelectedPair.AppServer.HostName;
          }

          this.oneCtPannel.Hide();
          this.loginCodeLabel.Show();
          this.loginCode.Show();
          this.loginCode.Focus();

        } else {
          this.oneCtPannel.Show();
          this.loginCodeLabel.Hide();
          this.loginCode.Hide();
          this.emailCt.Focus();
        }

        this.personalLoginLink.Hide();
      }
    }

    /// <summary>
    /// Returns false for an empty host or one that FromHostName rejects, and true after selecting
    /// the endpoints; the caller's precondition turns false into an exception.
    /// </summary>
    private bool FetchEmailFromResult(String profileStr) {
      if (String.IsNullOrEmpty(profileStr)) {
        return false;
      }

      ServerEndpoints conf = ServerEndpoints.FromHostName(profileStr);

      if (conf == null) {
        return false;
      }

      EndPointManager.Instance.SelectPair(conf);
      return true;
    }

    /// <summary>
    /// True in every mode except Personal.
    /// </summary>
    private bool isOnPermissionModule {
      get {
        return this.mode != LoginState.Personal;
      }
    }

    /// <summary>
    /// Returns early while the page itself is hidden; otherwise normalUrlLink shows only in
    /// Personal mode whenever the link panel's visibility changes.
    /// </summary>
    private void linkPanelContainer_VisibleChanged(object sender, EventArgs e) {
      if (!Visible) {
        return;
      }

      if (this.isOnPermissionModule) {
        this.normalUrlLink.Hide();
      } else {
        this.normalUrlLink.Show();
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (this.components != null)) {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the controls, applies resources keyed by StringTable entries, nests the controls in
    /// panels, and wires WizardNext, WizardBack and SetActive to this page's handlers.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginPage));
      this.emailCt = new System.Windows.Forms.TextBox();
      this.emailLabel = new System.Windows.Forms.Label();
      this.passwordLabel = new System.Windows.Forms.Label();
      this.passwordCt = new System.Windows.Forms.TextBox();
      this.incorrectEnterInfo = new System.Windows.Forms.Label();
      this.workingWithServer = new System.Windows.Forms.Label();
      this.proxySettingLink = new System.Windows.Forms.Label();
      this.forgetPasswordLink = new System.Windows.Forms.Label();
      this.loginCode = new System.Windows.Forms.TextBox();
      this.loginCodeLabel = new System.Windows.Forms.Label();
      this.twoCtPannel = new System.Windows.Forms.Panel();
      this.setupIfNoAccountLink = new System.Windows.Forms.Label();
      this.tipExLabel = new ExLabel();
      this.loginCodePanel = new System.Windows.Forms.Panel();
      this.oneCtPannel = new System.Windows.Forms.Panel();
      this.EnterpriseConsumerSwitchLink = new System.Windows.Forms.Label();
      this.linkPanelContainer = new System.Windows.Forms.Panel();
      this.normalUrlLink = new System.Windows.Forms.Label();
      this.personalLoginLink = new System.Windows.Forms.Label();
      this.errorLabel = new System.Windows.Forms.Label();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.twoCtPannel.SuspendLayout();
      this.loginCodePanel.SuspendLayout();
      this.oneCtPannel.SuspendLayout();
      this.linkPanelContainer.SuspendLayout();
      this.SuspendLayout();

      resources.ApplyResources(this.emailCt, StringTable.DecodeString(115098));
      this.emailCt.Name = StringTable.DecodeString(115098);

      resources.ApplyResources(this.emailLabel, StringTable.DecodeString(115123));
      this.emailLabel.Name = StringTable.DecodeString(115123);

      resources.ApplyResources(this.passwordLabel, StringTable.DecodeString(115144));
      this.passwordLabel.Name = StringTable.DecodeString(115144);

      resources.ApplyResources(this.passwordCt, StringTable.DecodeString(115171));
      this.passwordCt.Name = StringTable.DecodeString(115171);

      resources.ApplyResources(this.incorrectEnterInfo, StringTable.DecodeString(115202));
      this.incorrectEnterInfo.ForeColor = Color.Red;
      this.incorrectEnterInfo.Name = StringTable.DecodeString(115202);

      resources.ApplyResources(this.workingWithServer, StringTable.DecodeString(115245));
      this.workingWithServer.Name = StringTable.DecodeString(115245);

      resources.ApplyResources(this.proxySettingLink, StringTable.DecodeString(115276));
      this.proxySettingLink.Cursor = Cursors.Hand;
      this.proxySettingLink.ForeColor = Color.Blue;
      this.proxySettingLink.Name = StringTable.DecodeString(115276);
      this.proxySettingLink.Click += new System.EventHandler(this.proxySettingLink_Click);

      resources.ApplyResources(this.forgetPasswordLink, StringTable.DecodeString(115307));
      this.forgetPasswordLink.Cursor = Cursors.Hand;
      this.forgetPasswordLink.ForeColor = Color.Blue;
      this.forgetPasswordLink.Name = StringTable.DecodeString(115307);
      this.forgetPasswordLink.Click += new System.EventHandler(this.forgetPasswordLink_Click);

      resources.ApplyResources(this.loginCode, StringTable.DecodeString(115340));
      this.loginCode.Name = StringTable.DecodeString(115340);
      this.toolTip.SetToolTip(this.loginCode, resources.GetString(StringTable.DecodeString(115361)));

      resources.ApplyResources(this.loginCodeLabel, StringTable.DecodeString(115398));
      this.loginCodeLabel.Name = StringTable.DecodeString(115398);

      this.twoCtPannel.BackColor = Color.FromArgb(246, 246, 246);
      this.twoCtPannel.Controls.Add(this.setupIfNoAccountLink);
      this.twoCtPannel.Controls.Add(this.tipExLabel);
      resources.ApplyResources(this.twoCtPannel, StringTable.DecodeString(115419));
      this.twoCtPannel.Name = StringTable.DecodeString(115419);

      resources.ApplyResources(this.setupIfNoAccountLink, StringTable.DecodeString(115456));
      this.setupIfNoAccountLink.Cursor = Cursors.Hand;
      this.setupIfNoAccountLink.ForeColor = Color.Blue;
      this.setupIfNoAccountLink.Name = StringTable.DecodeString(115456);
      this.setupIfNoAccountLink.Click += new System.EventHandler(this.setupIfNoAccountLink_Click);

      resources.ApplyResources(this.tipExLabel, StringTable.DecodeString(82486));
      this.tipExLabel.Name = StringTable.DecodeString(82486);

      this.loginCodePanel.Controls.Add(this.loginCode);
      this.loginCodePanel.Controls.Add(this.loginCodeLabel);
      resources.ApplyResources(this.loginCodePanel, StringTable.DecodeString(115479));
      this.loginCodePanel.Name = StringTable.DecodeString(115479);

      this.oneCtPannel.Controls.Add(this.passwordCt);
      this.oneCtPannel.Controls.Add(this.emailLabel);
      this.oneCtPannel.Controls.Add(this.proxySettingLink);
      this.oneCtPannel.Controls.Add(this.emailCt);
      this.oneCtPannel.Controls.Add(this.forgetPasswordLink);
      this.oneCtPannel.Controls.Add(this.passwordLabel);
      resources.ApplyResources(this.oneCtPannel, StringTable.DecodeString(115508));
      this.oneCtPannel.Name = StringTable.DecodeString(115508);

      resources.ApplyResources(this.EnterpriseConsumerSwitchLink, StringTable.DecodeString(115527));
      this.EnterpriseConsumerSwitchLink.Name = StringTable.DecodeString(115527);

      this.linkPanelContainer.Controls.Add(this.normalUrlLink);
      this.linkPanelContainer.Controls.Add(this.personalLoginLink);
      this.linkPanelContainer.Controls.Add(this.errorLabel);
      resources.ApplyResources(this.linkPanelContainer, StringTable.DecodeString(115550));
      this.linkPanelContainer.Name = StringTable.DecodeString(115550);
      this.linkPanelContainer.VisibleChanged += new System.EventHandler(this.linkPanelContainer_VisibleChanged);

      resources.ApplyResources(this.normalUrlLink, StringTable.DecodeString(87433));
      this.normalUrlLink.ForeColor = Color.Red;
      this.normalUrlLink.Name = StringTable.DecodeString(87433);

      this.personalLoginLink.ForeColor = Color.Red;
      resources.ApplyResources(this.personalLoginLink, StringTable.DecodeString(115583));
      this.personalLoginLink.Name = StringTable.DecodeString(115583);

      resources.ApplyResources(this.errorLabel, StringTable.DecodeString(115608));
      this.errorLabel.ForeColor = Color.Red;
      this.errorLabel.Name = StringTable.DecodeString(115608);

      resources.ApplyResources(this, StringTable.DecodeString(80455));
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.BackColor = Color.White;
      this.Controls.Add(this.twoCtPannel);
      this.Controls.Add(this.linkPanelContainer);
      this.Controls.Add(this.EnterpriseConsumerSwitchLink);
      this.Controls.Add(this.oneCtPannel);
      this.Controls.Add(this.workingWithServer);
      this.Controls.Add(this.incorrectEnterInfo);
      this.Controls.Add(this.loginCodePanel);
      this.Name = StringTable.DecodeString(115649);
      this.WizardBack += new WizardPageEventHandler(this.LoginPage_WizardBack);
      this.WizardNext += new WizardPageEventHandler(this.LoginPage_LoginToSetting);
      this.SetActive += new System.ComponentModel.CancelEventHandler(this.LoginPage_SetActive);
      this.Controls.SetChildIndex(this.loginCodePanel, 0);
      this.Controls.SetChildIndex(this.incorrectEnterInfo, 0);
      this.Controls.SetChildIndex(this.workingWithServer, 0);
      this.Controls.SetChildIndex(this.oneCtPannel, 0);
      this.Controls.SetChildIndex(this.EnterpriseConsumerSwitchLink, 0);
      this.Controls.SetChildIndex(this.linkPanelContainer, 0);
      this.Controls.SetChildIndex(this.twoCtPannel, 0);
      this.twoCtPannel.ResumeLayout(false);
      this.twoCtPannel.PerformLayout();
      this.loginCodePanel.ResumeLayout(false);
      this.loginCodePanel.PerformLayout();
      this.oneCtPannel.ResumeLayout(false);
      this.oneCtPannel.PerformLayout();
      this.linkPanelContainer.ResumeLayout(false);
      this.linkPanelContainer.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
