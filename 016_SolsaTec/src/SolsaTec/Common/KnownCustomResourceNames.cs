/*
 * Collects the string keys used to look up custom images and icons: the logo, a notification icon
 * for each sync state, guide and scene pictures, and pictures for single features. Because these
 * are const, their values are copied at compile time into every assembly that uses them.
 */
namespace SolsaTec.Common
{
    public class KnownCustomResourceNames
    {
        public const string Logo = "RENLENIA_ICON";
        public const string MainFormLogo = "main_form_logo";
        public const string WizardSideBar = "wizard_side_bar";

        public const string QRCode = "qr_code_pic";

        public const string NotifyNormal = "NOTIFY_ICON_NORMAL";
        public const string NotifyOffline = "NOTIFY_ICON_OFFLINE";
        public const string NotifyPaused = "NOTIFY_ICON_PAUSED";
        public const string NotifySynchronized = "NOTIFY_ICON_SYNCHRONIZED";
        public const string NotifySynchronizing = "NOTIFY_ICON_SYNCHRONIZING";
        /// <summary>
        /// Name and key differ here: the traffic-exhausted state uses the NOT_AVAILABLE icon key.
        /// </summary>
        public const string NotifyTrafficRateExhausted = "NOTIFY_ICON_NOT_AVAILABLE";

        public const string Guide1 = "guide1";
        public const string Guide2 = "guide2";
        public const string Guide3 = "guide3";
        public const string Guide4 = "guide4";
        public const string Guide5 = "guide5";

        public const string Scene1 = "scene1";
        public const string Scene2 = "scene2";
        public const string Scene3 = "scene3";
        public const string Scene4 = "scene4";

        public const string SendByEmail = "send_by_email";//通过邮箱发送文件
        public const string SyncFolderNested = "sync_folder_nested";
        public const string SyncWithPC = "sync_with_pc_pic";
        public const string ViewFileHistory = "view_file_history";
        public const string GetShareLink = "get_share_link";
        public const string RestoreFilePic = "restore_file_pic";
    }
}
