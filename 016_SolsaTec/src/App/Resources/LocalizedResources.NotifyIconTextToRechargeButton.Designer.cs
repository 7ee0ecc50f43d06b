namespace App.Resources {
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    internal partial class LocalizedResources {
        
        internal static string NOTIFYICON_TEXT_PROACCOUNT_RATE_EXHAUSTED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27007), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_SETUP {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27090), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_STARTING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27133), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_SYNCHRONIZED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27182), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_TRAFFIC_RATE_EXHAUSTED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27239), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_UPGRADING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27316), resourceCulture);
            }
        }
        
        internal static string NTFS_ACCESS_DENIED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27367), resourceCulture);
            }
        }
        
        internal static string RENLENIA {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27404), resourceCulture);
            }
        }
        
        internal static string RENLENIA_CONFLICTS_DIR_NAME {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27421), resourceCulture);
            }
        }
        
        internal static string RENLENIA_CONFLICTS_README_FILE_NAME {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27476), resourceCulture);
            }
        }
        
        internal static string RENLENIA_CONFLICTS_README_FILE_TEMPLATE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27547), resourceCulture);
            }
        }
        
        internal static string RENLENIA_ERROR_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27626), resourceCulture);
            }
        }
        
        internal static string RENLENIA_FILE_NOT_COMPLETE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27667), resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_ACCESS_WEB {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27720), resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_INVITE_FRIEND_TO_SYNC {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27767), resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_NEW_FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27836), resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_SETUP {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27883), resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_SYNC_FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27920), resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_VIEW_CONFLICTS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(27969), resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_VIEW_HELP {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28024), resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon RENLENIA_ICON {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject(StringTable.DecodeString(28069), resourceCulture)));
            }
        }
        
        internal static System.Drawing.Bitmap renlenia_logo {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(StringTable.DecodeString(28096), resourceCulture)));
            }
        }
        
        internal static string RENLENIA_PATH_CASECONFLICT_SUFFIX {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28123), resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_CONFLICT_SUFFIX {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28190), resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_CONFLICT_SUFFIX_DATE_FORMAT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28249), resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_SELECTOR_BAND {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28332), resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28387), resourceCulture);
            }
        }
        
        internal static string RENLENIA_PAUSED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28547), resourceCulture);
            }
        }
        
        internal static string RENLENIA_SYNC_SHORTCUT_GUIDE_FILE_NAME {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28578), resourceCulture);
            }
        }
        
        internal static string RENLENIA_ZIP_LOG_FILE_NAME {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28655), resourceCulture);
            }
        }
        
        internal static string OK {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28708), resourceCulture);
            }
        }
        
        internal static string ONLINE_EDIT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28713), resourceCulture);
            }
        }
        
        internal static string ONLY_OWNER_CAN_CHANGE_ACL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28736), resourceCulture);
            }
        }
        
        internal static string ONLY_PAID_USER_CAN_ACCESS_THE_FEATURE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28787), resourceCulture);
            }
        }
        
        internal static string OPEN {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28862), resourceCulture);
            }
        }
        
        internal static string OPEN_FILE_FAILED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28871), resourceCulture);
            }
        }
        
        internal static string OPEN_FOLDER_FAILURED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28904), resourceCulture);
            }
        }
        
        internal static string OPENING_FILE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28945), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap others_sandbox {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(StringTable.DecodeString(28970), resourceCulture)));
            }
        }
        
        internal static string OUTLOOK_SANDBOX_DESC {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(28999), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap own_sandbox {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(StringTable.DecodeString(29040), resourceCulture)));
            }
        }
        
        internal static string OWNER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29063), resourceCulture);
            }
        }
        
        internal static string PACKAGE_RENLENIA_LOG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29074), resourceCulture);
            }
        }
        
        internal static string PASSCODE_INVALID {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29115), resourceCulture);
            }
        }
        
        internal static string PASSCODE_SHOULD_BE_SIX_NUMBER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29148), resourceCulture);
            }
        }
        
        internal static string PASSCODE_WRONG_TEXT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29207), resourceCulture);
            }
        }
        
        internal static string PASSWORD_TOO_SHORT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29246), resourceCulture);
            }
        }
        
        internal static string PATH_CONFLICT_TIP {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29283), resourceCulture);
            }
        }
        
        internal static string PATH_INVALID_TIP {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29318), resourceCulture);
            }
        }
        
        internal static string PAUSE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29351), resourceCulture);
            }
        }
        
        internal static string PAUSE_SYNC {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29362), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap pause_sync_hover_icon {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(StringTable.DecodeString(29383), resourceCulture)));
            }
        }
        
        internal static System.Drawing.Bitmap pause_sync_icon {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(StringTable.DecodeString(29426), resourceCulture)));
            }
        }
        
        internal static string PAUSED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29457), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap paused_32 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(StringTable.DecodeString(29470), resourceCulture)));
            }
        }
        
        internal static string PERSONAL_SANDBOX {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29489), resourceCulture);
            }
        }
        
        internal static string PERSONAL_SYNC {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29522), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap personal_sync_icon {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(StringTable.DecodeString(29549), resourceCulture)));
            }
        }
        
        internal static string PHONE_NUMBER_CONFLICT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29586), resourceCulture);
            }
        }
        
        internal static string PHONE_NUMBER_INVALID {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29629), resourceCulture);
            }
        }
        
        internal static string PHONE_ON_BLACKLIST {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29670), resourceCulture);
            }
        }
        
        internal static string PLEASE_ENTER_EMAIL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29707), resourceCulture);
            }
        }
        
        internal static string PLEASE_ENTER_EMAIL_AND_CLICK_INVITE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29744), resourceCulture);
            }
        }
        
        internal static string PLEASE_ENTER_NEW_PASSWROD {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29815), resourceCulture);
            }
        }
        
        internal static string PLEASE_RESET_SYNC_FOLDER_PERM_FOR_NTFS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29866), resourceCulture);
            }
        }
        
        internal static string PLEASE_UPGRDE_NET_FRAMEWORK {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29943), resourceCulture);
            }
        }
        
        internal static string PLEASE_WAIT_PACKAGING_LOG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(29998), resourceCulture);
            }
        }
        
        internal static string PRESS_ENTER_TO_SHOW_ALL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30049), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap prev_pic {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(StringTable.DecodeString(30096), resourceCulture)));
            }
        }
        
        internal static string PREVIEW_ONLY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30113), resourceCulture);
            }
        }
        
        internal static string PREVIOUS_STEP {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30138), resourceCulture);
            }
        }
        
        internal static string PROACCOUNT_EXPIRED_DETAIL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30165), resourceCulture);
            }
        }
        
        internal static string PROACCOUNT_EXPIRED_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30216), resourceCulture);
            }
        }
        
        internal static string PROACCOUNT_NEARLY_EXPIRED_DETAIL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30265), resourceCulture);
            }
        }
        
        internal static string PROACCOUNT_NEARLY_EXPIRED_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30330), resourceCulture);
            }
        }
        
        internal static string PROACCOUNT_TRAFFIC_RATE_EXHAUSTED_CANNOT_DOWNLOAD_FILE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30393), resourceCulture);
            }
        }
        
        internal static string PROBLEM_WITH_BOOKMARK {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30502), resourceCulture);
            }
        }
        
        internal static string PROPERTY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30545), resourceCulture);
            }
        }
        
        internal static string PROXY_CONFIGUATION_WARNING_WRONG_URI_TEXT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30562), resourceCulture);
            }
        }
        
        internal static string PROXY_CONFIGUATION_WARNING_WRONG_URI_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30645), resourceCulture);
            }
        }
        
        internal static string PROXY_PORT_IS_EMPTY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30730), resourceCulture);
            }
        }
        
        internal static string PUBLISH_CONFIG_EMPTY_URL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30769), resourceCulture);
            }
        }
        
        internal static string PUBLISH_CONFIG_FAILED_TO_GET_URL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30818), resourceCulture);
            }
        }
        
        internal static string PUBLISH_CONFIG_INITIALIZING_URL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30883), resourceCulture);
            }
        }
        
        internal static string PURGE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30946), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap qr_code_pic {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(StringTable.DecodeString(30957), resourceCulture)));
            }
        }
        
        internal static string RATE_EXHAUSTED_DETAIL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(30980), resourceCulture);
            }
        }
        
        internal static string RATE_EXHAUSTED_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31023), resourceCulture);
            }
        }
        
        internal static string RATE_NEARLY_EXHAUSTED_DETAIL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31064), resourceCulture);
            }
        }
        
        internal static string RATE_NEARLY_EXHAUSTED_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31121), resourceCulture);
            }
        }
        
        internal static string REACHED_THE_LIMIT_OF_SEARCH_RESULT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31176), resourceCulture);
            }
        }
        
        internal static string READ_ONLY_SYNC_FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31245), resourceCulture);
            }
        }
        
        internal static string READ_ONLY_SYNC_FOLDER_POFIX {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31288), resourceCulture);
            }
        }
        
        internal static string READ_ONLY_SYNC_FOLDER_TIP {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31343), resourceCulture);
            }
        }
        
        internal static string READ_PERM_FAILED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31394), resourceCulture);
            }
        }
        
        internal static string READ_WRITE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31427), resourceCulture);
            }
        }
        
        internal static string READONLY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31448), resourceCulture);
            }
        }
        
        internal static string READONLY_FILE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31465), resourceCulture);
            }
        }
        
        internal static string REAUTH {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31492), resourceCulture);
            }
        }
        
        internal static string RECENTLY_FILES {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31505), resourceCulture);
            }
        }
        
        internal static string RECENTLY_SEARCHED_KEYWORD {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31534), resourceCulture);
            }
        }
        
        internal static string RECHARGE_BUTTON_TEXT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(31585), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap RechargeButtonHower {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(StringTable.DecodeString(31626), resourceCulture)));
            }
        }
        
        internal static System.Drawing.Bitmap RechargeButtonNormal {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(StringTable.DecodeString(31665), resourceCulture)));
            }
        }
    }
}
