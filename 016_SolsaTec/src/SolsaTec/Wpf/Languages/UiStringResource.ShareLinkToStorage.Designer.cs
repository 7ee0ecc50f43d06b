#pragma warning disable 1591

namespace SolsaTec.Wpf.Languages {
    public partial class UiStringResource {
        
        public static string ShareLinkPermissionManagerDialog_GroupSuffix {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_GroupSuffix", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_InputEmailAddress {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_InputEmailAddress", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_InputIsMailfromed {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_InputIsMailfromed", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_InvalidGroupName {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_InvalidGroupName", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_None {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_None", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_OnlyPaidUserCanAccessTheFeature {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_OnlyPaidUserCanAccessTheFeature", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_OperationNotAllowed {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_OperationNotAllowed", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_PaidUserPublicShareWarning {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_PaidUserPublicShareWarning", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_ShareToAllTeamMembers {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_ShareToAllTeamMembers", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_ShareToAllUsers {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_ShareToAllUsers", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_ShareToAuthorizedUsers {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_ShareToAuthorizedUsers", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_ShareToSignedUsers {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_ShareToSignedUsers", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_SharingRange {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_SharingRange", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_Title {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_Title", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_TooManyUsers {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_TooManyUsers", resourceCulture);
            }
        }
        
        public static string SignIn_CaptchaFailed {
            get {
                return ResourceManager.GetString("SignIn_CaptchaFailed", resourceCulture);
            }
        }
        
        public static string SignIn_EnterpriseUserTip {
            get {
                return ResourceManager.GetString("SignIn_EnterpriseUserTip", resourceCulture);
            }
        }
        
        public static string SignIn_Error_NoSuchUser {
            get {
                return ResourceManager.GetString("SignIn_Error_NoSuchUser", resourceCulture);
            }
        }
        
        public static string SignIn_Error_Unauthorized {
            get {
                return ResourceManager.GetString("SignIn_Error_Unauthorized", resourceCulture);
            }
        }
        
        public static string SignIn_ForgetPassword {
            get {
                return ResourceManager.GetString("SignIn_ForgetPassword", resourceCulture);
            }
        }
        
        public static string SignIn_InvalidCaptcha {
            get {
                return ResourceManager.GetString("SignIn_InvalidCaptcha", resourceCulture);
            }
        }
        
        public static string SignIn_NavigateToSignUp {
            get {
                return ResourceManager.GetString("SignIn_NavigateToSignUp", resourceCulture);
            }
        }
        
        public static string SignIn_NetworkSettings {
            get {
                return ResourceManager.GetString("SignIn_NetworkSettings", resourceCulture);
            }
        }
        
        public static string SignIn_SignIn {
            get {
                return ResourceManager.GetString("SignIn_SignIn", resourceCulture);
            }
        }
        
        public static string SignIn_SigningIn {
            get {
                return ResourceManager.GetString("SignIn_SigningIn", resourceCulture);
            }
        }
        
        public static string SignIn_SwitchAccount {
            get {
                return ResourceManager.GetString("SignIn_SwitchAccount", resourceCulture);
            }
        }
        
        public static string SignIn_Title {
            get {
                return ResourceManager.GetString("SignIn_Title", resourceCulture);
            }
        }
        
        public static string SignIn_WatermarkEmail {
            get {
                return ResourceManager.GetString("SignIn_WatermarkEmail", resourceCulture);
            }
        }
        
        public static string SignIn_WatermarkPassword {
            get {
                return ResourceManager.GetString("SignIn_WatermarkPassword", resourceCulture);
            }
        }
        
        public static string SignInDialog_AccoutText {
            get {
                return ResourceManager.GetString("SignInDialog_AccoutText", resourceCulture);
            }
        }
        
        public static string SignInDialog_ConnectingServer {
            get {
                return ResourceManager.GetString("SignInDialog_ConnectingServer", resourceCulture);
            }
        }
        
        public static string SignInDialog_ConnectingText {
            get {
                return ResourceManager.GetString("SignInDialog_ConnectingText", resourceCulture);
            }
        }
        
        public static string SignInDialog_ContentTitle {
            get {
                return ResourceManager.GetString("SignInDialog_ContentTitle", resourceCulture);
            }
        }
        
        public static string SignInDialog_DeniedByAdmin {
            get {
                return ResourceManager.GetString("SignInDialog_DeniedByAdmin", resourceCulture);
            }
        }
        
        public static string SignInDialog_FailedToConnectServer {
            get {
                return ResourceManager.GetString("SignInDialog_FailedToConnectServer", resourceCulture);
            }
        }
        
        public static string SignInDialog_ForgetPasswordText {
            get {
                return ResourceManager.GetString("SignInDialog_ForgetPasswordText", resourceCulture);
            }
        }
        
        public static string SignInDialog_PasswordText {
            get {
                return ResourceManager.GetString("SignInDialog_PasswordText", resourceCulture);
            }
        }
        
        public static string SignInDialog_RestartTitle {
            get {
                return ResourceManager.GetString("SignInDialog_RestartTitle", resourceCulture);
            }
        }
        
        public static string SignInDialog_SignInSuccessAndRestart {
            get {
                return ResourceManager.GetString("SignInDialog_SignInSuccessAndRestart", resourceCulture);
            }
        }
        
        public static string SignInDialog_SubTitle {
            get {
                return ResourceManager.GetString("SignInDialog_SubTitle", resourceCulture);
            }
        }
        
        public static string SignInDialog_SwitchAccountButton {
            get {
                return ResourceManager.GetString("SignInDialog_SwitchAccountButton", resourceCulture);
            }
        }
        
        public static string SignInDialog_WindowTitle {
            get {
                return ResourceManager.GetString("SignInDialog_WindowTitle", resourceCulture);
            }
        }
        
        public static string SignInDialog_WrongPasswordText {
            get {
                return ResourceManager.GetString("SignInDialog_WrongPasswordText", resourceCulture);
            }
        }
        
        public static string SignInForEnterprise_Description {
            get {
                return ResourceManager.GetString("SignInForEnterprise_Description", resourceCulture);
            }
        }
        
        public static string SignInForEnterprise_LearnMore {
            get {
                return ResourceManager.GetString("SignInForEnterprise_LearnMore", resourceCulture);
            }
        }
        
        public static string SignInForEnterprise_Title {
            get {
                return ResourceManager.GetString("SignInForEnterprise_Title", resourceCulture);
            }
        }
        
        public static string SignInForEnterprise_WatermarkEmailOrID {
            get {
                return ResourceManager.GetString("SignInForEnterprise_WatermarkEmailOrID", resourceCulture);
            }
        }
        
        public static string SignInForEnterprise_WatermarkServerEnterprise {
            get {
                return ResourceManager.GetString("SignInForEnterprise_WatermarkServerEnterprise", resourceCulture);
            }
        }

        public static string SignInWithSSO {
            get {
                return ResourceManager.GetString("SignInWithSSO", resourceCulture);
            }
        }
        
        public static string SignInWithSSO_Completed {
            get {
                return ResourceManager.GetString("SignInWithSSO_Completed", resourceCulture);
            }
        }
        
        public static string SignUp_IHaveReadAndAccept {
            get {
                return ResourceManager.GetString("SignUp_IHaveReadAndAccept", resourceCulture);
            }
        }
        
        public static string SignUp_Loading {
            get {
                return ResourceManager.GetString("SignUp_Loading", resourceCulture);
            }
        }
        
        public static string SignUp_NavigateToSignIn {
            get {
                return ResourceManager.GetString("SignUp_NavigateToSignIn", resourceCulture);
            }
        }
        
        public static string SignUp_NetworkSettings {
            get {
                return ResourceManager.GetString("SignUp_NetworkSettings", resourceCulture);
            }
        }
        
        public static string SignUp_PrivacyPolicy {
            get {
                return ResourceManager.GetString("SignUp_PrivacyPolicy", resourceCulture);
            }
        }
        
        public static string SignUp_SignUp {
            get {
                return ResourceManager.GetString("SignUp_SignUp", resourceCulture);
            }
        }
        
        public static string SignUp_Title {
            get {
                return ResourceManager.GetString("SignUp_Title", resourceCulture);
            }
        }
        
        public static string SignUp_UserAgreement {
            get {
                return ResourceManager.GetString("SignUp_UserAgreement", resourceCulture);
            }
        }
        
        public static string SignUp_UserAgreementTips {
            get {
                return ResourceManager.GetString("SignUp_UserAgreementTips", resourceCulture);
            }
        }
        
        public static string SignUp_WatermarkCompany {
            get {
                return ResourceManager.GetString("SignUp_WatermarkCompany", resourceCulture);
            }
        }
        
        public static string SignUp_WatermarkEmail {
            get {
                return ResourceManager.GetString("SignUp_WatermarkEmail", resourceCulture);
            }
        }
        
        public static string SignUp_WatermarkNickname {
            get {
                return ResourceManager.GetString("SignUp_WatermarkNickname", resourceCulture);
            }
        }
        
        public static string SignUp_WatermarkPassword {
            get {
                return ResourceManager.GetString("SignUp_WatermarkPassword", resourceCulture);
            }
        }
        
        public static string SignUp_WatermarkPasswordRepeat {
            get {
                return ResourceManager.GetString("SignUp_WatermarkPasswordRepeat", resourceCulture);
            }
        }
        
        public static string SignUpLead_Person {
            get {
                return ResourceManager.GetString("SignUpLead_Person", resourceCulture);
            }
        }
        
        public static string SignUpLead_Person_Subtitle {
            get {
                return ResourceManager.GetString("SignUpLead_Person_Subtitle", resourceCulture);
            }
        }
        
        public static string SignUpLead_Person_Title {
            get {
                return ResourceManager.GetString("SignUpLead_Person_Title", resourceCulture);
            }
        }
        
        public static string SignUpLead_Team {
            get {
                return ResourceManager.GetString("SignUpLead_Team", resourceCulture);
            }
        }
        
        public static string SignUpLead_Team_Subtitle {
            get {
                return ResourceManager.GetString("SignUpLead_Team_Subtitle", resourceCulture);
            }
        }
        
        public static string SignUpLead_Team_Title {
            get {
                return ResourceManager.GetString("SignUpLead_Team_Title", resourceCulture);
            }
        }
        
        public static string SignUpLead_Title {
            get {
                return ResourceManager.GetString("SignUpLead_Title", resourceCulture);
            }
        }
        
        public static string SingleFileDialog_Diff {
            get {
                return ResourceManager.GetString("SingleFileDialog_Diff", resourceCulture);
            }
        }
        
        public static string SingleFileDialog_Editor {
            get {
                return ResourceManager.GetString("SingleFileDialog_Editor", resourceCulture);
            }
        }
        
        public static string SingleFileDialog_FileSize {
            get {
                return ResourceManager.GetString("SingleFileDialog_FileSize", resourceCulture);
            }
        }
        
        public static string SingleFileDialog_Handle {
            get {
                return ResourceManager.GetString("SingleFileDialog_Handle", resourceCulture);
            }
        }
        
        public static string SingleFileDialog_ModifiedTime {
            get {
                return ResourceManager.GetString("SingleFileDialog_ModifiedTime", resourceCulture);
            }
        }
        
        public static string SingleFileDialog_Operations {
            get {
                return ResourceManager.GetString("SingleFileDialog_Operations", resourceCulture);
            }
        }
        
        public static string SingleFileDialog_Subtitle {
            get {
                return ResourceManager.GetString("SingleFileDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string SingleFileDialog_Version {
            get {
                return ResourceManager.GetString("SingleFileDialog_Version", resourceCulture);
            }
        }
        
        public static string SingleFileDialog_ViewAllConflicts {
            get {
                return ResourceManager.GetString("SingleFileDialog_ViewAllConflicts", resourceCulture);
            }
        }
        
        public static string SingleFolderDialog_FolderSolution {
            get {
                return ResourceManager.GetString("SingleFolderDialog_FolderSolution", resourceCulture);
            }
        }
        
        public static string SingleFolderDialog_FolderSolutionDelete {
            get {
                return ResourceManager.GetString("SingleFolderDialog_FolderSolutionDelete", resourceCulture);
            }
        }
        
        public static string SingleFolderDialog_FolderSolutionMerge {
            get {
                return ResourceManager.GetString("SingleFolderDialog_FolderSolutionMerge", resourceCulture);
            }
        }
        
        public static string SingleFolderDialog_Resolving {
            get {
                return ResourceManager.GetString("SingleFolderDialog_Resolving", resourceCulture);
            }
        }
        
        public static string SingleFolderDialog_Subtitle {
            get {
                return ResourceManager.GetString("SingleFolderDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string SingleFolderDialog_ViewAllConflicts {
            get {
                return ResourceManager.GetString("SingleFolderDialog_ViewAllConflicts", resourceCulture);
            }
        }
        
        public static string Storage_AutoClean_Message_Behind {
            get {
                return ResourceManager.GetString("Storage_AutoClean_Message_Behind", resourceCulture);
            }
        }
        
        public static string Storage_AutoClean_Message_Front {
            get {
                return ResourceManager.GetString("Storage_AutoClean_Message_Front", resourceCulture);
            }
        }
        
        public static string Storage_AutoCleanup {
            get {
                return ResourceManager.GetString("Storage_AutoCleanup", resourceCulture);
            }
        }
        
        public static string Storage_CacheCleanupCycle {
            get {
                return ResourceManager.GetString("Storage_CacheCleanupCycle", resourceCulture);
            }
        }
        
        public static string Storage_CacheCleanupCycle_ToolTip {
            get {
                return ResourceManager.GetString("Storage_CacheCleanupCycle_ToolTip", resourceCulture);
            }
        }
        
        public static string Storage_CacheDir {
            get {
                return ResourceManager.GetString("Storage_CacheDir", resourceCulture);
            }
        }
        
        public static string Storage_CacheDirDescription {
            get {
                return ResourceManager.GetString("Storage_CacheDirDescription", resourceCulture);
            }
        }
        
        public static string Storage_CanNotMigrateToNonNTFSDrive {
            get {
                return ResourceManager.GetString("Storage_CanNotMigrateToNonNTFSDrive", resourceCulture);
            }
        }
        
        public static string Storage_CanNotMigrateToSyncFodlerTip {
            get {
                return ResourceManager.GetString("Storage_CanNotMigrateToSyncFodlerTip", resourceCulture);
            }
        }
        
        public static string Storage_CanNotMigrateToUserPathTip {
            get {
                return ResourceManager.GetString("Storage_CanNotMigrateToUserPathTip", resourceCulture);
            }
        }
        
        public static string Storage_CleanupMode {
            get {
                return ResourceManager.GetString("Storage_CleanupMode", resourceCulture);
            }
        }
        
        public static string Storage_CloudFileStatus_Head {
            get {
                return ResourceManager.GetString("Storage_CloudFileStatus_Head", resourceCulture);
            }
        }
        
        public static string Storage_CloudFileStatus_Pinned {
            get {
                return ResourceManager.GetString("Storage_CloudFileStatus_Pinned", resourceCulture);
            }
        }
        
        public static string Storage_CloudFileStatus_Unpinned {
            get {
                return ResourceManager.GetString("Storage_CloudFileStatus_Unpinned", resourceCulture);
            }
        }
        
        public static string Storage_CloudFileStatus_Unspecified {
            get {
                return ResourceManager.GetString("Storage_CloudFileStatus_Unspecified", resourceCulture);
            }
        }
        
        public static string Storage_CurrentUsage {
            get {
                return ResourceManager.GetString("Storage_CurrentUsage", resourceCulture);
            }
        }
        
        public static string Storage_Days {
            get {
                return ResourceManager.GetString("Storage_Days", resourceCulture);
            }
        }
        
        public static string Storage_ManualClean_Message {
            get {
                return ResourceManager.GetString("Storage_ManualClean_Message", resourceCulture);
            }
        }
        
        public static string Storage_ManualCleanup {
            get {
                return ResourceManager.GetString("Storage_ManualCleanup", resourceCulture);
            }
        }
        
        public static string Storage_MaxUsage {
            get {
                return ResourceManager.GetString("Storage_MaxUsage", resourceCulture);
            }
        }
        
        public static string Storage_Save {
            get {
                return ResourceManager.GetString("Storage_Save", resourceCulture);
            }
        }
        
        public static string Storage_StorageSettings {
            get {
                return ResourceManager.GetString("Storage_StorageSettings", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
