namespace SolsaTec.Wpf.Languages
{
    public partial class UiStringResource {
        
        public static string ViewSyncErrorsDialog_NoneError {
            get {
                return ResourceManager.GetString("ViewSyncErrorsDialog_NoneError", resourceCulture);
            }
        }
        
        public static string ViewSyncErrorsDialog_ReasonColHeader {
            get {
                return ResourceManager.GetString("ViewSyncErrorsDialog_ReasonColHeader", resourceCulture);
            }
        }
        
        public static string ViewSyncErrorsDialog_ResolveButton {
            get {
                return ResourceManager.GetString("ViewSyncErrorsDialog_ResolveButton", resourceCulture);
            }
        }
        
        public static string ViewSyncErrorsDialog_Resolving {
            get {
                return ResourceManager.GetString("ViewSyncErrorsDialog_Resolving", resourceCulture);
            }
        }
        
        public static string ViewSyncErrorsDialog_Subtitle {
            get {
                return ResourceManager.GetString("ViewSyncErrorsDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string ViewSyncErrorsDialog_Title {
            get {
                return ResourceManager.GetString("ViewSyncErrorsDialog_Title", resourceCulture);
            }
        }
        
        public static string ViewSyncErrorsDialog_WaitTip {
            get {
                return ResourceManager.GetString("ViewSyncErrorsDialog_WaitTip", resourceCulture);
            }
        }
        
        public static string ViewSyncErrorsDialog_WhyHappen {
            get {
                return ResourceManager.GetString("ViewSyncErrorsDialog_WhyHappen", resourceCulture);
            }
        }
        
        public static string WebEditDialog_Speed {
            get {
                return ResourceManager.GetString("WebEditDialog_Speed", resourceCulture);
            }
        }
        
        public static string WebEditDialog_Status {
            get {
                return ResourceManager.GetString("WebEditDialog_Status", resourceCulture);
            }
        }
        
        public static string WebEditDialog_Subtitle {
            get {
                return ResourceManager.GetString("WebEditDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string WelcomeWizard_Image1_Subtitle {
            get {
                return ResourceManager.GetString("WelcomeWizard_Image1_Subtitle", resourceCulture);
            }
        }
        
        public static string WelcomeWizard_Image1_Title {
            get {
                return ResourceManager.GetString("WelcomeWizard_Image1_Title", resourceCulture);
            }
        }
        
        public static string WelcomeWizard_Image2_Subtitle {
            get {
                return ResourceManager.GetString("WelcomeWizard_Image2_Subtitle", resourceCulture);
            }
        }
        
        public static string WelcomeWizard_Image2_Title {
            get {
                return ResourceManager.GetString("WelcomeWizard_Image2_Title", resourceCulture);
            }
        }
        
        public static string WelcomeWizard_Image3_Subtitle {
            get {
                return ResourceManager.GetString("WelcomeWizard_Image3_Subtitle", resourceCulture);
            }
        }
        
        public static string WelcomeWizard_Image3_Title {
            get {
                return ResourceManager.GetString("WelcomeWizard_Image3_Title", resourceCulture);
            }
        }
        
        public static string WelcomeWizard_Image4_Subtitle {
            get {
                return ResourceManager.GetString("WelcomeWizard_Image4_Subtitle", resourceCulture);
            }
        }
        
        public static string WelcomeWizard_Image4_Title {
            get {
                return ResourceManager.GetString("WelcomeWizard_Image4_Title", resourceCulture);
            }
        }
        
        public static string WelcomeWizard_SignIn {
            get {
                return ResourceManager.GetString("WelcomeWizard_SignIn", resourceCulture);
            }
        }
        
        public static string WelcomeWizard_SignUp {
            get {
                return ResourceManager.GetString("WelcomeWizard_SignUp", resourceCulture);
            }
        }
        
        public static string WelcomeWizard_Title {
            get {
                return ResourceManager.GetString("WelcomeWizard_Title", resourceCulture);
            }
        }
        
        public static string WifiAccessRequestDialog_Subtitle {
            get {
                return ResourceManager.GetString("WifiAccessRequestDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string WifiAccessRequestDialog_Title {
            get {
                return ResourceManager.GetString("WifiAccessRequestDialog_Title", resourceCulture);
            }
        }
        
        public static string WindowTitle_BasicInfoDialog {
            get {
                return ResourceManager.GetString("WindowTitle_BasicInfoDialog", resourceCulture);
            }
        }
        
        public static string WindowTitle_ConflictFilesDialog {
            get {
                return ResourceManager.GetString("WindowTitle_ConflictFilesDialog", resourceCulture);
            }
        }
        
        public static string WindowTitle_ContactsDialog {
            get {
                return ResourceManager.GetString("WindowTitle_ContactsDialog", resourceCulture);
            }
        }
        
        public static string WindowTitle_DownloadingProgressDialog {
            get {
                return ResourceManager.GetString("WindowTitle_DownloadingProgressDialog", resourceCulture);
            }
        }
        
        public static string WindowTitle_FileDownloadDialog {
            get {
                return ResourceManager.GetString("WindowTitle_FileDownloadDialog", resourceCulture);
            }
        }
        
        public static string WindowTitle_FileHistoriesDialog {
            get {
                return ResourceManager.GetString("WindowTitle_FileHistoriesDialog", resourceCulture);
            }
        }
        
        public static string WindowTitle_LoadingDialog {
            get {
                return ResourceManager.GetString("WindowTitle_LoadingDialog", resourceCulture);
            }
        }
        
        public static string WindowTitle_NotifyNewSyncFolderWizard {
            get {
                return ResourceManager.GetString("WindowTitle_NotifyNewSyncFolderWizard", resourceCulture);
            }
        }
        
        public static string WindowTitle_PermissionManagerDialog {
            get {
                return ResourceManager.GetString("WindowTitle_PermissionManagerDialog", resourceCulture);
            }
        }
        
        public static string WindowTitle_SettingsError {
            get {
                return ResourceManager.GetString("WindowTitle_SettingsError", resourceCulture);
            }
        }
        
        public static string WindowTitle_UploadDestinationSelectionDialog {
            get {
                return ResourceManager.GetString("WindowTitle_UploadDestinationSelectionDialog", resourceCulture);
            }
        }
        
        public static string WindowTitle_UploadingProgressDialog {
            get {
                return ResourceManager.GetString("WindowTitle_UploadingProgressDialog", resourceCulture);
            }
        }
        
        public static string WindowTitle_WebEditDialog {
            get {
                return ResourceManager.GetString("WindowTitle_WebEditDialog", resourceCulture);
            }
        }
        
        public static string Word_And {
            get {
                return ResourceManager.GetString("Word_And", resourceCulture);
            }
        }
        
        public static string YOUR_ACCOUNT_IS_DISABLED_BY_TEAM_ADMIN {
            get {
                return ResourceManager.GetString("YOUR_ACCOUNT_IS_DISABLED_BY_TEAM_ADMIN", resourceCulture);
            }
        }
    }
}
