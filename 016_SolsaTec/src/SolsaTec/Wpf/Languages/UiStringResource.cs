/*
 * Exposes UI text as static read-only string properties, grouped by the key prefixes of the
 * dialogs, tabs and settings pages they name. Each getter passes a fixed key literal, identical to
 * its own property name, together with resourceCulture to ResourceManager.GetString, and returns
 * the result unchanged. No property stores a value, so every read is a new lookup that uses
 * whatever resourceCulture holds at that moment. The properties share only those two members and
 * need no call order among themselves.
 */
namespace SolsaTec.Wpf.Languages {
    public partial class UiStringResource {
        
        /// <summary>
        /// This is the first PathMappingSettingDefault key. Every property below has the same
        /// shape: a get-only static accessor, reachable without an instance, whose whole body is
        /// one GetString call. Nothing here validates, trims, caches or formats the text. Whatever
        /// GetString returns for the key, including its result for an absent entry, reaches the
        /// caller as is, with no fallback or default applied in the property.
        /// </summary>
        public static string PathMappingSettingDefault_ContainsNonEmptyTargetFolder_ForNewUserWizard {
            get {
                // The literal, not the property name, selects the entry. The two match here and
                // throughout. Renaming the property alone leaves the lookup working. Editing only
                // the literal points the property at a different or absent entry, and the compiler
                // cannot notice, because the key is just a string.
                return ResourceManager.GetString("PathMappingSettingDefault_ContainsNonEmptyTargetFolder_ForNewUserWizard", resourceCulture);
            }
        }
        
