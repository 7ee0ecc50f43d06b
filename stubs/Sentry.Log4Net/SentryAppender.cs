// Stand-in for Sentry.Log4Net's SentryAppender: the members 013's LoggingSetup sets (Dsn, Name,
// Threshold, ActivateOptions); events are handed on to the served Sentry SDK.
using System;
using log4net.Appender;
using log4net.Core;

namespace Sentry.Log4Net
{
    public class SentryAppender : AppenderSkeleton
    {
        private IDisposable sdk;

        public string Dsn { get; set; }

        /// <exception cref="ArgumentException">The DSN is not valid (from the Sentry SDK).</exception>
        public override void ActivateOptions()
        {
            base.ActivateOptions();
            sdk = SentrySdk.Init(options => options.Dsn = Dsn);
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            var level = loggingEvent.Level >= Level.Fatal ? SentryLevel.Fatal
                : loggingEvent.Level >= Level.Error ? SentryLevel.Error
                : loggingEvent.Level >= Level.Warn ? SentryLevel.Warning : SentryLevel.Info;
            if (loggingEvent.ExceptionObject != null)
            {
                SentrySdk.CaptureException(loggingEvent.ExceptionObject);
            }
            else
            {
                SentrySdk.CaptureMessage(loggingEvent.RenderedMessage, level);
            }
        }

        protected override void OnClose()
        {
            sdk?.Dispose();
            base.OnClose();
        }
    }
}
