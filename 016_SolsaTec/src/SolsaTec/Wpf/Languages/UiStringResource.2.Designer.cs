#pragma warning disable 1591

namespace SolsaTec.Wpf.Languages {
    public partial class UiStringResource {

        public static string AppRecommendTab_Workspace_Title {
            get {
                return ResourceManager.GetString("AppRecommendTab_Workspace_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string AppRecommendTab_Zotero_Description {
            get {
                return ResourceManager.GetString("AppRecommendTab_Zotero_Description", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string AppRecommendTab_Zotero_Subtitle {
            get {
                return ResourceManager.GetString("AppRecommendTab_Zotero_Subtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string AppRecommendTab_Zotero_Title {
            get {
                return ResourceManager.GetString("AppRecommendTab_Zotero_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static System.Drawing.Bitmap backhand_index_pointing_right {
            get {
                object obj = ResourceManager.GetObject("backhand_index_pointing_right", c6984d99b070df82dd3b45be567dfec77);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string BasicInfoDialog_Description {
            get {
                return ResourceManager.GetString("BasicInfoDialog_Description", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BasicInfoDialog_DotNotSync {
            get {
                return ResourceManager.GetString("BasicInfoDialog_DotNotSync", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BasicInfoDialog_DotNotSyncDescription {
            get {
                return ResourceManager.GetString("BasicInfoDialog_DotNotSyncDescription", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BasicInfoDialog_ModificationCompletedTip {
            get {
                return ResourceManager.GetString("BasicInfoDialog_ModificationCompletedTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BasicInfoDialog_ModificationCompletedTitle {
            get {
                return ResourceManager.GetString("BasicInfoDialog_ModificationCompletedTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BasicInfoDialog_Name {
            get {
                return ResourceManager.GetString("BasicInfoDialog_Name", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BasicInfoDialog_RenameFailedTip {
            get {
                return ResourceManager.GetString("BasicInfoDialog_RenameFailedTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BasicInfoDialog_RenameFailedTitle {
            get {
                return ResourceManager.GetString("BasicInfoDialog_RenameFailedTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BasicInfoDialog_SandboxDescription {
            get {
                return ResourceManager.GetString("BasicInfoDialog_SandboxDescription", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BasicInfoDialog_SubtitleForEditable {
            get {
                return ResourceManager.GetString("BasicInfoDialog_SubtitleForEditable", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BasicInfoDialog_SubtitleForReadOnly {
            get {
                return ResourceManager.GetString("BasicInfoDialog_SubtitleForReadOnly", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BasicInfoDialog_Title {
            get {
                return ResourceManager.GetString("BasicInfoDialog_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BatchFilesDialog_FileSolution {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FileSolution", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BatchFilesDialog_FileSolutionKeepFilesWithoutConflictWord {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FileSolutionKeepFilesWithoutConflictWord", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BatchFilesDialog_FileSolutionKeepLatestVersion {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FileSolutionKeepLatestVersion", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BatchFilesDialog_FolderSolution {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FolderSolution", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BatchFilesDialog_FolderSolutionDelete {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FolderSolutionDelete", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BatchFilesDialog_FolderSolutionMerge {
            get {
                return ResourceManager.GetString("BatchFilesDialog_FolderSolutionMerge", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BatchFilesDialog_Subtitle {
            get {
                return ResourceManager.GetString("BatchFilesDialog_Subtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BatchFilesDialog_Title {
            get {
                return ResourceManager.GetString("BatchFilesDialog_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string BatchFilesDialog_WindowTitle {
            get {
                return ResourceManager.GetString("BatchFilesDialog_WindowTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Add {
            get {
                return ResourceManager.GetString("Buttons_Add", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Back {
            get {
                return ResourceManager.GetString("Buttons_Back", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Browse {
            get {
                return ResourceManager.GetString("Buttons_Browse", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Cancel {
            get {
                return ResourceManager.GetString("Buttons_Cancel", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Close {
            get {
                return ResourceManager.GetString("Buttons_Close", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Complete {
            get {
                return ResourceManager.GetString("Buttons_Complete", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Confirm {
            get {
                return ResourceManager.GetString("Buttons_Confirm", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Confirming {
            get {
                return ResourceManager.GetString("Buttons_Confirming", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Copy {
            get {
                return ResourceManager.GetString("Buttons_Copy", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_InstallNow {
            get {
                return ResourceManager.GetString("Buttons_InstallNow", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Next {
            get {
                return ResourceManager.GetString("Buttons_Next", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_No {
            get {
                return ResourceManager.GetString("Buttons_No", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Ok {
            get {
                return ResourceManager.GetString("Buttons_Ok", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Open {
            get {
                return ResourceManager.GetString("Buttons_Open", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Previous {
            get {
                return ResourceManager.GetString("Buttons_Previous", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Retry {
            get {
                return ResourceManager.GetString("Buttons_Retry", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Share {
            get {
                return ResourceManager.GetString("Buttons_Share", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_StayTuned {
            get {
                return ResourceManager.GetString("Buttons_StayTuned", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Buttons_Yes {
            get {
                return ResourceManager.GetString("Buttons_Yes", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CANNOT_DOWNLOAD_PLACEHOLDER_DATA_CORRUPTED {
            get {
                return ResourceManager.GetString("CANNOT_DOWNLOAD_PLACEHOLDER_DATA_CORRUPTED", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CaptchaDialog_NotSupported {
            get {
                return ResourceManager.GetString("CaptchaDialog_NotSupported", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CaptchaDialog_NotSupported_IE8 {
            get {
                return ResourceManager.GetString("CaptchaDialog_NotSupported_IE8", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Button_Ok {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Button_Ok", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Button_Set {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Button_Set", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Button_Setting {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Button_Setting", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Subtitle {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Subtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Subtitle_Completed {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Subtitle_Completed", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Title {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_Title_Completed {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_Title_Completed", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupPlaceholderCacheDialog_WindowsTitle {
            get {
                return ResourceManager.GetString("CleanupPlaceholderCacheDialog_WindowsTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupUserDataDialog_ContentSubTitle_Cleanup {
            get {
                return ResourceManager.GetString("CleanupUserDataDialog_ContentSubTitle_Cleanup", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupUserDataDialog_ContentSubTitle_WipeData {
            get {
                return ResourceManager.GetString("CleanupUserDataDialog_ContentSubTitle_WipeData", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupUserDataDialog_ContentTitle {
            get {
                return ResourceManager.GetString("CleanupUserDataDialog_ContentTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CleanupUserDataDialog_WindowTitle {
            get {
                return ResourceManager.GetString("CleanupUserDataDialog_WindowTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Common_FileName {
            get {
                return ResourceManager.GetString("Common_FileName", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Common_OpenFolder {
            get {
                return ResourceManager.GetString("Common_OpenFolder", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Common_Path {
            get {
                return ResourceManager.GetString("Common_Path", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Common_View {
            get {
                return ResourceManager.GetString("Common_View", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Common_ViewHelp {
            get {
                return ResourceManager.GetString("Common_ViewHelp", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompletedWizardDialog_ContentText {
            get {
                return ResourceManager.GetString("CompletedWizardDialog_ContentText", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompletedWizardDialog_Subtitle {
            get {
                return ResourceManager.GetString("CompletedWizardDialog_Subtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompletedWizardDialog_Title {
            get {
                return ResourceManager.GetString("CompletedWizardDialog_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressDialog_ConfirmCancel {
            get {
                return ResourceManager.GetString("CompressDialog_ConfirmCancel", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressDialog_CurrentStatusLabel {
            get {
                return ResourceManager.GetString("CompressDialog_CurrentStatusLabel", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressDialog_ErrorTip {
            get {
                return ResourceManager.GetString("CompressDialog_ErrorTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressDialog_FileStatisticsPrefix {
            get {
                return ResourceManager.GetString("CompressDialog_FileStatisticsPrefix", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressDialog_FileStatisticsSuffix {
            get {
                return ResourceManager.GetString("CompressDialog_FileStatisticsSuffix", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressDialog_PercentagePrefix {
            get {
                return ResourceManager.GetString("CompressDialog_PercentagePrefix", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressDialog_RateLabel {
            get {
                return ResourceManager.GetString("CompressDialog_RateLabel", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressDialog_StatisticsLabel {
            get {
                return ResourceManager.GetString("CompressDialog_StatisticsLabel", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressDialog_Title {
            get {
                return ResourceManager.GetString("CompressDialog_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressDialog_WaitingDowloading {
            get {
                return ResourceManager.GetString("CompressDialog_WaitingDowloading", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressNameDialog_AccessDenied {
            get {
                return ResourceManager.GetString("CompressNameDialog_AccessDenied", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressNameDialog_ChangeFolder {
            get {
                return ResourceManager.GetString("CompressNameDialog_ChangeFolder", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressNameDialog_Compress {
            get {
                return ResourceManager.GetString("CompressNameDialog_Compress", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressNameDialog_FolderNotExistTip {
            get {
                return ResourceManager.GetString("CompressNameDialog_FolderNotExistTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressNameDialog_PathConflictTip {
            get {
                return ResourceManager.GetString("CompressNameDialog_PathConflictTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressNameDialog_PathInvalidTip {
            get {
                return ResourceManager.GetString("CompressNameDialog_PathInvalidTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string CompressNameDialog_Title {
            get {
                return ResourceManager.GetString("CompressNameDialog_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCancelSyncDialog_CloudBridge {
            get {
                return ResourceManager.GetString("ConfirmCancelSyncDialog_CloudBridge", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCancelSyncDialog_ContentSubtitle {
            get {
                return ResourceManager.GetString("ConfirmCancelSyncDialog_ContentSubtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCancelSyncDialog_ContentTitle {
            get {
                return ResourceManager.GetString("ConfirmCancelSyncDialog_ContentTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCancelSyncDialog_WindowTitle {
            get {
                return ResourceManager.GetString("ConfirmCancelSyncDialog_WindowTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_CannotAccessTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_CannotAccessTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_DuplicateNameTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_DuplicateNameTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_FailedToConnectServerTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_FailedToConnectServerTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_LoadingTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_LoadingTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_LocalPath {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_LocalPath", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_PathTooLongTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_PathTooLongTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_ReadyToSyncTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_ReadyToSyncTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_SizeTooBigTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_SizeTooBigTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_TooManyFilesTip {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_TooManyFilesTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmCreateSyncFolderDialog_Unable_IsWiped {
            get {
                return ResourceManager.GetString("ConfirmCreateSyncFolderDialog_Unable_IsWiped", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_CanNotDeleteDefaultFolder {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_CanNotDeleteDefaultFolder", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_ConfirmText {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_ConfirmText", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_ContentSubtitle {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_ContentSubtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_ContentTitle {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_ContentTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_Deleting {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_Deleting", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_FailedToConnectServer {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_FailedToConnectServer", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ConfirmDeleteSyncFolderDialog_WindowTitle {
            get {
                return ResourceManager.GetString("ConfirmDeleteSyncFolderDialog_WindowTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
    }
}
