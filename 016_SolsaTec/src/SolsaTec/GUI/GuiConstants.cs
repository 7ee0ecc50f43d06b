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

    internal static class S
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
}
