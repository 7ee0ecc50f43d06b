#pragma warning disable 1591

namespace SolsaTec.Wpf.Languages {
    
    
    public partial class UiStringResource {

        public static string ConfirmReSyncDialog_ReadOnlyTipFormat {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(63781), resourceCulture);
            }
        }
        
        public static string ConfirmReSyncDialog_ReadOnlyTipTitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(63856), resourceCulture);
            }
        }
        
        public static string ConfirmReSyncDialog_SubTitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(63929), resourceCulture);
            }
        }
        
        public static string ConfirmReSyncDialog_Tip {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(63986), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_EmailAuthHelp {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64033), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_EmailDescription {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64108), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_EmailTitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64189), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_Error_EmailCodeError {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64258), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_Error_SMSCodeError {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64347), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_Error_WeChatCodeError {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64432), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_GoogleTwoFactorDescription {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64523), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_GoogleTwoFactorTitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64624), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_Retry {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64713), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_SmsAuthHelp {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64772), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_SMSDescription {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64843), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_SMSTitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64920), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_Title {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(64985), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_TwoFactorAuthHelp {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65044), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_WaitingRetry {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65127), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_WatermarkEnterVerificationCode {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65200), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_WeChatAuthHelp {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65309), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_WeChatDescription {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65386), resourceCulture);
            }
        }
        
        public static string ConfirmVerificationCode_WeChatTitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65469), resourceCulture);
            }
        }
        
        public static string ConflictFilesDialog_Batch {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65540), resourceCulture);
            }
        }
        
        public static string ConflictFilesDialog_Completed {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65591), resourceCulture);
            }
        }
        
        public static string ConflictFilesDialog_FolderName {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65650), resourceCulture);
            }
        }
        
        public static string ConflictFilesDialog_Handle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65711), resourceCulture);
            }
        }
        
        public static string ConflictFilesDialog_ProcessCompleted {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65764), resourceCulture);
            }
        }
        
        public static string ConflictFilesDialog_Scanning {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65837), resourceCulture);
            }
        }
        
        public static string ConflictFilesDialog_Subtitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65894), resourceCulture);
            }
        }
        
        public static string ConflictFilesDialog_Title {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(65951), resourceCulture);
            }
        }
        
        public static string ContactsDialog_Cancel {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66002), resourceCulture);
            }
        }
        
        public static string ContactsDialog_Contacts {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66045), resourceCulture);
            }
        }
        
        public static string ContactsDialog_Groups {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66092), resourceCulture);
            }
        }
        
        public static string ContactsDialog_InTeam {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66135), resourceCulture);
            }
        }
        
        public static string ContactsDialog_Invited {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66178), resourceCulture);
            }
        }
        
        public static string ContactsDialog_Ok {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66223), resourceCulture);
            }
        }
        
        public static string ContactsDialog_Others {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66258), resourceCulture);
            }
        }
        
        public static string ContactsPart_GroupRelatedFeaturesTipPart1 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66301), resourceCulture);
            }
        }
        
        public static string ContactsPart_GroupRelatedFeaturesTipPart2 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66384), resourceCulture);
            }
        }
        
        public static string ContactsPart_GroupRelatedFeaturesTipPart3 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66467), resourceCulture);
            }
        }
        
        public static string ContactsPart_NoFoundRelevantMembersTip {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66550), resourceCulture);
            }
        }
        
        public static string ContactsPart_SearchContacts {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66627), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_DeleteFromPersonalSandbox_RegularTextPart1 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66682), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_DeleteFromPersonalSandbox_RegularTextPart2 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66816), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_DeletingFromSharedSandbox_HighlightTextPart1 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(66950), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_DeletingFromSharedSandbox_RegularTextPart1 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(67088), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_DeletingFromSharedSandbox_RegularTextPart2 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(67222), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_DontAskAgain {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(67356), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_MovingOutOfSharedSandbox_HighlightTextPart1 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(67429), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_MovingOutOfSharedSandbox_HighlightTextPart2 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(67565), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_MovingOutOfSharedSandbox_RegularTextPart1 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(67701), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_MovingOutOfSharedSandbox_RegularTextPart2 {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(67833), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_Title_Delete {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(67965), resourceCulture);
            }
        }
        
        public static string CopyHookOpConfirmDialog_Title_Move {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68038), resourceCulture);
            }
        }
        
        public static string CopyInviteLinkDialog_InvitationLink {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68107), resourceCulture);
            }
        }
        
        public static string CopyInviteLinkDialog_Subtitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68178), resourceCulture);
            }
        }
        
        public static string CopyInviteLinkDialog_Title {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68237), resourceCulture);
            }
        }
        
        public static string CopyShareLink_Success {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68290), resourceCulture);
            }
        }
        
        public static string DownloadingProgressDialog_Count {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68333), resourceCulture);
            }
        }
        
        public static string DownloadingProgressDialog_DisplayStatusFileFormat {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68396), resourceCulture);
            }
        }
        
        public static string DownloadingProgressDialog_DownloadedStatusTipFormat {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68495), resourceCulture);
            }
        }
        
        public static string DownloadingProgressDialog_File {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68598), resourceCulture);
            }
        }
        
        public static string DownloadingProgressDialog_Progress {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68659), resourceCulture);
            }
        }
        
        public static string DownloadingProgressDialog_Speed {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68728), resourceCulture);
            }
        }
        
        public static string DownloadingProgressDialog_Status {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68791), resourceCulture);
            }
        }
        
        public static string EnableFileOnDemandDialog_DiskFull_RestartToRetry {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68856), resourceCulture);
            }
        }
        
        public static string EnableFileOnDemandDialog_NotificationText_AboutToRestartAndUpgradeSyncFoldersOfSecondUser {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(68953), resourceCulture);
            }
        }
        
        public static string EnableFileOnDemandDialog_NotificationTitle_FeatureUpgrade {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69133), resourceCulture);
            }
        }
        
        public static string EnableTwoFactorAuthDialog_1stStep {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69248), resourceCulture);
            }
        }
        
        public static string EnableTwoFactorAuthDialog_2ndStep {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69315), resourceCulture);
            }
        }
        
        public static string EnableTwoFactorAuthDialog_ContentSubtitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69382), resourceCulture);
            }
        }
        
        public static string EnableTwoFactorAuthDialog_ContentTitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69465), resourceCulture);
            }
        }
        
        public static string EnableTwoFactorAuthDialog_OpenWebButton {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69542), resourceCulture);
            }
        }
        
        public static string EnableTwoFactorAuthDialog_WindowTitle {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69621), resourceCulture);
            }
        }
        
        public static string EngineeringMode_Excluded {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69696), resourceCulture);
            }
        }
        
        public static string EngineeringMode_Inherit {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69745), resourceCulture);
            }
        }
        
        public static string EngineeringMode_InSync {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69792), resourceCulture);
            }
        }
        
        public static string EngineeringMode_NotInSync {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69837), resourceCulture);
            }
        }
        
        public static string EngineeringMode_Pinned {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69888), resourceCulture);
            }
        }
        
        public static string EngineeringMode_Unpinned {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69933), resourceCulture);
            }
        }
        
        public static string EngineeringMode_Unspecified {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(69982), resourceCulture);
            }
        }
        
        public static string ErrorMessage_AuthFailed {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70037), resourceCulture);
            }
        }
        
        public static string ErrorMessage_FailedToConnectServer {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70084), resourceCulture);
            }
        }
        
        public static string ErrorMessage_PhoneOnBlacklist {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70153), resourceCulture);
            }
        }
        
        public static string ExceedCollaboratorsLimitsDialog_Contact {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70212), resourceCulture);
            }
        }
        
        public static string ExceedCollaboratorsLimitsDialog_Detail {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70291), resourceCulture);
            }
        }
        
        public static string ExceedCollaboratorsLimitsDialog_Detail_TooManyObjects {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70368), resourceCulture);
            }
        }
        
        public static string ExceedCollaboratorsLimitsDialog_Title {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70475), resourceCulture);
            }
        }
        
        public static string ExceedCollaboratorsLimitsDialog_ViewMore {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70550), resourceCulture);
            }
        }
        
        public static string FavoritesTab_NoBookmarks {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70631), resourceCulture);
            }
        }
        
        public static string FavoritesTab_Refresh {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70680), resourceCulture);
            }
        }
        
        public static string FileDownloadDialog_AccountExpired {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70721), resourceCulture);
            }
        }
        
        public static string FileDownloadDialog_SandboxAccessDeniedTip {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70788), resourceCulture);
            }
        }
        
        public static string FileDownloadDialog_SaveLocation {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70871), resourceCulture);
            }
        }
        
        public static string FileDownloadDialog_Status {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70934), resourceCulture);
            }
        }
        
        public static string FileHistoriesDialog_DownloadFile {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(70985), resourceCulture);
            }
        }
        
        public static string FileHistoriesDialog_Editor {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(71050), resourceCulture);
            }
        }
        
        public static string FileHistoriesDialog_FileSize {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(71103), resourceCulture);
            }
        }
        
        public static string FileHistoriesDialog_ModifiedTime {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(71160), resourceCulture);
            }
        }
        
        public static string FileHistoriesDialog_Operation {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(71225), resourceCulture);
            }
        }
        
        public static string FileHistoriesDialog_Title {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(71284), resourceCulture);
            }
        }
        
        public static string FileHistoriesDialog_VersionComparison {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(71335), resourceCulture);
            }
        }
        
        public static string FileHistoriesDialog_ViewMore {
            get {
                return ResourceManager.GetString(A.cf68552bbc0ec99f7e36827c922ecb021.c6d4d1f299ca90f68fbf7c78f9e4928c8(71410), resourceCulture);
            }
        }
    }
}
