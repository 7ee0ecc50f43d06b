namespace SolsaTec.Wpf.Languages {
    public partial class UiStringResource {
        
        public static string FixDiskErrorDialog_Button_Content_Fixing {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_Button_Content_Fixing", resourceCulture);
            }
        }
        
        public static string FixDiskErrorDialog_Button_Content_FixNow {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_Button_Content_FixNow", resourceCulture);
            }
        }
        
        public static string FixDiskErrorDialog_Button_Content_RestartLater {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_Button_Content_RestartLater", resourceCulture);
            }
        }
        
        public static string FixDiskErrorDialog_Button_Content_RestartNow {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_Button_Content_RestartNow", resourceCulture);
            }
        }
        
        public static string FixDiskErrorDialog_ContentSubTitle_DiskCheckScheduled {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_ContentSubTitle_DiskCheckScheduled", resourceCulture);
            }
        }
        
        public static string FixDiskErrorDialog_ContentSubTitle_TryFixDriveError {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_ContentSubTitle_TryFixDriveError", resourceCulture);
            }
        }
        
        public static string FixDiskErrorDialog_ContentTitle_CantFixDrive {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_ContentTitle_CantFixDrive", resourceCulture);
            }
        }
        
        public static string FixDiskErrorDialog_ContentTitle_ErrorDetected {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_ContentTitle_ErrorDetected", resourceCulture);
            }
        }
        
        public static string FixDiskErrorDialog_WindowTitle {
            get {
                return ResourceManager.GetString("FixDiskErrorDialog_WindowTitle", resourceCulture);
            }
        }
        
        public static string FixOverlayIconDialog_AutoFixText {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_AutoFixText", resourceCulture);
            }
        }
        
        public static string FixOverlayIconDialog_ContentSubtitle {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_ContentSubtitle", resourceCulture);
            }
        }
        
        public static string FixOverlayIconDialog_ContentTitle {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_ContentTitle", resourceCulture);
            }
        }
        
        public static string FixOverlayIconDialog_FailedTitle {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_FailedTitle", resourceCulture);
            }
        }
        
        public static string FixOverlayIconDialog_ForbiddenAutoStartFormat {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_ForbiddenAutoStartFormat", resourceCulture);
            }
        }
        
        public static string FixOverlayIconDialog_ManualFix {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_ManualFix", resourceCulture);
            }
        }
        
        public static string FixOverlayIconDialog_ManualFixText {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_ManualFixText", resourceCulture);
            }
        }
        
        public static string FixOverlayIconDialog_NeverPrompt {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_NeverPrompt", resourceCulture);
            }
        }
        
        public static string FixOverlayIconDialog_SuccessTitle {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_SuccessTitle", resourceCulture);
            }
        }
        
        public static string FixOverlayIconDialog_WindowTitle {
            get {
                return ResourceManager.GetString("FixOverlayIconDialog_WindowTitle", resourceCulture);
            }
        }
        
        public static string FolderExistsNoticeDialog_ButtonChangePath {
            get {
                return ResourceManager.GetString("FolderExistsNoticeDialog_ButtonChangePath", resourceCulture);
            }
        }
        
        public static string FolderExistsNoticeDialog_ButtonMerge {
            get {
                return ResourceManager.GetString("FolderExistsNoticeDialog_ButtonMerge", resourceCulture);
            }
        }
        
        public static string FolderExistsNoticeDialog_ContentFormat {
            get {
                return ResourceManager.GetString("FolderExistsNoticeDialog_ContentFormat", resourceCulture);
            }
        }
        
        public static string FolderExistsNoticeDialog_Subtitle {
            get {
                return ResourceManager.GetString("FolderExistsNoticeDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string FolderExistsNoticeDialog_Title {
            get {
                return ResourceManager.GetString("FolderExistsNoticeDialog_Title", resourceCulture);
            }
        }
        
        public static string FolderRecentUpdatesDialog_ContentTitle {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_ContentTitle", resourceCulture);
            }
        }
        
        public static string FolderRecentUpdatesDialog_FileColHeader {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_FileColHeader", resourceCulture);
            }
        }
        
        public static string FolderRecentUpdatesDialog_NoEvents {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_NoEvents", resourceCulture);
            }
        }
        
        public static string FolderRecentUpdatesDialog_OperationColHeader {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_OperationColHeader", resourceCulture);
            }
        }
        
        public static string FolderRecentUpdatesDialog_OperatorColHeader {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_OperatorColHeader", resourceCulture);
            }
        }
        
        public static string FolderRecentUpdatesDialog_TimeColHeader {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_TimeColHeader", resourceCulture);
            }
        }
        
        public static string FolderRecentUpdatesDialog_WindowTilteFormat {
            get {
                return ResourceManager.GetString("FolderRecentUpdatesDialog_WindowTilteFormat", resourceCulture);
            }
        }
        
        public static string FolderUpdateItem_File {
            get {
                return ResourceManager.GetString("FolderUpdateItem_File", resourceCulture);
            }
        }
        
        public static string FolderUpdateItem_FilesCountFormat {
            get {
                return ResourceManager.GetString("FolderUpdateItem_FilesCountFormat", resourceCulture);
            }
        }
        
        public static string FolderUpdateItem_Folder {
            get {
                return ResourceManager.GetString("FolderUpdateItem_Folder", resourceCulture);
            }
        }
        
        public static string FolderUpdateItem_Unknown {
            get {
                return ResourceManager.GetString("FolderUpdateItem_Unknown", resourceCulture);
            }
        }
        
        public static string FolderUpdateItem_Virus {
            get {
                return ResourceManager.GetString("FolderUpdateItem_Virus", resourceCulture);
            }
        }
        
        public static string FolderUpdateItem_Yesterday {
            get {
                return ResourceManager.GetString("FolderUpdateItem_Yesterday", resourceCulture);
            }
        }
        
        public static string FREE_UP_SPACE {
            get {
                return ResourceManager.GetString("FREE_UP_SPACE", resourceCulture);
            }
        }
        
        public static string General_AutoStartWhenSystemBoot {
            get {
                return ResourceManager.GetString("General_AutoStartWhenSystemBoot", resourceCulture);
            }
        }
        
        public static string General_Badge {
            get {
                return ResourceManager.GetString("General_Badge", resourceCulture);
            }
        }
        
        public static string General_BadgeOption_AlwaysShow {
            get {
                return ResourceManager.GetString("General_BadgeOption_AlwaysShow", resourceCulture);
            }
        }
        
        public static string General_BadgeOption_NeverShow {
            get {
                return ResourceManager.GetString("General_BadgeOption_NeverShow", resourceCulture);
            }
        }
        
        public static string General_BadgeOption_PresentIfNecessary {
            get {
                return ResourceManager.GetString("General_BadgeOption_PresentIfNecessary", resourceCulture);
            }
        }
        
        public static string General_ClickToEdit {
            get {
                return ResourceManager.GetString("General_ClickToEdit", resourceCulture);
            }
        }
        
        public static string General_DirectOpen {
            get {
                return ResourceManager.GetString("General_DirectOpen", resourceCulture);
            }
        }
        
        public static string General_DirectOpenDescription {
            get {
                return ResourceManager.GetString("General_DirectOpenDescription", resourceCulture);
            }
        }
        
        public static string General_DisplayLanguage {
            get {
                return ResourceManager.GetString("General_DisplayLanguage", resourceCulture);
            }
        }
        
        public static string General_EnableFileProtectionLock {
            get {
                return ResourceManager.GetString("General_EnableFileProtectionLock", resourceCulture);
            }
        }
        
        public static string General_EnableFileProtectionLockDescription {
            get {
                return ResourceManager.GetString("General_EnableFileProtectionLockDescription", resourceCulture);
            }
        }
        
        public static string General_EnableSearchShortcut {
            get {
                return ResourceManager.GetString("General_EnableSearchShortcut", resourceCulture);
            }
        }
        
        public static string General_General {
            get {
                return ResourceManager.GetString("General_General", resourceCulture);
            }
        }
        
        public static string General_KeyInShortcut {
            get {
                return ResourceManager.GetString("General_KeyInShortcut", resourceCulture);
            }
        }
        
        public static string General_Manage {
            get {
                return ResourceManager.GetString("General_Manage", resourceCulture);
            }
        }
        
        public static string General_SafeGuard {
            get {
                return ResourceManager.GetString("General_SafeGuard", resourceCulture);
            }
        }
        
        public static string General_SafeGuardDescription {
            get {
                return ResourceManager.GetString("General_SafeGuardDescription", resourceCulture);
            }
        }
        
        public static string General_ShowEntranceInMyComputer {
            get {
                return ResourceManager.GetString("General_ShowEntranceInMyComputer", resourceCulture);
            }
        }
        
        public static string General_ShowEntranceInMyComputerDescription {
            get {
                return ResourceManager.GetString("General_ShowEntranceInMyComputerDescription", resourceCulture);
            }
        }
        
        public static string General_ShowNotificationOnFilesUpdated {
            get {
                return ResourceManager.GetString("General_ShowNotificationOnFilesUpdated", resourceCulture);
            }
        }
        
        public static string General_ShutdownWhenSynced {
            get {
                return ResourceManager.GetString("General_ShutdownWhenSynced", resourceCulture);
            }
        }
        
        public static string General_ShutdownWhenSyncedDescription {
            get {
                return ResourceManager.GetString("General_ShutdownWhenSyncedDescription", resourceCulture);
            }
        }
        
        public static string General_SyncPath {
            get {
                return ResourceManager.GetString("General_SyncPath", resourceCulture);
            }
        }
        
        public static string General_SyncPath_Describe {
            get {
                return ResourceManager.GetString("General_SyncPath_Describe", resourceCulture);
            }
        }
        
        public static string General_SyncPath_Modify {
            get {
                return ResourceManager.GetString("General_SyncPath_Modify", resourceCulture);
            }
        }
        
        public static string General_Theme {
            get {
                return ResourceManager.GetString("General_Theme", resourceCulture);
            }
        }
        
        public static string General_Theme_Dark {
            get {
                return ResourceManager.GetString("General_Theme_Dark", resourceCulture);
            }
        }
        
        public static string General_Theme_Follow {
            get {
                return ResourceManager.GetString("General_Theme_Follow", resourceCulture);
            }
        }
        
        public static string General_Theme_Light {
            get {
                return ResourceManager.GetString("General_Theme_Light", resourceCulture);
            }
        }
        
        public static string General_Third_Party_Application {
            get {
                return ResourceManager.GetString("General_Third_Party_Application", resourceCulture);
            }
        }
        
        public static string General_Third_Party_Application_Describe {
            get {
                return ResourceManager.GetString("General_Third_Party_Application_Describe", resourceCulture);
            }
        }
        
        public static string General_TryExperimentalFeatures {
            get {
                return ResourceManager.GetString("General_TryExperimentalFeatures", resourceCulture);
            }
        }
        
        public static string General_TryExperimentalFeaturesDescription {
            get {
                return ResourceManager.GetString("General_TryExperimentalFeaturesDescription", resourceCulture);
            }
        }
        
        public static string GeneralSetting_RenleniaFeatureUpgrade_Desc {
            get {
                return ResourceManager.GetString("GeneralSetting_RenleniaFeatureUpgrade_Desc", resourceCulture);
            }
        }
        
        public static string GeneralSetting_RenleniaFeatureUpgrade_Title {
            get {
                return ResourceManager.GetString("GeneralSetting_RenleniaFeatureUpgrade_Title", resourceCulture);
            }
        }
        
        public static string GeneralSetting_RenleniaFeatureUpgrade_UpgradeNow {
            get {
                return ResourceManager.GetString("GeneralSetting_RenleniaFeatureUpgrade_UpgradeNow", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_AccessPasswordTextFomrat {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_AccessPasswordTextFomrat", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_AuthFailed {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_AuthFailed", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_ContentTitle {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ContentTitle", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_CopyLinkButton {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_CopyLinkButton", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_DefaultFailureTip {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_DefaultFailureTip", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_ExpireAtTextFomrat {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ExpireAtTextFomrat", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_FailedToConnectServer {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_FailedToConnectServer", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_FailedToShare {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_FailedToShare", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_FreeUserTip_0 {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_FreeUserTip_0", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_FreeUserTip_1 {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_FreeUserTip_1", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_FreeUserTip_2 {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_FreeUserTip_2", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_GroupSharingDenied {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_GroupSharingDenied", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_Loading {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_Loading", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_ManageSharingButton {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ManageSharingButton", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_PaidUserAccessable {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_PaidUserAccessable", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_ReadAccessDenied {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ReadAccessDenied", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_Regulation_Notice {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_Regulation_Notice", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_SetSharingPermissionButton {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_SetSharingPermissionButton", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_ShareToAnyone {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ShareToAnyone", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_ShareToAuthorizedUser {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ShareToAuthorizedUser", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_ShareToSignInUser {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_ShareToSignInUser", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_SharingRange {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_SharingRange", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_TeamMemberAccessable {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_TeamMemberAccessable", resourceCulture);
            }
        }
        
        public static string GetShareLinkDialog_WindowTitle {
            get {
                return ResourceManager.GetString("GetShareLinkDialog_WindowTitle", resourceCulture);
            }
        }
        
        public static string HotkeyConflictDialog_Description {
            get {
                return ResourceManager.GetString("HotkeyConflictDialog_Description", resourceCulture);
            }
        }
        
        public static string HotkeyConflictDialog_Title {
            get {
                return ResourceManager.GetString("HotkeyConflictDialog_Title", resourceCulture);
            }
        }
        
        public static string HotkeyInvalidDialog_Description {
            get {
                return ResourceManager.GetString("HotkeyInvalidDialog_Description", resourceCulture);
            }
        }
        
        public static string HotkeyInvalidDialog_Title {
            get {
                return ResourceManager.GetString("HotkeyInvalidDialog_Title", resourceCulture);
            }
        }
        
        public static string InstallingComponentDialog_Cancel {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Cancel", resourceCulture);
            }
        }
        
        public static string InstallingComponentDialog_Cancel_Message {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Cancel_Message", resourceCulture);
            }
        }
        
        public static string InstallingComponentDialog_Cancel_Title {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Cancel_Title", resourceCulture);
            }
        }
        
        public static string InstallingComponentDialog_Cancel_Zotero {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Cancel_Zotero", resourceCulture);
            }
        }
    }
}
