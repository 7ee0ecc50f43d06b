using log4net;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;

namespace App
{
    class Bootstrapper
    {
        private static ClientWatchdog clientWatchdog;

        /// <summary>
        /// Volatile because the handle is read from event-handler threads as well as from Main.
        /// </summary>
        private static volatile EventWaitHandle keepAliveEventHandle = null;
        private const string 看门狗保活事件 = "Global\\WatchDogKeepAlivedEvent";
        private const string ClientExeName = "Renlenia.exe";
        private static readonly byte[] jwtSecretKey = Encoding.ASCII.GetBytes("JWT_SECRET_PLACEHOLDER");
        public static readonly bool DebugMode = false;
        private static readonly ILog Log = LogManager.GetLogger(typeof(Bootstrapper));

        /// <summary>
        /// Returns true only when the first argument decodes with a valid HMAC-SHA256 signature and
        /// has not expired. A missing argument, an empty argument or any decode failure gives
        /// false.
        /// </summary>
        private static bool IsLaunchTokenValid(string[] args)
        {
            if (args == null || args.Length < 1)
            {
                return false;
            }
            string token = args[0];
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }
            try
            {
                var jwt = new JWT.Builder.JwtBuilder()
                    .WithAlgorithm(new JWT.Algorithms.HMACSHA256Algorithm())
                    .WithSecret(jwtSecretKey).MustVerifySignature().Decode(token);
                return true;
            }
            catch (JWT.Exceptions.TokenExpiredException)
            {
                Log.Warn("检查检查注册检查有效期失败，密钥已过期");
            }
            catch (JWT.Exceptions.SignatureVerificationException)
            {
                Log.Warn("检查检查加密签名算法失败，无效密钥");
            }
            catch (Exception e)
            {
                Log.Warn("检查检查注册检查解析密钥失败", e);
            }
            return false;
        }

        static void Main(string[] args)
        {
            // The handler is registered first so that startup failures are also logged and end
            // with exit code -1.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            if (IsWatchdogAlreadyRunning())
            {
                return;
            }

            Log.Info("看门狗开始启动流程。Version:" + Assembly.GetEntryAssembly().GetName().Version.ToString(3));

            // An invalid token does not stop startup; the result is only passed on to the
            // watchdog.
            clientWatchdog = new ClientWatchdog(IsLaunchTokenValid(args));
            clientWatchdog.Start();

            SyncClient syncClient = new SyncClient();
            syncClient.TryRestartExplorerProgramEvent += SyncClient_TryRestartDeskProgramEvent;
            syncClient.ConfigsUpdateEventHandler += SyncClient_ConfigsUpdateEventHandler;
            syncClient.ExitRequestedEvent += SyncClient_ExitRequestedEvent;
            syncClient.LogNeedToCleanEvent += SyncClient_LogNeedToCleanEvent;
            syncClient.CopyClientLogInfoEvent += SyncClient_CopyClientLogInfoEvent;
            syncClient.CopyShellLogInfoEvent += SyncClient_CopyShellLogInfoEvent;
            syncClient.RespondToClientEvent += SyncClient_RespondToClientEvent;
            syncClient.RestartComputerEvent += SyncClient_RestartComputerEvent;
            syncClient.PrepareForEventLogErrorEvent += SyncClient_PrepareForEventLogErrorEvent;
            syncClient.ProcessCrashed += SyncClient_ProcessCrashed;
            // SyncStart runs only after every handler is attached, so no early notification
            // arrives without a subscriber.
            syncClient.SyncStart();
        }

        private static void SyncClient_LogNeedToCleanEvent(string logIndexInfoText)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("收到 P_P_LogNeedToCleanEvent 事件" + logIndexInfoText);
            }
            clientWatchdog.SecondaryArgument = logIndexInfoText;
        }

        private static void SyncClient_ConfigsUpdateEventHandler(string logIndexInfoText)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("收到 P_P_ConfigsUpdateEventHandler 事件" + logIndexInfoText);
            }
            clientWatchdog.PrimaryArgument = logIndexInfoText;
        }

        private static void SyncClient_ExitRequestedEvent()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("收到 P_P_ExitRequestedEvent 事件");
            }
            // Exits at once with code 0, without stopping the watchdog first.
            Environment.Exit(0);
        }

        private static void SyncClient_ProcessCrashed()
        {
            //让行，防止再次重启坚果云
            Log.Info("收到 P_P_ProcessCrashed 事件,sleep(3000) 防止重复重启坚果云。");
            // The watchdog is stopped before relaunching so it does not start the client at the
            // same time as this handler.
            clientWatchdog?.Stop();
            // The pause gives the crashed process time to exit before a new one starts.
            Thread.Sleep(3000);
            // The keep-alive handle is closed before exit so a newly launched watchdog can create
            // the event again.
            keepAliveEventHandle?.Close();
            // The client executable sits one folder above this assembly's folder. For example, an
            // assembly in C:\A\Watch\ points to C:\A\Renlenia.exe.
            string exePath = Path.Combine(
                Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), ClientExeName);
            bool started = ProcessUtils.StartProcessAndHandleException(new ProcessStartInfo(exePath), false);
            Log.Info("看门狗启动坚果云。,坚果云已启动。");
            // The process exits after the launch attempt whether or not the start succeeded.
            Environment.Exit(0);
        }

        private static void SyncClient_RespondToClientEvent(string logIndexInfoText)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("收到 P_P_RespondToClientEvent 事件");
            }
            clientWatchdog.QuaternaryArgument = logIndexInfoText;
        }

        private static void SyncClient_CopyShellLogInfoEvent(string logIndexInfoText)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("收到 P_P_CopyShellLogInfoEvent 事件");
            }
            clientWatchdog.LastArgument = logIndexInfoText;
        }

        private static void SyncClient_PrepareForEventLogErrorEvent()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("收到 P_P_PrepareForEventLogErrorEvent 事件");
            }
            clientWatchdog.DetachFlag = true;
        }

        private static void SyncClient_CopyClientLogInfoEvent(string logIndexInfoText)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("收到 P_P_CopyClientLogInfoEvent 事件");
            }
            clientWatchdog.TertiaryArgument = logIndexInfoText;
        }

        private static void SyncClient_RestartComputerEvent(string logIndexInfoText)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("收到 P_P_RespondToClientEvent 事件");
            }
            clientWatchdog.QuinaryArgument = logIndexInfoText;
        }

        private static void SyncClient_TryRestartDeskProgramEvent()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("收到 P_P_TryRestartDeskProgramEvent 事件");
            }
            clientWatchdog.ResetRestartLimit();
        }

        private static bool IsWatchdogAlreadyRunning()
        {
            bool createdNew = false;
            try
            {
                // The Global\ name makes this event visible across sessions. The handle is kept
                // open for the life of the process so that later instances find the name taken.
                keepAliveEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, 看门狗保活事件, out createdNew);
            }

            catch (UnauthorizedAccessException)
            {
                return true;
            }
            catch (Exception e)
            {
                Log.Fatal("检查事件是否已创建出现异常", e);
                return false;
            }

            // createdNew is false when another process already holds the event, so this instance
            // is a duplicate.
            if (!createdNew)
            {
                Log.Warn("看门狗启动过程中检测到看门狗已存在,看门狗退出");
                // Only this duplicate's own handle is released; the running instance keeps the
                // event alive.
                keepAliveEventHandle.Close();
                return true;
            }
            return false;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception error = (Exception)e.ExceptionObject;
            Log.Fatal("捕获到未被try-catch处理的异常,退出程序,运行模式:X86:" +
                    (error?.ToString()));
            Environment.Exit(-1);
        }
    }
}
