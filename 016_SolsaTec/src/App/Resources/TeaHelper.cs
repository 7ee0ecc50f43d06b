// Stand-in: usage analytics (the vendor's Tea event service) are not sent from this build; the
// upload event the traffic monitor reports and the sign-up event are logged only, so no request leaves the machine.
using log4net;

namespace App.Resources
{
    internal static class TeaHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TeaHelper));

        public static void SendFileUploadedEventAsync(bool isFirstUpload)
        {
            Log.Debug("File uploaded event (first upload: " + isFirstUpload + "), not sent.");
        }

        public static void SendSignUpSuccessEventAsync()
        {
            Log.Debug("Sign-up success event, not sent.");
        }
    }
}
