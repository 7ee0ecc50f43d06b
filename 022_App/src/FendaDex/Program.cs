/*
 * Entry point of a single-instance watchdog process. A process-wide named event detects whether
 * another copy is already running, and if so the process ends at once. Otherwise it starts the
 * WatchDog thread and wires each pipe-server event to a handler. Those handlers either store a
 * value on the watchdog for the next client launch or end the process.
 */
using System;
using System.Threading;
using log4net;

namespace FendaDex {
    class Program {

        /* Used to determine that whether this application is running in a debug mode. */
        public static readonly Boolean IS_DEBUG = false;

        private const String KEEPALIVE_EVENT_NAME = @"WatchDogKeepAlivedEvent";

        /// <summary>
        /// Shared by every static handler, including the unhandled-exception hook.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(Program));

        private static WatchDog watchDog;

        /// <summary>
        /// Kept in a static field so the named event handle stays open for the life of the process;
        /// while it is open, a second instance finds the name already taken.
        /// </summary>
        private static volatile EventWaitHandle keepAliveEvent;

        static void Main(string[] args) {
            AppDomain current = AppDomain.CurrentDomain;
            // Registered before anything else so that a failure during startup is still logged and
            // ends the process with exit code -1.
            current.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);
            if (!IsDuplicateInstance()) {
                // The watchdog must exist before the handlers are attached, because every handler
                // dereferences it.
                watchDog = new WatchDog();
                watchDog.Start();
                NamedPipeServer ns = new NamedPipeServer();
                ns.ResetTearDownCounterEvent += server_ResetTearDownCounterEvent;
                ns.MigrateHomeEvent += server_MigrateHomeEvent;
                ns.ExitEvent += server_ExitEvent;
                ns.SelectiveSyncEvent += server_SelectiveSyncEvent;
                ns.SwitchAccountEvent += server_SwitchAccountEvent;
                // When SyncStart returns, Main ends; the watchdog thread is a background thread,
                // so it will not keep the process alive on its own.
                ns.SyncStart();
            }
        }

        static void server_SwitchAccountEvent(string msg) {
            if (log.IsDebugEnabled) {
                log.Debug("Receive switch account event");
            }
            // Each setter only stores the value; the watchdog reads it and clears it the next time
            // it launches the client, so a newer message replaces an unused older one.
            watchDog.SwitchAccount = msg;
        }

        private static void server_ResetTearDownCounterEvent() {
            if (log.IsDebugEnabled) {
                log.Debug("Receive reset tear down counter event.");
            }
            watchDog.ResetTearDownCounter();
        }

        private static void server_MigrateHomeEvent(string msg) {
            if (log.IsDebugEnabled) {
                log.Debug("Receive migrate event: " + msg);
            }
            watchDog.MigratePath = msg;
        }

        private static void server_SelectiveSyncEvent(string msg) {
            if (log.IsDebugEnabled) {
                log.Debug("Receive selective sync event: " + msg);
            }
            watchDog.IgnorePath = msg;
        }

        private static void server_ExitEvent() {
            if (log.IsDebugEnabled) {
                log.Debug("Receive exit event, watch dog exit.");
            }
            // Exits the whole process, which also stops the background watchdog thread.
            Environment.Exit(0);
        }

        /**
         * <p>For the watch dog is a type of single instance processing. It can
         * not be launched again when it has been launched.</p>
         */
        private static Boolean IsDuplicateInstance() {
            Boolean created = false;
            try {
                // Creates the event if the name is free; created comes back false when another
                // process already owns an event with this name.
                keepAliveEvent = new EventWaitHandle(false, EventResetMode.ManualReset, KEEPALIVE_EVENT_NAME, out created);
            }
            catch (Exception e) {
                log.Fatal("Can't open the killed event. The error message is " + e);
                // If the event cannot be created at all, the method reports no duplicate, so the
                // watchdog still starts rather than silently refusing to run.
                return false;
            }
            if (!created) {
                log.Fatal("The killed event has been opend. So there is another watch dog is running.");
                // Only the duplicate closes its handle; the running instance keeps its own handle
                // open.
                keepAliveEvent.Close();
                return true;
            }
            return false;
        }

        private static void UnhandledExceptionHandler(Object sender, UnhandledExceptionEventArgs args) {
            Exception exception = (Exception)args.ExceptionObject;
            log.Fatal("Unhandled exception: " + exception.ToString());
            Environment.Exit(-1);
        }
    }
}