        /// <summary>
        /// Worked case for the no-caching rule: if resourceCulture changes between two reads of
        /// this property, the first read passes the old culture to GetString and the second passes
        /// the new one. Text a caller copied before the change is not updated by this class.
        /// </summary>
        public static string PathMappingSettingDefault_Description {
            get {
                return ResourceManager.GetString("PathMappingSettingDefault_Description", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDefault_Modify {
            get {
                return ResourceManager.GetString("PathMappingSettingDefault_Modify", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDefault_Subtitle {
            get {
                return ResourceManager.GetString("PathMappingSettingDefault_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Title and Subtitle keys recur under several prefixes: PathMappingSettingDefault,
        /// PathMappingSettingDefaultDialog, PathMappingSettingDetail and
        /// PathMappingSettingDetailDialog. Each prefix has its own pair of entries, so changing the
        /// text for one leaves the others as they are.
        /// </summary>
        public static string PathMappingSettingDefault_Title {
            get {
                return ResourceManager.GetString("PathMappingSettingDefault_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Dialog keys sort after the plain PathMappingSettingDefault_ keys. Properties run in
        /// alphabetical key order, ignoring case, with an underscore ahead of letters. The same
        /// order puts Permission_ before PermissionManager and PhoneNumberVerification_ before
        /// PhoneNumberVerificationDialog.
        /// </summary>
        public static string PathMappingSettingDefaultDialog_Description {
            get {
                return ResourceManager.GetString("PathMappingSettingDefaultDialog_Description", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDefaultDialog_DetailSetting {
            get {
                return ResourceManager.GetString("PathMappingSettingDefaultDialog_DetailSetting", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter only returns text. No folder comparison or duplicate check takes place in
        /// this property.
        /// </summary>
        public static string PathMappingSettingDefaultDialog_FolderDuplicateTip {
            get {
                return ResourceManager.GetString("PathMappingSettingDefaultDialog_FolderDuplicateTip", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDefaultDialog_Subtitle {
            get {
                return ResourceManager.GetString("PathMappingSettingDefaultDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDefaultDialog_Title {
            get {
                return ResourceManager.GetString("PathMappingSettingDefaultDialog_Title", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDetail_DefaultPath {
            get {
                return ResourceManager.GetString("PathMappingSettingDetail_DefaultPath", resourceCulture);
            }
        }
        
        /// <summary>
        /// Msg and MsgTitle are two independent keys, each looked up on its own read. Nothing here
        /// pairs them, so a caller that shows both must read both, and both reads use the
        /// resourceCulture current at that moment.
        /// </summary>
        public static string PathMappingSettingDetail_Msg {
            get {
                return ResourceManager.GetString("PathMappingSettingDetail_Msg", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDetail_MsgTitle {
            get {
                return ResourceManager.GetString("PathMappingSettingDetail_MsgTitle", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDetail_Name {
            get {
                return ResourceManager.GetString("PathMappingSettingDetail_Name", resourceCulture);
            }
        }
        
        /// <summary>
        /// Only the label text is returned. The getter neither computes nor restores any path.
        /// </summary>
        public static string PathMappingSettingDetail_RestoreDefaultPath {
            get {
                return ResourceManager.GetString("PathMappingSettingDetail_RestoreDefaultPath", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDetail_Subtitle {
            get {
                return ResourceManager.GetString("PathMappingSettingDetail_Subtitle", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDetail_SyncPathSetting {
            get {
                return ResourceManager.GetString("PathMappingSettingDetail_SyncPathSetting", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDetail_TargetPath {
            get {
                return ResourceManager.GetString("PathMappingSettingDetail_TargetPath", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDetail_Title {
            get {
                return ResourceManager.GetString("PathMappingSettingDetail_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The DetailDialog keys Name, Path, Subtitle and Title are separate entries from the
        /// similarly suffixed PathMappingSettingDetail keys above. PathMappingSettingDetail_Name
        /// and PathMappingSettingDetailDialog_Name can therefore hold different text.
        /// </summary>
        public static string PathMappingSettingDetailDialog_Name {
            get {
                return ResourceManager.GetString("PathMappingSettingDetailDialog_Name", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDetailDialog_Path {
            get {
                return ResourceManager.GetString("PathMappingSettingDetailDialog_Path", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDetailDialog_Subtitle {
            get {
                return ResourceManager.GetString("PathMappingSettingDetailDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string PathMappingSettingDetailDialog_Title {
            get {
                return ResourceManager.GetString("PathMappingSettingDetailDialog_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// PathMappingSettingWizard_Title and
        /// PathMappingSettingDefault_ContainsNonEmptyTargetFolder_ForNewUserWizard share no lookup.
        /// Each getter resolves only its own literal.
        /// </summary>
        public static string PathMappingSettingWizard_Title {
            get {
                return ResourceManager.GetString("PathMappingSettingWizard_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Permission_ group has six properties: Manager, Owner, PreviewOnly, ReadOnly,
        /// ReadWrite and WriteOnly. They return display text only. No permission value is mapped to
        /// a property here, so a caller that needs the label for a level must choose the matching
        /// property itself.
        /// </summary>
        public static string Permission_Manager {
            get {
                return ResourceManager.GetString("Permission_Manager", resourceCulture);
            }
        }
        
        public static string Permission_Owner {
            get {
                return ResourceManager.GetString("Permission_Owner", resourceCulture);
            }
        }
        
        public static string Permission_PreviewOnly {
            get {
                return ResourceManager.GetString("Permission_PreviewOnly", resourceCulture);
            }
        }
        
        public static string Permission_ReadOnly {
            get {
                return ResourceManager.GetString("Permission_ReadOnly", resourceCulture);
            }
        }
        
        public static string Permission_ReadWrite {
            get {
                return ResourceManager.GetString("Permission_ReadWrite", resourceCulture);
            }
        }
        
        public static string Permission_WriteOnly {
            get {
                return ResourceManager.GetString("Permission_WriteOnly", resourceCulture);
            }
        }
        
        /// <summary>
        /// Three prefixes follow: PermissionManager_, PermissionManagerDialog_ and
        /// PermissionManagerPart_. Each key names a distinct entry, and the prefix is part of the
        /// literal passed to GetString.
        /// </summary>
        public static string PermissionManager_UnsavedEditMessage {
            get {
                return ResourceManager.GetString("PermissionManager_UnsavedEditMessage", resourceCulture);
            }
        }
        
        public static string PermissionManagerDialog_Subtitle {
            get {
                return ResourceManager.GetString("PermissionManagerDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string PermissionManagerDialog_Title {
            get {
                return ResourceManager.GetString("PermissionManagerDialog_Title", resourceCulture);
            }
        }
        
        public static string PermissionManagerPart_AccountAlreadyExsitTip {
            get {
                return ResourceManager.GetString("PermissionManagerPart_AccountAlreadyExsitTip", resourceCulture);
            }
        }
        
        /// <summary>
        /// PermissionManagerPart_Contacts and ShareLinkPermissionManagerDialog_Contacts are
        /// distinct keys. Each resolves to its own entry, so translating one does not change the
        /// other.
        /// </summary>
        public static string PermissionManagerPart_Contacts {
            get {
                return ResourceManager.GetString("PermissionManagerPart_Contacts", resourceCulture);
            }
        }
        
        public static string PermissionManagerPart_InputAccountOfFriends {
            get {
                return ResourceManager.GetString("PermissionManagerPart_InputAccountOfFriends", resourceCulture);
            }
        }
        
        public static string PermissionManagerPart_Permission {
            get {
                return ResourceManager.GetString("PermissionManagerPart_Permission", resourceCulture);
            }
        }
        
        public static string PermissionManagerPart_Person {
            get {
                return ResourceManager.GetString("PermissionManagerPart_Person", resourceCulture);
            }
        }
        
        /// <summary>
        /// The PhoneNumberVerification_ keys come first, then the PhoneNumberVerificationDialog_
        /// keys from the next group on. Both groups go through the same GetString path with the
        /// same resourceCulture.
        /// </summary>
        public static string PhoneNumberVerification_CannotReceiveValidationCode {
            get {
                return ResourceManager.GetString("PhoneNumberVerification_CannotReceiveValidationCode", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerification_GetValidationCode {
            get {
                return ResourceManager.GetString("PhoneNumberVerification_GetValidationCode", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerification_RegulatoryRequirementsTip {
            get {
                return ResourceManager.GetString("PhoneNumberVerification_RegulatoryRequirementsTip", resourceCulture);
            }
        }
        
        /// <summary>
        /// The watermark keys for the phone number and the validation code are plain lookups. The
        /// getter applies no input handling.
        /// </summary>
        public static string PhoneNumberVerification_WatermarkPhoneNumber {
            get {
                return ResourceManager.GetString("PhoneNumberVerification_WatermarkPhoneNumber", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerification_WatermarkValidationCode {
            get {
                return ResourceManager.GetString("PhoneNumberVerification_WatermarkValidationCode", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Dialog error texts (CaptchaInvalid, FailedToConnectServer, PhoneNumberInvalid,
        /// ValidationCodeInvalid and the PleaseEnter keys) are fetched only when read. Each one
        /// reflects resourceCulture at the moment it is shown, not when the dialog was built,
        /// unless the caller stored the string earlier.
        /// </summary>
        public static string PhoneNumberVerificationDialog_CaptchaInvalid {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_CaptchaInvalid", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerificationDialog_FailedToConnectServer {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_FailedToConnectServer", resourceCulture);
            }
        }
        
        /// <summary>
        /// Only text is returned. No account type or message destination is checked in this getter.
        /// </summary>
        public static string PhoneNumberVerificationDialog_InternationalSmsOnlyForPaidUser {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_InternationalSmsOnlyForPaidUser", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerificationDialog_PhoneNumberInvalid {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_PhoneNumberInvalid", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerificationDialog_PleaseEnterPhoneNumber {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_PleaseEnterPhoneNumber", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerificationDialog_PleaseEnterVerificationCode {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_PleaseEnterVerificationCode", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerificationDialog_Subtitle {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerificationDialog_Title {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_Title", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerificationDialog_ValidationCodeInvalid {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_ValidationCodeInvalid", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerificationDialog_Verify {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_Verify", resourceCulture);
            }
        }
        
        /// <summary>
        /// Verify and Verifying are separate keys with separate entries. Reading one never returns
        /// the other's text.
        /// </summary>
        public static string PhoneNumberVerificationDialog_Verifying {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_Verifying", resourceCulture);
            }
        }
        
        public static string PhoneNumberVerificationDialog_WindowTitle {
            get {
                return ResourceManager.GetString("PhoneNumberVerificationDialog_WindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// AddressInvalid, PortInvalid and SchemeNotSupported only return message text. No address,
        /// port number or scheme is parsed or tested in these getters.
        /// </summary>
        public static string ProxyConfigDialog_AddressInvalid {
            get {
                return ResourceManager.GetString("ProxyConfigDialog_AddressInvalid", resourceCulture);
            }
        }
        
        public static string ProxyConfigDialog_PortInvalid {
            get {
                return ResourceManager.GetString("ProxyConfigDialog_PortInvalid", resourceCulture);
            }
        }
        
        public static string ProxyConfigDialog_SchemeNotSupported {
            get {
                return ResourceManager.GetString("ProxyConfigDialog_SchemeNotSupported", resourceCulture);
            }
        }
        
        public static string ProxyConfigDialog_Subtitle {
            get {
                return ResourceManager.GetString("ProxyConfigDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string ProxyConfigDialog_Title {
            get {
                return ResourceManager.GetString("ProxyConfigDialog_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// The QuickSwitch keys use two levels of underscores, as in
        /// QuickSwitch_Setting_EnableTitle. The whole literal, underscores included, is the key, so
        /// it must be copied exactly when the entry is renamed.
        /// </summary>
        public static string QuickSwitch_Notify_Message {
            get {
                return ResourceManager.GetString("QuickSwitch_Notify_Message", resourceCulture);
            }
        }
        
        public static string QuickSwitch_Setting_EnableSubtitle {
            get {
                return ResourceManager.GetString("QuickSwitch_Setting_EnableSubtitle", resourceCulture);
            }
        }
        
        public static string QuickSwitch_Setting_EnableTitle {
            get {
                return ResourceManager.GetString("QuickSwitch_Setting_EnableTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// The RecentTab_ filter labels (FilterByDate, FilterByFolderName, FilterByKeywords) are
        /// text only. No filtering happens in these properties.
        /// </summary>
        public static string RecentTab_FilterByDate {
            get {
                return ResourceManager.GetString("RecentTab_FilterByDate", resourceCulture);
            }
        }
        
        public static string RecentTab_FilterByFolderName {
            get {
                return ResourceManager.GetString("RecentTab_FilterByFolderName", resourceCulture);
            }
        }
        
        public static string RecentTab_FilterByKeywords {
            get {
                return ResourceManager.GetString("RecentTab_FilterByKeywords", resourceCulture);
            }
        }
        
        /// <summary>
        /// RecentTab_InputsWordsToSearch and SearchTab_InputsWordsToSearch share a suffix but not a
        /// key. For a given resourceCulture, reading both performs two separate lookups, and each
        /// returns its own entry.
        /// </summary>
        public static string RecentTab_InputsWordsToSearch {
            get {
                return ResourceManager.GetString("RecentTab_InputsWordsToSearch", resourceCulture);
            }
        }
        
        /// <summary>
        /// ReSignIn sorts before RestoreFilesWizardDialog and ReSyncDialog. Compared without case,
        /// resi comes before rest, which comes before resy. This keeps the key order described
        /// above across the mixed capitals.
        /// </summary>
        public static string ReSignIn_HelpLinkText {
            get {
                return ResourceManager.GetString("ReSignIn_HelpLinkText", resourceCulture);
            }
        }
        
        public static string ReSignIn_Subtitle {
            get {
                return ResourceManager.GetString("ReSignIn_Subtitle", resourceCulture);
            }
        }
        
        public static string ReSignIn_Title {
            get {
                return ResourceManager.GetString("ReSignIn_Title", resourceCulture);
            }
        }
        
        public static string RestoreFilesWizardDialog_OpenWebButton {
            get {
                return ResourceManager.GetString("RestoreFilesWizardDialog_OpenWebButton", resourceCulture);
            }
        }
        
        /// <summary>
        /// This literal spells SubTitle with a capital T, unlike the Subtitle keys of most other
        /// prefixes. The property name and literal agree, and the literal alone decides which entry
        /// is read.
        /// </summary>
        public static string RestoreFilesWizardDialog_SubTitle {
            get {
                return ResourceManager.GetString("RestoreFilesWizardDialog_SubTitle", resourceCulture);
            }
        }
        
        public static string RestoreFilesWizardDialog_Title {
            get {
                return ResourceManager.GetString("RestoreFilesWizardDialog_Title", resourceCulture);
            }
        }
        
        public static string ReSyncDialog_Subtitle {
            get {
                return ResourceManager.GetString("ReSyncDialog_Subtitle", resourceCulture);
            }
        }
        
        public static string ReSyncDialog_Title {
            get {
                return ResourceManager.GetString("ReSyncDialog_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// SearchTab_ keys begin here and run to SomeResultsHiddenDueToPermissions. Each is an
        /// independent entry and shares no state beyond ResourceManager and resourceCulture.
        /// </summary>
        public static string SearchTab_ClearEntry {
            get {
                return ResourceManager.GetString("SearchTab_ClearEntry", resourceCulture);
            }
        }
        
        public static string SearchTab_File {
            get {
                return ResourceManager.GetString("SearchTab_File", resourceCulture);
            }
        }
        
        public static string SearchTab_Folder {
            get {
                return ResourceManager.GetString("SearchTab_Folder", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter supplies the text and nothing more. It does no handling of quotes in search
        /// input.
        /// </summary>
        public static string SearchTab_IgnoredQuotes {
            get {
                return ResourceManager.GetString("SearchTab_IgnoredQuotes", resourceCulture);
            }
        }
        
        public static string SearchTab_InputsWordsToSearch {
            get {
                return ResourceManager.GetString("SearchTab_InputsWordsToSearch", resourceCulture);
            }
        }
        
        public static string SearchTab_NoSearchHistory {
            get {
                return ResourceManager.GetString("SearchTab_NoSearchHistory", resourceCulture);
            }
        }
        
        public static string SearchTab_PressEnterToShowMoreResults {
            get {
                return ResourceManager.GetString("SearchTab_PressEnterToShowMoreResults", resourceCulture);
            }
        }
        
        public static string SearchTab_RecentSearchEntry {
            get {
                return ResourceManager.GetString("SearchTab_RecentSearchEntry", resourceCulture);
            }
        }
        
        /// <summary>
        /// The property performs only a lookup. It reads no account or plan state, so whether to
        /// show this text is up to the caller.
        /// </summary>
        public static string SearchTab_RecommendUpgrade {
            get {
                return ResourceManager.GetString("SearchTab_RecommendUpgrade", resourceCulture);
            }
        }
        
        public static string SearchTab_SomeResultsHiddenDueToPermissions {
            get {
                return ResourceManager.GetString("SearchTab_SomeResultsHiddenDueToPermissions", resourceCulture);
            }
        }
        
        /// <summary>
        /// Settings_General_ keys separate words with underscores, as in
        /// Settings_General_Auto_Pause_Sync, and the SubTitle variants again use a capital T. The
        /// literal must match the resource entry character for character.
        /// </summary>
        public static string Settings_General_Auto_Pause_Sync {
            get {
                return ResourceManager.GetString("Settings_General_Auto_Pause_Sync", resourceCulture);
            }
        }
        
        public static string Settings_General_Auto_Pause_Sync_SubTitle {
            get {
                return ResourceManager.GetString("Settings_General_Auto_Pause_Sync_SubTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Auto_Save_Interval and Interval_Minutes return text only. No interval value is stored,
        /// parsed or converted here.
        /// </summary>
        public static string Settings_General_Auto_Save_Interval {
            get {
                return ResourceManager.GetString("Settings_General_Auto_Save_Interval", resourceCulture);
            }
        }
        
        public static string Settings_General_Auto_Save_When_Editing {
            get {
                return ResourceManager.GetString("Settings_General_Auto_Save_When_Editing", resourceCulture);
            }
        }
        
        public static string Settings_General_Auto_Save_When_Editing_SubTitle {
            get {
                return ResourceManager.GetString("Settings_General_Auto_Save_When_Editing_SubTitle", resourceCulture);
            }
        }
        
        public static string Settings_General_Interval_Minutes {
            get {
                return ResourceManager.GetString("Settings_General_Interval_Minutes", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter takes no arguments, so it returns the entry's text as stored. Any filling in
        /// of values has to be done by the caller after the read.
        /// </summary>
        public static string SharedObjectItem_DisplayNameFormat {
            get {
                return ResourceManager.GetString("SharedObjectItem_DisplayNameFormat", resourceCulture);
            }
        }
        
        /// <summary>
        /// The ShareLinkDragDropDialog_ keys cover DragDropDescription, SubTitle, Title and
        /// TutorialDescription. They keep the same one-call shape as all properties above.
        /// </summary>
        public static string ShareLinkDragDropDialog_DragDropDescription {
            get {
                return ResourceManager.GetString("ShareLinkDragDropDialog_DragDropDescription", resourceCulture);
            }
        }
        
        public static string ShareLinkDragDropDialog_SubTitle {
            get {
                return ResourceManager.GetString("ShareLinkDragDropDialog_SubTitle", resourceCulture);
            }
        }
        
        public static string ShareLinkDragDropDialog_Title {
            get {
                return ResourceManager.GetString("ShareLinkDragDropDialog_Title", resourceCulture);
            }
        }
        
        public static string ShareLinkDragDropDialog_TutorialDescription {
            get {
                return ResourceManager.GetString("ShareLinkDragDropDialog_TutorialDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// ShareLinkPermissionManagerDialog_ keys run to the end of the class and are read one
        /// lookup at a time like every other property. None of them enforces the option it labels.
        /// </summary>
        public static string ShareLinkPermissionManagerDialog_AccessPassword {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_AccessPassword", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_AddUserOrSelectFromContacts {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_AddUserOrSelectFromContacts", resourceCulture);
            }
        }
        
        /// <summary>
        /// Even this single key goes through the culture-aware lookup, so its text can differ per
        /// resourceCulture like any other entry.
        /// </summary>
        public static string ShareLinkPermissionManagerDialog_Comma {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_Comma", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_Contacts {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_Contacts", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_Customize {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_Customize", resourceCulture);
            }
        }
        
        /// <summary>
        /// DisableDownload and DisableToShareToNonTeamMembers are separate entries read
        /// independently. Neither getter applies any sharing rule.
        /// </summary>
        public static string ShareLinkPermissionManagerDialog_DisableDownload {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_DisableDownload", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_DisableToShareToNonTeamMembers {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_DisableToShareToNonTeamMembers", resourceCulture);
            }
        }
        
        public static string ShareLinkPermissionManagerDialog_EnableUpload {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_EnableUpload", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the last property in the class. It returns the text for its key and performs no
        /// time calculation or expiry check.
        /// </summary>
        public static string ShareLinkPermissionManagerDialog_ExpiredTime {
            get {
                return ResourceManager.GetString("ShareLinkPermissionManagerDialog_ExpiredTime", resourceCulture);
            }
        }
    }
}
