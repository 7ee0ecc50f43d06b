namespace App.Resources {
    using System;
    
    
    internal partial class LocalizedResources {
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap RechargeButtonPress {
            get {
                object obj = ResourceManager.GetObject("RechargeButtonPress", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string REMAIN_N_FILES_TO_SYNC {
            get {
                return ResourceManager.GetString("REMAIN_N_FILES_TO_SYNC", resourceCulture);
            }
        }
        
        internal static string REMAINING {
            get {
                return ResourceManager.GetString("REMAINING", resourceCulture);
            }
        }
        
        internal static string REMOVE_PASSWORD {
            get {
                return ResourceManager.GetString("REMOVE_PASSWORD", resourceCulture);
            }
        }
        
        internal static string RENAME {
            get {
                return ResourceManager.GetString("RENAME", resourceCulture);
            }
        }
        
        internal static string RESIGNIN {
            get {
                return ResourceManager.GetString("RESIGNIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap resore_file_pic {
            get {
                object obj = ResourceManager.GetObject("resore_file_pic", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string RESTORE {
            get {
                return ResourceManager.GetString("RESTORE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap restore_hover_icon {
            get {
                object obj = ResourceManager.GetObject("restore_hover_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap restore_icon {
            get {
                object obj = ResourceManager.GetObject("restore_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string RESUME {
            get {
                return ResourceManager.GetString("RESUME", resourceCulture);
            }
        }
        
        internal static string RESUME_SYNC {
            get {
                return ResourceManager.GetString("RESUME_SYNC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap resume_sync_hover_icon {
            get {
                object obj = ResourceManager.GetObject("resume_sync_hover_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap resume_sync_icon {
            get {
                object obj = ResourceManager.GetObject("resume_sync_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string RETRY {
            get {
                return ResourceManager.GetString("RETRY", resourceCulture);
            }
        }
        
        internal static string SAFETY_VERIFICATION {
            get {
                return ResourceManager.GetString("SAFETY_VERIFICATION", resourceCulture);
            }
        }
        
        internal static string SAME_FILE_ALREADY_EXIST {
            get {
                return ResourceManager.GetString("SAME_FILE_ALREADY_EXIST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap sandbox_cloud {
            get {
                object obj = ResourceManager.GetObject("sandbox_cloud", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SCANNING {
            get {
                return ResourceManager.GetString("SCANNING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap scene1 {
            get {
                object obj = ResourceManager.GetObject("scene1", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap scene2 {
            get {
                object obj = ResourceManager.GetObject("scene2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap scene3 {
            get {
                object obj = ResourceManager.GetObject("scene3", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap scene4 {
            get {
                object obj = ResourceManager.GetObject("scene4", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SEARCH_BAR_TIPS {
            get {
                return ResourceManager.GetString("SEARCH_BAR_TIPS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap search_file_icon {
            get {
                object obj = ResourceManager.GetObject("search_file_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap search_folder_icon {
            get {
                object obj = ResourceManager.GetObject("search_folder_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap search_history_hover_icon {
            get {
                object obj = ResourceManager.GetObject("search_history_hover_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap search_history_icon {
            get {
                object obj = ResourceManager.GetObject("search_history_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap search_hover_icon {
            get {
                object obj = ResourceManager.GetObject("search_hover_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap search_icon {
            get {
                object obj = ResourceManager.GetObject("search_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SEARCHING {
            get {
                return ResourceManager.GetString("SEARCHING", resourceCulture);
            }
        }
        
        internal static string SEARCHING_CONFLICTS {
            get {
                return ResourceManager.GetString("SEARCHING_CONFLICTS", resourceCulture);
            }
        }
        
        internal static string SECOND {
            get {
                return ResourceManager.GetString("SECOND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap security_20px {
            get {
                object obj = ResourceManager.GetObject("security_20px", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap send_by_email {
            get {
                object obj = ResourceManager.GetObject("send_by_email", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SENDING_EMAIL_PLEASE_WAIT {
            get {
                return ResourceManager.GetString("SENDING_EMAIL_PLEASE_WAIT", resourceCulture);
            }
        }
        
        internal static string SENDING_REQUEST {
            get {
                return ResourceManager.GetString("SENDING_REQUEST", resourceCulture);
            }
        }
        
        internal static string SET_AS_FINAL_VERSION {
            get {
                return ResourceManager.GetString("SET_AS_FINAL_VERSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap setting {
            get {
                object obj = ResourceManager.GetObject("setting", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap setting_32 {
            get {
                object obj = ResourceManager.GetObject("setting_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap settings_hover_icon {
            get {
                object obj = ResourceManager.GetObject("settings_hover_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap settings_icon {
            get {
                object obj = ResourceManager.GetObject("settings_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap share_32 {
            get {
                object obj = ResourceManager.GetObject("share_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap share_hover_icon {
            get {
                object obj = ResourceManager.GetObject("share_hover_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap share_icon {
            get {
                object obj = ResourceManager.GetObject("share_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SHARE_SCOPE_ALL_RENLENIA_USER {
            get {
                return ResourceManager.GetString("SHARE_SCOPE_ALL_RENLENIA_USER", resourceCulture);
            }
        }
        
        internal static string SHARE_SCOPE_ALL_TEAM_MEMBERS {
            get {
                return ResourceManager.GetString("SHARE_SCOPE_ALL_TEAM_MEMBERS", resourceCulture);
            }
        }
        
        internal static string SHARE_SCOPE_ANYONE {
            get {
                return ResourceManager.GetString("SHARE_SCOPE_ANYONE", resourceCulture);
            }
        }
        
        internal static string SHARE_SCOPE_AUTHORIZED_USER {
            get {
                return ResourceManager.GetString("SHARE_SCOPE_AUTHORIZED_USER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap shared_folder_disk {
            get {
                object obj = ResourceManager.GetObject("shared_folder_disk", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap shared_folder_online {
            get {
                object obj = ResourceManager.GetObject("shared_folder_online", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SHARED_SANDBOX {
            get {
                return ResourceManager.GetString("SHARED_SANDBOX", resourceCulture);
            }
        }
        
        internal static string SHARED_SYNC {
            get {
                return ResourceManager.GetString("SHARED_SYNC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap shared_sync_folder_64px {
            get {
                object obj = ResourceManager.GetObject("shared_sync_folder_64px", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap shared_sync_icon {
            get {
                object obj = ResourceManager.GetObject("shared_sync_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SHORTCUT {
            get {
                return ResourceManager.GetString("SHORTCUT", resourceCulture);
            }
        }
        
        internal static string SHORTCUT_WILL_SHOW_AFTER_RESTART {
            get {
                return ResourceManager.GetString("SHORTCUT_WILL_SHOW_AFTER_RESTART", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SignIn_Hover {
            get {
                object obj = ResourceManager.GetObject("SignIn_Hover", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SignIn_Normal {
            get {
                object obj = ResourceManager.GetObject("SignIn_Normal", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SignIn_Press {
            get {
                object obj = ResourceManager.GetObject("SignIn_Press", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SIGNUP_FAILED_ACCOUNT_ALREADY_EXISTS {
            get {
                return ResourceManager.GetString("SIGNUP_FAILED_ACCOUNT_ALREADY_EXISTS", resourceCulture);
            }
        }
        
        internal static string SIGNUP_FAILED_INPUT_INVALID {
            get {
                return ResourceManager.GetString("SIGNUP_FAILED_INPUT_INVALID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SignUp_Hover {
            get {
                object obj = ResourceManager.GetObject("SignUp_Hover", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SignUp_Normal {
            get {
                object obj = ResourceManager.GetObject("SignUp_Normal", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SIGNUP_RENLENIA {
            get {
                return ResourceManager.GetString("SIGNUP_RENLENIA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SignUp_Press {
            get {
                object obj = ResourceManager.GetObject("SignUp_Press", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SMS {
            get {
                object obj = ResourceManager.GetObject("SMS", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SMS_BLOCK_TEMPORARILY {
            get {
                return ResourceManager.GetString("SMS_BLOCK_TEMPORARILY", resourceCulture);
            }
        }
        
        internal static string SSL_ERROR_MSG {
            get {
                return ResourceManager.GetString("SSL_ERROR_MSG", resourceCulture);
            }
        }
        
        internal static string START {
            get {
                return ResourceManager.GetString("START", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap stop_sync {
            get {
                object obj = ResourceManager.GetObject("stop_sync", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string String {
            get {
                return ResourceManager.GetString("String", resourceCulture);
            }
        }
        
        internal static string SUCCESS_TEXT {
            get {
                return ResourceManager.GetString("SUCCESS_TEXT", resourceCulture);
            }
        }
        
        internal static string SUGGEST_YOU_CLICK_MANUAL_METHOD {
            get {
                return ResourceManager.GetString("SUGGEST_YOU_CLICK_MANUAL_METHOD", resourceCulture);
            }
        }
        
        internal static string SURE_CANCEL_COMPRESS {
            get {
                return ResourceManager.GetString("SURE_CANCEL_COMPRESS", resourceCulture);
            }
        }
        
        internal static string SUSPICIOUS_LOGIN_LOCATION {
            get {
                return ResourceManager.GetString("SUSPICIOUS_LOGIN_LOCATION", resourceCulture);
            }
        }
        
        internal static string SWITCH_ACCOUNT {
            get {
                return ResourceManager.GetString("SWITCH_ACCOUNT", resourceCulture);
            }
        }
        
        internal static string SWITCH_ACCOUNT_FAILED_CLOSE_OPENING_FILE_AND_RETRY {
            get {
                return ResourceManager.GetString("SWITCH_ACCOUNT_FAILED_CLOSE_OPENING_FILE_AND_RETRY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap switch_account_icon {
            get {
                object obj = ResourceManager.GetObject("switch_account_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SWITCH_ACCOUNT_MSG {
            get {
                return ResourceManager.GetString("SWITCH_ACCOUNT_MSG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap switch_account_notify_menu {
            get {
                object obj = ResourceManager.GetObject("switch_account_notify_menu", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SwitchUser_Hover {
            get {
                object obj = ResourceManager.GetObject("SwitchUser_Hover", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SwitchUser_Normal {
            get {
                object obj = ResourceManager.GetObject("SwitchUser_Normal", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SwitchUser_Press {
            get {
                object obj = ResourceManager.GetObject("SwitchUser_Press", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap sync_32 {
            get {
                object obj = ResourceManager.GetObject("sync_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SYNC_COMPLETED_LOCK_FILES_BE_SYNCED_LATER {
            get {
                return ResourceManager.GetString("SYNC_COMPLETED_LOCK_FILES_BE_SYNCED_LATER", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_LIMIT_UPLOAD_SIZE {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_LIMIT_UPLOAD_SIZE", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_MAYBE_VIRUS {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_MAYBE_VIRUS", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_RESERVED_NAME {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_RESERVED_NAME", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_SPECIAL_CHARACTER {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_SPECIAL_CHARACTER", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_UNKNOWN {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_UNKNOWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SYNC_EXCEPTION_ICON {
            get {
                object obj = ResourceManager.GetObject("SYNC_EXCEPTION_ICON", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SYNC_FAILED {
            get {
                return ResourceManager.GetString("SYNC_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap sync_failed_icon {
            get {
                object obj = ResourceManager.GetObject("sync_failed_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SYNC_FINISHED {
            get {
                return ResourceManager.GetString("SYNC_FINISHED", resourceCulture);
            }
        }
        
        internal static string SYNC_FOLDER {
            get {
                return ResourceManager.GetString("SYNC_FOLDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap sync_folder_64px {
            get {
                object obj = ResourceManager.GetObject("sync_folder_64px", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SYNC_FOLDER_COLON {
            get {
                return ResourceManager.GetString("SYNC_FOLDER_COLON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap sync_folder_disk_48px {
            get {
                object obj = ResourceManager.GetObject("sync_folder_disk_48px", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap sync_folder_icon {
            get {
                object obj = ResourceManager.GetObject("sync_folder_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SYNC_FOLDER_ICON_TIP_PRIVATE {
            get {
                return ResourceManager.GetString("SYNC_FOLDER_ICON_TIP_PRIVATE", resourceCulture);
            }
        }
    }
}
