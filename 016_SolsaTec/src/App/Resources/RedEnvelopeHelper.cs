// Stand-in: the "red envelope" first-upload reward is a promotion service of the vendor's site
// (not rebuilt, like ad and billing services). Only non-production builds call it; here it logs.
using log4net;

namespace App.Resources
{
    internal static class RedEnvelopeHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RedEnvelopeHelper));

        public static void SendFirstFileUploadedRequestAsync()
        {
            Log.Info("First file uploaded (the reward service is not part of this build).");
        }
    }
}
