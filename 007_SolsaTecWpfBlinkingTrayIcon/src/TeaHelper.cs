/*
 * Sends a single analytics event through TeaAgent. The static constructor runs before the first
 * event and initializes the agent with the assembly's three-part version, a custom header and the
 * startup user id.
 */
using System;
using System.Reflection;
using SyvoNor.Utils;
using Tea.Net;

namespace SolsaTec.Wpf.BlinkingTrayIcon
{
    public static class TeaHelper
    {
        const string eventId = "pc_trayicon_display_tasks";
        static readonly Version version;

        static TeaHelper()
        {
            version = Assembly.GetExecutingAssembly().GetName().Version;
            var versionString = version.ToString(3);
            TeaAgent.Initialize(null, versionString, headerBuilder =>
            {
                headerBuilder.AddCustomHeader(Constants.RealClientApplicationHeaderKey, Constants.RealClientCoreOnPresentation);
            });
            TeaAgent.UpdateUserId(StartupArgs.UserId);
        }
        
        public static void SendNoticeOpenActivityHomePage()
        {
            TeaAgent.SendEvent(TeaEventBuilder.Create(eventId, DateTimeUtils.GetCurrentUnixTimeStamp()).Build());
        }
    }
}
