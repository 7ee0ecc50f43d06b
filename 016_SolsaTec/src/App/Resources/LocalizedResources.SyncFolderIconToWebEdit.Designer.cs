namespace App.Resources {
    internal partial class LocalizedResources {

        internal static string SYNC_FOLDER_ICON_TIP_READONLY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(35187), resourceCulture);
            }
        }

        internal static string SYNC_FOLDER_ICON_TIP_SHARED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(35246), resourceCulture);
            }
        }

        internal static string SYNC_FOLDER_IS_READ_ONLY_YOU_CAN_ONLY_READ_FILES_IN_THE_FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(35301), resourceCulture);
            }
        }

        internal static string SYNC_FOLDER_NAME_CONFLICT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(35426), resourceCulture);
            }
        }

        internal static string SYNC_FOLDER_NAME_CONFLICT_MESSAGE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(35477), resourceCulture);
            }
        }

        internal static string SYNC_FOLDER_NAME_TOO_LONG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(35544), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sync_folder_nested {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(35595), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string SYNC_FOLDER_NOT_SYNCED_TO_YOUR_DISK {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(35632), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sync_folder_online {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(35703), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sync_folder_settings_128px {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(35740), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sync_folder_settings_64px {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(35793), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string SYNC_IS_ABOUT_TO_CONTINUE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(35844), resourceCulture);
            }
        }

        internal static string SYNC_IS_PAUSED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(35895), resourceCulture);
            }
        }

        internal static string SYNC_PATH_COLON {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(35924), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sync_pause_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(35955), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sync_success_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(35986), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string SYNC_TO_DISK {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36021), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sync_to_disk_hover_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(36046), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sync_to_disk_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(36093), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sync_to_disk_small_hover_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(36128), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sync_to_disk_small_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(36187), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string SYNC_WILL_RESUME_MSG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36234), resourceCulture);
            }
        }

        internal static string SYNC_WITH_MOBILE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36275), resourceCulture);
            }
        }

        internal static string SYNC_WITH_PC {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36308), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sync_with_pc_pic {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(36333), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string SYNCED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36366), resourceCulture);
            }
        }

        internal static string SYNCING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36379), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap syncing_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(36394), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TEAM_ACCOUNT_EXPIREED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36419), resourceCulture);
            }
        }

        internal static string TEAM_ACCOUNT_NEAR_EXPIRE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36462), resourceCulture);
            }
        }

        internal static string TEAM_ACCOUNT_NEARLY_EXPIRED_DETAIL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36511), resourceCulture);
            }
        }

        internal static string TEMP_DIR {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36580), resourceCulture);
            }
        }

        internal static string THE_FILE_IS_DOWLOADNING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36597), resourceCulture);
            }
        }

        internal static string THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36644), resourceCulture);
            }
        }

        internal static string THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36800), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap Tick {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(36944), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TIME_ELAPSED_LABEL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36953), resourceCulture);
            }
        }

        internal static string TIPS_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(36990), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TNWarning {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(37011), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TO_BE_RESTARTED_TEXT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37030), resourceCulture);
            }
        }

        internal static string TO_BE_RESTARTED_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37071), resourceCulture);
            }
        }

        internal static string TOO_MANY_ACCOUNT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37114), resourceCulture);
            }
        }

        internal static string TOO_MANY_LOGIN_FAILURES {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37147), resourceCulture);
            }
        }

        internal static string TOO_MANY_RECIPIENTS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37194), resourceCulture);
            }
        }

        internal static string TOO_MANY_RULES_IN_ACL_LIST {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37233), resourceCulture);
            }
        }

        internal static string TOO_MANY_SYNC_FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37286), resourceCulture);
            }
        }

        internal static string TOO_MANY_SYNC_FOLDERS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37327), resourceCulture);
            }
        }

        internal static string TOTAL_FILES_NEED_DOWNLOAD {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37370), resourceCulture);
            }
        }

        internal static string TOTAL_HAS_N_RESULT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37421), resourceCulture);
            }
        }

        internal static string TRAFFIC_RATE_EXHAUSTED_CANNOT_DOWNLOAD_FILE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37458), resourceCulture);
            }
        }

        internal static string TRAFFIC_RATE_RESET_REMAIN_DAYS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37545), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap trash_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(37606), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TWO_PASSWORD_NOT_MATCH {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37627), resourceCulture);
            }
        }

        internal static string UNABLE_TO_SETA_NEW_CACHE_PATH_DESTINATION_FOLDER_IS_NOT_EMPTY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37672), resourceCulture);
            }
        }

        internal static string UNDATED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37795), resourceCulture);
            }
        }

        internal static string UNINSTALLING_FILTER_DRIVER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37810), resourceCulture);
            }
        }

        internal static string UNKNOWN {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37863), resourceCulture);
            }
        }

        internal static string UNLOCK {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37878), resourceCulture);
            }
        }

        internal static string UPDATE_FINISH {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37891), resourceCulture);
            }
        }

        internal static string UPDATE_MESSAGE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37918), resourceCulture);
            }
        }

        internal static string UPGRADE_BUTTON_TEXT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37947), resourceCulture);
            }
        }

        internal static string UPGRADE_COMPLETE_TEXT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(37986), resourceCulture);
            }
        }

        internal static string UPGRADE_COMPLETE_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38029), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap upgrade_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(38074), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string UPGRADE_MEETS_PROBLEM_DESC {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38099), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap UpgradeButtonHower {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(38152), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap UpgradeButtonNormal {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(38189), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap UpgradeButtonPress {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(38228), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap upgraded_pic {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(38265), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string UPLOAD_COMPLETED_ITEMS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38290), resourceCulture);
            }
        }

        internal static string UPLOAD_FAILED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38335), resourceCulture);
            }
        }

        internal static string UPLOAD_FILE_FAILURED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38362), resourceCulture);
            }
        }

        internal static string UPLOAD_ITEMS_STATISTICS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38403), resourceCulture);
            }
        }

        internal static string UPLOAD_STATISTICS_LABEL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38450), resourceCulture);
            }
        }

        internal static string UPLOAD_THE_FILE_FAILURED_NOTIFY_MSG_FOR_ACCOUNT_EXPIRED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38497), resourceCulture);
            }
        }

        internal static string UPLOAD_THE_FILE_FAILURED_NOTIFY_MSG_FOR_SPACE_EXHAUSTED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38608), resourceCulture);
            }
        }

        internal static string UPLOADING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38719), resourceCulture);
            }
        }

        internal static string UPLOADING_FILE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38738), resourceCulture);
            }
        }

        internal static string UPLOADING_ITEMS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38767), resourceCulture);
            }
        }

        internal static string USER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38798), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap user_head_hover_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(38807), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap user_head_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(38848), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string USER_SWITCH_SUCCESS_MSG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38877), resourceCulture);
            }
        }

        internal static string USER_SWITCH_SUCCESS_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38924), resourceCulture);
            }
        }

        internal static string VIEW {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(38975), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap view_bookmark {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(38984), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap view_conflicts {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(39011), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string VIEW_DETAILS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39040), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap view_file_history {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(39065), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string VIRUS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39100), resourceCulture);
            }
        }

        internal static string WAIT_TO_RETRY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39111), resourceCulture);
            }
        }

        internal static string WARNING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39138), resourceCulture);
            }
        }

        internal static string WE_WILL_SEND_EMAIL_TO_INVITEE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39153), resourceCulture);
            }
        }

        internal static string WE_WILL_SEND_EMAIL_TO_INVITEE_FOR_TEAM {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39212), resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap web_16 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(39289), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap web_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(39302), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string WEB_EDIT_EXPIRED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39315), resourceCulture);
            }
        }

        internal static string WEB_EDIT_EXPORT_COMPLETED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39348), resourceCulture);
            }
        }

        internal static string WEB_EDIT_EXPORT_FAILED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39399), resourceCulture);
            }
        }

        internal static string WEB_EDIT_FILE_WAS_TOO_LARGE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39444), resourceCulture);
            }
        }

        internal static string WEB_EDIT_LOCKED_ON_SERVER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39499), resourceCulture);
            }
        }

        internal static string WEB_EDIT_RETRY_UPLOAD {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39550), resourceCulture);
            }
        }
    }
}
