/*
 * Static wrapper around one log4net logger that routes each write by LogLevel through a table of
 * per-level actions. Each action logs only if its level is enabled. The static constructor builds
 * that table and loads log4net's XML configuration. NotifyAppender, if configured, formats each
 * event with its layout and hands it to BadgeLogManager. The Appender property locates it by
 * searching the repositories of the current loggers.
 */
using log4net;
using log4net.Appender;
using System;
using System.Collections.Generic;
using System.IO;

namespace SolsaTec.Badge.DebugTool.Logging
{
    public static class Log
    {
        private static readonly ILog logger;
        private static Dictionary<LogLevel, Action<string, Exception?>> actions;

        static Log()
        {
            logger = LogManager.GetLogger(typeof(Log));
            // Actions is public and settable; Write looks up its entry by level, so a replaced
            // table lacking a level makes the dictionary indexer throw KeyNotFoundException.
            Actions = new Dictionary<LogLevel, Action<string, Exception?>>() { { LogLevel.Debug,  DebugAction } , { LogLevel.Error, ErrorAction }, { LogLevel.Fatal,FatalAction }, { LogLevel.Info,InfoAction } , { LogLevel.Warning,WarnAction } };
            // Loads log4net settings from the application's configuration file.
            log4net.Config.XmlConfigurator.Configure();
        }

        public static Dictionary<LogLevel, Action<string, Exception?>> Actions { get => actions; set => actions = value; }

        public static void Write(LogLevel level, string message, Exception? ex = null)
        {
            // Null or empty messages are dropped silently, before any range check.
            if (!string.IsNullOrEmpty(message))
            {
                // Only numeric levels 0 to 4 are accepted; any other value cast to LogLevel
                // throws.
                if ((int)level > 4 || (int)level < 0)
                {
                    throw new ArgumentOutOfRangeException("The parameter of Level was out of range.");
                }
                Actions[level].Invoke(message, ex);
            }

        }


        private static void DebugAction(string message, Exception? ex)
        {
            if (logger.IsDebugEnabled) logger.Debug(message, ex);
        }
        private static void ErrorAction(string message, Exception? ex)
        {
            if (logger.IsErrorEnabled) logger.Error(message, ex);
        }
        private static void FatalAction(string message, Exception? ex)
        {
            if (logger.IsFatalEnabled) logger.Fatal(message, ex);
        }
        private static void InfoAction(string message, Exception? ex)
        {
            if (logger.IsInfoEnabled) logger.Info(message, ex);
        }
        private static void WarnAction(string message, Exception? ex)
        {
            if (logger.IsWarnEnabled) logger.Warn(message, ex);
        }

        public static NotifyAppender? Appender
        {
            get
            {
                // Returns the first NotifyAppender found, or null when no current logger's
                // repository has one.
                foreach (ILog logger in LogManager.GetCurrentLoggers())
                {
                    foreach (var apder in logger.Logger.Repository.GetAppenders())
                    {
                        var notifyAppender = apder as NotifyAppender;
                        if (notifyAppender != null)
                        {
                            return notifyAppender;
                        }

                    }
                }
                return null;
            }
        }
    }

    public class NotifyAppender : AppenderSkeleton
    {
        protected override void Append(log4net.Core.LoggingEvent loggingEvent)
        {
            var sr = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            this.Layout.Format(sr, loggingEvent);
            // Trims "\n" and then "\r" from the end, so "text\r\n" becomes "text".
            BadgeLogManager.Instance.AppendLog(new BadgeLog(loggingEvent.Level, sr.ToString().TrimEnd('\n').TrimEnd('\r'), loggingEvent.ExceptionObject));
        }
    }

}
