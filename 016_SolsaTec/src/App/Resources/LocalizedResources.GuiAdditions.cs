namespace App.Resources {
    using System;
    using System.Threading;
    using System.Windows.Forms;
    using SolsaTec.Common;
    using SolsaTec.Helpers;
    
    
    // Members the GUI reads from the table that none of the other parts declares; the keys are the
    // member names, as in LocalizedResources.RechargeButtonToSyncFolderIcon.Designer.cs, and stand in GUI/Resources/LocalizedResources.resx.
    internal partial class LocalizedResources {
        
        /// <summary>
        ///   Looks up the string stored under <paramref name="name"/> and formats it with
        ///   <paramref name="args"/>; a name the table lacks is used as the text itself.
        /// </summary>
        internal static string GetResourceString(string name, params object[] args) {
            string text = ResourceManager.GetString(name, resourceCulture) ?? name;
            if (args == null || args.Length == 0) {
                return text;
            }
            return string.Format(text, args);
        }
        
        /// <summary>
        ///   Makes the calling (UI) thread look strings up in the language chosen in the settings.
        /// </summary>
        internal static void RefreshResource() {
            GUIHelper.TrySetThreadCurrentUiCulture(Thread.CurrentThread, NsConfig.Instance.LanguageId);
        }
        
        /// <summary>
        ///   Shows the error's message in a message box owned by <paramref name="owner"/>.
        /// </summary>
        internal static void ShowErrorMsg(Exception e, Control owner) {
            MessageBox.Show(owner, e.Message, RENLENIA_ERROR_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        
        internal static string APP_ICON_FILE_NAME {
            get {
                return ResourceManager.GetString("APP_ICON_FILE_NAME", resourceCulture);
            }
        }
        
        internal static string ExceptionArgumentMustNotNegative {
            get {
                return ResourceManager.GetString("ExceptionArgumentMustNotNegative", resourceCulture);
            }
        }
        
        internal static string INVALID_PATH_NAME_MSG {
            get {
                return ResourceManager.GetString("INVALID_PATH_NAME_MSG", resourceCulture);
            }
        }
        
        internal static string INVALID_PATH_NAME_TITLE {
            get {
                return ResourceManager.GetString("INVALID_PATH_NAME_TITLE", resourceCulture);
            }
        }
        
        internal static string PER_SECOND {
            get {
                return ResourceManager.GetString("PER_SECOND", resourceCulture);
            }
        }
        
        internal static string PLEASE_UPGRDE_NET_FRAMEWORK_VERSION_40 {
            get {
                return ResourceManager.GetString("PLEASE_UPGRDE_NET_FRAMEWORK_VERSION_40", resourceCulture);
            }
        }
        
        internal static string PLEASE_UPGRDE_NET_FRAMEWORK_VERSION_40_KB2468871 {
            get {
                return ResourceManager.GetString("PLEASE_UPGRDE_NET_FRAMEWORK_VERSION_40_KB2468871", resourceCulture);
            }
        }
        
        internal static string PLEASE_UPGRDE_NET_FRAMEWORK_VERSION_462 {
            get {
                return ResourceManager.GetString("PLEASE_UPGRDE_NET_FRAMEWORK_VERSION_462", resourceCulture);
            }
        }
        
        internal static string SELECTIVE_SYNC_FORM_DUPLICATED_CHILD_TEXT {
            get {
                return ResourceManager.GetString("SELECTIVE_SYNC_FORM_DUPLICATED_CHILD_TEXT", resourceCulture);
            }
        }
        
        internal static string SELECTIVE_SYNC_FORM_DUPLICATED_CHILD_TITLE {
            get {
                return ResourceManager.GetString("SELECTIVE_SYNC_FORM_DUPLICATED_CHILD_TITLE", resourceCulture);
            }
        }
        
        internal static string SELECTIVE_SYNC_FORM_DUPLICATED_PARENT_TEXT {
            get {
                return ResourceManager.GetString("SELECTIVE_SYNC_FORM_DUPLICATED_PARENT_TEXT", resourceCulture);
            }
        }
        
        internal static string SELECTIVE_SYNC_FORM_DUPLICATED_PARENT_TITLE {
            get {
                return ResourceManager.GetString("SELECTIVE_SYNC_FORM_DUPLICATED_PARENT_TITLE", resourceCulture);
            }
        }
        
        internal static string SELECTIVE_SYNC_FORM_DUPLICATED_PATH_TEXT {
            get {
                return ResourceManager.GetString("SELECTIVE_SYNC_FORM_DUPLICATED_PATH_TEXT", resourceCulture);
            }
        }
        
        internal static string SELECTIVE_SYNC_FORM_DUPLICATED_PATH_TITLE {
            get {
                return ResourceManager.GetString("SELECTIVE_SYNC_FORM_DUPLICATED_PATH_TITLE", resourceCulture);
            }
        }
        
        internal static string SELECTIVE_SYNC_FORM_TOO_MANY_ENTRY_TEXT {
            get {
                return ResourceManager.GetString("SELECTIVE_SYNC_FORM_TOO_MANY_ENTRY_TEXT", resourceCulture);
            }
        }
        
        internal static string SELECTIVE_SYNC_FORM_TOO_MANY_ENTRY_TITLE {
            get {
                return ResourceManager.GetString("SELECTIVE_SYNC_FORM_TOO_MANY_ENTRY_TITLE", resourceCulture);
            }
        }
        
        internal static string SYNC_TO_ONLINE {
            get {
                return ResourceManager.GetString("SYNC_TO_ONLINE", resourceCulture);
            }
        }
        
        internal static string TERMINATION {
            get {
                return ResourceManager.GetString("TERMINATION", resourceCulture);
            }
        }
        
        internal static string UNEXPECTED_EXCEPTION {
            get {
                return ResourceManager.GetString("UNEXPECTED_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string UPLOADING_ITEMS_STATS {
            get {
                return ResourceManager.GetString("UPLOADING_ITEMS_STATS", resourceCulture);
            }
        }
    }
}
