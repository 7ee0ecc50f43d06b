#pragma warning disable 1591

namespace SolsaTec.Wpf.Languages {
    public partial class UiStringResource {
        
        public static string ShareLinkPermissionManagerDialog_GroupSuffix {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_GroupSuffix", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_InputEmailAddress {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_InputEmailAddress", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_InputIsMailfromed {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_InputIsMailfromed", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_InvalidGroupName {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_InvalidGroupName", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_None {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_None", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_OnlyPaidUserCanAccessTheFeature {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_OnlyPaidUserCanAccessTheFeature", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_OperationNotAllowed {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_OperationNotAllowed", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_PaidUserPublicShareWarning {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_PaidUserPublicShareWarning", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_ShareToAllTeamMembers {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_ShareToAllTeamMembers", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_ShareToAllUsers {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_ShareToAllUsers", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_ShareToAuthorizedUsers {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_ShareToAuthorizedUsers", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_ShareToSignedUsers {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_ShareToSignedUsers", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_SharingRange {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_SharingRange", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_Title {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_TooManyUsers {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_TooManyUsers", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_CaptchaFailed {
            get {
                return ResourceManager.GetString("SignIn_CaptchaFailed", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_EnterpriseUserTip {
            get {
                return ResourceManager.GetString("SignIn_EnterpriseUserTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_Error_NoSuchUser {
            get {
                return ResourceManager.GetString("SignIn_Error_NoSuchUser", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_Error_Unauthorized {
            get {
                return ResourceManager.GetString("SignIn_Error_Unauthorized", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_ForgetPassword {
            get {
                return ResourceManager.GetString("SignIn_ForgetPassword", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_InvalidCaptcha {
            get {
                return ResourceManager.GetString("SignIn_InvalidCaptcha", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_NavigateToSignUp {
            get {
                return ResourceManager.GetString("SignIn_NavigateToSignUp", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_NetworkSettings {
            get {
                return ResourceManager.GetString("SignIn_NetworkSettings", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_SignIn {
            get {
                return ResourceManager.GetString("SignIn_SignIn", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_SigningIn {
            get {
                return ResourceManager.GetString("SignIn_SigningIn", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_SwitchAccount {
            get {
                return ResourceManager.GetString("SignIn_SwitchAccount", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_Title {
            get {
                return ResourceManager.GetString("SignIn_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_WatermarkEmail {
            get {
                return ResourceManager.GetString("SignIn_WatermarkEmail", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignIn_WatermarkPassword {
            get {
                return ResourceManager.GetString("SignIn_WatermarkPassword", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_AccoutText {
            get {
                return ResourceManager.GetString("SignInDialog_AccoutText", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_ConnectingServer {
            get {
                return ResourceManager.GetString("SignInDialog_ConnectingServer", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_ConnectingText {
            get {
                return ResourceManager.GetString("SignInDialog_ConnectingText", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_ContentTitle {
            get {
                return ResourceManager.GetString("SignInDialog_ContentTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_DeniedByAdmin {
            get {
                return ResourceManager.GetString("SignInDialog_DeniedByAdmin", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_FailedToConnectServer {
            get {
                return ResourceManager.GetString("SignInDialog_FailedToConnectServer", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_ForgetPasswordText {
            get {
                return ResourceManager.GetString("SignInDialog_ForgetPasswordText", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_PasswordText {
            get {
                return ResourceManager.GetString("SignInDialog_PasswordText", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_RestartTitle {
            get {
                return ResourceManager.GetString("SignInDialog_RestartTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_SignInSuccessAndRestart {
            get {
                return ResourceManager.GetString("SignInDialog_SignInSuccessAndRestart", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_SubTitle {
            get {
                return ResourceManager.GetString("SignInDialog_SubTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_SwitchAccountButton {
            get {
                return ResourceManager.GetString("SignInDialog_SwitchAccountButton", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_WindowTitle {
            get {
                return ResourceManager.GetString("SignInDialog_WindowTitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInDialog_WrongPasswordText {
            get {
                return ResourceManager.GetString("SignInDialog_WrongPasswordText", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInForEnterprise_Description {
            get {
                return ResourceManager.GetString("SignInForEnterprise_Description", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInForEnterprise_LearnMore {
            get {
                return ResourceManager.GetString("SignInForEnterprise_LearnMore", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInForEnterprise_Title {
            get {
                return ResourceManager.GetString("SignInForEnterprise_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInForEnterprise_WatermarkEmailOrID {
            get {
                return ResourceManager.GetString("SignInForEnterprise_WatermarkEmailOrID", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInForEnterprise_WatermarkServerEnterprise {
            get {
                return ResourceManager.GetString("SignInForEnterprise_WatermarkServerEnterprise", c6984d99b070df82dd3b45be567dfec77);
            }
        }

        public static string SignInWithSSO {
            get {
                return ResourceManager.GetString("SignInWithSSO", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignInWithSSO_Completed {
            get {
                return ResourceManager.GetString("SignInWithSSO_Completed", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_IHaveReadAndAccept {
            get {
                return ResourceManager.GetString("SignUp_IHaveReadAndAccept", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_Loading {
            get {
                return ResourceManager.GetString("SignUp_Loading", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_NavigateToSignIn {
            get {
                return ResourceManager.GetString("SignUp_NavigateToSignIn", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_NetworkSettings {
            get {
                return ResourceManager.GetString("SignUp_NetworkSettings", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_PrivacyPolicy {
            get {
                return ResourceManager.GetString("SignUp_PrivacyPolicy", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_SignUp {
            get {
                return ResourceManager.GetString("SignUp_SignUp", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_Title {
            get {
                return ResourceManager.GetString("SignUp_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_UserAgreement {
            get {
                return ResourceManager.GetString("SignUp_UserAgreement", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_UserAgreementTips {
            get {
                return ResourceManager.GetString("SignUp_UserAgreementTips", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_WatermarkCompany {
            get {
                return ResourceManager.GetString("SignUp_WatermarkCompany", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_WatermarkEmail {
            get {
                return ResourceManager.GetString("SignUp_WatermarkEmail", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_WatermarkNickname {
            get {
                return ResourceManager.GetString("SignUp_WatermarkNickname", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_WatermarkPassword {
            get {
                return ResourceManager.GetString("SignUp_WatermarkPassword", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUp_WatermarkPasswordRepeat {
            get {
                return ResourceManager.GetString("SignUp_WatermarkPasswordRepeat", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUpLead_Person {
            get {
                return ResourceManager.GetString("SignUpLead_Person", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUpLead_Person_Subtitle {
            get {
                return ResourceManager.GetString("SignUpLead_Person_Subtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUpLead_Person_Title {
            get {
                return ResourceManager.GetString("SignUpLead_Person_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUpLead_Team {
            get {
                return ResourceManager.GetString("SignUpLead_Team", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUpLead_Team_Subtitle {
            get {
                return ResourceManager.GetString("SignUpLead_Team_Subtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUpLead_Team_Title {
            get {
                return ResourceManager.GetString("SignUpLead_Team_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SignUpLead_Title {
            get {
                return ResourceManager.GetString("SignUpLead_Title", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFileDialog_Diff {
            get {
                return ResourceManager.GetString("SingleFileDialog_Diff", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFileDialog_Editor {
            get {
                return ResourceManager.GetString("SingleFileDialog_Editor", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFileDialog_FileSize {
            get {
                return ResourceManager.GetString("SingleFileDialog_FileSize", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFileDialog_Handle {
            get {
                return ResourceManager.GetString("SingleFileDialog_Handle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFileDialog_ModifiedTime {
            get {
                return ResourceManager.GetString("SingleFileDialog_ModifiedTime", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFileDialog_Operations {
            get {
                return ResourceManager.GetString("SingleFileDialog_Operations", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFileDialog_Subtitle {
            get {
                return ResourceManager.GetString("SingleFileDialog_Subtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFileDialog_Version {
            get {
                return ResourceManager.GetString("SingleFileDialog_Version", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFileDialog_ViewAllConflicts {
            get {
                return ResourceManager.GetString("SingleFileDialog_ViewAllConflicts", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFolderDialog_FolderSolution {
            get {
                return ResourceManager.GetString("SingleFolderDialog_FolderSolution", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFolderDialog_FolderSolutionDelete {
            get {
                return ResourceManager.GetString("SingleFolderDialog_FolderSolutionDelete", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFolderDialog_FolderSolutionMerge {
            get {
                return ResourceManager.GetString("SingleFolderDialog_FolderSolutionMerge", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFolderDialog_Resolving {
            get {
                return ResourceManager.GetString("SingleFolderDialog_Resolving", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFolderDialog_Subtitle {
            get {
                return ResourceManager.GetString("SingleFolderDialog_Subtitle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string SingleFolderDialog_ViewAllConflicts {
            get {
                return ResourceManager.GetString("SingleFolderDialog_ViewAllConflicts", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_AutoClean_Message_Behind {
            get {
                return ResourceManager.GetString("Storage_AutoClean_Message_Behind", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_AutoClean_Message_Front {
            get {
                return ResourceManager.GetString("Storage_AutoClean_Message_Front", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_AutoCleanup {
            get {
                return ResourceManager.GetString("Storage_AutoCleanup", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CacheCleanupCycle {
            get {
                return ResourceManager.GetString("Storage_CacheCleanupCycle", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CacheCleanupCycle_ToolTip {
            get {
                return ResourceManager.GetString("Storage_CacheCleanupCycle_ToolTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CacheDir {
            get {
                return ResourceManager.GetString("Storage_CacheDir", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CacheDirDescription {
            get {
                return ResourceManager.GetString("Storage_CacheDirDescription", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CanNotMigrateToNonNTFSDrive {
            get {
                return ResourceManager.GetString("Storage_CanNotMigrateToNonNTFSDrive", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CanNotMigrateToSyncFodlerTip {
            get {
                return ResourceManager.GetString("Storage_CanNotMigrateToSyncFodlerTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CanNotMigrateToUserPathTip {
            get {
                return ResourceManager.GetString("Storage_CanNotMigrateToUserPathTip", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CleanupMode {
            get {
                return ResourceManager.GetString("Storage_CleanupMode", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CloudFileStatus_Head {
            get {
                return ResourceManager.GetString("Storage_CloudFileStatus_Head", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CloudFileStatus_Pinned {
            get {
                return ResourceManager.GetString("Storage_CloudFileStatus_Pinned", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CloudFileStatus_Unpinned {
            get {
                return ResourceManager.GetString("Storage_CloudFileStatus_Unpinned", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CloudFileStatus_Unspecified {
            get {
                return ResourceManager.GetString("Storage_CloudFileStatus_Unspecified", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_CurrentUsage {
            get {
                return ResourceManager.GetString("Storage_CurrentUsage", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_Days {
            get {
                return ResourceManager.GetString("Storage_Days", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_ManualClean_Message {
            get {
                return ResourceManager.GetString("Storage_ManualClean_Message", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_ManualCleanup {
            get {
                return ResourceManager.GetString("Storage_ManualCleanup", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_MaxUsage {
            get {
                return ResourceManager.GetString("Storage_MaxUsage", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_Save {
            get {
                return ResourceManager.GetString("Storage_Save", c6984d99b070df82dd3b45be567dfec77);
            }
        }
        
        public static string Storage_StorageSettings {
            get {
                return ResourceManager.GetString("Storage_StorageSettings", c6984d99b070df82dd3b45be567dfec77);
            }
        }
    }
}

#pragma warning restore 1591
