/*
 * Keeps a client executable running from a background thread. The thread repeatedly opens a named
 * event that the client holds. When that event no longer exists, the client is treated as gone and
 * is started again from the watchdog's own folder. MainProcessTearDownCounter limits how many
 * restarts can happen in quick succession. Before each launch, the migrate, ignore and
 * switch-account values set from pipe events are taken and cleared, then passed as command-line
 * arguments. The setters and the take-and-clear getters lock the same object, because the pipe
 * thread writes these values while the watchdog thread reads them.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using log4net;
using System.IO;
using SyvoNor.Utils;
using System.Reflection;

namespace FendaDex {
    class WatchDog {

        /// <summary>
        /// The client is expected to create an event with this name while it is running; its
        /// absence is the watchdog's only signal that the client is down.
        /// </summary>
        private const String KEEPALIVE_EVENT_NAME = "SolsaTecKeepAlivedEvent";

        private const String CLIENT_PROCESS_NAME = "SolsaTec.exe";

        private readonly MainProcessTearDownCounter tearDownCounter;

        private readonly Thread watchDogThread;

        private static readonly ILog log = LogManager.GetLogger(typeof(WatchDog));

        private String migratePath;

        private String ignorePath;

        private String switchAccount;

        public WatchDog() {
            this.tearDownCounter = new MainProcessTearDownCounter();
            this.watchDogThread = new Thread(new ThreadStart(KeepClientAlive));
            // Marked as a background thread so that the process can end when Main returns or Exit
            // is called, without this loop blocking shutdown.
            this.watchDogThread.IsBackground = true;
        }

        public void Start() {
            this.watchDogThread.Start();
        }

        public void ResetTearDownCounter() {
            this.tearDownCounter.Reset();
        }

        public String MigratePath {
            set {
                lock (this) {
                    this.migratePath = value;
                }
            }
        }

        public String IgnorePath {
            set {
                lock (this) {
                    this.ignorePath = value;
                }
            }
        }

        public String SwitchAccount {
            set {
                lock (this) {
                    this.switchAccount = value;
                }
            }
        }

        /// <summary>
        /// Get the migration path from watch dog then cleared the migration path
        /// stored in the watch dog.
        /// </summary>
        private String GetMigratePathAndDiscardIt() {
            String path;
            lock (this) {
                path = this.migratePath;
                this.migratePath = null;
            }
            return path;
        }

        /// <summary>
        /// Get the ignore path from watch dog then clear the ignore path stored
        /// in the watch dog.
        /// </summary>
        private String GetIgnorePathAndDiscardIt() {
            String path;
            lock (this) {
                path = this.ignorePath;
                this.ignorePath = null;
            }
            return path;
        }

        /// <summary>
        /// Same take-and-clear pattern as the two getters above, so that an account switch is
        /// passed to only one launch.
        /// </summary>
        private String getSwitchAccountParamAndDiscardIt() {
            String destAccount;
            lock (this) {
                destAccount = this.switchAccount;
                this.switchAccount = null;
            }
            return destAccount;
        }

        /// <summary>
        /// Loops forever. It leaves only by breaking in debug mode or by ending the process once
        /// the restart limit is reached.
        /// </summary>
        private void KeepClientAlive() {
            while (true) {
                try {
                    using (EventWaitHandle eventWaitHandle = EventWaitHandle.OpenExisting(KEEPALIVE_EVENT_NAME)) {
                        // Waits up to 5 seconds for the event to be signalled; either way the
                        // handle is disposed and reopened on the next pass, which re-checks that
                        // the client still exists.
                        if (eventWaitHandle.WaitOne(new TimeSpan(0, 0, 5), true)) {
                            /* Due to the limits of read-write lock, the thread will wait about 3 seconds. */
                            Thread.Sleep(new TimeSpan(0, 0, 3));
                        }
                    }
                }
                catch (WaitHandleCannotBeOpenedException) {
                    if (Program.IS_DEBUG) {
                        this.OnRestartLimitExceed();
                        break;
                    }
                    /* 
                     * The renlenia client was torn down. We should try to restart
                     * it if it is not disabled.
                     */
                    if (this.tearDownCounter.CountTearDown()) {
                        /* Start the client. This operation is blocked. */
                        Process p = new Process();
                        // The client is looked up next to the watchdog's own executable, not on
                        // PATH or in the working directory.
                        String dirString = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                        String exePath = Path.Combine(dirString, CLIENT_PROCESS_NAME);
                        p.StartInfo.FileName = exePath;
                        this.ConfigStartInfo(p.StartInfo);
                        try {
                            p.Start();
                            /* 
                             * Sleep for some time to ensure the event of killing has been 
                             * handled at the client.
                             */
                            p.WaitForExit();
                        }
                        catch (Exception e) {
                            // A failed start is logged but still counts as a teardown, so repeated
                            // failures reach the restart limit and end the watchdog.
                            log.Error("Could not start client: " + exePath, e);
                        }
                        // The 5-second pause gives a new client time to create its event before
                        // the next OpenExisting check.
                        Thread.Sleep(new TimeSpan(0, 0, 5));
                    }
                    else {
                        this.OnRestartLimitExceed();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the client command line, which always starts with the current teardown count. For
        /// example, a count of 2 and a migrate path of C:\My Docs gives: --restart=2
        /// "--migrate=C:\My Docs".
        /// </summary>
        private void ConfigStartInfo(ProcessStartInfo startInfo) {
            StringBuilder builder = new StringBuilder();
            builder.Append("--restart=").Append(this.tearDownCounter.TearDownCount);
            /* Attach the last migration path. */
            String path = this.GetMigratePathAndDiscardIt();
            // Each value is read and cleared first, so it is sent to exactly one launch even if
            // that launch fails.
            if (!String.IsNullOrEmpty(path)) {
                builder.Append(' ').Append(QuoteArgument("--migrate=" + path));
            }
            /* Attach the last selective sync path. */
            String ignorePath = this.GetIgnorePathAndDiscardIt();
            if (!String.IsNullOrEmpty(ignorePath)) {
                builder.Append(' ').Append(QuoteArgument("--ignorepath=" + ignorePath));
            }
            String destAccount = this.getSwitchAccountParamAndDiscardIt();
            if (!String.IsNullOrEmpty(destAccount)) {
                builder.Append(' ').Append(QuoteArgument("--switch-account=" + destAccount));
            }
            startInfo.Arguments = builder.ToString();
        }

        /// <summary>
        /// Quote a single command line argument so that it is parsed back as one argument.
        /// </summary>
        private static String QuoteArgument(String arg) {
            // Returns the argument unchanged when it is non-empty and has no whitespace or quote;
            // an empty argument becomes "" so that it still counts as one argument.
            if (arg.Length > 0 && arg.IndexOfAny(new char[] { ' ', '\t', '\n', '\v', '"' }) < 0) {
                return arg;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append('"');
            int backslashes = 0;
            foreach (char c in arg) {
                // Backslashes are only counted here; how many to write depends on what follows
                // them.
                if (c == '\\') {
                    backslashes++;
                    continue;
                }
                if (c == '"') {
                    // Backslashes before a quote are doubled and one more is added to escape the
                    // quote itself; for example, a\"b becomes a\\\"b inside the quotes.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else if (backslashes > 0) {
                    // Backslashes not followed by a quote are literal and are copied unchanged.
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            if (backslashes > 0) {
                // Trailing backslashes are doubled so that the closing quote is not escaped; C:\a
                // b\ becomes "C:\a b\\".
                sb.Append('\\', backslashes * 2);
            }
            sb.Append('"');
            return sb.ToString();
        }

        private void OnRestartLimitExceed() {
            Environment.Exit(0);
        }

        /// <summary>
        /// Decides whether another restart is allowed. Teardowns that come within 10 minutes of the
        /// previous one add to a running count, and a longer gap starts the count again at 1.
        /// </summary>
        private class MainProcessTearDownCounter {

            private const int MAX_TEAR_DOWN_TIME = 10;

            private const int THRESHOLD_MINUTES = 10;

            private DateTime lastTearDownTime;
            
            private int tearDownCount;

            private object lockObject = new object();

            public MainProcessTearDownCounter() {
                // Tick 0 lies far in the past, so the first teardown is always outside the window
                // and sets the count to 1.
                this.lastTearDownTime = new DateTime(0);
            }

            public int TearDownCount { 
                get {
                    int count;
                    lock (lockObject) {
                        count = this.tearDownCount;
                    }
                    return count;
                }
            
            }

            /// <summary>
            /// Calculate the restart count of the client process.
            /// </summary>
            /// <returns><code>false</code> if the count is exceed the max value</returns>
            public bool CountTearDown() {
                bool result;
                lock (this.lockObject) {
                    // The window is measured from the most recent teardown, not from the first
                    // one, so restarts spaced under 10 minutes apart keep adding to the count
                    // indefinitely.
                    DateTime lastTime = this.lastTearDownTime.AddMinutes(THRESHOLD_MINUTES);
                    DateTime now = DateTime.Now;
                    if (now <= lastTime) {
                        this.tearDownCount++;
                    }
                    else {
                        this.tearDownCount = 1;
                    }
                    this.lastTearDownTime = now;
                    // Restarts are allowed for counts 1 to 9. The tenth teardown in a row, each
                    // within 10 minutes of the last, returns false, and the watchdog then exits.
                    if (this.tearDownCount >= MAX_TEAR_DOWN_TIME) {
                        result = false;
                    }
                    else
                        result = true;
                }
                return result;
            }

            /// <summary>
            /// Reset the restart clock. When the client is working, this counter should be reset.
            /// </summary>
            public void Reset() {
                lock (this.lockObject) {
                    this.tearDownCount = 0;
                    // Setting the time back to tick 0 makes the next teardown start a fresh count
                    // of 1, and until then TearDownCount reports 0.
                    this.lastTearDownTime = new DateTime(0);
                }
            }
        }
    }
}
