namespace SolsaTec.Wpf.Languages {
    public partial class UiStringResource {

        public static string NewUserWizard_Card_Backup_Title {
            get {
                return ResourceManager.GetString("NewUserWizard_Card_Backup_Title", resourceCulture);
            }
        }

        public static string NewUserWizard_Card_Share_Description {
            get {
                return ResourceManager.GetString("NewUserWizard_Card_Share_Description", resourceCulture);
            }
        }

        public static string NewUserWizard_Card_Share_Title {
            get {
                return ResourceManager.GetString("NewUserWizard_Card_Share_Title", resourceCulture);
            }
        }

        public static string NewUserWizard_Card_ViewDetials {
            get {
                return ResourceManager.GetString("NewUserWizard_Card_ViewDetials", resourceCulture);
            }
        }

        public static string NewUserWizard_Description1 {
            get {
                return ResourceManager.GetString("NewUserWizard_Description1", resourceCulture);
            }
        }

        public static string NewUserWizard_Description2 {
            get {
                return ResourceManager.GetString("NewUserWizard_Description2", resourceCulture);
            }
        }

        public static string NewUserWizard_Subtitle {
            get {
                return ResourceManager.GetString("NewUserWizard_Subtitle", resourceCulture);
            }
        }

        public static string NewUserWizard_Title {
            get {
                return ResourceManager.GetString("NewUserWizard_Title", resourceCulture);
            }
        }

        public static string NewUserWizard_Warning_SameNameFolder {
            get {
                return ResourceManager.GetString("NewUserWizard_Warning_SameNameFolder", resourceCulture);
            }
        }

        public static string NOT_IN_ACCESSIBLE_NETWORK {
            get {
                return ResourceManager.GetString("NOT_IN_ACCESSIBLE_NETWORK", resourceCulture);
            }
        }

        public static string Notifier_AutoStart_PrimaryButtonText {
            get {
                return ResourceManager.GetString("Notifier_AutoStart_PrimaryButtonText", resourceCulture);
            }
        }

        public static string Notifier_AutoStart_SecondaryButtonText {
            get {
                return ResourceManager.GetString("Notifier_AutoStart_SecondaryButtonText", resourceCulture);
            }
        }

        public static string Notifier_AutoStart_Subtitle {
            get {
                return ResourceManager.GetString("Notifier_AutoStart_Subtitle", resourceCulture);
            }
        }

        public static string Notifier_AutoStart_Title {
            get {
                return ResourceManager.GetString("Notifier_AutoStart_Title", resourceCulture);
            }
        }

        public static string Notifier_FirstUpload_PrimaryButtonText {
            get {
                return ResourceManager.GetString("Notifier_FirstUpload_PrimaryButtonText", resourceCulture);
            }
        }

        public static string Notifier_FirstUpload_SecondaryButtonText {
            get {
                return ResourceManager.GetString("Notifier_FirstUpload_SecondaryButtonText", resourceCulture);
            }
        }

        public static string Notifier_FirstUpload_Subtitle {
            get {
                return ResourceManager.GetString("Notifier_FirstUpload_Subtitle", resourceCulture);
            }
        }

        public static string Notifier_FirstUpload_Title {
            get {
                return ResourceManager.GetString("Notifier_FirstUpload_Title", resourceCulture);
            }
        }

        public static string Notifier_QuotaExhausted_PrimaryButtonText {
            get {
                return ResourceManager.GetString("Notifier_QuotaExhausted_PrimaryButtonText", resourceCulture);
            }
        }

        public static string Notifier_QuotaExhausted_Subtitle_Exhausted {
            get {
                return ResourceManager.GetString("Notifier_QuotaExhausted_Subtitle_Exhausted", resourceCulture);
            }
        }

        public static string Notifier_QuotaExhausted_Subtitle_NearlyExhausted {
            get {
                return ResourceManager.GetString("Notifier_QuotaExhausted_Subtitle_NearlyExhausted", resourceCulture);
            }
        }

        public static string Notifier_QuotaExhausted_Title_Exhausted {
            get {
                return ResourceManager.GetString("Notifier_QuotaExhausted_Title_Exhausted", resourceCulture);
            }
        }

        public static string Notifier_QuotaExhausted_Title_NearlyExhausted {
            get {
                return ResourceManager.GetString("Notifier_QuotaExhausted_Title_NearlyExhausted", resourceCulture);
            }
        }

