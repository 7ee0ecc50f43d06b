using System.Globalization;
using System.Resources;

namespace ShellIntegration
{
    /// <summary>
    /// The texts of the menu, flyout and copy-hook dialog (ShellResources.resx; the texts were not in
    /// the tree, each value is its key).
    /// </summary>
    internal static class ShellResources
    {
        private static readonly ResourceManager Manager = new ResourceManager("Renlenia.COMLocalServer.ShellResources", typeof(ShellResources).Assembly);

        internal static CultureInfo Culture { get; set; }

        private static string Get(string name) => Manager.GetString(name, Culture);

        internal static string AlwaysKeepOnThisDevice => Get(nameof(AlwaysKeepOnThisDevice));
        internal static string AlwaysOn_GUID => Get(nameof(AlwaysOn_GUID));
        internal static string BookmarkItemTitle => Get(nameof(BookmarkItemTitle));
        internal static string BookmarkItemTitle_GUID => Get(nameof(BookmarkItemTitle_GUID));
        internal static string ConfigFolderAcl => Get(nameof(ConfigFolderAcl));
        internal static string CopyHookMsgBox_OpNotAllowed_Caption => Get(nameof(CopyHookMsgBox_OpNotAllowed_Caption));
        internal static string CopyHookMsgBox_OpNotAllowed_Text => Get(nameof(CopyHookMsgBox_OpNotAllowed_Text));
        internal static string CreateBookmark => Get(nameof(CreateBookmark));
        internal static string CreateBookmarkMenu_GUID => Get(nameof(CreateBookmarkMenu_GUID));
        internal static string Discuss => Get(nameof(Discuss));
        internal static string FileInUse => Get(nameof(FileInUse));
        internal static string FileOpenMenu_GUID => Get(nameof(FileOpenMenu_GUID));
        internal static string FileVersionMenu_GUID => Get(nameof(FileVersionMenu_GUID));
        internal static string FolderConfigMenuForRootShare_GUID => Get(nameof(FolderConfigMenuForRootShare_GUID));
        internal static string FolderConfigMenu_GUID => Get(nameof(FolderConfigMenu_GUID));
        internal static string FolderRecentUpdates => Get(nameof(FolderRecentUpdates));
        internal static string FolderVersionMenu_GUID => Get(nameof(FolderVersionMenu_GUID));
        internal static string FreeUpSpace => Get(nameof(FreeUpSpace));
        internal static string GetShareLink => Get(nameof(GetShareLink));
        internal static string HandleConflctMenu_GUID => Get(nameof(HandleConflctMenu_GUID));
        internal static string HandleConflicts => Get(nameof(HandleConflicts));
        internal static string IconRenleNia => Get(nameof(IconRenleNia));
        internal static string InviteFriendsToSync => Get(nameof(InviteFriendsToSync));
        internal static string ItemIgnored => Get(nameof(ItemIgnored));
        internal static string LockedByTemplate => Get(nameof(LockedByTemplate));
        internal static string OnlyOnline_GUID => Get(nameof(OnlyOnline_GUID));
        internal static string PathErroMenu_GUID => Get(nameof(PathErroMenu_GUID));
        internal static string PathError => Get(nameof(PathError));
        internal static string Readonly => Get(nameof(Readonly));
        internal static string ReadonlyMenu_GUID => Get(nameof(ReadonlyMenu_GUID));
        internal static string Renlenia => Get(nameof(Renlenia));
        internal static string ReuploadMenu_GUID => Get(nameof(ReuploadMenu_GUID));
        internal static string RootShareInviteMenu_GUID => Get(nameof(RootShareInviteMenu_GUID));
        internal static string SandboxBasicInfo => Get(nameof(SandboxBasicInfo));
        internal static string SharingFilesMenu_GUID => Get(nameof(SharingFilesMenu_GUID));
        internal static string SharingInviteMenu_GUID => Get(nameof(SharingInviteMenu_GUID));
        internal static string StatusUI_Login => Get(nameof(StatusUI_Login));
        internal static string StatusUI_MoreInfo_Account => Get(nameof(StatusUI_MoreInfo_Account));
        internal static string StatusUI_MoreInfo_Account_Message => Get(nameof(StatusUI_MoreInfo_Account_Message));
        internal static string StatusUI_MoreInfo_NorleRio => Get(nameof(StatusUI_MoreInfo_NorleRio));
        internal static string StatusUI_MoreInfo_NorleRio_Message => Get(nameof(StatusUI_MoreInfo_NorleRio_Message));
        internal static string StatusUI_MoreInfo_Recent => Get(nameof(StatusUI_MoreInfo_Recent));
        internal static string StatusUI_MoreInfo_Recent_Message => Get(nameof(StatusUI_MoreInfo_Recent_Message));
        internal static string StatusUI_MoreInfo_Recommend => Get(nameof(StatusUI_MoreInfo_Recommend));
        internal static string StatusUI_MoreInfo_Recommend_Message => Get(nameof(StatusUI_MoreInfo_Recommend_Message));
        internal static string StatusUI_NotLogin => Get(nameof(StatusUI_NotLogin));
        internal static string StatusUI_NotRunning => Get(nameof(StatusUI_NotRunning));
        internal static string StatusUI_OpenWeb => Get(nameof(StatusUI_OpenWeb));
        internal static string StatusUI_Recent => Get(nameof(StatusUI_Recent));
        internal static string StatusUI_StartClient => Get(nameof(StatusUI_StartClient));
        internal static string StatusUI_SyncFailed => Get(nameof(StatusUI_SyncFailed));
        internal static string StatusUI_SyncPaused => Get(nameof(StatusUI_SyncPaused));
        internal static string StatusUI_Synced => Get(nameof(StatusUI_Synced));
        internal static string StatusUI_Syncing => Get(nameof(StatusUI_Syncing));
        internal static string StatusUI_UpgradeOrRenew => Get(nameof(StatusUI_UpgradeOrRenew));
        internal static string StatusUI_UpgradeOrRenew_Message => Get(nameof(StatusUI_UpgradeOrRenew_Message));
        internal static string StatusUI_Usage => Get(nameof(StatusUI_Usage));
        internal static string StatusUI_ViewRecommend => Get(nameof(StatusUI_ViewRecommend));
        internal static string StatusUI_ViewSetting => Get(nameof(StatusUI_ViewSetting));
        internal static string StatusUI_ViewTeamEdition => Get(nameof(StatusUI_ViewTeamEdition));
        internal static string StatusUI_Workspace => Get(nameof(StatusUI_Workspace));
        internal static string StatusUI_Workspace_Message => Get(nameof(StatusUI_Workspace_Message));
        internal static string SyncDisableMenu_GUID => Get(nameof(SyncDisableMenu_GUID));
        internal static string SyncExceptionMenu_GUID => Get(nameof(SyncExceptionMenu_GUID));
        internal static string SyncThisFolder => Get(nameof(SyncThisFolder));
        internal static string SyncThisFolderMenu_GUID => Get(nameof(SyncThisFolderMenu_GUID));
        internal static string UploadImmediately => Get(nameof(UploadImmediately));
        internal static string ViewFileHistory => Get(nameof(ViewFileHistory));
        internal static string ViewSyncError => Get(nameof(ViewSyncError));
    }
}
