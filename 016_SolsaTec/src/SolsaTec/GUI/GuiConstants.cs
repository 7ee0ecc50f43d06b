namespace SolsaTec.GUI
{
    // Constant tables the GUI files read and nothing defined. Log and message texts hold their
    // own name; the bookmark suffix is the one the favourites view lists (".nslnk", upper-cased
    // because OpenBookmarkFile compares it with the upper-cased path); the help links have no
    // known address and hold their name.

    internal static class STR
    {
        internal const string KEYWORD_CAUGHT_EXCEPTION = "KEYWORD_CAUGHT_EXCEPTION";
    }

    internal static class NotificationLogTexts
    {
        internal const string Skip_popup_for_qu_ns_notification_state = "Skip_popup_for_qu_ns_notification_state {0}";
        internal const string Failed_to_save_popup_time_for = "Failed_to_save_popup_time_for ";
    }

    internal static class RenleniaSyncOperationResources
    {
        internal const string WarnMsg_UploadingSkipped = "WarnMsg_UploadingSkipped {0}";
    }

    internal static class GlobalConst
    {
        internal const string USER_PICKER_LOAD_ACCOUNTS_FAILD = "USER_PICKER_LOAD_ACCOUNTS_FAILD";
        internal const string AUTHORIZATION_INVALID = "AUTHORIZATION_INVALID ";
    }

    internal static class NSConst
    {
        internal const string SANDBOX_BOOKMARK_SUFFIX = ".NSLNK";
    }

    internal static class RenleniaHelpDesk
    {
        internal const string SmartSync = "SmartSync";
    }

    internal static class AutomationUrl
    {
        internal const string RECOVER_SHORTCUT_HELP = "RECOVER_SHORTCUT_HELP";
    }

    internal static class IconResource
    {
        internal const string SYNCED_ICON_PATH = "SYNCED_ICON_PATH";
    }

    /// <summary>
    /// Status names the tray form's SetStatus* methods pass on (nothing calls those methods).
    /// </summary>
    internal static class SyncStatus
    {
        internal const string NoSync = "NoSync";
        internal const string Running = "Running";
        internal const string Paused = "Paused";
    }

    /// <summary>
    /// Server error codes the contact picker and the upload target dialog compare with: the
    /// RequestException codes for the same cases. No code for a locked group or for sharing outside
    /// the team that the admin disabled is known; their values are their names.
    /// </summary>
    internal static class RequestErrorCode
    {
        internal const string TEAM_NOT_EXIST = Connection.RequestException.ERROR_CODE_NO_SUCH_GROUP;
        internal const string SHARE_FOLDER_LOCKED = "SHARE_FOLDER_LOCKED";
        internal const string ADMIN_DISABLE_CUSTOM_TO_NON_TEAM_MEMBER = "ADMIN_DISABLE_CUSTOM_TO_NON_TEAM_MEMBER";
        internal const string NO_PERMISSION_MANAGE_GROUP = Connection.RequestException.ERROR_CODE_UNAUTHORIZED;
    }

    internal static class RenleniaErrorCode
    {
        internal const string AUTH_FAILED = Connection.RequestException.ERROR_CODE_AUTH_FAILED;
        internal const string NO_PERMISSION = Connection.RequestException.ERROR_CODE_SANDBOX_ACCESS_DENIED;
    }

    /// <summary>
    /// The web page where the user manages signed-in devices: no address is known; the value is
    /// its name.
    /// </summary>
    internal static class Config
    {
        internal const string USER_DEVICES_MANAGE_URL = "USER_DEVICES_MANAGE_URL";
    }

    /// <summary>
    /// Codes the e-mail and SMS passcode dialogs switch on: the RequestException codes for a wrong
    /// passcode or password and for a temporary block.
    /// </summary>
    internal static class ErrorCode
    {
        internal const string AuthFailed = Connection.RequestException.ERROR_CODE_AUTH_FAILED;
        internal const string TANOutOfCompare = Connection.RequestException.ERROR_CODE_BLOCKED_TEMPORARILY;
        internal const string SMS_INVALID_PASSCODE = Connection.RequestException.ERROR_CODE_TWOFACTOR_AUTH_FAILED;
        internal const string TEMP_ERRORCODE_SMS_BLOCKED = Connection.RequestException.ERROR_CODE_BLOCKED_TEMPORARILY;
    }

    internal static class ReturnCode
    {
        internal const System.Net.HttpStatusCode ServerError = System.Net.HttpStatusCode.InternalServerError;
    }

    /// <summary>
    /// Hit-test results of WM_NCHITTEST (winuser.h).
    /// </summary>
    internal static class MessageParam
    {
        internal static readonly System.IntPtr HTCLIENT = (System.IntPtr)1;
        internal static readonly System.IntPtr HTTRANSPARENT = (System.IntPtr)(-1);
    }

    /// <summary>
    /// The links the client is told to follow (renlenia://renlenia/&lt;command&gt;?...) through its
    /// URL pipe. No registration of the scheme is in the project; the values come from the
    /// constants' names (the edit command is the "/edit" link of the web page).
    /// </summary>
    internal static class SystemMessage
    {
        internal const string TELL_RENLENIA_SCHEME = "renlenia";
        internal const string TELL_RENLENIA_HOST = "renlenia";
        internal const string TELL_RENLENIA_EDIT_FILE = "edit";
        internal const string TELL_RENLENIA_OPEN_FILE = "open";
        internal const string TELL_RENLENIA_OPEN_LOCATION = "location";
    }
}

namespace SolsaTec.Resource
{
    /// <summary>
    /// The product name shown to the user (the resource table's RENLENIA).
    /// </summary>
    internal static class Environment
    {
        internal static string CompanyProductName
        {
            get { return App.Resources.LocalizedResources.RENLENIA; }
        }
    }
}