        public static string Notifier_Recharge_PrimaryButtonText {
            get {
                return ResourceManager.GetString("Notifier_Recharge_PrimaryButtonText", resourceCulture);
            }
        }

        public static string Notifier_Recharge_PrimaryButtonText_InTeam {
            get {
                return ResourceManager.GetString("Notifier_Recharge_PrimaryButtonText_InTeam", resourceCulture);
            }
        }

        public static string Notifier_Recharge_Subtitle_Exhausted {
            get {
                return ResourceManager.GetString("Notifier_Recharge_Subtitle_Exhausted", resourceCulture);
            }
        }

        public static string Notifier_Recharge_Subtitle_Exhausted_InTeam {
            get {
                return ResourceManager.GetString("Notifier_Recharge_Subtitle_Exhausted_InTeam", resourceCulture);
            }
        }

        public static string Notifier_Recharge_Subtitle_NearlyExhausted {
            get {
                return ResourceManager.GetString("Notifier_Recharge_Subtitle_NearlyExhausted", resourceCulture);
            }
        }

        public static string Notifier_Recharge_Subtitle_NearlyExhausted_InTeam {
            get {
                return ResourceManager.GetString("Notifier_Recharge_Subtitle_NearlyExhausted_InTeam", resourceCulture);
            }
        }

        public static string Notifier_Recharge_Title_Exhausted {
            get {
                return ResourceManager.GetString("Notifier_Recharge_Title_Exhausted", resourceCulture);
            }
        }

        public static string Notifier_Recharge_Title_Exhausted_InTeam {
            get {
                return ResourceManager.GetString("Notifier_Recharge_Title_Exhausted_InTeam", resourceCulture);
            }
        }

        public static string Notifier_Recharge_Title_NearlyExhausted {
            get {
                return ResourceManager.GetString("Notifier_Recharge_Title_NearlyExhausted", resourceCulture);
            }
        }

        public static string Notifier_Recharge_Title_NearlyExhausted_InTeam {
            get {
                return ResourceManager.GetString("Notifier_Recharge_Title_NearlyExhausted_InTeam", resourceCulture);
            }
        }

        public static string Notifier_Upgrade_NetFx_Title {
            get {
                return ResourceManager.GetString("Notifier_Upgrade_NetFx_Title", resourceCulture);
            }
        }

        public static string Notifier_Upgrade_NetFx462_PrimaryButtonText {
            get {
                return ResourceManager.GetString("Notifier_Upgrade_NetFx462_PrimaryButtonText", resourceCulture);
            }
        }

        public static string Notifier_Upgrade_NetFx462_Subtitle {
            get {
                return ResourceManager.GetString("Notifier_Upgrade_NetFx462_Subtitle", resourceCulture);
            }
        }

        public static string Notifier_UpgradeCompleted_PrimaryButtonText {
            get {
                return ResourceManager.GetString("Notifier_UpgradeCompleted_PrimaryButtonText", resourceCulture);
            }
        }

        public static string Notifier_UpgradeCompleted_Subtitle {
            get {
                return ResourceManager.GetString("Notifier_UpgradeCompleted_Subtitle", resourceCulture);
            }
        }

        public static string Notifier_UpgradeCompleted_Title {
            get {
                return ResourceManager.GetString("Notifier_UpgradeCompleted_Title", resourceCulture);
            }
        }

        public static string Notifier_WeChatBinding_PrimaryButtonText {
            get {
                return ResourceManager.GetString("Notifier_WeChatBinding_PrimaryButtonText", resourceCulture);
            }
        }

        public static string Notifier_WeChatBinding_SecondaryButtonText {
            get {
                return ResourceManager.GetString("Notifier_WeChatBinding_SecondaryButtonText", resourceCulture);
            }
        }

        public static string Notifier_WeChatBinding_Subtitle {
            get {
                return ResourceManager.GetString("Notifier_WeChatBinding_Subtitle", resourceCulture);
            }
        }

        public static string Notifier_WeChatBinding_Title {
            get {
                return ResourceManager.GetString("Notifier_WeChatBinding_Title", resourceCulture);
            }
        }

        public static string NotifyNewSyncFolderDialog_FolderName {
            get {
                return ResourceManager.GetString("NotifyNewSyncFolderDialog_FolderName", resourceCulture);
            }
        }

        public static string NotifyNewSyncFolderDialog_GotIt {
            get {
                return ResourceManager.GetString("NotifyNewSyncFolderDialog_GotIt", resourceCulture);
            }
        }

