/*
 * Starts the client. It installs handlers that log any unhandled exception and exit with -1, and
 * refuses to run beside an existing instance by creating a named event. It then launches a
 * companion executable from the program folder and runs the main form's message loop. The event is
 * held for the process's life, then signaled and closed on application exit.
 */
using log4net;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SolsaTec.Upgrade;
using System.Reflection;

namespace SolsaTec
{
    static class Program
    {
        private const String KEEPALIVE_EVENT_NAME = "SolsaTecKeepAlivedEvent";
        private const String WATCH_DOG_PROCESS_NAME = "FendaDex.exe";

        private static volatile EventWaitHandle keepAliveEvent = null;
        private static volatile RenleniaGUI mainForm = null;

        public static readonly bool IS_DEBUG = false;
        public static readonly bool IS_ENTERPRISE = false;

        public static readonly bool IsDebugMode = false;
        public static readonly bool IsProduction = true;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // 为主UI线程定义异常处理
            Application.ThreadException += new ThreadExceptionEventHandler(OnUIUnhandledException);
            // 为非UI线程定义异常处理
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnNonUIUnhandledException);


            // Both calls must precede creating any window; the exception handlers come first so
            // failures in the rest of startup are logged too.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // A duplicate returns before the companion is launched, so only the first instance
            // starts it.
            if (IsDuplicateInstance())
            {
                return;
            }

            StartWatchDog();

            log.Info("Current renlenia version is " + UpgradeThread.CURRENT_VERSION);
            // The client's data folders (app data, logs, config, web edit, user root) are made
            // before the tray form uses them, as the later copy of this entry point does.
            UserDataPathHelper.Init();
            mainForm = RenleniaGUI.Instance;
            mainForm.SyncSetStartArgs(args);
            Application.Run(mainForm);
        }

        private static void StartWatchDog()
        {
            Process p = new Process();
            // The companion is looked up beside the entry assembly, not in the working directory;
            // if Process.Start throws this early, the AppDomain handler logs it and exits.
            string execPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string execFile = Path.Combine(execPath, WATCH_DOG_PROCESS_NAME);
            p.StartInfo.FileName = execFile;
            p.Start();
        }

        private static bool IsDuplicateInstance()
        {
            bool createNew = false;
            try
            {
                // createNew is false when an event of this name already exists, which marks a
                // running instance.
                keepAliveEvent = new EventWaitHandle(false, EventResetMode.ManualReset, KEEPALIVE_EVENT_NAME, out createNew);
            }
            catch (Exception ex)
            {
                log.Fatal("Can't open the killed event. The error message is " + ex);
                // If the event cannot be created, startup goes on as the only instance, without
                // the exit handler.
                return false;
            }
            if (!createNew)
            {
                log.Fatal("The killed event has been opend. So there is another process has been initialized.");
                keepAliveEvent.Close();
                return true;
            }
            // Only the instance that created the event registers the handler that signals it.
            Application.ApplicationExit += new EventHandler(OnApplicationExit);
            return false;
        }

        /// <summary>
        /// Handle exception on main thead
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnUIUnhandledException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                HandleException(e.Exception);
            }
            finally
            {
                // Exit sits in finally so the process ends with -1 even if logging throws.
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Handle exception from non main thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnNonUIUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                HandleException((Exception)e.ExceptionObject);
            }
            finally
            {
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Handle the close event of mainForm
        /// This is also a part of main thread
        /// </summary>
        private static void OnApplicationExit(object sender, EventArgs e)
        {
            Preconditions.CheckState(keepAliveEvent != null);
            // Set releases anything waiting on the named event; as a manual-reset event it stays
            // signaled instead of releasing a single waiter.
            keepAliveEvent.Set();
            keepAliveEvent.Close();
        }

        private static void HandleException(Exception e)
        {
            log.Error("Uncaught exception", e);
        }

        /// <summary>
        /// Declared last, yet static initialization assigns it before its first use.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(Program));
    }
}
