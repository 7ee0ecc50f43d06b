namespace App.Resources {
    internal partial class LocalizedResources {
        
        internal static string WEBACL_TOO_MANY_USERS_MSG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39593), resourceCulture);
            }
        }
        
        internal static string WECHAT_AUTO_NO_NOTIFY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39644), resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap wechat_logo {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(39687), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string WELCOME_TO_RENLENIA {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39710), resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap whats_this {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(39749), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string WIZARD_GUIDE1_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39770), resourceCulture);
            }
        }
        
        internal static string WIZARD_GUIDE2_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39809), resourceCulture);
            }
        }
        
        internal static string WIZARD_GUIDE3_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39848), resourceCulture);
            }
        }
        
        internal static string WIZARD_GUIDE4_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39887), resourceCulture);
            }
        }
        
        internal static string WIZARD_GUIDE5_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39926), resourceCulture);
            }
        }
        
        internal static string WIZARD_LOGIN_ENTERPRISE_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(39965), resourceCulture);
            }
        }
        
        internal static string WIZARD_LOGIN_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40024), resourceCulture);
            }
        }
        
        internal static string WIZARD_PREVIEW_BANNER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40061), resourceCulture);
            }
        }
        
        internal static string WIZARD_SETTING_BANNER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40104), resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap wizard_side_bar {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(40147), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string WOULD_YOU_LIKE_TO_DISABLE_APP_AUTOSTART {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40178), resourceCulture);
            }
        }
        
        internal static string WRITEONLY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40257), resourceCulture);
            }
        }
        
        internal static string WRONG_PASSWORD {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40276), resourceCulture);
            }
        }
        
        internal static string YESTERDAY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40305), resourceCulture);
            }
        }
        
        internal static string YOU {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40324), resourceCulture);
            }
        }
        
        internal static string YOU_ALREADY_HAVE_A_SYNC_FOLDER_WITH_THE_SAME_NAME {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40331), resourceCulture);
            }
        }
        
        internal static string YOU_ARE_NOT_THE_OWNER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40430), resourceCulture);
            }
        }
        
        internal static string YOU_DONT_HAVE_READ_PERMISSION {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40473), resourceCulture);
            }
        }
        
        internal static string YOU_HAVE_INVITED_TOO_MANY_FRIENDS_UPGRADE_TO_TEAM_EDITION {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40532), resourceCulture);
            }
        }
        
        internal static string YOU_HAVE_N_SYNC_FOLDERS_PUT_THEM_AT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40647), resourceCulture);
            }
        }
        
        internal static string YOU_HAVE_TO_INVITE_ATLEAST_ONE_FRIEND_OR_GROUP_TO_YOUR_SYNC_FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40718), resourceCulture);
            }
        }
        
        internal static string YOU_SHOULD_SPECIFY_ATLEAST_ONE_SYNC_FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40852), resourceCulture);
            }
        }
        
        internal static string YOUR_ACCOUNT_IS_DISABLED_BY_TEAM_ADMIN {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(40937), resourceCulture);
            }
        }
        
        internal static string YOUR_DISK_HAS_A_FOLDER_THAT_ACL_MISTAKE_SYSTEM {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(41014), resourceCulture);
            }
        }
        
        internal static string YOUR_PERMISSION {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(41107), resourceCulture);
            }
        }
        
        internal static string ZH_RENLENIA_SYNC_SHORTCUT_GUIDE_FILE_NAME {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(41138), resourceCulture);
            }
        }
    }
}