        public static string NotifyNewSyncFolderDialog_GoToWebpage {
            get {
                return ResourceManager.GetString("NotifyNewSyncFolderDialog_GoToWebpage", resourceCulture);
            }
        }

        public static string NotifyNewSyncFolderDialog_NotNow {
            get {
                return ResourceManager.GetString("NotifyNewSyncFolderDialog_NotNow", resourceCulture);
            }
        }

        public static string NotifyNewSyncFolderDialog_Owner {
            get {
                return ResourceManager.GetString("NotifyNewSyncFolderDialog_Owner", resourceCulture);
            }
        }

        public static string NotifyNewSyncFolderDialog_Subtitle {
            get {
                return ResourceManager.GetString("NotifyNewSyncFolderDialog_Subtitle", resourceCulture);
            }
        }

        public static string NotifyNewSyncFolderDialog_SyncNow {
            get {
                return ResourceManager.GetString("NotifyNewSyncFolderDialog_SyncNow", resourceCulture);
            }
        }

        public static string NotifyNewSyncFolderDialog_Title {
            get {
                return ResourceManager.GetString("NotifyNewSyncFolderDialog_Title", resourceCulture);
            }
        }

        public static string NotifyNewSyncFolderDialog_YourPerm {
            get {
                return ResourceManager.GetString("NotifyNewSyncFolderDialog_YourPerm", resourceCulture);
            }
        }

        public static string NotifySandboxExpiredDialog_Detail {
            get {
                return ResourceManager.GetString("NotifySandboxExpiredDialog_Detail", resourceCulture);
            }
        }

        public static string NotifySandboxExpiredDialog_OpenWebsite {
            get {
                return ResourceManager.GetString("NotifySandboxExpiredDialog_OpenWebsite", resourceCulture);
            }
        }

        public static string NotifySandboxExpiredDialog_Subtitle {
            get {
                return ResourceManager.GetString("NotifySandboxExpiredDialog_Subtitle", resourceCulture);
            }
        }

        public static string Renlenia_Demo {
            get {
                return ResourceManager.GetString("Renlenia_Demo", resourceCulture);
            }
        }

        public static string Renlenia_Demo_File_Download_Url {
            get {
                return ResourceManager.GetString("Renlenia_Demo_File_Download_Url", resourceCulture);
            }
        }

        public static string Renlenia_Sync_Failed {
            get {
                return ResourceManager.GetString("Renlenia_Sync_Failed", resourceCulture);
            }
        }

        public static string Renlenia_Sync_Failed_Guide {
            get {
                return ResourceManager.GetString("Renlenia_Sync_Failed_Guide", resourceCulture);
            }
        }

        public static string PackageLogDialog_ClientCrashSecStep {
            get {
                return ResourceManager.GetString("PackageLogDialog_ClientCrashSecStep", resourceCulture);
            }
        }

        public static string PackageLogDialog_ClientCrashSubtitle {
            get {
                return ResourceManager.GetString("PackageLogDialog_ClientCrashSubtitle", resourceCulture);
            }
        }

        public static string PackageLogDialog_ClientCrashTitle {
            get {
                return ResourceManager.GetString("PackageLogDialog_ClientCrashTitle", resourceCulture);
            }
        }

        public static string PackageLogDialog_CopyEmailAddressButton {
            get {
                return ResourceManager.GetString("PackageLogDialog_CopyEmailAddressButton", resourceCulture);
            }
        }

        public static string PackageLogDialog_FstStep {
            get {
                return ResourceManager.GetString("PackageLogDialog_FstStep", resourceCulture);
            }
        }

        public static string PackageLogDialog_PackageLogButton {
            get {
                return ResourceManager.GetString("PackageLogDialog_PackageLogButton", resourceCulture);
            }
        }

        public static string PackageLogDialog_SubmitButton {
            get {
                return ResourceManager.GetString("PackageLogDialog_SubmitButton", resourceCulture);
            }
        }

        public static string PackageLogDialog_SubmitSecStep {
            get {
                return ResourceManager.GetString("PackageLogDialog_SubmitSecStep", resourceCulture);
            }
        }

        public static string PackageLogDialog_TrafficRateExhaustedSecStep {
            get {
                return ResourceManager.GetString("PackageLogDialog_TrafficRateExhaustedSecStep", resourceCulture);
            }
        }

