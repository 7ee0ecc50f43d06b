namespace SolsaTec.Wpf.Languages {
    public partial class UiStringResource {
        
        public static string FixDiskErrorDialog_Button_Content_Fixing {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_Button_Content_Fixing", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixDiskErrorDialog_Button_Content_FixNow {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_Button_Content_FixNow", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixDiskErrorDialog_Button_Content_RestartLater {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_Button_Content_RestartLater", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixDiskErrorDialog_Button_Content_RestartNow {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_Button_Content_RestartNow", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixDiskErrorDialog_ContentSubTitle_DiskCheckScheduled {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_ContentSubTitle_DiskCheckScheduled", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixDiskErrorDialog_ContentSubTitle_TryFixDriveError {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_ContentSubTitle_TryFixDriveError", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixDiskErrorDialog_ContentTitle_CantFixDrive {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_ContentTitle_CantFixDrive", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixDiskErrorDialog_ContentTitle_ErrorDetected {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_ContentTitle_ErrorDetected", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixDiskErrorDialog_WindowTitle {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_WindowTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixOverlayIconDialog_AutoFixText {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_AutoFixText", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixOverlayIconDialog_ContentSubtitle {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_ContentSubtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixOverlayIconDialog_ContentTitle {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_ContentTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixOverlayIconDialog_FailedTitle {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_FailedTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixOverlayIconDialog_ForbiddenAutoStartFormat {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_ForbiddenAutoStartFormat", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixOverlayIconDialog_ManualFix {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_ManualFix", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixOverlayIconDialog_ManualFixText {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_ManualFixText", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixOverlayIconDialog_NeverPrompt {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_NeverPrompt", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixOverlayIconDialog_SuccessTitle {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_SuccessTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FixOverlayIconDialog_WindowTitle {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_WindowTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderExistsNoticeDialog_ButtonChangePath {
            get {
                return ResourceManager.GetString("FolderExistsNoticeDialog_ButtonChangePath", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderExistsNoticeDialog_ButtonMerge {
            get {
                return ResourceManager.GetString("FolderExistsNoticeDialog_ButtonMerge", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderExistsNoticeDialog_ContentFormat {
            get {
                return ResourceManager.GetString("FolderExistsNoticeDialog_ContentFormat", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderExistsNoticeDialog_Subtitle {
            get {
                return ResourceManager.GetString("FolderExistsNoticeDialog_Subtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderExistsNoticeDialog_Title {
            get {
                return ResourceManager.GetString("FolderExistsNoticeDialog_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderRecentUpdatesDialog_ContentTitle {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_ContentTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderRecentUpdatesDialog_FileColHeader {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_FileColHeader", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderRecentUpdatesDialog_NoEvents {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_NoEvents", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderRecentUpdatesDialog_OperationColHeader {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_OperationColHeader", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderRecentUpdatesDialog_OperatorColHeader {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_OperatorColHeader", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderRecentUpdatesDialog_TimeColHeader {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_TimeColHeader", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderRecentUpdatesDialog_WindowTilteFormat {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_WindowTilteFormat", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderUpdateItem_File {
            get {
                return ResourceManager.GetString("FolderUpdateItem_File", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderUpdateItem_FilesCountFormat {
            get {
                return ResourceManager.GetString("FolderUpdateItem_FilesCountFormat", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderUpdateItem_Folder {
            get {
                return ResourceManager.GetString("FolderUpdateItem_Folder", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderUpdateItem_Unknown {
            get {
                return ResourceManager.GetString("FolderUpdateItem_Unknown", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderUpdateItem_Virus {
            get {
                return ResourceManager.GetString("FolderUpdateItem_Virus", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FolderUpdateItem_Yesterday {
            get {
                return ResourceManager.GetString("FolderUpdateItem_Yesterday", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string FREE_UP_SPACE {
            get {
                return ResourceManager.GetString("FREE_UP_SPACE", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_AutoStartWhenSystemBoot {
            get {
                return ResourceManager.GetString("General_AutoStartWhenSystemBoot", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_Badge {
            get {
                return ResourceManager.GetString("General_Badge", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_BadgeOption_AlwaysShow {
            get {
                return ResourceManager.GetString("General_BadgeOption_AlwaysShow", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_BadgeOption_NeverShow {
            get {
                return ResourceManager.GetString("General_BadgeOption_NeverShow", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_BadgeOption_PresentIfNecessary {
            get {
                return ResourceManager.GetString("General_BadgeOption_PresentIfNecessary", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_ClickToEdit {
            get {
                return ResourceManager.GetString("General_ClickToEdit", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_DirectOpen {
            get {
                return ResourceManager.GetString("General_DirectOpen", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_DirectOpenDescription {
            get {
                return ResourceManager.GetString("General_DirectOpenDescription", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_DisplayLanguage {
            get {
                return ResourceManager.GetString("General_DisplayLanguage", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_EnableFileProtectionLock {
            get {
                return ResourceManager.GetString("General_EnableFileProtectionLock", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_EnableFileProtectionLockDescription {
            get {
                return ResourceManager.GetString("General_EnableFileProtectionLockDescription", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_EnableSearchShortcut {
            get {
                return ResourceManager.GetString("General_EnableSearchShortcut", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_General {
            get {
                return ResourceManager.GetString("General_General", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_KeyInShortcut {
            get {
                return ResourceManager.GetString("General_KeyInShortcut", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_Manage {
            get {
                return ResourceManager.GetString("General_Manage", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_SafeGuard {
            get {
                return ResourceManager.GetString("General_SafeGuard", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_SafeGuardDescription {
            get {
                return ResourceManager.GetString("General_SafeGuardDescription", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_ShowEntranceInMyComputer {
            get {
                return ResourceManager.GetString("General_ShowEntranceInMyComputer", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_ShowEntranceInMyComputerDescription {
            get {
                return ResourceManager.GetString("General_ShowEntranceInMyComputerDescription", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_ShowNotificationOnFilesUpdated {
            get {
                return ResourceManager.GetString("General_ShowNotificationOnFilesUpdated", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_ShutdownWhenSynced {
            get {
                return ResourceManager.GetString("General_ShutdownWhenSynced", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_ShutdownWhenSyncedDescription {
            get {
                return ResourceManager.GetString("General_ShutdownWhenSyncedDescription", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_SyncPath {
            get {
                return ResourceManager.GetString("General_SyncPath", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_SyncPath_Describe {
            get {
                return ResourceManager.GetString("General_SyncPath_Describe", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_SyncPath_Modify {
            get {
                return ResourceManager.GetString("General_SyncPath_Modify", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_Theme {
            get {
                return ResourceManager.GetString("General_Theme", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_Theme_Dark {
            get {
                return ResourceManager.GetString("General_Theme_Dark", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_Theme_Follow {
            get {
                return ResourceManager.GetString("General_Theme_Follow", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_Theme_Light {
            get {
                return ResourceManager.GetString("General_Theme_Light", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_Third_Party_Application {
            get {
                return ResourceManager.GetString("General_Third_Party_Application", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_Third_Party_Application_Describe {
            get {
                return ResourceManager.GetString("General_Third_Party_Application_Describe", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_TryExperimentalFeatures {
            get {
                return ResourceManager.GetString("General_TryExperimentalFeatures", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string General_TryExperimentalFeaturesDescription {
            get {
                return ResourceManager.GetString("General_TryExperimentalFeaturesDescription", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GeneralSetting_RenleniaFeatureUpgrade_Desc {
            get {
                return ResourceManager.GetString("GeneralSetting_RenleniaFeatureUpgrade_Desc", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GeneralSetting_RenleniaFeatureUpgrade_Title {
            get {
                return ResourceManager.GetString("GeneralSetting_RenleniaFeatureUpgrade_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GeneralSetting_RenleniaFeatureUpgrade_UpgradeNow {
            get {
                return ResourceManager.GetString("GeneralSetting_RenleniaFeatureUpgrade_UpgradeNow", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_AccessPasswordTextFomrat {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_AccessPasswordTextFomrat", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_AuthFailed {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_AuthFailed", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_ContentTitle {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ContentTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_CopyLinkButton {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_CopyLinkButton", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_DefaultFailureTip {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_DefaultFailureTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_ExpireAtTextFomrat {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ExpireAtTextFomrat", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_FailedToConnectServer {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_FailedToConnectServer", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_FailedToShare {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_FailedToShare", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_FreeUserTip_0 {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_FreeUserTip_0", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_FreeUserTip_1 {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_FreeUserTip_1", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_FreeUserTip_2 {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_FreeUserTip_2", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_GroupSharingDenied {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_GroupSharingDenied", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_Loading {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_Loading", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_ManageSharingButton {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ManageSharingButton", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_PaidUserAccessable {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_PaidUserAccessable", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_ReadAccessDenied {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ReadAccessDenied", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_Regulation_Notice {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_Regulation_Notice", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_SetSharingPermissionButton {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_SetSharingPermissionButton", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_ShareToAnyone {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ShareToAnyone", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_ShareToAuthorizedUser {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ShareToAuthorizedUser", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_ShareToSignInUser {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ShareToSignInUser", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_SharingRange {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_SharingRange", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_TeamMemberAccessable {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_TeamMemberAccessable", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string GetShareLinkDialog_WindowTitle {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_WindowTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string HotkeyConflictDialog_Description {
            get {
                return ResourceManager.GetString("HotkeyConflictDialog_Description", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string HotkeyConflictDialog_Title {
            get {
                return ResourceManager.GetString("HotkeyConflictDialog_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string HotkeyInvalidDialog_Description {
            get {
                return ResourceManager.GetString("HotkeyInvalidDialog_Description", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string HotkeyInvalidDialog_Title {
            get {
                return ResourceManager.GetString("HotkeyInvalidDialog_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string InstallingComponentDialog_Cancel {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Cancel", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string InstallingComponentDialog_Cancel_Message {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Cancel_Message", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string InstallingComponentDialog_Cancel_Title {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Cancel_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string InstallingComponentDialog_Cancel_Zotero {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Cancel_Zotero", c6984d99b070df82dd3b45be567dfec77);
            }
        }
    }
}
