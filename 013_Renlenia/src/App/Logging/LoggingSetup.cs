/*
 * Configures log4net in code, once per process. If the default repository is already configured it
 * returns; otherwise it attaches a size-rolling file appender in the user's application-data
 * folder and an error-level Sentry appender to the root logger, then sets the level to Info.
 * Exceptions go to Trace and leave logging unconfigured.
 */
using System;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net;
using System.Diagnostics;
using Pri.LongPath;


namespace App.Logging
{
    internal class LoggingSetup
    {
        public static void ConfigureLogging()
        {
            try
            {
                var repo = log4net.LogManager.GetRepository();
                // Repeat calls stop here because the hierarchy is marked configured at the end;
                // without that flag each call would add duplicate appenders.
                if (repo.Configured)
                {
                    //already configured
                    return;
                }
                var hierarchy = (Hierarchy)repo;
                var rootLogger = hierarchy.Root;

                var layout = new log4net.Layout.PatternLayout
                {
                    ConversionPattern = "[%level] %date%message %newline"
                };
                // The pattern must be activated before the layout is used.
                layout.ActivateOptions();

                var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // MinimalLock holds the file only while writing, so other processes can open it
                // between writes.
                var fileAppender = new RollingFileAppender
                {
                    File = Path.Combine(appDataFolder, ConfigStrings.Decode(9470)),
                    PreserveLogFileNameExtension = true,
                    Layout = layout,
                    MaxSizeRollBackups = 5,
                    MaximumFileSize = ConfigStrings.Decode(9523),
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    StaticLogFileName = true,
                    AppendToFile = true,
                    Name = ConfigStrings.Decode(9530),
                    LockingModel = new FileAppender.MinimalLock()
                };
                fileAppender.ActivateOptions();

                //Add file appender to logger
                rootLogger.AddAppender(fileAppender);

                var sentryAppender = new Sentry.Log4Net.SentryAppender
                {
                    Dsn = ConfigStrings.Decode(9577),
                    Threshold = log4net.Core.Level.Error,
                    Name = ConfigStrings.Decode(9709)
                };
                sentryAppender.ActivateOptions();
                rootLogger.AddAppender(sentryAppender);

                // Debug events are dropped before reaching either appender.
                rootLogger.Level = log4net.Core.Level.Info;
                hierarchy.Configured = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Failed to config logger {e}");
            }
        }

    }
}
