/*
 * Runs the application's hidden main form, which lives as a tray icon. One static instance builds
 * the notify icon and a pipe-based listener whose events send incoming URLs, upload requests,
 * shortcuts and bookmark files to handlers on this form. SyncSetStartArgs parses the start-up
 * arguments, and ProcessStartupFlags later reads them. It hides the form, shows the icon and then
 * branches: past the restart limit it shows a crash guide; otherwise it goes to user selection,
 * the welcome wizard, or an integrity check that continues on a background worker. HandleUrl turns
 * URLs from the listener or the start label into edit, open or locate commands.
 */
#define TRACE
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Web;
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.ContextMenuHandle.ResourceShare;
using SolsaTec.Exe;
using SolsaTec.GUI.ConflictProcess;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using SolsaTec.NamedPipeServerImpl;
using SolsaTec.OutlookAddIn;
using Renlenia.Common.Exceptions;
using SolsaTec.Upgrade;
using SolsaTec.Visualization;
using SolsaTec.WebEdit;
using SyvoNor.Utils;
using Pri.LongPath;
using Directory = Pri.LongPath.Directory;

namespace SolsaTec.GUI
{
    public partial class RenleniaGUI : Form
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof (RenleniaGUI));

        private const int BalloonTipTimeoutMs = 10000;
        /// <summary>
        /// Restart counts greater than this value make TryRefreshTrayArea report the limit as
        /// exceeded, so a count of 4 stops normal start-up and a count of 3 does not.
        /// </summary>
        private const int ProbeCount = 17;
        private const int RestartLimit = 3;

        private MainForm mainForm;
        private UpgradeThread upgradeThread;
        private ConfigurationForm configurationForm;
        private PubByEmailWindow pubByEmailWindow;
        private PubByLinkWindow pubByLinkWindow;
        private SyncFolderMngForm syncFolderManagerForm;
        private SyncFolderWizardForm syncFolderWizardForm;
        private SigninDialog signinDialog;
        private CrashGuideDialog crashGuideDialog;
        private WelcomeWizard welcomeWizard;
        private WebEditForm webEditForm;
        private BatchProcessConflictsDialog conflictsProcessForm;
        private ViewLockedFilesForm viewLockedFilesForm;
        private ViewSyncErrorsForm viewSyncErrorsForm;
        private FolderRecentUpdatesForm folderRecentUpdatesForm;
        private SyncFolderHomeSettingDialog syncFolderHomeSettingDialog;
        private UpgradeMeetsProblemDialog upgradeMeetsProblemDialog;
        private PhoneVerifyDialog phoneVerifyDialog;
        private SyncExceptionForm syncExceptionForm;
        private NewSyncFolderNotifyWindow newSyncFolderNotifyWindow;
        private BackgroundWorker backgroundWorker;
        private bool exitWatchDog = false;
        private ContextMenuPipeServer contextMenuPipeServer;
        private UpgradePipeServer urlSchemeListener;
        private DriverEventPipeServer driverEventPipeServer;
        private SyncThread syncThread;
        private NotifyIconRefreshThread notifyIconRefreshThread;
        private WatchDogNotifier.ParsedArguments startArguments;
        private TaskbarNotifierMgr taskbarNotifier;
        private GlobalHotKey globalHotKey;

        private static readonly ConcurrentDictionary<string, Form> openForms = new ConcurrentDictionary<string, Form>();
        /// <summary>
        /// Set while an error balloon is pending so PromptUserSyncErrorOccurs shows only one at a
        /// time; the balloon's completion callback clears it.
        /// </summary>
        private static bool isErrorBalloonShown = false;
        /// <summary>
        /// Built when the class is first used, which also runs the constructor and starts the URL
        /// listener; Instance returns this object.
        /// </summary>
        private static readonly RenleniaGUI instance = new RenleniaGUI();
        private SyncFolderVisualizer syncFolderVisualizer = null;
        private bool initFinished;
        private static DateTime lastShownAt;

        private IContainer components;
        private NotifyIcon notifyIcon;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem exitItem;
        private ToolStripMenuItem configurationItem;
        private ToolStripMenuItem openWebItem;
        private ToolStripSeparator secondSeparator;
        private ToolStripSeparator thirdSeparator;
        private ToolStripMenuItem syncFolderMenu;
        private ToolStripMenuItem manageSyncFoldersItem;
        private ToolStripMenuItem newSyncFolderItem;
        private ToolStripMenuItem inviteFriendItem;
        private ToolStripSeparator firstSeparator;
        private ToolStripMenuItem pauseSyncItem;
        private ToolStripMenuItem switchAccountItem;
        private ToolStripMenuItem helpMenu;
        private ContextMenuStrip signInMenu;
        private ToolStripMenuItem signInItem;
        private ToolStripMenuItem signInExitItem;
        private ToolStripMenuItem conflictsItem;
        private ToolStripMenuItem syncFolderVisualizerItem;
        private ToolStripMenuItem lockedFilesItem;
        private ToolStripMenuItem welcomeItem;
        private ToolStripMenuItem packageLogItem;

        /// <summary>
        /// Receives the notify icon's balloon clicks, wired in the constructor.
        /// </summary>
        private readonly BalloonTipState balloonTipState = new BalloonTipState();

        public RenleniaGUI()
        {
            // Must come before the notifyIcon settings below, since notifyIcon has no initializer
            // in this class.
            InitializeComponent();
            notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24332));
            // The notifier is sized to the working area of the screen that holds this form.
            taskbarNotifier = new TaskbarNotifierMgr(Screen.GetWorkingArea(this));
            RenleniaInteractor.Initialize(this);
            notifyIcon.Text = LocalizedResources.RENLENIA;
            notifyIcon.BalloonTipClicked += balloonTipState.OnBalloonTipClicked;

            // Starting here means the listener is already running when the static instance exists,
            // before any start-up flags are processed.
            StartUrlSchemeListener();
        }

        /// <summary>
        /// Restores a minimized form, sets TopMost just long enough for Activate and Focus to take
        /// effect above other windows, then clears it so the form is not pinned on top afterwards.
        /// </summary>
        public static void ForceTopAndStealFocus(Form form)
        {
            Preconditions.CheckNotNull(form, "no form to show");
            if (form.WindowState == FormWindowState.Minimized) {
                form.WindowState = FormWindowState.Normal;
            }
            form.TopMost = true;
            form.Activate();
            form.Focus();
            form.TopMost = false;
        }

        /// <summary>
        /// Calls made while a balloon is pending return at once, so their messages are dropped
        /// rather than queued.
        /// </summary>
        public static void PromptUserSyncErrorOccurs(string msg)
        {
            if (isErrorBalloonShown)
            {
                return;
            }

            isErrorBalloonShown = true;

            Instance.AsyncShowBalloonMsg(
                ToolTipIcon.Warning, LocalizedResources.ERROR_OCCURS, msg, delegate
                {
                    isErrorBalloonShown = false;
                });
        }

        public static RenleniaGUI Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// All five handlers are attached before Start, so no notification arrives unhandled; only
        /// FirstNotified carries URLs on to HandleUrl.
        /// </summary>
        private void StartUrlSchemeListener()
        {
            urlSchemeListener = new UpgradePipeServer(this);
            urlSchemeListener.Refreshed += ShowMainForm;
            urlSchemeListener.SecondNotified += ShowUploadForm;
            urlSchemeListener.ThirdNotified += OpenSyncShortcut;
            urlSchemeListener.FirstNotified += OnUrlReceived;
            urlSchemeListener.FourthNotified += OpenBookmarkFile;
            urlSchemeListener.Start();
        }

        private void OnUrlReceived(string url)
        {
            HandleUrl(url);
        }

        /// <summary>
        /// Branches create and show forms, so this must run on the UI thread. A URL with another
        /// scheme or host fails the precondition. For a URL with path "/cmd" and query "?url=a",
        /// Segments is {"/", "cmd"}, so command is "cmd". A bare "/" path gives a single segment,
        /// and split[1] then throws. ParseQueryString decodes the values and gives null for missing
        /// keys.
        /// </summary>
        private void HandleUrl(string url)
        {
            Preconditions.CheckState(!InvokeRequired, "Windows forms problem");
            Uri uri = new Uri(url);
            Preconditions.CheckState(uri.Scheme.Equals(SystemMessage.TELL_RENLENIA_SCHEME, StringComparison.OrdinalIgnoreCase));
            Preconditions.CheckState(uri.Host.Equals(SystemMessage.TELL_RENLENIA_HOST, StringComparison.OrdinalIgnoreCase));
            String[] split = uri.Segments;
            NameValueCollection dic = HttpUtility.ParseQueryString(uri.Query);
            String command = split[1];
            switch (command)
            {
                case SystemMessage.TELL_RENLENIA_EDIT_FILE:
                    {
                        var editUrl = dic["url"];
                        new WebEditForm(editUrl).Show();
                    }
                    break;
                case SystemMessage.TELL_RENLENIA_OPEN_FILE:
                    {
                        var target = dic[StringTable.DecodeString(90859)];
                        var option = dic[StringTable.DecodeString(90872)];
                        RunLoadingWork(target, option);
                    }
                    break;
                case SystemMessage.TELL_RENLENIA_OPEN_LOCATION:
                    {
                        var id_str = dic["id"];
                        var magic_str = dic["magic"];
                        var relpath = dic["relpath"];
                        // long.Parse throws if id or magic is missing or not numeric.
                        OpenLocalFile(long.Parse(id_str), long.Parse(magic_str), relpath, true);
                    }
                    break;
                default:
                    // Unknown commands are logged, except this one value, which is ignored without
                    // a log entry.
                    if (command != StringTable.DecodeString(90841))
                    {
                        logger.Info("Can not recognised the command:" + command);
                    }
                    break;
            }
        }

        private void StartOutlookAddInPipe()
        {
            new OutlookAddInPipeServer().Start();
        }

        private void StartLocalPipeServer()
        {
            new AttachmentUploadPipeServer().Start();
        }

        private void StartUpdatePipeServer()
        {
            new SecondaryPipeServer().Start();
        }

        /// <summary>
        /// The lock on this lets concurrent callers create at most one server and start it only
        /// when it is not running, so a stopped server is restarted on the next call.
        /// </summary>
        public void StartDriverEventPipeServer()
        {
            lock (this) {
                if (driverEventPipeServer == null) {
                    driverEventPipeServer = new DriverEventPipeServer();
                }

                if (!driverEventPipeServer.IsRunning) {
                    driverEventPipeServer.Start();
                }
            }
        }

        /// <summary>
        /// The LoadingState carries target and option into its DoWork, which the loading form's
        /// worker runs, and its OnWorkCompleted handles the outcome.
        /// </summary>
        private static void RunLoadingWork(string target, string option)
        {
            var state = new LoadingState();
            state.target = target;
            state.option = option;
            var loadingForm = new LoadingForm();
            loadingForm.DoWork += state.DoWork;
            loadingForm.RunWorkerCompleted += state.OnWorkCompleted;
            loadingForm.Run(state.target);
        }

        /// <summary>
        /// Returns false when no user is signed in, or when no sandbox has this id or its magic
        /// differs (with an optional alert). Otherwise it returns true, even if the resolved path
        /// is neither a file nor a folder; in that case only an optional message appears. The file
        /// check comes before the folder check.
        /// </summary>
        public static bool OpenLocalFile(long id, long magic, string nsPathStr, bool showAlert)
        {
            if (!Instance.HasUserLogined())
                return false;
            NSSandboxContext nsCtx = SandboxRegistry.Instance.FindContextById(id);
            if (nsCtx == null || nsCtx.Name.Magic != magic)
            {
                if (showAlert)
                {
                    MessageBox.Show(LocalizedResources.SYNC_FOLDER_NOT_SYNCED_TO_YOUR_DISK, LocalizedResources.TIPS_TITLE);
                }
                return false;
            }
            String absPath = RenleniaPath.FromRenleniaPath(nsCtx.Name, nsPathStr).ToAbsolutePath();

            if (File.Exists(absPath)) {
                ShellHelper.OpenFileInExplorer(absPath);
            } else if (Directory.Exists(absPath)) {
                ShellHelper.OpenFolderInExplorer(absPath);
            }
            else if (showAlert)
            {
                DialogResult dr = System.Windows.Forms.MessageBox.Show(LocalizedResources.FILE_IS_NOT_SYNCED, LocalizedResources.TIPS_TITLE);
            }
            return true;
        }

        /// <summary>
        /// ProcessStartupFlags and TryRefreshTrayArea dereference startArguments, so this must be
        /// called before them. The joined text is built only when debug logging is on; for
        /// {"a","b"} it logs "SyncSetStartArgs:a b ".
        /// </summary>
        public void SyncSetStartArgs(string[] startArgs)
        {
            if (logger.IsDebugEnabled)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var s in startArgs)
                {
                    sb.Append(s).Append(' ');
                }
                logger.Debug("SyncSetStartArgs:" + sb.ToString());
            }
                
            startArguments = WatchDogNotifier.ParseArguments(startArgs);
        }

        #region Event processing

        /// <summary>
        /// Steps run in a fixed order. The restart-limit check comes before resources are unzipped
        /// and web-edit files resumed, so a crashed client skips both. A path argument goes
        /// straight to user selection even when a user is signed in. A label is handled as a URL,
        /// and start-up then continues.
        /// </summary>
        private void ProcessStartupFlags(object sender, EventArgs e)
        {
            Hide();
            EnsureFreeDiskSpace();
            // The designer kept the icon's Visible value in the form's resources, under a hidden key.
            ActivateNotifyIcon();

            // When the limit is exceeded, start-up stops here after the recovery steps.
            if (TryRefreshTrayArea())
            {
                RecoverFromRestartLimit();
                return;
            }

            UnZipCustomResourcesZip();
            WebEditFiles.Instance.ResumeWebEditFiles();

            if (startArguments.HasArgument(WatchDogNotifier.ArgumentKey.Path))
            {
                ShowUserSelection();
                return;
            }

            if (startArguments.HasArgument(WatchDogNotifier.ArgumentKey.Label))
            {

                HandleUrl(startArguments.Label);
            }

            // A signed-in user goes to the integrity check and skips the flag and selection
            // branches below.
            if (HasUserLogined())
            {
                RunIntegrityCheck();
                return;
            }

            // 未曾用户登录,且为右键菜单发起同步, 关闭
            if (startArguments.HasArgument(WatchDogNotifier.ArgumentKey.Flag))
            {
                SyncExit(true);
                return;
            }

            ShowUserSelection();

        }

        /// <summary>
        /// Skips, with a debug log, saved uploads whose source no longer exists as a file or a
        /// folder. Each remaining item is posted through BeginInvoke, so the handler runs later on
        /// the UI thread, one message per item.
        /// </summary>
        private void RequeueMissingUploads()
        {
            foreach (var item in UploadFiles.Instance.All)
            {
                if (!File.Exists(item.srcPath) && !Directory.Exists(item.srcPath))
                {
                        logger.Debug("UploadFile not exist:" + item.srcPath);
                        continue;
                }
                BeginInvoke(new EventHandler<UploadFileInfo>(UploadFileInfo_After_NutstroeClient_Load), this, item);
            }
        }

        private void ResumeAttachmentUploads()
        {
            AttachmentUploadContext.Instance.ResumeUploadAttachments();
        }

        /// <summary>
        /// The tooltip switches to the setup text. Any saved user data path leads to the selection
        /// prompt; none leads to the welcome wizard.
        /// </summary>
        private void ShowUserSelection()
        {
            this.notifyIcon.Text = LocalizedResources.NOTIFYICON_TEXT_SETUP;
            var userDataPaths = SignedInUsers.Instance.GetAllUserPaths();
            if (userDataPaths.Count > 0)
            {
                PromptUserSelection(userDataPaths);
            } else
            {
                ShowWelcomeWizard();
            }
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes. The dialog's UserChoice decides the next
        /// step, not its DialogResult, and any choice value outside the three handled ones throws
        /// FatalException.
        /// </summary>
        private void PromptUserSelection(List<SignedInUsers.UserDataPath> userDataPaths)
        {
            var dialog = new UserSelecterDialog(userDataPaths);
            var ret = dialog.ShowDialog();
            var choice = dialog.UserChoice;
            switch (choice)
            {
                case UserSelecterDialog.Choice.Selected:
                    RunIntegrityCheck();
                    break;
                case UserSelecterDialog.Choice.New:
                    ShowWelcomeWizard();
                    break;
                case UserSelecterDialog.Choice.Cancel:
                    SyncExit(true);
                    break;
                default:
                    throw new FatalException("Unrecognized UserChoice state:" + choice);
            }
        }

        /// <summary>
        /// The icon is set to the exceeded-restarts state and the crash guide is shown. Failures in
        /// proxy setup or the upgrade check are logged as fatal and swallowed, so start-up does not
        /// throw from here.
        /// </summary>
        private void RecoverFromRestartLimit()
        {
            SyncRefreshNotifyIcon(NotifyIconStat.ExceedRestartLimit,null);
            ShowCrashGuideDialog();
            try
            {
                RenleniaNetManager.InitProxyFromConfigFile();
                StartUpgradeCheck(false);
            } catch (Exception e)
            {
                logger.Fatal("BeginWebAuth proxy inint failed", e);
            }
        }

        /// <summary>
        /// One wizard instance is reused; FormClosed is subscribed only when it is created, so
        /// repeated calls do not attach the handler twice.
        /// </summary>
        private void ShowWelcomeWizard()
        {
            if (welcomeWizard == null)
            {
                welcomeWizard = new WelcomeWizard(true);
                welcomeWizard.FormClosed += OnWelcomeWizardFormClosed;
            }

            welcomeWizard.Show();
            ForceTopAndStealFocus(welcomeWizard);
        }

        /// <summary>
        /// Builds that are neither production nor debug mode, running against a foreign host, show
        /// a notice and call SyncExit(true).
        /// </summary>
        private void RunIntegrityCheck()
        {
            if (!Program.IsProduction && !Program.IsDebugMode && EndPointManager.Instance.IsForeignHost)
            {
                MessageBox.Show(LocalizedResources.CAN_NOT_USE_IN_PUBLIC_RELEASE, LocalizedResources.TIPS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
                SyncExit(true);
            }

            var isDependantsAllRight = IntegrityDetectionHelper.IsDependantsAllRight();
            // The phone-verification check runs on a BackgroundWorker, keeping the UI thread free.
            // Because the worker is created on the UI thread, its completion handler runs back on
            // that thread.
            var _bgWorker = new BackgroundWorker();
            _bgWorker.DoWork += VerifyPhoneRequirement;
            _bgWorker.RunWorkerCompleted += OnCheckServerShouldVerifyPhoneCompleted;
            _bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Acts only when a numeric id argument is present; without one the result is false. A
        /// failed tray refresh is logged and ignored. The result is true only when NumericId
        /// exceeds RestartLimit, so 4 returns true and 3 returns false.
        /// </summary>
        private bool TryRefreshTrayArea()
        {
            if (startArguments.HasArgument(WatchDogNotifier.ArgumentKey.NumericId))
            {
                try {
                    SystemTrayIconRefresher.RefreshTrayArea();
                }
                catch (Exception ex) {
                    logger.Warn("Error cleaning up dead-icons in system tray", ex);   
                }
                if (startArguments.NumericId > RestartLimit)
                {
                    logger.InfoFormat("(ค・∀・ค)~~处理右键菜单失败退出:{0}", startArguments.NumericId);
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
