namespace SolsaTec.Wpf.Languages {
    /// <summary>
    ///   Strongly-typed and parameterized string resources.
    /// </summary>
    public partial class UiStringResource {
        
        public static string StorageExhaustedDialog_Button_GotIt {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Button_GotIt", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string StorageExhaustedDialog_Button_Upgrade {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Button_Upgrade", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string StorageExhaustedDialog_Button_View {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Button_View", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string StorageExhaustedDialog_Detail {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Detail", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string StorageExhaustedDialog_StorageUsed {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_StorageUsed", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string StorageExhaustedDialog_Subtitle {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Subtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string StorageExhaustedDialog_Subtitle_Pro {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Subtitle_Pro", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string StorageExhaustedDialog_Subtitle_Team {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Subtitle_Team", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string StorageExhaustedDialog_Warning {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Warning", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SUSPICIOUS_LOGIN_LOCATION {
            get {
                return ResourceManager.GetString("SUSPICIOUS_LOGIN_LOCATION", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SwitchAccount_NavigateToSignIn {
            get {
                return ResourceManager.GetString("SwitchAccount_NavigateToSignIn", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SwitchAccount_SwitchAccountTip {
            get {
                return ResourceManager.GetString("SwitchAccount_SwitchAccountTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SwitchAccount_Title {
            get {
                return ResourceManager.GetString("SwitchAccount_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Sync_Failed {
            get {
                return ResourceManager.GetString("Sync_Failed", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_FileChangedError {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_FileChangedError", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Step1_Part1 {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Step1_Part1", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Step1_Part2 {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Step1_Part2", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Step2_Part1 {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Step2_Part1", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Step2_Part2 {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Step2_Part2", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Step3 {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Step3", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Title {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_InsufficientAuthError {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_InsufficientAuthError", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_LongPathError {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_LongPathError", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_OpenPathButton {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_OpenPathButton", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_ProcessCompleteButton {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_ProcessCompleteButton", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_ProcessLaterButton {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_ProcessLaterButton", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_ResumeSync {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_ResumeSync", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_SyncAboutToContinue {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_SyncAboutToContinue", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_Title {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncExceptionDialog_TitleWithFileName {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_TitleWithFileName", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_BrowseButton {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_BrowseButton", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_ContentTitle_InitializePath {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_ContentTitle_InitializePath", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_ContentTitle_ModifyPath {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_ContentTitle_ModifyPath", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_NoReadPermission {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_NoReadPermission", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_PathInvalid {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_PathInvalid", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_ReadOnly {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_ReadOnly", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_SyncFolderIsReadOnly {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_SyncFolderIsReadOnly", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_Tip {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_Tip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_WindowTitle_InitializePath {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_WindowTitle_InitializePath", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_WindowTitle_ModifyPath {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_WindowTitle_ModifyPath", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderLossDialog_Ask {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_Ask", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderLossDialog_ContentTitle {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_ContentTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderLossDialog_DeleteOption {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_DeleteOption", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderLossDialog_PurgeFromServer {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_PurgeFromServer", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderLossDialog_RenameOrMove {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_RenameOrMove", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderLossDialog_RetryButton {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_RetryButton", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderLossDialog_RetryTextFormat {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_RetryTextFormat", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderLossDialog_SubtitleFormat {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_SubtitleFormat", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderLossDialog_WindowTitle {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_WindowTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_AccessViaWeb {
            get {
                return ResourceManager.GetString("SyncFoldersTab_AccessViaWeb", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_BasicInfo {
            get {
                return ResourceManager.GetString("SyncFoldersTab_BasicInfo", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_CreateSyncFolder {
            get {
                return ResourceManager.GetString("SyncFoldersTab_CreateSyncFolder", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_EmptyStatusTip {
            get {
                return ResourceManager.GetString("SyncFoldersTab_EmptyStatusTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_GetShareLink {
            get {
                return ResourceManager.GetString("SyncFoldersTab_GetShareLink", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_InviteFriend {
            get {
                return ResourceManager.GetString("SyncFoldersTab_InviteFriend", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_Migration_RestartTip {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Migration_RestartTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_Migration_RestartTitle {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Migration_RestartTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_MoveSyncPath {
            get {
                return ResourceManager.GetString("SyncFoldersTab_MoveSyncPath", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_NewSyncFolder {
            get {
                return ResourceManager.GetString("SyncFoldersTab_NewSyncFolder", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_Open {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Open", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_PermissionSettings {
            get {
                return ResourceManager.GetString("SyncFoldersTab_PermissionSettings", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_PinButton_ToolTip {
            get {
                return ResourceManager.GetString("SyncFoldersTab_PinButton_ToolTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_PinnedFolders {
            get {
                return ResourceManager.GetString("SyncFoldersTab_PinnedFolders", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_RestoreDeletedFiles {
            get {
                return ResourceManager.GetString("SyncFoldersTab_RestoreDeletedFiles", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_SendByEmail {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SendByEmail", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_ShareConfigure {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ShareConfigure", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_ShortcutInMyComputer {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ShortcutInMyComputer", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_StopSync {
            get {
                return ResourceManager.GetString("SyncFoldersTab_StopSync", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_SyncFolders {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SyncFolders", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_SyncNow {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SyncNow", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_SyncSettings {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SyncSettings", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_SyncWithComputer {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SyncWithComputer", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_SyncWithDevice {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SyncWithDevice", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_Tooltip_ConflictsAndExceptions {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Tooltip_ConflictsAndExceptions", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_Tooltip_HistoryAndRecovery {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Tooltip_HistoryAndRecovery", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_Tooltip_NewSyncFolders {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Tooltip_NewSyncFolders", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_Tooltip_ShareAndSync {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Tooltip_ShareAndSync", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_Unpin {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Unpin", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_UnpinButton_ToolTip {
            get {
                return ResourceManager.GetString("SyncFoldersTab_UnpinButton_ToolTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_ViewConflicts {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ViewConflicts", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_ViewFileHistory {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ViewFileHistory", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_ViewLockedFiles {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ViewLockedFiles", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_ViewSyncErrors {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ViewSyncErrors", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFoldersTab_WebLink {
            get {
                return ResourceManager.GetString("SyncFoldersTab_WebLink", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderWizard_DragDropDescriptionForPerson {
            get {
                return ResourceManager.GetString("SyncFolderWizard_DragDropDescriptionForPerson", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderWizard_DragDropDescriptionForTeam {
            get {
                return ResourceManager.GetString("SyncFolderWizard_DragDropDescriptionForTeam", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderWizard_SubtitleForPerson {
            get {
                return ResourceManager.GetString("SyncFolderWizard_SubtitleForPerson", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderWizard_SubtitleForTeam {
            get {
                return ResourceManager.GetString("SyncFolderWizard_SubtitleForTeam", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderWizard_TitleForPerson {
            get {
                return ResourceManager.GetString("SyncFolderWizard_TitleForPerson", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderWizard_TitleForTeam {
            get {
                return ResourceManager.GetString("SyncFolderWizard_TitleForTeam", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderWizard_TutorialDescriptionForPerson {
            get {
                return ResourceManager.GetString("SyncFolderWizard_TutorialDescriptionForPerson", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderWizard_TutorialDescriptionForTeam {
            get {
                return ResourceManager.GetString("SyncFolderWizard_TutorialDescriptionForTeam", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderWizard_WindowTitleForPerson {
            get {
                return ResourceManager.GetString("SyncFolderWizard_WindowTitleForPerson", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncFolderWizard_WindowTitleForTeam {
            get {
                return ResourceManager.GetString("SyncFolderWizard_WindowTitleForTeam", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncRootConnectException_Normal {
            get {
                return ResourceManager.GetString("SyncRootConnectException_Normal", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncRootConnectException_Normal_Guide {
            get {
                return ResourceManager.GetString("SyncRootConnectException_Normal_Guide", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncRootConnectionException_Already_Connected {
            get {
                return ResourceManager.GetString("SyncRootConnectionException_Already_Connected", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncRootConnectionException_Already_Connected_Guide {
            get {
                return ResourceManager.GetString("SyncRootConnectionException_Already_Connected_Guide", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncStatusBar_Analyzing {
            get {
                return ResourceManager.GetString("SyncStatusBar_Analyzing", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncStatusBar_Occupant {
            get {
                return ResourceManager.GetString("SyncStatusBar_Occupant", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncStatusBar_Paused {
            get {
                return ResourceManager.GetString("SyncStatusBar_Paused", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncStatusBar_Remain {
            get {
                return ResourceManager.GetString("SyncStatusBar_Remain", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static System.Drawing.Bitmap SyncWithOtherDeviceDialog_QRCodeImage {
            get {
                object obj = ResourceManager.GetObject("SyncWithOtherDeviceDialog_QRCodeImage", c6984d99b070df82dd3b45be567dfec77);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string SyncWithOtherDevicesDialog_InstallButton {
            get {
                return ResourceManager.GetString("SyncWithOtherDevicesDialog_InstallButton", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SyncWithOtherDevicesDialog_Subtitle {
            get {
                return ResourceManager.GetString("SyncWithOtherDevicesDialog_Subtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
    }
}
