namespace SolsaTec.Wpf.Languages {
    public partial class UiStringResource {

        public static string SyncWithOtherDevicesDialog_SyncWithDeviceDescription {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(114430), resourceCulture);
            }
        }

        public static string SyncWithOtherDevicesDialog_SyncWithPCDescription {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(114535), resourceCulture);
            }
        }

        public static string SyncWithOtherDevicesDialog_Title {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(114632), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_Account {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(114697), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_Exit {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(114744), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_Hours {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(114785), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_InviteFriendsToSync {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(114828), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_New {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(114899), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_OpenWebsite {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(114938), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_PackLogs {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(114993), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_PauseSync {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115042), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_ResumeSync {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115093), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_Settings {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115146), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_SyncWithDevice {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115195), resourceCulture);
            }
        }

        public static string TaskbarIconMenu_UserGuide {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115256), resourceCulture);
            }
        }

        public static System.Drawing.Bitmap TeamFeature1 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115307), resourceCulture)));
            }
        }

        public static System.Drawing.Bitmap TeamFeature2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115332), resourceCulture)));
            }
        }

        public static System.Drawing.Bitmap TeamFeature3 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115357), resourceCulture)));
            }
        }

        public static System.Drawing.Bitmap TeamFeature4 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115382), resourceCulture)));
            }
        }

        public static System.Drawing.Bitmap TeamFeature5 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115407), resourceCulture)));
            }
        }

        public static System.Drawing.Bitmap TeamFeature6 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115432), resourceCulture)));
            }
        }

        public static string TimeFormat_Hours {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115457), resourceCulture);
            }
        }

        public static string TimeFormat_Minutes {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115490), resourceCulture);
            }
        }

        public static string TimeFormat_Seconds {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115527), resourceCulture);
            }
        }

        public static string TOO_MANY_LOGIN_FAILURES {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115564), resourceCulture);
            }
        }

        public static string TooManyCollaboratorsWarningDialog_Details {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115611), resourceCulture);
            }
        }

        public static string TooManyCollaboratorsWarningDialog_LearnMore {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115694), resourceCulture);
            }
        }

        public static string TooManyCollaboratorsWarningDialog_Subtitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115781), resourceCulture);
            }
        }

        public static string TooManyCollaboratorsWarningDialog_Tip1 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115866), resourceCulture);
            }
        }

        public static string TooManyCollaboratorsWarningDialog_Tip2 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(115943), resourceCulture);
            }
        }

        public static string TooManyCollaboratorsWarningDialog_Tip3 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116020), resourceCulture);
            }
        }

        public static string TooManyCollaboratorsWarningDialog_Tip4 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116097), resourceCulture);
            }
        }

        public static string TooManyCollaboratorsWarningDialog_Tip5 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116174), resourceCulture);
            }
        }

        public static string TooManyCollaboratorsWarningDialog_Tip6 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116251), resourceCulture);
            }
        }

        public static string TooManyCollaboratorsWarningDialog_Title {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116328), resourceCulture);
            }
        }

        public static string TooManyCollaboratorsWarningDialog_TryItNow {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116407), resourceCulture);
            }
        }

        public static string TrafficExhaustedDialog_DownloadTrafficUsed {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116492), resourceCulture);
            }
        }

        public static string TrafficExhaustedDialog_UnlimitTraffic {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116577), resourceCulture);
            }
        }

        public static string TrafficExhaustedDialog_Upgrade {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116652), resourceCulture);
            }
        }

        public static string TrafficExhaustedDialog_UploadTrafficUsed {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116713), resourceCulture);
            }
        }

        public static string TrafficExhaustedDialog_Warning {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116794), resourceCulture);
            }
        }

        public static string UpgradeMeetsProblemDialog_DoneButton {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116855), resourceCulture);
            }
        }

        public static string UpgradeMeetsProblemDialog_OpenFolderButton {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(116928), resourceCulture);
            }
        }

        public static string UpgradeMeetsProblemDialog_SubtitleFormat {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117013), resourceCulture);
            }
        }

        public static string UpgradeMeetsProblemDialog_Tip {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117094), resourceCulture);
            }
        }

        public static string UpgradeMeetsProblemDialog_Title {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117153), resourceCulture);
            }
        }

        public static string UploadDestinationSelectionDialog_SelectTargetFolder {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117216), resourceCulture);
            }
        }

        public static string UploadDestinationSelectionDialog_TargetPath {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117319), resourceCulture);
            }
        }

        public static string UploadDestinationSelectionDialog_Title {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117406), resourceCulture);
            }
        }

        public static string UploadingProgressDialog_AverageSpeed {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117483), resourceCulture);
            }
        }

        public static string UploadingProgressDialog_FailedToUpload {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117556), resourceCulture);
            }
        }

        public static string UploadingProgressDialog_Progress {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117633), resourceCulture);
            }
        }

        public static string UploadingProgressDialog_RemainingTime {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117698), resourceCulture);
            }
        }

        public static string UploadingProgressDialog_Speed {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117773), resourceCulture);
            }
        }

        public static string UploadingProgressDialog_Statistician {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117832), resourceCulture);
            }
        }

        public static string UploadingProgressDialog_SyncStatusIconUpdateTip {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(117905), resourceCulture);
            }
        }

        public static string UserGuideDialog_DropFile {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118000), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideLink1 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118049), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideLink2 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118102), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideLink3 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118155), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideLink4 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118208), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideLink5 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118261), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideLinkFreeToPaid {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118314), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideLinkFreeToTeam {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118385), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideLinkPaid {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118456), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideSubtitle1 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118515), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideSubtitle2 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118576), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideSubtitle3 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118637), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideSubtitle4 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118698), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideSubtitle5 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118759), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideTitle1 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118820), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideTitle2 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118875), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideTitle3 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118930), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideTitle4 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(118985), resourceCulture);
            }
        }

        public static string UserGuideDialog_SlideTitle5 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119040), resourceCulture);
            }
        }

        public static string UserGuideDialog_WindowTitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119095), resourceCulture);
            }
        }

        public static string ValidationError_ContainsInvalidChars {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119150), resourceCulture);
            }
        }

        public static string ValidationError_ContainsWindowReservedNames {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119223), resourceCulture);
            }
        }

        public static string ValidationError_Email_HasBeenRegistered {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119310), resourceCulture);
            }
        }

        public static string ValidationError_EmailValidation_TooManyRequest {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119389), resourceCulture);
            }
        }

        public static string ValidationError_Empty {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119482), resourceCulture);
            }
        }

        public static string ValidationError_EndWithSpacesOrPeriodsInEnglish {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119525), resourceCulture);
            }
        }

        public static string ValidationError_EnterpriseServerAddress {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119620), resourceCulture);
            }
        }

        public static string ValidationError_InvalidFileNameChars {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119699), resourceCulture);
            }
        }

        public static string ValidationError_LoggedInTheAccount {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119772), resourceCulture);
            }
        }

        public static string ValidationError_Nickname_InvalidFormat {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119841), resourceCulture);
            }
        }

        public static string ValidationError_Nickname_TooLong {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119918), resourceCulture);
            }
        }

        public static string ValidationError_NonSolsaTec {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(119983), resourceCulture);
            }
        }

        public static string ValidationError_Password_Empty {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120050), resourceCulture);
            }
        }

        public static string ValidationError_Password_TooLong {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120111), resourceCulture);
            }
        }

        public static string ValidationError_Phone_InvalidFormat {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120176), resourceCulture);
            }
        }

        public static string ValidationError_PhoneNumberConflict {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120247), resourceCulture);
            }
        }

        public static string ValidationError_SignUpFailed {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120318), resourceCulture);
            }
        }

        public static string ValidationError_ValidationCode_InvalidFormat {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120375), resourceCulture);
            }
        }

        public static string ValidationError_ValidationCode_TooManyRequest {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120464), resourceCulture);
            }
        }

        public static string ValidationError_ValidationCode_TooManyRequest_Wechat {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120555), resourceCulture);
            }
        }

        public static string ValidationError_WrongInput {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120660), resourceCulture);
            }
        }

        public static string ViewFileHistoryDialog_DragDropDescription {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120713), resourceCulture);
            }
        }

        public static string ViewFileHistoryDialog_Subtitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120796), resourceCulture);
            }
        }

        public static string ViewFileHistoryDialog_Title {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120857), resourceCulture);
            }
        }

        public static string ViewFileHistoryDialog_TutorialDescription {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120912), resourceCulture);
            }
        }

        public static string ViewSyncErrorDialog_ViewInExplorer {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(120995), resourceCulture);
            }
        }

        public static string ViewSyncErrorDialog_ViewInWebPage {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(121064), resourceCulture);
            }
        }

        public static string ViewSyncErrorsDialog_FilePathColHeader {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(121131), resourceCulture);
            }
        }

        public static string ViewSyncErrorsDialog_InverseSelection {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(121208), resourceCulture);
            }
        }
    }
}
