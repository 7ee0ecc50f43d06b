using SolsaTec.Connection;
using SolsaTec.DAO;

namespace SolsaTec.GUI
{
    /// <summary>
    /// The sign-in page's and tray form's names for values defined elsewhere: the server's error
    /// codes and payloads (RequestException), the rows where the session reads the signed-in
    /// account (SyncSession: its table, user, encrypted token and device keys) and the sandbox
    /// shortcut setting NSSandboxHelper writes. No console-account suffix is known; its value is
    /// its name.
    /// </summary>
    internal static class Const
    {
        internal const string ERRCODE_LOGIN_FAIL = RequestException.ERROR_CODE_AUTH_FAILED;
        internal const string ERRCODE_NEED_TF_AUTH = RequestException.ERROR_CODE_NEED_TWO_FACTORS_AUTHENTICATION;
        internal const string ERRCODE_NEED_SMS_AUTH = RequestException.ERROR_CODE_NEED_SMS_AUTHENTICATION;
        internal const string ERRCODE_NEED_WX_AUTH = RequestException.ERROR_CODE_NEED_WECHAT_AUTHENTICATION;
        internal const string ERRCODE_NEED_EMAIL_AUTH = RequestException.ERROR_CODE_NEED_EMAIL_AUTHENTICATION;
        internal const string ERRCODE_NEED_SETUP_TF_AUTH = RequestException.ERROR_CODE_NEED_SETUP_TWO_FACTORS_AUTH;
        internal const string ERRCODE_FORBIDDEN = RequestException.ERROR_CODE_DISABLED_BY_TEAM_ADMIN;
        internal const string PAYLOAD_BLOCKED_BY_HOST = RequestException.PAYLOAD_NOT_IN_ACCESSIBLE_NETWORK;
        internal const string ERRCODE_TOO_MANY_REQUESTS = RequestException.ERROR_CODE_BLOCKED_TEMPORARILY;
        internal const string PAYLOAD_LOGIN_TOO_OFTEN = RequestException.PAYLOAD_TOO_MANY_LOGIN_FAILURES;
        internal const string PAYLOAD_BLOCKED_BY_ANOMALY = RequestException.PAYLOAD_SUSPICIOUS_LOGIN_LOCATION;

        internal static readonly string USER_RELATED_PROPERTIES = StringTable.DecodeString(41862);
        internal static readonly string PROPERTY_USER = StringTable.DecodeString(85823);
        internal static readonly string PROPERTY_TOKEN = StringTable.DecodeString(85842);
        internal const string PROPERTY_DEVICE_ID = "auth_username";
        internal const string PROPERTY_USER_ID = Property.PROPERTY_KEY_ETP_CUSTOM_AUTH_ID;
        internal const string PROPERTY_CURRENT_VERSION = Property.PROPERTY_KEY_APP_VERSION;

        internal const string KEY_SHORTCUT_SETTINGS = "shortcut_settings";

        internal const string ENTERPRISE_CONSOLE_ACCOUNT = "ENTERPRISE_CONSOLE_ACCOUNT";
    }
}
