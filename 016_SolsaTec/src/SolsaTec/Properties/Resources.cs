// The client's default resources (SolsaTec.Properties.Resources). The .resx and images are not in
// the source: the strings are embedded from Resources.resx, each value its own key, and every image
// and icon is one blank placeholder.
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace SolsaTec.Properties
{
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("SolsaTec.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        private static string GetString(string name) => ResourceManager.GetString(name, Culture);

        private static Bitmap BlankImage()
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("SolsaTec.Properties.Blank.png"))
            {
                return new Bitmap(stream);
            }
        }

        private static Icon BlankIcon()
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("SolsaTec.Properties.Blank.ico"))
            {
                return new Icon(stream);
            }
        }

        internal static string CAN_NOT_SYNC_PARTITION => GetString(nameof(CAN_NOT_SYNC_PARTITION));
        internal static string CAN_NOT_SYNC_SYSTEM_FOLDER => GetString(nameof(CAN_NOT_SYNC_SYSTEM_FOLDER));
        internal static string CONFIG_ERROR => GetString(nameof(CONFIG_ERROR));
        internal static string DEFAULT_SYNC_FOLDER_NAME => GetString(nameof(DEFAULT_SYNC_FOLDER_NAME));
        internal static string DIR_AUTHORITY_ERRO_PLEASE_TRY_ANOTHER_LOCATION => GetString(nameof(DIR_AUTHORITY_ERRO_PLEASE_TRY_ANOTHER_LOCATION));
        internal static string DOWNLOADED_N_FILES => GetString(nameof(DOWNLOADED_N_FILES));
        internal static string DOWNLOADED_SINGLE_FILE => GetString(nameof(DOWNLOADED_SINGLE_FILE));
        internal static string EMAIL => GetString(nameof(EMAIL));
        internal static string EXPLORER_NEW_FILE_PREFIX => GetString(nameof(EXPLORER_NEW_FILE_PREFIX));
        internal static string EXPLORER_NEW_FOLDER => GetString(nameof(EXPLORER_NEW_FOLDER));
        internal static string MYSELF => GetString(nameof(MYSELF));
        internal static string NESTED_SYNC_FOLDER => GetString(nameof(NESTED_SYNC_FOLDER));
        internal static string NOTIFYICON_TEXT_SYNCHRONIZED => GetString(nameof(NOTIFYICON_TEXT_SYNCHRONIZED));
        internal static string RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE => GetString(nameof(RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE));
        internal static string REPORT_EVENT_KEY => GetString(nameof(REPORT_EVENT_KEY));
        internal static string Renlenia => GetString(nameof(Renlenia));
        internal static string RenleniaAgentIgnoreSettingFileForInstallLanguageFmt => GetString(nameof(RenleniaAgentIgnoreSettingFileForInstallLanguageFmt));
        internal static string RenleniaAgentStartEventFailedFmt => GetString(nameof(RenleniaAgentStartEventFailedFmt));
        internal static string RenleniaAgentStartupLogFmt => GetString(nameof(RenleniaAgentStartupLogFmt));
        internal static string SYNC_FOLDER_ICON_TIP_PRIVATE => GetString(nameof(SYNC_FOLDER_ICON_TIP_PRIVATE));
        internal static string SYNC_FOLDER_ICON_TIP_READONLY => GetString(nameof(SYNC_FOLDER_ICON_TIP_READONLY));
        internal static string SYNC_FOLDER_ICON_TIP_SHARED => GetString(nameof(SYNC_FOLDER_ICON_TIP_SHARED));
        internal static string SYNC_FOLDER_NAME_TOO_LONG => GetString(nameof(SYNC_FOLDER_NAME_TOO_LONG));
        internal static string SolsaTecMain_IsDuplicateInstanceExists_Error__Only_one_instance_can_run_ => GetString(nameof(SolsaTecMain_IsDuplicateInstanceExists_Error__Only_one_instance_can_run_));
        internal static string SolsaTecMain_OnUnhandledException_Found_unhandled_exception__Configuration_file_may_be_broken__ => GetString(nameof(SolsaTecMain_OnUnhandledException_Found_unhandled_exception__Configuration_file_may_be_broken__));
        internal static string SolsaTecMain_OnUnhandledException_Unhandled_exception_ => GetString(nameof(SolsaTecMain_OnUnhandledException_Unhandled_exception_));
        internal static string SolsaTecMain_SetThreadUICuture_Exception_on_setting_thread_ui_culture___lang_id_default_is_0___But_you_can_expect_error_message_in_other_language_ => GetString(nameof(SolsaTecMain_SetThreadUICuture_Exception_on_setting_thread_ui_culture___lang_id_default_is_0___But_you_can_expect_error_message_in_other_language_));
        internal static string THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED => GetString(nameof(THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED));
        internal static string THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED => GetString(nameof(THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED));
        internal static string TIPS_TITLE => GetString(nameof(TIPS_TITLE));
        internal static string UNKNOWN => GetString(nameof(UNKNOWN));
        internal static string cmdargv_AddRenleniaPrivateNetwork_FirewallScript => GetString(nameof(cmdargv_AddRenleniaPrivateNetwork_FirewallScript));
        internal static string cmdargv_AddRenleniaPrivateNetwork_cmd => GetString(nameof(cmdargv_AddRenleniaPrivateNetwork_cmd));
        internal static string cmdargv_AddRenleniaPrivateNetwork_dir => GetString(nameof(cmdargv_AddRenleniaPrivateNetwork_dir));
        internal static string cmdargv_AddRenleniaPrivateNetwork_name => GetString(nameof(cmdargv_AddRenleniaPrivateNetwork_name));
        internal static string cmdargv_AddRenleniaPrivateNetwork_rule => GetString(nameof(cmdargv_AddRenleniaPrivateNetwork_rule));
        internal static string cmdargv_Renlenia_NsGuiStartup_ExpFailedToStartNsGui => GetString(nameof(cmdargv_Renlenia_NsGuiStartup_ExpFailedToStartNsGui));

        internal static Bitmap RenleniaSideBar => BlankImage();
        internal static Bitmap get_share_link => BlankImage();
        internal static Bitmap guide1 => BlankImage();
        internal static Bitmap guide2 => BlankImage();
        internal static Bitmap guide3 => BlankImage();
        internal static Bitmap guide4 => BlankImage();
        internal static Bitmap guide5 => BlankImage();
        internal static Bitmap main_form_logo => BlankImage();
        internal static Bitmap resore_file_pic => BlankImage();
        internal static Bitmap scene1 => BlankImage();
        internal static Bitmap scene2 => BlankImage();
        internal static Bitmap scene3 => BlankImage();
        internal static Bitmap scene4 => BlankImage();
        internal static Bitmap send_by_email => BlankImage();
        internal static Bitmap sync_folder_nested => BlankImage();
        internal static Bitmap sync_with_pc_pic => BlankImage();
        internal static Bitmap view_file_history => BlankImage();

        internal static Icon NOTIFY_ICON_NORMAL => BlankIcon();
        internal static Icon NOTIFY_ICON_NOT_AVAILABLE => BlankIcon();
        internal static Icon NOTIFY_ICON_OFFLINE => BlankIcon();
        internal static Icon NOTIFY_ICON_PAUSED => BlankIcon();
        internal static Icon NOTIFY_ICON_SYNCHRONIZED => BlankIcon();
        internal static Icon NOTIFY_ICON_SYNCHRONIZING => BlankIcon();
        internal static Icon RENLENIA_ICON => BlankIcon();
    }
}
