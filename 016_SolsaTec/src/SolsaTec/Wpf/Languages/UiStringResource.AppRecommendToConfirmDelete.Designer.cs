#pragma warning disable 1591

namespace SolsaTec.Wpf.Languages {
    public partial class UiStringResource {

        public static string AppRecommendTab_Workspace_Title {
            get {
                return ResourceManager.GetString("AppRecommendTab_Workspace_Title", resourceCulture);
            }
        }
        
        public static string AppRecommendTab_Zotero_Description {
            get {
                return ResourceManager.GetString("AppRecommendTab_Zotero_Description", resourceCulture);
            }
        }
        
        public static string AppRecommendTab_Zotero_Subtitle {
            get {
                return ResourceManager.GetString("AppRecommendTab_Zotero_Subtitle", resourceCulture);
            }
        }
        
        public static string AppRecommendTab_Zotero_Title {
            get {
                return ResourceManager.GetString("AppRecommendTab_Zotero_Title", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap backhand_index_pointing_right {
            get {
                object obj = ResourceManager.GetObject("backhand_index_pointing_right", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string BasicInfoDialog_Description {
            get {
                return ResourceManager.GetString("BasicInfoDialog_Description", resourceCulture);
            }
        }
        
        public static string BasicInfoDialog_DotNotSync {
            get {
                return ResourceManager.GetString("BasicInfoDialog_DotNotSync", resourceCulture);
            }
        }
        
        public static string BasicInfoDialog_DotNotSyncDescription {
            get {
                return ResourceManager.GetString("BasicInfoDialog_DotNotSyncDescription", resourceCulture);
            }
        }
        
        public static string BasicInfoDialog_ModificationCompletedTip {
            get {
                return ResourceManager.GetString("BasicInfoDialog_ModificationCompletedTip", resourceCulture);
            }
        }
        
        public static string BasicInfoDialog_ModificationCompletedTitle {
            get {
                return ResourceManager.GetString("BasicInfoDialog_ModificationCompletedTitle", resourceCulture);
            }
        }
        
        public static string BasicInfoDialog_Name {
            get {
                return ResourceManager.GetString("BasicInfoDialog_Name", resourceCulture);
            }
        }
        
        public static string BasicInfoDialog_RenameFailedTip {
            get {
                return ResourceManager.GetString("BasicInfoDialog_RenameFailedTip", resourceCulture);
            }
        }
        
        public static string BasicInfoDialog_RenameFailedTitle {
            get {
                return ResourceManager.GetString("BasicInfoDialog_RenameFailedTitle", resourceCulture);
            }
        }
        
        public static string BasicInfoDialog_SandboxDescription {
            get {
                return ResourceManager.GetString("BasicInfoDialog_SandboxDescription", resourceCulture);
            }
        }
        
        public static string BasicInfoDialog_SubtitleForEditable {
            get {
                return ResourceManager.GetString("BasicInfoDialog_SubtitleForEditable", resourceCulture);
            }
        }
        
        public static string BasicInfoDialog_SubtitleForReadOnly {
            get {
                return ResourceManager.GetString("BasicInfoDialog_SubtitleForReadOnly", resourceCulture);
            }
        }
        
        public static string BasicInfoDialog_Title {
            get {
                return ResourceManager.GetString("BasicInfoDialog_Title", resourceCulture);
            }
        }
        
        public static string BatchFilesDialog_FileSolution {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FileSolution", resourceCulture);
            }
        }
        
        public static string BatchFilesDialog_FileSolutionKeepFilesWithoutConflictWord {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FileSolutionKeepFilesWithoutConflictWord", resourceCulture);
            }
        }
        
        public static string BatchFilesDialog_FileSolutionKeepLatestVersion {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FileSolutionKeepLatestVersion", resourceCulture);
            }
        }
        
        public static string BatchFilesDialog_FolderSolution {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FolderSolution", resourceCulture);
            }
        }
        
        public static string BatchFilesDialog_FolderSolutionDelete {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FolderSolutionDelete", resourceCulture);
            }
        }
        
        public static string BatchFilesDialog_FolderSolutionMerge {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FolderSolutionMerge", resourceCulture);
            }
        }
        
