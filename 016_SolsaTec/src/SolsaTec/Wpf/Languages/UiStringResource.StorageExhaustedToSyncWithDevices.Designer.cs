namespace SolsaTec.Wpf.Languages {
    /// <summary>
    ///   Strongly-typed and parameterized string resources.
    /// </summary>
    public partial class UiStringResource {
        
        public static string StorageExhaustedDialog_Button_GotIt {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Button_GotIt", resourceCulture);
            }
        }
        
        public static string StorageExhaustedDialog_Button_Upgrade {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Button_Upgrade", resourceCulture);
            }
        }
        
        public static string StorageExhaustedDialog_Button_View {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Button_View", resourceCulture);
            }
        }
        
        public static string StorageExhaustedDialog_Detail {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Detail", resourceCulture);
            }
        }
        
        public static string StorageExhaustedDialog_StorageUsed {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_StorageUsed", resourceCulture);
            }
        }
        
        public static string StorageExhaustedDialog_Subtitle {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string StorageExhaustedDialog_Subtitle_Pro {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Subtitle_Pro", resourceCulture);
            }
        }
        
        public static string StorageExhaustedDialog_Subtitle_Team {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Subtitle_Team", resourceCulture);
            }
        }
        
        public static string StorageExhaustedDialog_Warning {
            get {
                return ResourceManager.GetString("StorageExhaustedDialog_Warning", resourceCulture);
            }
        }
        
        public static string SUSPICIOUS_LOGIN_LOCATION {
            get {
                return ResourceManager.GetString("SUSPICIOUS_LOGIN_LOCATION", resourceCulture);
            }
        }
        
        public static string SwitchAccount_NavigateToSignIn {
            get {
                return ResourceManager.GetString("SwitchAccount_NavigateToSignIn", resourceCulture);
            }
        }
        
        public static string SwitchAccount_SwitchAccountTip {
            get {
                return ResourceManager.GetString("SwitchAccount_SwitchAccountTip", resourceCulture);
            }
        }
        
        public static string SwitchAccount_Title {
            get {
                return ResourceManager.GetString("SwitchAccount_Title", resourceCulture);
            }
        }
        
        public static string Sync_Failed {
            get {
                return ResourceManager.GetString("Sync_Failed", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_FileChangedError {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_FileChangedError", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Step1_Part1 {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Step1_Part1", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Step1_Part2 {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Step1_Part2", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Step2_Part1 {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Step2_Part1", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Step2_Part2 {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Step2_Part2", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Step3 {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Step3", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_Guide_Title {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Guide_Title", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_InsufficientAuthError {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_InsufficientAuthError", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_LongPathError {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_LongPathError", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_OpenPathButton {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_OpenPathButton", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_ProcessCompleteButton {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_ProcessCompleteButton", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_ProcessLaterButton {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_ProcessLaterButton", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_ResumeSync {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_ResumeSync", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_SyncAboutToContinue {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_SyncAboutToContinue", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_Title {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_Title", resourceCulture);
            }
        }
        
        public static string SyncExceptionDialog_TitleWithFileName {
            get {
                return ResourceManager.GetString("SyncExceptionDialog_TitleWithFileName", resourceCulture);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_BrowseButton {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_BrowseButton", resourceCulture);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_ContentTitle_InitializePath {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_ContentTitle_InitializePath", resourceCulture);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_ContentTitle_ModifyPath {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_ContentTitle_ModifyPath", resourceCulture);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_NoReadPermission {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_NoReadPermission", resourceCulture);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_PathInvalid {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_PathInvalid", resourceCulture);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_ReadOnly {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_ReadOnly", resourceCulture);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_SyncFolderIsReadOnly {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_SyncFolderIsReadOnly", resourceCulture);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_Tip {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_Tip", resourceCulture);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_WindowTitle_InitializePath {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_WindowTitle_InitializePath", resourceCulture);
            }
        }
        
        public static string SyncFolderHomeSettingDialog_WindowTitle_ModifyPath {
            get {
                return ResourceManager.GetString("SyncFolderHomeSettingDialog_WindowTitle_ModifyPath", resourceCulture);
            }
        }
        
        public static string SyncFolderLossDialog_Ask {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_Ask", resourceCulture);
            }
        }
        
        public static string SyncFolderLossDialog_ContentTitle {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_ContentTitle", resourceCulture);
            }
        }
        
        public static string SyncFolderLossDialog_DeleteOption {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_DeleteOption", resourceCulture);
            }
        }
        
        public static string SyncFolderLossDialog_PurgeFromServer {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_PurgeFromServer", resourceCulture);
            }
        }
        
        public static string SyncFolderLossDialog_RenameOrMove {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_RenameOrMove", resourceCulture);
            }
        }
        
        public static string SyncFolderLossDialog_RetryButton {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_RetryButton", resourceCulture);
            }
        }
        
        public static string SyncFolderLossDialog_RetryTextFormat {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_RetryTextFormat", resourceCulture);
            }
        }
        
        public static string SyncFolderLossDialog_SubtitleFormat {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_SubtitleFormat", resourceCulture);
            }
        }
        
        public static string SyncFolderLossDialog_WindowTitle {
            get {
                return ResourceManager.GetString("SyncFolderLossDialog_WindowTitle", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_AccessViaWeb {
            get {
                return ResourceManager.GetString("SyncFoldersTab_AccessViaWeb", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_BasicInfo {
            get {
                return ResourceManager.GetString("SyncFoldersTab_BasicInfo", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_CreateSyncFolder {
            get {
                return ResourceManager.GetString("SyncFoldersTab_CreateSyncFolder", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_EmptyStatusTip {
            get {
                return ResourceManager.GetString("SyncFoldersTab_EmptyStatusTip", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_GetShareLink {
            get {
                return ResourceManager.GetString("SyncFoldersTab_GetShareLink", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_InviteFriend {
            get {
                return ResourceManager.GetString("SyncFoldersTab_InviteFriend", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_Migration_RestartTip {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Migration_RestartTip", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_Migration_RestartTitle {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Migration_RestartTitle", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_MoveSyncPath {
            get {
                return ResourceManager.GetString("SyncFoldersTab_MoveSyncPath", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_NewSyncFolder {
            get {
                return ResourceManager.GetString("SyncFoldersTab_NewSyncFolder", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_Open {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Open", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_PermissionSettings {
            get {
                return ResourceManager.GetString("SyncFoldersTab_PermissionSettings", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_PinButton_ToolTip {
            get {
                return ResourceManager.GetString("SyncFoldersTab_PinButton_ToolTip", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_PinnedFolders {
            get {
                return ResourceManager.GetString("SyncFoldersTab_PinnedFolders", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_RestoreDeletedFiles {
            get {
                return ResourceManager.GetString("SyncFoldersTab_RestoreDeletedFiles", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_SendByEmail {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SendByEmail", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_ShareConfigure {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ShareConfigure", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_ShortcutInMyComputer {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ShortcutInMyComputer", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_StopSync {
            get {
                return ResourceManager.GetString("SyncFoldersTab_StopSync", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_SyncFolders {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SyncFolders", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_SyncNow {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SyncNow", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_SyncSettings {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SyncSettings", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_SyncWithComputer {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SyncWithComputer", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_SyncWithDevice {
            get {
                return ResourceManager.GetString("SyncFoldersTab_SyncWithDevice", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_Tooltip_ConflictsAndExceptions {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Tooltip_ConflictsAndExceptions", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_Tooltip_HistoryAndRecovery {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Tooltip_HistoryAndRecovery", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_Tooltip_NewSyncFolders {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Tooltip_NewSyncFolders", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_Tooltip_ShareAndSync {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Tooltip_ShareAndSync", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_Unpin {
            get {
                return ResourceManager.GetString("SyncFoldersTab_Unpin", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_UnpinButton_ToolTip {
            get {
                return ResourceManager.GetString("SyncFoldersTab_UnpinButton_ToolTip", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_ViewConflicts {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ViewConflicts", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_ViewFileHistory {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ViewFileHistory", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_ViewLockedFiles {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ViewLockedFiles", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_ViewSyncErrors {
            get {
                return ResourceManager.GetString("SyncFoldersTab_ViewSyncErrors", resourceCulture);
            }
        }
        
        public static string SyncFoldersTab_WebLink {
            get {
                return ResourceManager.GetString("SyncFoldersTab_WebLink", resourceCulture);
            }
        }
        
        public static string SyncFolderWizard_DragDropDescriptionForPerson {
            get {
                return ResourceManager.GetString("SyncFolderWizard_DragDropDescriptionForPerson", resourceCulture);
            }
        }
        
        public static string SyncFolderWizard_DragDropDescriptionForTeam {
            get {
                return ResourceManager.GetString("SyncFolderWizard_DragDropDescriptionForTeam", resourceCulture);
            }
        }
        
        public static string SyncFolderWizard_SubtitleForPerson {
            get {
                return ResourceManager.GetString("SyncFolderWizard_SubtitleForPerson", resourceCulture);
            }
        }
        
        public static string SyncFolderWizard_SubtitleForTeam {
            get {
                return ResourceManager.GetString("SyncFolderWizard_SubtitleForTeam", resourceCulture);
            }
        }
        
        public static string SyncFolderWizard_TitleForPerson {
            get {
                return ResourceManager.GetString("SyncFolderWizard_TitleForPerson", resourceCulture);
            }
        }
        
        public static string SyncFolderWizard_TitleForTeam {
            get {
                return ResourceManager.GetString("SyncFolderWizard_TitleForTeam", resourceCulture);
            }
        }
        
        public static string SyncFolderWizard_TutorialDescriptionForPerson {
            get {
                return ResourceManager.GetString("SyncFolderWizard_TutorialDescriptionForPerson", resourceCulture);
            }
        }
        
        public static string SyncFolderWizard_TutorialDescriptionForTeam {
            get {
                return ResourceManager.GetString("SyncFolderWizard_TutorialDescriptionForTeam", resourceCulture);
            }
        }
        
        public static string SyncFolderWizard_WindowTitleForPerson {
            get {
                return ResourceManager.GetString("SyncFolderWizard_WindowTitleForPerson", resourceCulture);
            }
        }
        
        public static string SyncFolderWizard_WindowTitleForTeam {
            get {
                return ResourceManager.GetString("SyncFolderWizard_WindowTitleForTeam", resourceCulture);
            }
        }
        
        public static string SyncRootConnectException_Normal {
            get {
                return ResourceManager.GetString("SyncRootConnectException_Normal", resourceCulture);
            }
        }
        
        public static string SyncRootConnectException_Normal_Guide {
            get {
                return ResourceManager.GetString("SyncRootConnectException_Normal_Guide", resourceCulture);
            }
        }
        
        public static string SyncRootConnectionException_Already_Connected {
            get {
                return ResourceManager.GetString("SyncRootConnectionException_Already_Connected", resourceCulture);
            }
        }
        
        public static string SyncRootConnectionException_Already_Connected_Guide {
            get {
                return ResourceManager.GetString("SyncRootConnectionException_Already_Connected_Guide", resourceCulture);
            }
        }
        
        public static string SyncStatusBar_Analyzing {
            get {
                return ResourceManager.GetString("SyncStatusBar_Analyzing", resourceCulture);
            }
        }
        
        public static string SyncStatusBar_Occupant {
            get {
                return ResourceManager.GetString("SyncStatusBar_Occupant", resourceCulture);
            }
        }
        
        public static string SyncStatusBar_Paused {
            get {
                return ResourceManager.GetString("SyncStatusBar_Paused", resourceCulture);
            }
        }
        
        public static string SyncStatusBar_Remain {
            get {
                return ResourceManager.GetString("SyncStatusBar_Remain", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap SyncWithOtherDeviceDialog_QRCodeImage {
            get {
                object obj = ResourceManager.GetObject("SyncWithOtherDeviceDialog_QRCodeImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string SyncWithOtherDevicesDialog_InstallButton {
            get {
                return ResourceManager.GetString("SyncWithOtherDevicesDialog_InstallButton", resourceCulture);
            }
        }
        
        public static string SyncWithOtherDevicesDialog_Subtitle {
            get {
                return ResourceManager.GetString("SyncWithOtherDevicesDialog_Subtitle", resourceCulture);
            }
        }
    }
}
