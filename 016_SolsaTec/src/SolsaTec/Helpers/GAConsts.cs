/*
 * Holds the fixed strings used as event actions, event categories, event labels and page view
 * names, grouped into nested static classes so callers write names such as
 * GA_EventConst.Action.Login. Every member is a const string, so its text is copied into each use
 * at compile time, and an edited value only takes effect once callers are rebuilt. Both outer
 * classes have no access modifier, so they are internal and those callers sit in the same
 * assembly. Nothing here pairs an action with a category or label; any pairing is made where the
 * constants are used.
 */
using System;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// Event text is split three ways into Action, Category and Label. The class is static, so it
    /// only groups these nested constants and cannot be instantiated.
    /// </summary>
    static class GA_EventConst
    {

        public static class Action
        {
            /// <summary>
            /// Sign-in actions; outcome strings such as Success, Failed and Twofactor Auth live in
            /// Label, not here.
            /// </summary>
            public const string Login = "Login";
            public const string Signup = "Signup";

            /// <summary>
            /// Settings toggles come in Enable/Disable pairs with matching text, so each switch
            /// direction is its own action string rather than one action plus a value.
            /// </summary>
            public const string EnableAutoStart = "Enable Auto Start";
            public const string DisableAutoStart = "Disable Auto Start";
            public const string EnableLanSync = "Enable Lan Sync";
            public const string DisableLanSync = "Disable Lan Sync";
            public const string EnableUpdateBallon = "Enable Update Ballon";
            public const string DisableUpdateBallon = "Disable Update Ballon";
            public const string EnableImageCompress = "Enable Image Compress";
            public const string DisableImageCompress = "Disable Image Compress";
            public const string EnableExperiment = "Enable Experiment";
            public const string DisableExperiment = "Disable Experiment";
            public const string PauseSync = "Pause Sync";
            public const string ResumeSync = "Resume Sync";
            /// <summary>
            /// Where an identifier has an underscore suffix, the text after " - " corresponds to
            /// it; for example, OpenGuide_InitWizard gives "Open Guide - Init Wizard". This keeps
            /// one action apart by the place it came from.
            /// </summary>
            public const string OpenGuide_InitWizard = "Open Guide - Init Wizard";
            public const string OpenGuide_NotifyAreaMenu = "Open Guide - Notify Area Menu";
            public const string FinishGuide = "Finish Guide";
            public const string CheckMultiSyncFolderTips = "Check Multi Sync Folder Tips";
            public const string CheckAllFunctions = "Check All Functions";
            public const string MoveSyncFolder_InitWizard = "Move Sync Folder - Init Wizard";
            public const string MoveSyncFolder_SyncFolderBatchInit = "Move Sync Folder - Sync Folder Batch Init";
            /// <summary>
            /// The text shortens the SyncFolderManager suffix to "Sync Folder Mng", the same string
            /// as Category.SyncFolderManager.
            /// </summary>
            public const string MoveSyncFolder_SyncFolderManager = "Move Sync Folder - Sync Folder Mng";
            public const string OpenSyncFolder_QuickOpen = "Open Sync Folder - Quick Open";
            public const string OpenSyncFolder_SyncFolderManager = "Open Sync Folder - Sync Folder Mng";
            public const string WebAccessSyncFolder = "Web Access Sync Folder";
            public const string CreateSyncFolder_ContextMenu = "Create Sync Folder - Context Menu";
            public const string CreateSyncFolder_NotifyAreaMenu = "Create Sync Folder - Notify Area Menu";
            public const string MeetSyncFriendLimitation = "Meet Sync Friend Limitation";
            public const string SetSyncFolderShortcut = "Set Sync Folder Shortcut";
            public const string HideSyncFolderShortcut = "Hide Sync Folder Shortcut";
            public const string StopSyncToDisk_SyncFolderManager = "Stop Sync To Disk - Sync Folder Mng";
            public const string StopSyncToDisk_SyncFolderBatchInit = "Stop Sync To Disk - Sync Folder Batch Init";
            public const string SyncToDisk_SyncFolderManager = "Sync To Disk - Sync Folder Mng";
            public const string SyncToDisk_SyncFolderBatchInit = "Sync To Disk - Sync Folder Batch Init";
            public const string SyncToDisk_NewSyncFolderNotifier = "Sync To Disk - New Sync Folder Notifier";
            public const string ConfigSyncFolderAccessRight = "Configt Sync Folder Access Rigth";
            public const string CopyShareLink_SyncFolderManager = "Copy Share Link - Sync Folder Mng";
            public const string CopyShareLink_SyncFolderWizard = "Copy Share Link - Sync Folder Wizard";
            public const string MissSyncFolder = "Miss Sync Folder";
            public const string ClickMissFolderBallon = "Click Miss Folder Ballon";
            public const string ResumeSyncFolder = "Resume Sync Folder";
            public const string CreateDuplicateSyncFolder = "Create Duplicate Sync Folder";
            public const string SetSelectiveSync_SyncFolderManager = "Set Selective Sync - Sync Folder Mng";
            public const string SetSelectiveSync_InitWizard = "Set Selective Sync - Init Wizard";
            public const string SetSelectiveSync_SyncFolderBatchInit = "Set Selective Sync - Sync Folder Batch Init";
            public const string OpenRecentlyUpdatedFile_NotifyAreaMenu = "Open Recently Updated File - Notify Area Menu";
            public const string OpenRecentlyUpdatedFile_BallonTip = "Open Recently Updated File - Ballon Tip";
            public const string OpenWeb = "Open Web";
            public const string SearchFiles = "Search Files";
            public const string ConfigAccessRigthShare = "Config Access Right - Share";
            public const string PublishByLink = "Publish By Link";
            public const string PublishByEmail = "Publish By Email";
            /// <summary>
            /// These identifiers differ from their text: MngMyPubLink becomes "Mng My Pub - Pub By
            /// Link". When tracing a recorded value, search by the string, not by the name.
            /// </summary>
            public const string MngMyPubLink = "Mng My Pub - Pub By Link";
            public const string MngMyPubEmail = "Mng My Pub - Pub By Email";
            public const string ShowBillingNotifier = "Show Billing Notifier";
            public const string GoToPricing_Settings = "Go To Pricing - Settings";
            public const string GoToPricing_BillingNotifier = "Go To Pricing - Billing Notifier";
            public const string SeeMoreHistory = "See More History";
            public const string CompareVersion = "Compare Version";
            public const string DownloadVersion = "Download Version";
        }

        /// <summary>
        /// Category strings; Manage and SyncFolderManager use the shortened "Mng" form that also
        /// appears in several Action values.
        /// </summary>
        public static class Category
        {
            public const string Manage = "Mng";
            public const string Guide = "Guide";
            public const string SyncFolderManager = "Sync Folder Mng";
            public const string SelectiveSync = "Selective Sync";
            public const string RecentlyUpdated = "Recently Updated";
            public const string Others = "Others";
            public const string Publishment = "Publishment";
            public const string UserBilling = "User Billing";
            public const string FileHistory = "File History";
        }

        /// <summary>
        /// Label strings come in small groups separated by blank lines: sign-in outcome, access
        /// level, object kind, rate, account expiry, recharge or upgrade, and query mode.
        /// </summary>
        public static class Label
        {
            public const string Success = "Success";
            public const string Failed = "Failed";
            /// <summary>
            /// Same text as GA_PageViewConst.TwofactorAuth, but the two are separate constants, so
            /// changing one leaves the other as it was.
            /// </summary>
            public const string TwofactorAuth = "Twofactor Auth";

            /// <summary>
            /// Access-level labels run from Private, through the three Public variants, to two
            /// kinds of user.
            /// </summary>
            public const string Private = "Private";
            public const string SpecifiedUser = "Specified User";
            public const string PublicRead = "Public - Read";
            public const string PublicWrite = "Public - Write";
            public const string PublicRW = "Public - ReadWrite";
            public const string RenleniaUser = "Renlenia User";
            public const string Anonymous = "Anonymous";

            public const string File = "File";
            public const string Folder = "Folder";

            /// <summary>
            /// Rate warnings come in two steps, nearly exhausted and exhausted; the account pair
            /// below follows the same two-step pattern.
            /// </summary>
            public const string RateNearlyExhaused = "Rate Nearly Exhausted";
            public const string RateExhausted = "Rate Exhausted";

            public const string AccountNearlyExpired = "Account Nearly Expired";
            public const string AccountExpired = "Account Expired";

            public const string Recharge = "Recharge";
            public const string Upgrade = "Upgrade";

            /// <summary>
            /// These tell an automatically started query apart from one started by hand.
            /// </summary>
            public const string AutoQuery = "Auto Query";
            public const string ManualQuery = "Manual Query";
        }
    }

    /// <summary>
    /// Page view names form one flat list with no nested groups, unlike GA_EventConst. This class
    /// is also internal and static.
    /// </summary>
    static class GA_PageViewConst
    {
        /// <summary>
        /// Initial setup pages share the "Init Wizard - " prefix. The same Init Wizard text appears
        /// as a source suffix in several Action values.
        /// </summary>
        public const string InitWizard_Welcome = "Init Wizard - Welcome";
        public const string InitWizard_Login = "Init Wizard - Login";
        public const string InitWizard_Signup = "Init Wizard - Signup";
        public const string InitWizard_Complete = "Init Wizard - Complete";
        /// <summary>
        /// Guide pages 1 to 5 are separate constants. Adding a page needs a new constant, since
        /// nothing here builds these names from a number.
        /// </summary>
        public const string Guide1 = "Guide 1";
        public const string Guide2 = "Guide 2";
        public const string Guide3 = "Guide 3";
        public const string Guide4 = "Guide 4";
        public const string Guide5 = "Guide 5";
        public const string SyncFolderBatchInit = "Sync Folder Batch Init";
        public const string Settings = "Settings";
        public const string CrashGuide = "Crash Guide";
        public const string SelectiveSyncSettings = "Selective Sync Setting";
        public const string NewSyncFolderNotify = "NewSyncFolderNotify";
        public const string ProxyConfig = "Proxy Config";
        public const string Relogin = "Relogin";
        public const string SyncFolder_Manage = "Sync Folder - Mng";
        public const string SyncFolder_HomeSetting = "Sync Folder - Home Setting";
        public const string SyncFolder_Config = "Sync Folder - Config";
        public const string SyncFolder_QuickOpen = "Sync Folder - Quick Open";
        /// <summary>
        /// Sync folder wizard pages each share the "Sync Folder - Wizard - " prefix, with one
        /// constant per page.
        /// </summary>
        public const string SyncFolder_Wizard_DragPath = "Sync Folder - Wizard - Drag Path";
        public const string SyncFolder_Wizard_Confirm = "Sync Folder - Wizard - Confirm";
        public const string SyncFolder_Wizard_ACL = "Sync Folder - Wizard - ACL";
        public const string SyncFolder_Wizard_Description = "Sync Folder - Wizard - Description";
        public const string SyncFolder_Wizard_Complete = "Sync Folder - Wizard - Complete";
        public const string SyncFolder_Wizard_Nested = "Sync Folder - Wizard - Nested";
        public const string TwofactorAuth = "Twofactor Auth";
        public const string FolderMovedDetail = "Folder Moved Detail";
        /// <summary>
        /// Publish pages abbreviate to "Pub Obj", while the related Action values spell out
        /// "Publish By Link" and "Publish By Email".
        /// </summary>
        public const string PublishObjectLink = "Pub Obj - Link";
        public const string PublishObjectLinkACLSetting = "Pub Obj - Link - ACL Setting";
        public const string PublishObjectEmail = "Pub Obj - Email";
    }
}
