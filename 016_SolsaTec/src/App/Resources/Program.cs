/*
 * Entry point for the desktop agent. It installs global exception handlers and stops early if a
 * named event shows another instance is running. Otherwise it launches a companion executable from
 * its own folder, sets the UI culture, queues a background firewall-rule check, and then runs the
 * RenleniaGUI form on the STA thread. The named event is created in IsDuplicateInstanceExists and
 * kept in a static field for the life of the process. OnApplicationExit sets and closes that
 * event, and it is registered only when this instance created it. Both unhandled-exception paths
 * log through OnUnhandledException and then end the process with exit code -1.
 */
using Pri.LongPath;
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using SolsaTec.Common;
using System.Reflection;
using SolsaTec.Upgrade;
using SolsaTec.Helpers;
using System.Configuration;
using System.Threading;
using SyvoNor.Utils;
using SolsaTec.GUI;
using SolsaTec.Service;
using log4net;
using SolsaTec.Properties;
using SolsaTec.Utils;
using SolsaTec.Utils.Log;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace App.Resources
{
    using Resources = SolsaTec.Properties.Resources;

    static class Program
    {
        /// <summary>
        /// Companion executable started by StartMonitorService, resolved against the folder of the
        /// entry assembly rather than the current directory.
        /// </summary>
        private const string SERVICE_PROCESS_NAME = "FendaDex.exe";
        /// <summary>
        /// Handle to the named manual-reset event owned by the running instance; keeping it open
        /// keeps the name taken until OnApplicationExit sets and closes it.
        /// </summary>
        private static volatile EventWaitHandle exitEvent;

        public static readonly bool IsDebugMode = false;

        private static volatile RenleniaGUI renleniaGUI;

        private static ILog _Logger = LogManager.GetLogger(typeof(Program));

        public static readonly bool IsProduction = true;

        [STAThread]
        private static void Main(string[] argv)
        {
            // Handlers are attached first so failures in the duplicate check, in startup or in the
            // form are logged and end the process.
            Application.ThreadException += new ThreadExceptionEventHandler(ApplicationThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainUnhandledException);
            Application.EnableVisualStyles();
            // Must run before any window is created, which is why it precedes
            // RenleniaGUI.Instance.
            Application.SetCompatibleTextRenderingDefault(false);

            // A second instance returns here before it starts the companion process or reads user
            // data.
            if (IsDuplicateInstanceExists()) { return; }
            StartMonitorService();
            _Logger.Info(Resources.RenleniaAgentStartupLogFmt + SolsaTec.Upgrade.UpgradeThread.CURRENT_VERSION);

            /* Initialize UserDataPathHelper to locate userdata file correctly for old users */
            UserDataPathHelper.Init();
            // The culture is set on this thread before the form is built, so the form's resources
            // load in the chosen language.
            InitializeThreadUICuture();
            // Only queues work on the thread pool; it returns at once and runs alongside form
            // creation.
            StartRenleniaGUI();

            renleniaGUI = RenleniaGUI.Instance;
            // Command-line arguments reach the form before Application.Run starts the message
            // loop.
            renleniaGUI.SyncSetStartArgs(argv);
            Application.Run(renleniaGUI);
        }

        private static void StartMonitorService()
        {
            var serviceProcess = new System.Diagnostics.Process();
            var servicePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), SERVICE_PROCESS_NAME);
            serviceProcess.StartInfo.FileName = servicePath;
            // If the file cannot be started, Process.Start throws; Application.Run has not begun,
            // so the exception goes to CurrentDomainUnhandledException.
            bool result = serviceProcess.Start();
        }

        /// <summary>
        /// Make sure only one instance of renlenia agent is running.
        /// </summary>
        private static bool IsDuplicateInstanceExists()
        {
            bool mulitpleInstance;
            try
            {
                // The out flag is true only when this call created the event; false means another
                // process already holds an event with this name.
                exitEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"SolsaTecExitEvent", out mulitpleInstance);
            }
            catch (UnauthorizedAccessException)
            {
                // There is a event with that name in Global namespace and the user is not in administrator group
                // assume another process is occupied the event
                return true;
            }
            catch (Exception e)
            {
                // Any other failure is logged and startup continues as if no other instance
                // existed; exitEvent stays unset and no exit handler is registered.
                _Logger.Fatal(Resources.RenleniaAgentStartEventFailedFmt, e);
                return false;
            }

            if (!mulitpleInstance)
            {
                _Logger.Fatal(Resources.SolsaTecMain_IsDuplicateInstanceExists_Error__Only_one_instance_can_run_);
                // Closes only this process's handle; the other instance's event stays open.
                exitEvent.Close();
                return true;
            }
            // Registered only after this process created the event, so the precondition in
            // OnApplicationExit holds.
            Application.ApplicationExit += new EventHandler(OnApplicationExit);
            return false;
        }

        private static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                OnUnhandledException(e.Exception);
            }
            finally
            {
                // Exit runs in finally so the process ends even if logging or the message box
                // throws.
                Environment.Exit(-1);
            }
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject that is not an Exception becomes null, which falls through to
                // the Fatal log.
                OnUnhandledException(e.ExceptionObject as Exception);
            }
            finally
            {
                Environment.Exit(-1);
            }
        }

        private static void OnApplicationExit(object sender, EventArgs e)
        {
            Preconditions.CheckState(exitEvent != null);
            // Signals the named event for anything waiting on it, then releases this process's
            // handle.
            bool result = exitEvent.Set();
            exitEvent.Close();
            ShellHelper.CloseShellServiceRefresher();
        }

        private static void OnUnhandledException(Exception e)
        {
            // Configuration errors get a warning and a Yes/No prompt; Yes opens the configuration
            // file. The calling handler still exits the process afterwards.
            if (e is ConfigurationErrorsException)
            {
                _Logger.Warn(Resources.SolsaTecMain_OnUnhandledException_Found_unhandled_exception__Configuration_file_may_be_broken__, e);
                if(MessageBox.Show(LocalizedResources.MEET_CONFIGURATIONS_ERROR, LocalizedResources.TIPS_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    bool success = WebLinks.OpenUrl(NsConfig.Instance.ConfigFile);
                }
                return;
            }
            _Logger.Fatal(Resources.SolsaTecMain_OnUnhandledException_Unhandled_exception_, e);
        }

        private static void InitializeThreadUICuture()
        {
            try
            {
                int id = NsConfig.Instance.LanguageId;
                // Zero or less means no language is stored in the settings.
                if (id <= 0)
                {
                    // Only get install language id if user didn't choose language
                    if (RegistryUtils.TryGetInstallLanguage(out id))
                    {
                        // Saves the install language into the settings, so later starts use it
                        // without reading the registry.
                        NsConfig.Instance.LanguageId = id;
                        _Logger.Info(string.Format(Resources.RenleniaAgentIgnoreSettingFileForInstallLanguageFmt, id));
                    }
                }
                // Called with whatever id resulted, including a non-positive one when neither the
                // settings nor the registry supplied a language.
                GUIHelper.TrySetThreadCurrentUiCulture(Thread.CurrentThread, id);
            }
            catch (Exception ex)
            {
                // Failures are only logged; startup continues and the thread keeps its current UI
                // culture.
                _Logger.Warn(Resources.SolsaTecMain_SetThreadUICuture_Exception_on_setting_thread_ui_culture___lang_id_default_is_0___But_you_can_expect_error_message_in_other_language_, ex);
            }
        }

        private static void StartRenleniaGUI()
        {
            // Runs on a pool thread so the firewall check, and any elevation prompt, does not hold
            // up the UI.
            ThreadPool.QueueUserWorkItem((state) =>
            {
                try
                {                    
                    var client = Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, "SolsaTec.exe");
                    var ruleName = Resources.Renlenia;
                    var installDir = DirectoryUtils.RENLENIA_INSTALL_DIR;
                    var exePath = Path.Combine(installDir, "SolsaTec.exe");
                    var fallbackCommandLine = Resources.cmdargv_AddRenleniaPrivateNetwork_name + ruleName + Resources.cmdargv_AddRenleniaPrivateNetwork_dir + exePath + Resources.cmdargv_AddRenleniaPrivateNetwork_cmd;
                    // A rule is requested only when none exists for this name and path, so later
                    // starts skip this step.
                    if (!WinFirewallUtils.IsFirewallExceptionRuleExists(ruleName, exePath))
                    {
                        // The path is quoted because the install directory may contain spaces; a
                        // null rule name becomes an empty argument.
                        var args = new string[] { "addapp", Resources.cmdargv_AddRenleniaPrivateNetwork_FirewallScript, client, Resources.cmdargv_AddRenleniaPrivateNetwork_rule, ruleName ?? "", "\"" + exePath + "\"" };
                        // Both the argument list and the prebuilt fallbackCommandLine are passed;
                        // ProcessUtils decides which one is used.
                        ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(client, args, fallbackCommandLine, null);
                    }
                }
                catch (Exception ex)
                {
                    // Without this catch, an exception on the pool thread would reach
                    // CurrentDomainUnhandledException and end the process; here it is only logged.
                    _Logger.Warn(Resources.cmdargv_Renlenia_NsGuiStartup_ExpFailedToStartNsGui, ex);
                }                
            });            
        }

    }
}
