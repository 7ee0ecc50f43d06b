namespace SolsaTec.Wpf.Languages {
    public partial class UiStringResource {
        
        /// <summary>
        ///   Looks up a localized string similar to Install to Default Directory and Open.
        /// </summary>
        public static string InstallingComponentDialog_InstallAndOpen {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_InstallAndOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install to Default Directory and Open Zotero.
        /// </summary>
        public static string InstallingComponentDialog_InstallAndOpen_Zotero {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_InstallAndOpen_Zotero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloading webdav component....
        /// </summary>
        public static string InstallingComponentDialog_Message_Downloading {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Message_Downloading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updating ..
        /// </summary>
        public static string InstallingComponentDialog_Message_Downloading_Zotero {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Message_Downloading_Zotero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install failed. Please try again later..
        /// </summary>
        public static string InstallingComponentDialog_Message_InstallFail {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Message_InstallFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installing....
        /// </summary>
        public static string InstallingComponentDialog_Message_Installing {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Message_Installing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update successful. Click to open Zotero..
        /// </summary>
        public static string InstallingComponentDialog_Message_InstallSuccess_Zotero {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Message_InstallSuccess_Zotero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zotero Component.
        /// </summary>
        public static string InstallingComponentDialog_Title_Zotero {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Title_Zotero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zotero does not appear to be installed, re-select Zotero installation location if it is installed on another machine, or click &apos;&apos;upgrade component&apos;&apos; to start installing Zotero once again.
        /// </summary>
        public static string InstallingComponentDialog_Zotero_NotFound_Info {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Zotero_NotFound_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zotero Not Found.
        /// </summary>
        public static string InstallingComponentDialog_Zotero_NotFound_Title {
            get {
                return ResourceManager.GetString("InstallingComponentDialog_Zotero_NotFound_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invite &amp; Share.
        /// </summary>
        public static string InviteOnDefaultSandboxDialog_ConfirmButton {
            get {
                return ResourceManager.GetString("InviteOnDefaultSandboxDialog_ConfirmButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add new members and grant permissions on WebDAV Drive .
        /// </summary>
        public static string InviteOnDefaultSandboxDialog_ContentSubtitle {
            get {
                return ResourceManager.GetString("InviteOnDefaultSandboxDialog_ContentSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Collaborate on Storage.
        /// </summary>
        public static string InviteOnDefaultSandboxDialog_ContentTitle {
            get {
                return ResourceManager.GetString("InviteOnDefaultSandboxDialog_ContentTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invite Members.
        /// </summary>
        public static string InviteOnDefaultSandboxDialog_WindowTitle {
            get {
                return ResourceManager.GetString("InviteOnDefaultSandboxDialog_WindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authentication failed (401 Unauthorized).
        /// </summary>
        public static string LazyFolderTreeNode_FailedToAuth {
            get {
                return ResourceManager.GetString("LazyFolderTreeNode_FailedToAuth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to connect to server (401 Unauthorized).
        /// </summary>
        public static string LazyFolderTreeNode_FailedToConnectToServer {
            get {
                return ResourceManager.GetString("LazyFolderTreeNode_FailedToConnectToServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading ....
        /// </summary>
        public static string LazyFolderTreeNode_Loading {
            get {
                return ResourceManager.GetString("LazyFolderTreeNode_Loading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If the File copy/merge on your WebDAV Drive is taking a long time, it might be due to the syncing process. This can take a while depending on the amount of data. You might experience a brief sync pause while the system updates your file changes. This is necessary to keep your information organized and secure.
        ///
        ///Thank you for your understanding..
        /// </summary>
        public static string LoadingDialog_Subtitle {
            get {
                return ResourceManager.GetString("LoadingDialog_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extended Progression Time.
        /// </summary>
        public static string LoadingDialog_Title {
            get {
                return ResourceManager.GetString("LoadingDialog_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [Mass Release].
        /// </summary>
        public static string LockedFilesDialog_BatchForceUnlock {
            get {
                return ResourceManager.GetString("LockedFilesDialog_BatchForceUnlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Completed.
        /// </summary>
        public static string LockedFilesDialog_Completed {
            get {
                return ResourceManager.GetString("LockedFilesDialog_Completed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to forcibly unlock these files? Doing so might lead to data loss. Do you wish to proceed?.
        /// </summary>
        public static string LockedFilesDialog_ConfirmBatchUnlock {
            get {
                return ResourceManager.GetString("LockedFilesDialog_ConfirmBatchUnlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Locker.
        /// </summary>
        public static string LockedFilesDialog_Locker {
            get {
                return ResourceManager.GetString("LockedFilesDialog_Locker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scanning.
        /// </summary>
        public static string LockedFilesDialog_Scanning {
            get {
                return ResourceManager.GetString("LockedFilesDialog_Scanning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} currently has {1} sync folder{2}.
        /// </summary>
        public static string LockedFilesDialog_Subtitle_SyncPaused {
            get {
                return ResourceManager.GetString("LockedFilesDialog_Subtitle_SyncPaused", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} should access using this WebDAV Drive client before syncing.
        ///
        ///Your WebDAV Drive client syncing might be paused because some files are locked on different Web clients and even the Sync clients. Please exit those clients, and then restart the syncing..
        /// </summary>
        public static string LockedFilesDialog_Subtitle_SyncTip {
            get {
                return ResourceManager.GetString("LockedFilesDialog_Subtitle_SyncTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Associated Files.
        /// </summary>
        public static string LockedFilesDialog_Title {
            get {
                return ResourceManager.GetString("LockedFilesDialog_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlocking.
        /// </summary>
        public static string LockedFilesDialog_Unlocking {
            get {
                return ResourceManager.GetString("LockedFilesDialog_Unlocking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Done.
        /// </summary>
        public static string LoginByWebAssistance_Button_OK {
            get {
                return ResourceManager.GetString("LoginByWebAssistance_Button_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back to Login.
        /// </summary>
        public static string LoginByWebAssistance_Button_SwitchToSignIn {
            get {
                return ResourceManager.GetString("LoginByWebAssistance_Button_SwitchToSignIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I don&apos;t have an account.Sign up.
        /// </summary>
        public static string LoginByWebAssistance_Button_SwitchToSignUp {
            get {
                return ResourceManager.GetString("LoginByWebAssistance_Button_SwitchToSignUp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WebDAV Drive.
        /// </summary>
        public static string LoginByWebAssistance_Title {
            get {
                return ResourceManager.GetString("LoginByWebAssistance_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WebDAV Drive.
        /// </summary>
        public static string MainWindow_Title {
            get {
                return ResourceManager.GetString("MainWindow_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to copy to clipboard.
        /// </summary>
        public static string MessageBox_CopyToClipboardFailed {
            get {
                return ResourceManager.GetString("MessageBox_CopyToClipboardFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to copy to clipboard. WebDAV Drive does not have clipboard permission. this is due to Internet Explorer/2345 browser being uninstalled or Internet Explorer being corrupted. After the computer is restarted, WebDAV Drive automatically obtains clipboard permission..
        /// </summary>
        public static string MessageBox_CopyToClipboardFailedWithProcessName {
            get {
                return ResourceManager.GetString("MessageBox_CopyToClipboardFailedWithProcessName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WebDAV Drive.
        /// </summary>
        public static string MessageBox_RenleniaTilte {
            get {
                return ResourceManager.GetString("MessageBox_RenleniaTilte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tips.
        /// </summary>
        public static string MessageBox_TipTitle {
            get {
                return ResourceManager.GetString("MessageBox_TipTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide &quot;WebDAV Drive Express&quot; Entry.
        /// </summary>
        public static string MessageBoxCaption_HideCloudBridgeEntrance {
            get {
                return ResourceManager.GetString("MessageBoxCaption_HideCloudBridgeEntrance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show &quot;WebDAV Drive Express&quot; Entry.
        /// </summary>
        public static string MessageBoxCaption_ShowCloudBridgeEntrance {
            get {
                return ResourceManager.GetString("MessageBoxCaption_ShowCloudBridgeEntrance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updating settings requires explorer to restart. Do you want to continue?.
        /// </summary>
        public static string MessageBoxText_RestartExplorerToApplySettings {
            get {
                return ResourceManager.GetString("MessageBoxText_RestartExplorerToApplySettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updating &quot;WebDAV Drive Express&quot;.
        /// </summary>
        public static string MessageBoxTitle_CloudBridgeExpressEntrance {
            get {
                return ResourceManager.GetString("MessageBoxTitle_CloudBridgeExpressEntrance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To facilitate local Cache management, WebDAV Drive now supports custom storage locations. You can customize and manage the local cache location of Cache in WebDAV Drive. You can also migrate the Cache files in native format to the new location after settings.
        /// </summary>
        public static string MigrateCacheDialog_ContentSubTitle {
            get {
                return ResourceManager.GetString("MigrateCacheDialog_ContentSubTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customize Cache Directory.
        /// </summary>
        public static string MigrateCacheDialog_ContentTitle {
            get {
                return ResourceManager.GetString("MigrateCacheDialog_ContentTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Migrating.
        /// </summary>
        public static string MigrateCacheDialog_Migrating {
            get {
                return ResourceManager.GetString("MigrateCacheDialog_Migrating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to migrate Cache folder to specified location: {0}. You can reselect the folder to migrate and let WebDAV Drive access the target folder permission..
        /// </summary>
        public static string MigrateCacheDialog_MigrationFailed {
            get {
                return ResourceManager.GetString("MigrateCacheDialog_MigrationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully migrated Cache folder to specified location: {0}.
        /// </summary>
        public static string MigrateCacheDialog_MigrationSuccess {
            get {
                return ResourceManager.GetString("MigrateCacheDialog_MigrationSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Cache folder: {0}.
        /// </summary>
        public static string MigrateCacheDialog_NewCachePathFormat {
            get {
                return ResourceManager.GetString("MigrateCacheDialog_NewCachePathFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Migrate Status:.
        /// </summary>
        public static string MigrateCacheDialog_StatusLabel {
            get {
                return ResourceManager.GetString("MigrateCacheDialog_StatusLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modify Cache Path.
        /// </summary>
        public static string MigrateCacheDialog_WindowTitle {
            get {
                return ResourceManager.GetString("MigrateCacheDialog_WindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run in Background.
        /// </summary>
        public static string MigrateToSyncRootDialog_Button_RunInBackground {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Button_RunInBackground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Now.
        /// </summary>
        public static string MigrateToSyncRootDialog_Button_StartNow {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Button_StartNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WebDAV Drive has updated your local sync folders to a new format. Sync status icons are now shown on the left of each file.
        ///
        ///Some local files are temporarily unavailable while the upgrade is in progress..
        /// </summary>
        public static string MigrateToSyncRootDialog_ContentSubtitle {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_ContentSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State.
        /// </summary>
        public static string MigrateToSyncRootDialog_DataGridHeader_State {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_DataGridHeader_State", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync Folder Name.
        /// </summary>
        public static string MigrateToSyncRootDialog_DataGridHeader_SyncFolderName {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_DataGridHeader_SyncFolderName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep a local copy of your files in this folder.
        /// </summary>
        public static string MigrateToSyncRootDialog_ImageUri_AlwaysKeepOnThisDevice {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_ImageUri_AlwaysKeepOnThisDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync files only when you open them from this folder.
        /// </summary>
        public static string MigrateToSyncRootDialog_ImageUri_FileOnDemand {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_ImageUri_FileOnDemand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Store files only in the cloud and download them when needed.
        /// </summary>
        public static string MigrateToSyncRootDialog_ImageUri_FreeUpSpace {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_ImageUri_FreeUpSpace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WebDAV Drive has updated your sync icons..
        /// </summary>
        public static string MigrateToSyncRootDialog_ImageUri_SyncIcons {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_ImageUri_SyncIcons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync Status Explained.
        /// </summary>
        public static string MigrateToSyncRootDialog_LinkText_SyncStatusesExplain {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_LinkText_SyncStatusesExplain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scanning....
        /// </summary>
        public static string MigrateToSyncRootDialog_Scanning {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Scanning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Completed.
        /// </summary>
        public static string MigrateToSyncRootDialog_State_Completed {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_State_Completed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pending.
        /// </summary>
        public static string MigrateToSyncRootDialog_State_Pending {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_State_Pending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In Progress.
        /// </summary>
        public static string MigrateToSyncRootDialog_State_UpgradeInProgress {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_State_UpgradeInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files always available on this device.
        /// </summary>
        public static string MigrateToSyncRootDialog_Subtitle_AlwaysKeepOnThisDevice {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Subtitle_AlwaysKeepOnThisDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files Download &amp; Open when needed.
        /// </summary>
        public static string MigrateToSyncRootDialog_Subtitle_DownloadOnDemand {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Subtitle_DownloadOnDemand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files to remove local copy.
        /// </summary>
        public static string MigrateToSyncRootDialog_Subtitle_FreeUpSpace {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Subtitle_FreeUpSpace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to More info at &quot;Sync Status Explained&quot;.
        /// </summary>
        public static string MigrateToSyncRootDialog_Subtitle_SyncStatusesExplain {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Subtitle_SyncStatusesExplain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This may take a minute....
        /// </summary>
        public static string MigrateToSyncRootDialog_SyncFoldersUpgradeDetails {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_SyncFoldersUpgradeDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Always Keep on This Device.
        /// </summary>
        public static string MigrateToSyncRootDialog_Title_AlwaysKeepOnThisDevice {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Title_AlwaysKeepOnThisDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download &amp; Open when Needed.
        /// </summary>
        public static string MigrateToSyncRootDialog_Title_DownloadOnDemand {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Title_DownloadOnDemand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Local Copy.
        /// </summary>
        public static string MigrateToSyncRootDialog_Title_FreeUpSpace {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Title_FreeUpSpace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync Status Explained.
        /// </summary>
        public static string MigrateToSyncRootDialog_Title_SyncStatusesExplain {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Title_SyncStatusesExplain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open in Explorer.
        /// </summary>
        public static string MigrateToSyncRootDialog_Tooltip_OpenInExplorer {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Tooltip_OpenInExplorer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Complete.
        /// </summary>
        public static string MigrateToSyncRootDialog_UpgradeCompleted {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_UpgradeCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed. Please contact the customer service..
        /// </summary>
        public static string MigrateToSyncRootDialog_UpgradeFailed {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_UpgradeFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrading....
        /// </summary>
        public static string MigrateToSyncRootDialog_Upgrading {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_Upgrading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WebDAV Drive.
        /// </summary>
        public static string MigrateToSyncRootDialog_WindowTitle {
            get {
                return ResourceManager.GetString("MigrateToSyncRootDialog_WindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to My Account.
        /// </summary>
        public static string NavigationBar_Account {
            get {
                return ResourceManager.GetString("NavigationBar_Account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apps.
        /// </summary>
        public static string NavigationBar_AppRecommend {
            get {
                return ResourceManager.GetString("NavigationBar_AppRecommend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Favorites.
        /// </summary>
        public static string NavigationBar_Favorite {
            get {
                return ResourceManager.GetString("NavigationBar_Favorite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recents.
        /// </summary>
        public static string NavigationBar_Recent {
            get {
                return ResourceManager.GetString("NavigationBar_Recent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search.
        /// </summary>
        public static string NavigationBar_Search {
            get {
                return ResourceManager.GetString("NavigationBar_Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings.
        /// </summary>
        public static string NavigationBar_Settings {
            get {
                return ResourceManager.GetString("NavigationBar_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync.
        /// </summary>
        public static string NavigationBar_SyncFolder {
            get {
                return ResourceManager.GetString("NavigationBar_SyncFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Web.
        /// </summary>
        public static string NavigationBar_Website {
            get {
                return ResourceManager.GetString("NavigationBar_Website", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Account.
        /// </summary>
        public static string Network_Account {
            get {
                return ResourceManager.GetString("Network_Account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Node Address.
        /// </summary>
        public static string Network_Address {
            get {
                return ResourceManager.GetString("Network_Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current Node:.
        /// </summary>
        public static string Network_CurrentNode {
            get {
                return ResourceManager.GetString("Network_CurrentNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WebDAV Drive.
        /// </summary>
        public static string Network_DefaultNode {
            get {
                return ResourceManager.GetString("Network_DefaultNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LAN Sync.
        /// </summary>
        public static string Network_EnableLanSync {
            get {
                return ResourceManager.GetString("Network_EnableLanSync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Proxy.
        /// </summary>
        public static string Network_EnableProxy {
            get {
                return ResourceManager.GetString("Network_EnableProxy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Network Settings.
        /// </summary>
        public static string Network_NetworkSettings {
            get {
                return ResourceManager.GetString("Network_NetworkSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Node.
        /// </summary>
        public static string Network_Node {
            get {
                return ResourceManager.GetString("Network_Node", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string NetWork_Password {
            get {
                return ResourceManager.GetString("NetWork_Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ping.
        /// </summary>
        public static string Network_PingAgain {
            get {
                return ResourceManager.GetString("Network_PingAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ping:.
        /// </summary>
        public static string Network_Pinging {
            get {
                return ResourceManager.GetString("Network_Pinging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port.
        /// </summary>
        public static string Network_Port {
            get {
                return ResourceManager.GetString("Network_Port", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authentication.
        /// </summary>
        public static string Network_ProxyAuthentication {
            get {
                return ResourceManager.GetString("Network_ProxyAuthentication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        public static string Network_Save {
            get {
                return ResourceManager.GetString("Network_Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switch.
        /// </summary>
        public static string Network_Switch {
            get {
                return ResourceManager.GetString("Network_Switch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switch Nodes.
        /// </summary>
        public static string Network_SwitchNodes {
            get {
                return ResourceManager.GetString("Network_SwitchNodes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to switch node, please restart the client..
        /// </summary>
        public static string Network_SwitchNodes_MSG {
            get {
                return ResourceManager.GetString("Network_SwitchNodes_MSG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nodes have been switched. Your connection will be closed, and you need to reconnect..
        /// </summary>
        public static string Network_SwitchNodes_Success {
            get {
                return ResourceManager.GetString("Network_SwitchNodes_Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switch to Node.
        /// </summary>
        public static string Network_SwitchToNode {
            get {
                return ResourceManager.GetString("Network_SwitchToNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Advanced Settings.
        /// </summary>
        public static string NewUserWizard_AdvancedSettings {
            get {
                return ResourceManager.GetString("NewUserWizard_AdvancedSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WebDAV Backup lets you automatically back up data from external drives or specific folders on your computer to WebDAV Drive..
        /// </summary>
        public static string NewUserWizard_Card_Backup_Description {
            get {
                return ResourceManager.GetString("NewUserWizard_Card_Backup_Description", resourceCulture);
            }
        }
    }
}
