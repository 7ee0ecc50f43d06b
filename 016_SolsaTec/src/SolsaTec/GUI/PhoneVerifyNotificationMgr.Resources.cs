namespace Renlenia.Properties
{
    /// <summary>
    /// Names PhoneVerifyNotificationMgr reads: the settings table that keeps when each
    /// verification or binding prompt was last shown.
    /// </summary>
    internal static class Resources
    {
        internal const string Notification = "notification";
    }
}

namespace SolsaTec.GUI
{
    /// <summary>
    /// Keys, in the notification table, of PhoneVerifyNotificationMgr's prompt state; each key is
    /// its own name.
    /// </summary>
    internal static class NotificationKeys
    {
        internal const string PROMPT_POPUP_DATE = "PROMPT_POPUP_DATE";
        internal const string PROMPT_POPUP_COUNTDOWN = "PROMPT_POPUP_COUNTDOWN";
        internal const string PROMPT_POPUP_COUNTDOWN_STARTED = "PROMPT_POPUP_COUNTDOWN_STARTED";
        internal const string PROMPT_POPUP_STEP = "PROMPT_POPUP_STEP";
    }
}
