using System.Drawing;
using System.Globalization;
using System.Resources;

namespace App.Logging
{
    /// <summary>
    /// The texts and menu pictures of the namespace extension (UiStrings.resx). The texts were not in the
    /// tree: each value is its key. The pictures were not either: each is one blank placeholder image; the
    /// new-document templates are empty files. The menu verbs are command names the items switch on, not shown
    /// to the user: constants, each its own name.
    /// </summary>
    internal static class UiStrings
    {
        private static readonly ResourceManager Manager = new ResourceManager("App.Logging.UiStrings", typeof(UiStrings).Assembly);

        private static Image placeholder;

        internal static CultureInfo Culture { get; set; }

        private static string Get(string name) => Manager.GetString(name, Culture);

        private static Image Placeholder => placeholder ?? (placeholder = new Bitmap(16, 16));

        internal static string CANNOT_COPY_SANDBOX_ROOT_TO_THIS_LOCATION => Get(nameof(CANNOT_COPY_SANDBOX_ROOT_TO_THIS_LOCATION));
        internal static string COLUMN_AVAILABILITY => Get(nameof(COLUMN_AVAILABILITY));
        internal static string COLUMN_DATA_MODIFIED => Get(nameof(COLUMN_DATA_MODIFIED));
        internal static string COLUMN_NAME => Get(nameof(COLUMN_NAME));
        internal static string COLUMN_SIZE => Get(nameof(COLUMN_SIZE));
        internal static string COLUMN_STATUS => Get(nameof(COLUMN_STATUS));
        internal static string COLUMN_TYPE => Get(nameof(COLUMN_TYPE));
        internal static string COLUMN_VALUE_AVAILABLE_OFFLINE => Get(nameof(COLUMN_VALUE_AVAILABLE_OFFLINE));
        internal static string COLUMN_VALUE_ONLINE_ONLY => Get(nameof(COLUMN_VALUE_ONLINE_ONLY));
        internal static string COPY_NAME_COUNTER_PART => Get(nameof(COPY_NAME_COUNTER_PART));
        internal static string DIALOG_LINE_DESTINATION => Get(nameof(DIALOG_LINE_DESTINATION));
        internal static string DIALOG_LINE_OPERATION => Get(nameof(DIALOG_LINE_OPERATION));
        internal static string DIALOG_TITLE_DOWNLOADING => Get(nameof(DIALOG_TITLE_DOWNLOADING));
        internal static string DOWNLOAD_AND_SYNC => Get(nameof(DOWNLOAD_AND_SYNC));
        internal static string DOWNLOAD_AND_SYNC_FILE_HELP => Get(nameof(DOWNLOAD_AND_SYNC_FILE_HELP));
        internal static string DOWNLOAD_AND_SYNC_FOLDER_HELP => Get(nameof(DOWNLOAD_AND_SYNC_FOLDER_HELP));
        internal const string DOWNLOAD_AND_SYNC_VERB = nameof(DOWNLOAD_AND_SYNC_VERB);
        internal static string DO_NOT_HAVE_WRITE_ACCESS => Get(nameof(DO_NOT_HAVE_WRITE_ACCESS));
        internal static string DROP_ITEM_PATH_FORMAT => Get(nameof(DROP_ITEM_PATH_FORMAT));
        internal static string FAILED_TO_CREATE_FILE => Get(nameof(FAILED_TO_CREATE_FILE));
        internal static string FAILED_TO_CREATE_FOLDER => Get(nameof(FAILED_TO_CREATE_FOLDER));
        internal static string INVITE_FRIEND_TO_SYNC => Get(nameof(INVITE_FRIEND_TO_SYNC));
        internal static string MENU_ITEM_ADD_BOOKMARK => Get(nameof(MENU_ITEM_ADD_BOOKMARK));
        internal static string MENU_ITEM_ADD_BOOKMARK_HELP => Get(nameof(MENU_ITEM_ADD_BOOKMARK_HELP));
        internal const string MENU_ITEM_ADD_BOOKMARK_VERB = nameof(MENU_ITEM_ADD_BOOKMARK_VERB);
        internal static string MENU_ITEM_CANCEL_JOIN => Get(nameof(MENU_ITEM_CANCEL_JOIN));
        internal static string MENU_ITEM_COPY => Get(nameof(MENU_ITEM_COPY));
        internal static string MENU_ITEM_COPY_HELP => Get(nameof(MENU_ITEM_COPY_HELP));
        internal const string MENU_ITEM_COPY_VERB = nameof(MENU_ITEM_COPY_VERB);
        internal static string MENU_ITEM_CREATE_DESKTOP_SHORTCUT => Get(nameof(MENU_ITEM_CREATE_DESKTOP_SHORTCUT));
        internal static string MENU_ITEM_CREATE_DESKTOP_SHORTCUT_HELP => Get(nameof(MENU_ITEM_CREATE_DESKTOP_SHORTCUT_HELP));
        internal const string MENU_ITEM_CREATE_DESKTOP_SHORTCUT_VERB = nameof(MENU_ITEM_CREATE_DESKTOP_SHORTCUT_VERB);
        internal static string MENU_ITEM_CREATE_NEW_SYNC_FOLDER => Get(nameof(MENU_ITEM_CREATE_NEW_SYNC_FOLDER));
        internal static string MENU_ITEM_CUT => Get(nameof(MENU_ITEM_CUT));
        internal static string MENU_ITEM_CUT_HELP => Get(nameof(MENU_ITEM_CUT_HELP));
        internal const string MENU_ITEM_CUT_VERB = nameof(MENU_ITEM_CUT_VERB);
        internal static string MENU_ITEM_DELETE => Get(nameof(MENU_ITEM_DELETE));
        internal static string MENU_ITEM_DELETE_HELP => Get(nameof(MENU_ITEM_DELETE_HELP));
        internal const string MENU_ITEM_DELETE_VERB = nameof(MENU_ITEM_DELETE_VERB);
        internal static string MENU_ITEM_DOC => Get(nameof(MENU_ITEM_DOC));
        internal static string MENU_ITEM_DOC_HELP => Get(nameof(MENU_ITEM_DOC_HELP));
        internal const string MENU_ITEM_DOC_VERB = nameof(MENU_ITEM_DOC_VERB);
        internal static string MENU_ITEM_EXPLORER => Get(nameof(MENU_ITEM_EXPLORER));
        internal static string MENU_ITEM_EXPLORER_HELP => Get(nameof(MENU_ITEM_EXPLORER_HELP));
        internal const string MENU_ITEM_EXPLORER_VERB = nameof(MENU_ITEM_EXPLORER_VERB);
        internal static string MENU_ITEM_FREE_UP_SPACE => Get(nameof(MENU_ITEM_FREE_UP_SPACE));
        internal static string MENU_ITEM_FREE_UP_SPACE_HELP => Get(nameof(MENU_ITEM_FREE_UP_SPACE_HELP));
        internal const string MENU_ITEM_FREE_UP_SPACE_VERB = nameof(MENU_ITEM_FREE_UP_SPACE_VERB);
        internal static string MENU_ITEM_GET_SAHRE_LINK => Get(nameof(MENU_ITEM_GET_SAHRE_LINK));
        internal static string MENU_ITEM_GET_SAHRE_LINK_HELP => Get(nameof(MENU_ITEM_GET_SAHRE_LINK_HELP));
        internal const string MENU_ITEM_GET_SAHRE_LINK_VERB = nameof(MENU_ITEM_GET_SAHRE_LINK_VERB);
        internal static string MENU_ITEM_LOCKED_BY => Get(nameof(MENU_ITEM_LOCKED_BY));
        internal static string MENU_ITEM_MD => Get(nameof(MENU_ITEM_MD));
        internal static string MENU_ITEM_MD_HELP => Get(nameof(MENU_ITEM_MD_HELP));
        internal const string MENU_ITEM_MD_VERB = nameof(MENU_ITEM_MD_VERB);
        internal static string MENU_ITEM_NBMX => Get(nameof(MENU_ITEM_NBMX));
        internal static string MENU_ITEM_NBMX_HELP => Get(nameof(MENU_ITEM_NBMX_HELP));
        internal const string MENU_ITEM_NBMX_VERB = nameof(MENU_ITEM_NBMX_VERB);
        internal static string MENU_ITEM_NEW => Get(nameof(MENU_ITEM_NEW));
        internal static string MENU_ITEM_NEW_FOLDER => Get(nameof(MENU_ITEM_NEW_FOLDER));
        internal static string MENU_ITEM_NEW_FOLDER_HELP => Get(nameof(MENU_ITEM_NEW_FOLDER_HELP));
        internal const string MENU_ITEM_NEW_FOLDER_VERB = nameof(MENU_ITEM_NEW_FOLDER_VERB);
        internal static string MENU_ITEM_NGM => Get(nameof(MENU_ITEM_NGM));
        internal static string MENU_ITEM_NGM_HELP => Get(nameof(MENU_ITEM_NGM_HELP));
        internal const string MENU_ITEM_NGM_VERB = nameof(MENU_ITEM_NGM_VERB);
        internal static string MENU_ITEM_NOL => Get(nameof(MENU_ITEM_NOL));
        internal static string MENU_ITEM_NOL_HELP => Get(nameof(MENU_ITEM_NOL_HELP));
        internal const string MENU_ITEM_NOL_VERB = nameof(MENU_ITEM_NOL_VERB);
        internal static string MENU_ITEM_OPEN => Get(nameof(MENU_ITEM_OPEN));
        internal static string MENU_ITEM_OPEN_HELP => Get(nameof(MENU_ITEM_OPEN_HELP));
        internal static string MENU_ITEM_OPEN_IN_WEB_BROWSER => Get(nameof(MENU_ITEM_OPEN_IN_WEB_BROWSER));
        internal const string MENU_ITEM_OPEN_VERB = nameof(MENU_ITEM_OPEN_VERB);
        internal static string MENU_ITEM_OPEN_WITH => Get(nameof(MENU_ITEM_OPEN_WITH));
        internal static string MENU_ITEM_OPEN_WITH_HELP => Get(nameof(MENU_ITEM_OPEN_WITH_HELP));
        internal const string MENU_ITEM_OPEN_WITH_VERB = nameof(MENU_ITEM_OPEN_WITH_VERB);
        internal static string MENU_ITEM_PPT => Get(nameof(MENU_ITEM_PPT));
        internal static string MENU_ITEM_PPT_HELP => Get(nameof(MENU_ITEM_PPT_HELP));
        internal const string MENU_ITEM_PPT_VERB = nameof(MENU_ITEM_PPT_VERB);
        internal static string MENU_ITEM_RENAME => Get(nameof(MENU_ITEM_RENAME));
        internal static string MENU_ITEM_RENAME_HELP => Get(nameof(MENU_ITEM_RENAME_HELP));
        internal const string MENU_ITEM_RENAME_VERB = nameof(MENU_ITEM_RENAME_VERB);
        internal static string MENU_ITEM_SET_PERMISSION => Get(nameof(MENU_ITEM_SET_PERMISSION));
        internal static string MENU_ITEM_SET_PERMISSION_HELP => Get(nameof(MENU_ITEM_SET_PERMISSION_HELP));
        internal const string MENU_ITEM_SET_PERMISSION_VERB = nameof(MENU_ITEM_SET_PERMISSION_VERB);
        internal static string MENU_ITEM_STOP_SYNC => Get(nameof(MENU_ITEM_STOP_SYNC));
        internal const string MENU_ITEM_SYNC_FILE_OR_FOLDER_VERB = nameof(MENU_ITEM_SYNC_FILE_OR_FOLDER_VERB);
        internal static string MENU_ITEM_SYNC_TO_LOCAL => Get(nameof(MENU_ITEM_SYNC_TO_LOCAL));
        internal static string MENU_ITEM_TXT => Get(nameof(MENU_ITEM_TXT));
        internal static string MENU_ITEM_TXT_HELP => Get(nameof(MENU_ITEM_TXT_HELP));
        internal const string MENU_ITEM_TXT_VERB = nameof(MENU_ITEM_TXT_VERB);
        internal static string MENU_ITEM_VIEW_BASIC_INFO => Get(nameof(MENU_ITEM_VIEW_BASIC_INFO));
        internal static string MENU_ITEM_VIEW_FILE_HISTORY => Get(nameof(MENU_ITEM_VIEW_FILE_HISTORY));
        internal static string MENU_ITEM_VIEW_FILE_HISTORY_HELP => Get(nameof(MENU_ITEM_VIEW_FILE_HISTORY_HELP));
        internal const string MENU_ITEM_VIEW_FILE_HISTORY_VERB = nameof(MENU_ITEM_VIEW_FILE_HISTORY_VERB);
        internal static string MENU_ITEM_VIEW_FOLDER_RECENT_UPDATES => Get(nameof(MENU_ITEM_VIEW_FOLDER_RECENT_UPDATES));
        internal static string MENU_ITEM_VIEW_FOLDER_RECENT_UPDATES_HELP => Get(nameof(MENU_ITEM_VIEW_FOLDER_RECENT_UPDATES_HELP));
        internal const string MENU_ITEM_VIEW_FOLDER_RECENT_UPDATES_VERB = nameof(MENU_ITEM_VIEW_FOLDER_RECENT_UPDATES_VERB);
        internal static string MENU_ITEM_VIEW_RECENT_UPDATES => Get(nameof(MENU_ITEM_VIEW_RECENT_UPDATES));
        internal static string MENU_ITEM_VIEW_RECENT_UPDATES_HELP => Get(nameof(MENU_ITEM_VIEW_RECENT_UPDATES_HELP));
        internal const string MENU_ITEM_VIEW_RECENT_UPDATES_VERB = nameof(MENU_ITEM_VIEW_RECENT_UPDATES_VERB);
        internal static string MENU_ITEM_XLS => Get(nameof(MENU_ITEM_XLS));
        internal static string MENU_ITEM_XLS_HELP => Get(nameof(MENU_ITEM_XLS_HELP));
        internal const string MENU_ITEM_XLS_VERB = nameof(MENU_ITEM_XLS_VERB);
        internal static string MENU_ITEM_ZIP => Get(nameof(MENU_ITEM_ZIP));
        internal static string MENU_ITEM_ZIP_HELP => Get(nameof(MENU_ITEM_ZIP_HELP));
        internal const string MENU_ITEM_ZIP_VERB = nameof(MENU_ITEM_ZIP_VERB);
        internal static string MESSAGE_BOX_CAPTION_DELETE_FILE => Get(nameof(MESSAGE_BOX_CAPTION_DELETE_FILE));
        internal static string MESSAGE_BOX_CAPTION_DELETE_FOLDER => Get(nameof(MESSAGE_BOX_CAPTION_DELETE_FOLDER));
        internal static string MESSAGE_BOX_CAPTION_DELETE_MULTIPLE_ITEMS => Get(nameof(MESSAGE_BOX_CAPTION_DELETE_MULTIPLE_ITEMS));
        internal static string MESSAGE_BOX_CAPTION_MOVING_FOLDER => Get(nameof(MESSAGE_BOX_CAPTION_MOVING_FOLDER));
        internal static string MESSAGE_BOX_CAPTION_RENAME => Get(nameof(MESSAGE_BOX_CAPTION_RENAME));
        internal static string MESSAGE_BOX_ERROR => Get(nameof(MESSAGE_BOX_ERROR));
        internal static string MESSAGE_BOX_TEXT_DELETE_MULTIPLE_ITEMS => Get(nameof(MESSAGE_BOX_TEXT_DELETE_MULTIPLE_ITEMS));
        internal static string MESSAGE_BOX_TEXT_DELETE_SINGLE_FILE => Get(nameof(MESSAGE_BOX_TEXT_DELETE_SINGLE_FILE));
        internal static string MESSAGE_BOX_TEXT_DELETE_SINGLE_FOLDER => Get(nameof(MESSAGE_BOX_TEXT_DELETE_SINGLE_FOLDER));
        internal static string MESSAGE_BOX_TEXT_DETECT_MOVING_OUT_OF_SYNC_FOLDER => Get(nameof(MESSAGE_BOX_TEXT_DETECT_MOVING_OUT_OF_SYNC_FOLDER));
        internal static string MESSAGE_BOX_TEXT_RENAME_CONFIRMATION => Get(nameof(MESSAGE_BOX_TEXT_RENAME_CONFIRMATION));
        internal static string NEED_LOGIN_TO_DEAKTOP_CLIENT => Get(nameof(NEED_LOGIN_TO_DEAKTOP_CLIENT));
        internal static string NEW_DOCX_NAME => Get(nameof(NEW_DOCX_NAME));
        internal static string NEW_FOLDER_NAME => Get(nameof(NEW_FOLDER_NAME));
        internal static string NEW_MD_NAME => Get(nameof(NEW_MD_NAME));
        internal static string NEW_NBMX_NAME => Get(nameof(NEW_NBMX_NAME));
        internal static string NEW_NGM_NAME => Get(nameof(NEW_NGM_NAME));
        internal static string NEW_NOL_NAME => Get(nameof(NEW_NOL_NAME));
        internal static string NEW_PPTX_NAME => Get(nameof(NEW_PPTX_NAME));
        internal static string NEW_TXT_NAME => Get(nameof(NEW_TXT_NAME));
        internal static string NEW_XLSX_NAME => Get(nameof(NEW_XLSX_NAME));
        internal static string RENLENIA_FILE_TEMP_PREFIX => Get(nameof(RENLENIA_FILE_TEMP_PREFIX));
        internal static string TARGET_INFO_NAME => Get(nameof(TARGET_INFO_NAME));
        internal static string TARGET_INFO_TIP => Get(nameof(TARGET_INFO_TIP));
        internal static string TARGET_TILE_INFO => Get(nameof(TARGET_TILE_INFO));
        internal static string TYPE_FOLDER => Get(nameof(TYPE_FOLDER));
        internal static string TYPE_SYNC_FOLDER => Get(nameof(TYPE_SYNC_FOLDER));
        internal static string UPLOAD_AND_SYNC => Get(nameof(UPLOAD_AND_SYNC));
        internal static string UPLOAD_AND_SYNC_FILE_HELP => Get(nameof(UPLOAD_AND_SYNC_FILE_HELP));
        internal static string UPLOAD_AND_SYNC_FOLDER_HELP => Get(nameof(UPLOAD_AND_SYNC_FOLDER_HELP));
        internal const string UPLOAD_AND_SYNC_VERB = nameof(UPLOAD_AND_SYNC_VERB);

        internal static Image BookMarkIcon => Placeholder;
        internal static Image FileHistoryIcon => Placeholder;
        internal static Image GetShareLinkIcon => Placeholder;
        internal static Image InviteFriendsIcon => Placeholder;
        internal static Image LockedFileIcon => Placeholder;
        internal static Image NewFolderIcon => Placeholder;
        internal static Image NormalFolderIcon => Placeholder;

        // The new-document templates of Word, Excel and PowerPoint: an empty file, which the Office
        // programs open as a blank document (as the shell's own "New" files).
        internal static byte[] Word => new byte[0];

        internal static byte[] Excel => new byte[0];

        internal static byte[] Powerpoint => new byte[0];
    }
}