        public static string BatchFilesDialog_Subtitle {
            get {
                return ResourceManager.GetString("BatchFilesDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string BatchFilesDialog_Title {
            get {
                return ResourceManager.GetString("BatchFilesDialog_Title", resourceCulture);
            }
        }
        
        public static string BatchFilesDialog_WindowTitle {
            get {
                return ResourceManager.GetString("BatchFilesDialog_WindowTitle", resourceCulture);
            }
        }
        
        public static string Buttons_Add {
            get {
                return ResourceManager.GetString("Buttons_Add", resourceCulture);
            }
        }
        
        public static string Buttons_Back {
            get {
                return ResourceManager.GetString("Buttons_Back", resourceCulture);
            }
        }
        
        public static string Buttons_Browse {
            get {
                return ResourceManager.GetString("Buttons_Browse", resourceCulture);
            }
        }
        
        public static string Buttons_Cancel {
            get {
                return ResourceManager.GetString("Buttons_Cancel", resourceCulture);
            }
        }
        
        public static string Buttons_Close {
            get {
                return ResourceManager.GetString("Buttons_Close", resourceCulture);
            }
        }
        
        public static string Buttons_Complete {
            get {
                return ResourceManager.GetString("Buttons_Complete", resourceCulture);
            }
        }
        
        public static string Buttons_Confirm {
            get {
                return ResourceManager.GetString("Buttons_Confirm", resourceCulture);
            }
        }
        
        public static string Buttons_Confirming {
            get {
                return ResourceManager.GetString("Buttons_Confirming", resourceCulture);
            }
        }
        
        public static string Buttons_Copy {
            get {
                return ResourceManager.GetString("Buttons_Copy", resourceCulture);
            }
        }
        
        public static string Buttons_InstallNow {
            get {
                return ResourceManager.GetString("Buttons_InstallNow", resourceCulture);
            }
        }
        
        public static string Buttons_Next {
            get {
                return ResourceManager.GetString("Buttons_Next", resourceCulture);
            }
        }
        
        public static string Buttons_No {
            get {
                return ResourceManager.GetString("Buttons_No", resourceCulture);
            }
        }
        
        public static string Buttons_Ok {
            get {
                return ResourceManager.GetString("Buttons_Ok", resourceCulture);
            }
        }
        
        public static string Buttons_Open {
            get {
                return ResourceManager.GetString("Buttons_Open", resourceCulture);
            }
        }
        
        public static string Buttons_Previous {
            get {
                return ResourceManager.GetString("Buttons_Previous", resourceCulture);
            }
        }
        
        public static string Buttons_Retry {
            get {
                return ResourceManager.GetString("Buttons_Retry", resourceCulture);
            }
        }
        
        public static string Buttons_Share {
            get {
                return ResourceManager.GetString("Buttons_Share", resourceCulture);
            }
        }
        
        public static string Buttons_StayTuned {
            get {
                return ResourceManager.GetString("Buttons_StayTuned", resourceCulture);
            }
        }
        
        public static string Buttons_Yes {
            get {
                return ResourceManager.GetString("Buttons_Yes", resourceCulture);
            }
        }
        
        public static string CANNOT_DOWNLOAD_PLACEHOLDER_DATA_CORRUPTED {
            get {
                return ResourceManager.GetString("CANNOT_DOWNLOAD_PLACEHOLDER_DATA_CORRUPTED", resourceCulture);
            }
        }
        
        public static string CaptchaDialog_NotSupported {
            get {
                return ResourceManager.GetString("CaptchaDialog_NotSupported", resourceCulture);
            }
        }
        
        public static string CaptchaDialog_NotSupported_IE8 {
            get {
                return ResourceManager.GetString("CaptchaDialog_NotSupported_IE8", resourceCulture);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Button_Ok {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Button_Ok", resourceCulture);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Button_Set {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Button_Set", resourceCulture);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Button_Setting {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Button_Setting", resourceCulture);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Subtitle {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Subtitle_Completed {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Subtitle_Completed", resourceCulture);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Title {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Title", resourceCulture);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Title_Completed {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Title_Completed", resourceCulture);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_WindowsTitle {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_WindowsTitle", resourceCulture);
            }
        }
        
        public static string CleanupUserDataDialog_ContentSubTitle_Cleanup {
            get {
                return ResourceManager.GetString("CleanupUserDataDialog_ContentSubTitle_Cleanup", resourceCulture);
            }
        }
        
        public static string CleanupUserDataDialog_ContentSubTitle_WipeData {
            get {
                return ResourceManager.GetString("CleanupUserDataDialog_ContentSubTitle_WipeData", resourceCulture);
            }
        }
        
        public static string CleanupUserDataDialog_ContentTitle {
            get {
                return ResourceManager.GetString("CleanupUserDataDialog_ContentTitle", resourceCulture);
            }
        }
        
        public static string CleanupUserDataDialog_WindowTitle {
            get {
                return ResourceManager.GetString("CleanupUserDataDialog_WindowTitle", resourceCulture);
            }
        }
        
        public static string Common_FileName {
            get {
                return ResourceManager.GetString("Common_FileName", resourceCulture);
            }
        }
        
        public static string Common_OpenFolder {
            get {
                return ResourceManager.GetString("Common_OpenFolder", resourceCulture);
            }
        }
        
        public static string Common_Path {
            get {
                return ResourceManager.GetString("Common_Path", resourceCulture);
            }
        }
        
        public static string Common_View {
            get {
                return ResourceManager.GetString("Common_View", resourceCulture);
            }
        }
        
        public static string Common_ViewHelp {
            get {
                return ResourceManager.GetString("Common_ViewHelp", resourceCulture);
            }
        }
        
        public static string CompletedWizardDialog_ContentText {
            get {
                return ResourceManager.GetString("CompletedWizardDialog_ContentText", resourceCulture);
            }
        }
        
        public static string CompletedWizardDialog_Subtitle {
            get {
                return ResourceManager.GetString("CompletedWizardDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string CompletedWizardDialog_Title {
            get {
                return ResourceManager.GetString("CompletedWizardDialog_Title", resourceCulture);
            }
        }
        
        public static string CompressDialog_ConfirmCancel {
            get {
                return ResourceManager.GetString("CompressDialog_ConfirmCancel", resourceCulture);
            }
        }
        
        public static string CompressDialog_CurrentStatusLabel {
            get {
                return ResourceManager.GetString("CompressDialog_CurrentStatusLabel", resourceCulture);
            }
        }
        
        public static string CompressDialog_ErrorTip {
            get {
                return ResourceManager.GetString("CompressDialog_ErrorTip", resourceCulture);
            }
        }
        
        public static string CompressDialog_FileStatisticsPrefix {
            get {
                return ResourceManager.GetString("CompressDialog_FileStatisticsPrefix", resourceCulture);
            }
        }
        
        public static string CompressDialog_FileStatisticsSuffix {
            get {
                return ResourceManager.GetString("CompressDialog_FileStatisticsSuffix", resourceCulture);
            }
        }
        
        public static string CompressDialog_PercentagePrefix {
            get {
                return ResourceManager.GetString("CompressDialog_PercentagePrefix", resourceCulture);
            }
        }
        
        public static string CompressDialog_RateLabel {
            get {
                return ResourceManager.GetString("CompressDialog_RateLabel", resourceCulture);
            }
        }
        
        public static string CompressDialog_StatisticsLabel {
            get {
                return ResourceManager.GetString("CompressDialog_StatisticsLabel", resourceCulture);
            }
        }
        
        public static string CompressDialog_Title {
            get {
                return ResourceManager.GetString("CompressDialog_Title", resourceCulture);
            }
        }
        
        public static string CompressDialog_WaitingDowloading {
            get {
                return ResourceManager.GetString("CompressDialog_WaitingDowloading", resourceCulture);
            }
        }
        
        public static string CompressNameDialog_AccessDenied {
            get {
                return ResourceManager.GetString("CompressNameDialog_AccessDenied", resourceCulture);
            }
        }
        
        public static string CompressNameDialog_ChangeFolder {
            get {
                return ResourceManager.GetString("CompressNameDialog_ChangeFolder", resourceCulture);
            }
        }
        
        public static string CompressNameDialog_Compress {
            get {
                return ResourceManager.GetString("CompressNameDialog_Compress", resourceCulture);
            }
        }
        
        public static string CompressNameDialog_FolderNotExistTip {
            get {
                return ResourceManager.GetString("CompressNameDialog_FolderNotExistTip", resourceCulture);
            }
        }
        
        public static string CompressNameDialog_PathConflictTip {
            get {
                return ResourceManager.GetString("CompressNameDialog_PathConflictTip", resourceCulture);
            }
        }
        
        public static string CompressNameDialog_PathInvalidTip {
            get {
                return ResourceManager.GetString("CompressNameDialog_PathInvalidTip", resourceCulture);
            }
        }
        
        public static string CompressNameDialog_Title {
            get {
                return ResourceManager.GetString("CompressNameDialog_Title", resourceCulture);
            }
        }
        
        public static string ConfirmCancelSyncDialog_CloudBridge {
            get {
                return ResourceManager.GetString("ConfirmCancelSyncDialog_CloudBridge", resourceCulture);
            }
        }
        
        public static string ConfirmCancelSyncDialog_ContentSubtitle {
            get {
                return ResourceManager.GetString("ConfirmCancelSyncDialog_ContentSubtitle", resourceCulture);
            }
        }
        
        public static string ConfirmCancelSyncDialog_ContentTitle {
            get {
                return ResourceManager.GetString("ConfirmCancelSyncDialog_ContentTitle", resourceCulture);
            }
        }
        
        public static string ConfirmCancelSyncDialog_WindowTitle {
            get {
                return ResourceManager.GetString("ConfirmCancelSyncDialog_WindowTitle", resourceCulture);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_CannotAccessTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_CannotAccessTip", resourceCulture);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_DuplicateNameTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_DuplicateNameTip", resourceCulture);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_FailedToConnectServerTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_FailedToConnectServerTip", resourceCulture);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_LoadingTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_LoadingTip", resourceCulture);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_LocalPath {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_LocalPath", resourceCulture);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_PathTooLongTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_PathTooLongTip", resourceCulture);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_ReadyToSyncTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_ReadyToSyncTip", resourceCulture);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_SizeTooBigTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_SizeTooBigTip", resourceCulture);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_TooManyFilesTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_TooManyFilesTip", resourceCulture);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_Unable_IsWiped {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_Unable_IsWiped", resourceCulture);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_CanNotDeleteDefaultFolder {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_CanNotDeleteDefaultFolder", resourceCulture);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_ConfirmText {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_ConfirmText", resourceCulture);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_ContentSubtitle {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_ContentSubtitle", resourceCulture);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_ContentTitle {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_ContentTitle", resourceCulture);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_Deleting {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_Deleting", resourceCulture);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_FailedToConnectServer {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_FailedToConnectServer", resourceCulture);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_WindowTitle {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_WindowTitle", resourceCulture);
            }
        }
    }
}
