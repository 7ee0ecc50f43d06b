/*
 * Keeps one Sentry client for the whole process, built by the static constructor the first time
 * the class is used.
 */
using System;
using SharpRaven;

namespace Renlenia.NamespaceExt.Helpers
{
    public static class SentryHelper
    {
        /// <summary>
        /// Readonly and assigned only in the static constructor, so every caller shares this one
        /// instance.
        /// </summary>
        private static readonly RavenClient _ravenClient;
        static SentryHelper()
        {
            _ravenClient = new RavenClient("https://SENTRY_PUBLIC_KEY@sentry.example/SENTRY_PROJECT_ID");
        }
        
        public static void CaptureException(String message, Exception ex)
        {

        }

        public static void CaptureMessage(string message)
        {

        }
    }
}