        public static string PackageLogDialog_TrafficRateExhaustedSubtitle {
            get {
                return ResourceManager.GetString("PackageLogDialog_TrafficRateExhaustedSubtitle", resourceCulture);
            }
        }

        public static string PackageLogDialog_TrafficRateExhaustedTitle {
            get {
                return ResourceManager.GetString("PackageLogDialog_TrafficRateExhaustedTitle", resourceCulture);
            }
        }

        public static string PackageLogDialog_UnlockFirstStep {
            get {
                return ResourceManager.GetString("PackageLogDialog_UnlockFirstStep", resourceCulture);
            }
        }

        public static string PackageLogDialog_UnlockLimitButton {
            get {
                return ResourceManager.GetString("PackageLogDialog_UnlockLimitButton", resourceCulture);
            }
        }

        public static string PackageLogDialog_UnlockSecondStep {
            get {
                return ResourceManager.GetString("PackageLogDialog_UnlockSecondStep", resourceCulture);
            }
        }

        public static string PackLogAndDbDialog_AlsoIncludeDbFiles {
            get {
                return ResourceManager.GetString("PackLogAndDbDialog_AlsoIncludeDbFiles", resourceCulture);
            }
        }

        public static string PackLogAndDbDialog_Packing {
            get {
                return ResourceManager.GetString("PackLogAndDbDialog_Packing", resourceCulture);
            }
        }

        public static string PackLogAndDbDialog_SubTitle {
            get {
                return ResourceManager.GetString("PackLogAndDbDialog_SubTitle", resourceCulture);
            }
        }

        public static string PackLogAndDbDialog_Title {
            get {
                return ResourceManager.GetString("PackLogAndDbDialog_Title", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_ConnectServerFailed {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_ConnectServerFailed", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_FileProtectionLock_InputTip_Disable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_FileProtectionLock_InputTip_Disable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_FileProtectionLock_InputTip_Enable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_FileProtectionLock_InputTip_Enable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_FileProtectionLock_Subtitle_Disable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_FileProtectionLock_Subtitle_Disable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_FileProtectionLock_Subtitle_Enable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_FileProtectionLock_Subtitle_Enable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_FileProtectionLock_Title_Disable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_FileProtectionLock_Title_Disable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_FileProtectionLock_Title_Enable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_FileProtectionLock_Title_Enable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_FileProtectionLock_WindowTitle {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_FileProtectionLock_WindowTitle", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_InstallingDriver {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_InstallingDriver", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_InvalidPassword {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_InvalidPassword", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_SafeGuard_InputTip_Disable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_SafeGuard_InputTip_Disable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_SafeGuard_InputTip_Enable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_SafeGuard_InputTip_Enable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_SafeGuard_Subtitle_Disable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_SafeGuard_Subtitle_Disable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_SafeGuard_Subtitle_Enable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_SafeGuard_Subtitle_Enable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_SafeGuard_Title_Disable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_SafeGuard_Title_Disable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_SafeGuard_Title_Enable {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_SafeGuard_Title_Enable", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_SafeGuard_WindowTitle {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_SafeGuard_WindowTitle", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_UninstallingDriver {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_UninstallingDriver", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_VerifyingPassword {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_VerifyingPassword", resourceCulture);
            }
        }

        public static string PasswordAuthenticationDialog_WrongPassword {
            get {
                return ResourceManager.GetString("PasswordAuthenticationDialog_WrongPassword", resourceCulture);
            }
        }

        public static string PathAccessDenied {
            get {
                return ResourceManager.GetString("PathAccessDenied", resourceCulture);
            }
        }

        public static string PathAccessDenied_Guide {
            get {
                return ResourceManager.GetString("PathAccessDenied_Guide", resourceCulture);
            }
        }

        public static string PathMapping_ErrorTip {
            get {
                return ResourceManager.GetString("PathMapping_ErrorTip", resourceCulture);
            }
        }

        public static string PathMapping_WarningTip {
            get {
                return ResourceManager.GetString("PathMapping_WarningTip", resourceCulture);
            }
        }

        public static string PathMappingSettingDefault_ConfigureSyncFolderInDetail {
            get {
                return ResourceManager.GetString("PathMappingSettingDefault_ConfigureSyncFolderInDetail", resourceCulture);
            }
        }

        public static string PathMappingSettingDefault_ContainsNonEmptyTargetFolder {
            get {
                return ResourceManager.GetString("PathMappingSettingDefault_ContainsNonEmptyTargetFolder", resourceCulture);
            }
        }
    }
}
