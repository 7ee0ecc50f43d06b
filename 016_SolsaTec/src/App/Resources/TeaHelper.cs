using System.Runtime.CompilerServices;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Tea.Net;

namespace App.Resources
{
    /// <summary>
    /// The usage events of the signed-in client (a file uploaded, an account signed up), sent through
    /// 003's TeaAgent as TeaWithoutUserHelper sends the events before sign-in. The agent posts only to
    /// the app setting Tea.ServiceUrl; without it the events are dropped on this machine.
    /// </summary>
    internal static class TeaHelper
    {
        // Event and parameter names follow TeaWithoutUserHelper's ("pc_" + what happened); the
        // tree names no others for these two events.
        private const string EVENT_PC_FILE_UPLOADED = "pc_file_uploaded";

        private const string EVENT_PC_SIGNUP_SUCCESS = "pc_signup_success";

        private const string KEY_IS_FIRST_UPLOAD = "is_first_upload";

        public static void SendFileUploadedEventAsync(bool isFirstUpload)
        {
            SendEvent(TeaEventBuilder.Create(EVENT_PC_FILE_UPLOADED, DateTimeUtils.GetCurrentUnixTimeStamp())
                .AddStringParam(KEY_IS_FIRST_UPLOAD, isFirstUpload ? "1" : "0"));
        }

        public static void SendSignUpSuccessEventAsync()
        {
            SendEvent(TeaEventBuilder.Create(EVENT_PC_SIGNUP_SUCCESS, DateTimeUtils.GetCurrentUnixTimeStamp()));
        }

        private static void SendEvent(TeaEventBuilder eventBuilder)
        {
            // TeaWithoutUserHelper's type initializer starts the agent (device id, version, header);
            // it has run already when a welcome-wizard event was sent, and runs here otherwise.
            RuntimeHelpers.RunClassConstructor(typeof(TeaWithoutUserHelper).TypeHandle);
            TeaAgent.SendEvent(eventBuilder.Build());
        }
    }
}
