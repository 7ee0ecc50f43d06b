/*
 * Supplies the sync client's top-level Explorer context-menu entry and its submenu through the COM
 * IExplorerCommand interface. GetState reads the selection and, for a single item, asks the
 * overlay pipe client for its state code and payload. It then decides whether the entry is shown
 * and stores the paths and state in instance fields. EnumSubCommands reads those fields to build
 * the submenu. Several items get only keep-on-device and free-up-space; a single item can get
 * those plus items picked by a switch on the state code. EnumSubCommands therefore depends on
 * GetState having run on the same instance first, and actions travel as byte command codes on the
 * sub-items rather than through Invoke.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using log4net;
using Renlenia.COMLocalServer.Interop;
using Renlenia.COMLocalServer.NamedPipe;
using Renlenia.StorageProvider;
using SyvoNor.Utils;
using ShellIntegration;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace Renlenia.COMLocalServer.ShellServices.ContextMenu
{
    /// <summary>
    /// COM-visible under this fixed GUID, which GetCanonicalName also returns as the command's
    /// canonical name.
    /// </summary>
    [Guid("8A7E484F-BA87-4E2B-BB9B-DE20857635FE")]
    [ComVisible(true)]
    public class ExplorerCommand : ReferenceCountedObjectBase, IExplorerCommand
    {
        #region exclude file list

        /// <summary>
        /// Compared by IsSyncShortcutFile; files with this extension never get the upload-now item
        /// in states 17 and 21.
        /// </summary>
        private const string NSSYNCSC_EXTENSION = ".nssyncsc";

        #endregion

        /// <summary>
        /// Masked against the value from File.GetAttributes; a non-zero result counts the item as
        /// pinned, which checks the keep-on-device box.
        /// </summary>
        private const int FILE_ATTRIBUTE_PINNED = 0x80000;

        #region command codes sent by the sub-menu items

        /// <summary>
        /// Codes stored on each SubCommandItem; INVITE_COMMAND is used by both folderSettingsItem
        /// and rootShareInviteItem, so those two items send the same code.
        /// </summary>
        private const byte SHARE_LINK_COMMAND            = 33;
        private const byte SYNC_THIS_FOLDER_COMMAND      = 34;
        private const byte INVITE_COMMAND                = 35;
        private const byte SANDBOX_BASIC_INFO_COMMAND    = 36;
        private const byte FILE_HISTORY_COMMAND          = 37;
        private const byte HANDLE_CONFLICTS_COMMAND      = 38;
        private const byte UPLOAD_NOW_COMMAND            = 39;
        private const byte CREATE_BOOKMARK_COMMAND       = 40;
        private const byte FOLDER_RECENT_UPDATES_COMMAND = 41;
        private const byte VIEW_SYNC_ERROR_COMMAND       = 42;
        private const byte ALWAYS_KEEP_ON_DEVICE_COMMAND = 43;
        private const byte FREE_UP_SPACE_COMMAND         = 48;
        private const byte DISCUSS_COMMAND               = 50;

        #endregion

        #region Sub menu items

        /// <summary>
        /// Debug calls are wrapped in IsDebugEnabled checks so their message strings are built only
        /// when debug logging is on.
        /// </summary>
        private static readonly log4net.ILog s_logger = LogManager.GetLogger(typeof(ExplorerCommand));

        /// <summary>
        /// Matched with EndsWith ignoring case in states 18 and 23, so "Report.DOC" gets
        /// handleConflictItem while "Report.docx" does not, as it ends in "docx".
        /// </summary>
        private static readonly string[] _officeFileExtensions = new[]
        {
            ".doc",
            ".xls",
            ".ppt",
        };

        /// <summary>
        /// Static items are shared by every ExplorerCommand instance; the share-link item is added
        /// in states 18, 23, 17, 19, 21 and 22.
        /// </summary>
        private static readonly SubCommandItem d_shareLinkCommandItem =
                new SubCommandItem(new Guid(ShellResources.SharingFilesMenu_GUID),
                                   ShellResources.GetShareLink,
                                   "",
                                   106u,
                                   EXPCMDFLAGS.ECF_DEFAULT,
                                   EXPCMDSTATE.ECS_ENABLED,
                                   SHARE_LINK_COMMAND);

        /// <summary>
        /// Per-instance because EnumSubCommands rewrites its State to checked or unchecked on every
        /// build; it starts as an unchecked checkbox.
        /// </summary>
        private readonly SubCommandItem alwaysOnItem = new SubCommandItem(
                new Guid(ShellResources.AlwaysOn_GUID),
                ShellResources.AlwaysKeepOnThisDevice,
                "",
                171u,
                EXPCMDFLAGS.ECF_DEFAULT,
                EXPCMDSTATE.ECS_CHECKBOX,
                ALWAYS_KEEP_ON_DEVICE_COMMAND);

        /// <summary>
        /// Per-instance as well; EnumSubCommands sets State to disabled or enabled from the
        /// selection's offline state on every build.
        /// </summary>
        private readonly SubCommandItem freeUpSpaceItem = new SubCommandItem(
                new Guid(ShellResources.OnlyOnline_GUID),
                ShellResources.FreeUpSpace,
                "",
                170u,
                EXPCMDFLAGS.ECF_DEFAULT,
                EXPCMDSTATE.ECS_ENABLED,
                FREE_UP_SPACE_COMMAND);

        /// <summary>
        /// Separator with no title, icon or command, its GUID read from the string table; added
        /// only after the keep-on-device and free-up-space pair in the single-item path.
        /// </summary>
        private readonly SubCommandItem separatorItem = new SubCommandItem(
                new Guid(StringTable.GetString(7074)),
                null,
                null,
                null,
                EXPCMDFLAGS.ECF_ISSEPARATOR,
                EXPCMDSTATE.ECS_ENABLED,
                null);

        private static readonly SubCommandItem createBookmarkItem =
                new SubCommandItem(new Guid(ShellResources.CreateBookmarkMenu_GUID),
                                   ShellResources.CreateBookmark,
                                   "",
                                   147u,
                                   EXPCMDFLAGS.ECF_DEFAULT,
                                   EXPCMDSTATE.ECS_ENABLED,
                                   CREATE_BOOKMARK_COMMAND);

        private static readonly SubCommandItem fileRecentUpdateItem =
                new SubCommandItem(new Guid(ShellResources.FileVersionMenu_GUID),
                                   ShellResources.ViewFileHistory,
                                   "",
                                   102u,
                                   EXPCMDFLAGS.ECF_DEFAULT,
                                   EXPCMDSTATE.ECS_ENABLED,
                                   FILE_HISTORY_COMMAND);

        /// <summary>
        /// Added only in states 18 and 23 and only for paths ending in one of the Office extensions
        /// above.
        /// </summary>
        private static readonly SubCommandItem handleConflictItem = new SubCommandItem(
                new Guid(ShellResources.HandleConflctMenu_GUID),
                ShellResources.HandleConflicts,
                "",
                135u,
                EXPCMDFLAGS.ECF_DEFAULT,
                EXPCMDSTATE.ECS_ENABLED,
                HANDLE_CONFLICTS_COMMAND);

        private static readonly SubCommandItem folderRecentUpdateItem =
                new SubCommandItem(new Guid(ShellResources.FolderVersionMenu_GUID),
                                   ShellResources.FolderRecentUpdates,
                                   "",
                                   101u,
                                   EXPCMDFLAGS.ECF_DEFAULT,
                                   EXPCMDSTATE.ECS_ENABLED,
                                   FOLDER_RECENT_UPDATES_COMMAND);

        /// <summary>
        /// Added for folders in states 18, 23, 17, 19 and 21, and for any item in state 254.
        /// </summary>
        private static readonly SubCommandItem folderSettingsItem =
                new SubCommandItem(new Guid(ShellResources.FolderConfigMenu_GUID),
                                   ShellResources.ConfigFolderAcl,
                                   "",
                                   103u,
                                   EXPCMDFLAGS.ECF_DEFAULT,
                                   EXPCMDSTATE.ECS_ENABLED,
                                   INVITE_COMMAND);

        /// <summary>
        /// Added only in state 254, right after folderSettingsItem.
        /// </summary>
        private static readonly SubCommandItem folderSettingsItemForRootShare =
                new SubCommandItem(new Guid(ShellResources.FolderConfigMenuForRootShare_GUID),
                                   ShellResources.SandboxBasicInfo,
                                   "",
                                   105u,
                                   EXPCMDFLAGS.ECF_DEFAULT,
                                   EXPCMDSTATE.ECS_ENABLED,
                                   SANDBOX_BASIC_INFO_COMMAND);

        /// <summary>
        /// Disabled label with no command; in state 21 for files EnumSubCommands replaces its
        /// Title, and being static that title is shared by every instance.
        /// </summary>
        private static readonly SubCommandItem lockbyItem = new SubCommandItem(new Guid(ShellResources.BookmarkItemTitle_GUID),
                                                                               ShellResources.BookmarkItemTitle,
                                                                               "",
                                                                               149u,
                                                                               EXPCMDFLAGS.ECF_DEFAULT,
                                                                               EXPCMDSTATE.ECS_DISABLED,
                                                                               null);

        /// <summary>
        /// Disabled label added only for files in state 19.
        /// </summary>
        private static readonly SubCommandItem inuseItem = new SubCommandItem(new Guid(ShellResources.FileOpenMenu_GUID),
                                                                              ShellResources.FileInUse,
                                                                              "",
                                                                              149u,
                                                                              EXPCMDFLAGS.ECF_DEFAULT,
                                                                              EXPCMDSTATE.ECS_DISABLED,
                                                                              null);

        /// <summary>
        /// Per-instance; added for files in states 18, 23, 17, 19, 21 and 22, and only while
        /// FeatureFlags.IsLegacyShell is false.
        /// </summary>
        private readonly SubCommandItem discussItem = new SubCommandItem(new Guid(ShellResources.SharingInviteMenu_GUID),
                                                                         ShellResources.Discuss,
                                                                         "",
                                                                         173u,
                                                                         EXPCMDFLAGS.ECF_DEFAULT,
                                                                         EXPCMDSTATE.ECS_ENABLED,
                                                                         DISCUSS_COMMAND);

        /// <summary>
        /// Disabled label with no icon or command, added only in state 22.
        /// </summary>
        private static readonly SubCommandItem readonlyItem = new SubCommandItem(new Guid(ShellResources.ReadonlyMenu_GUID),
                                                                                 ShellResources.Readonly,
                                                                                 "",
                                                                                 null,
                                                                                 EXPCMDFLAGS.ECF_DEFAULT,
                                                                                 EXPCMDSTATE.ECS_DISABLED,
                                                                                 null);

        /// <summary>
        /// Offered in states 17 and 21; for a file it is added only when the file is neither a
        /// .nssyncsc shortcut nor a sparse placeholder, and in state 21 folders never get it.
        /// </summary>
        private static readonly SubCommandItem reuploadItem = new SubCommandItem(new Guid(ShellResources.ReuploadMenu_GUID),
                                                                                 ShellResources.UploadImmediately,
                                                                                 "",
                                                                                 101u,
                                                                                 EXPCMDFLAGS.ECF_DEFAULT,
                                                                                 EXPCMDSTATE.ECS_ENABLED,
                                                                                 UPLOAD_NOW_COMMAND);

        /// <summary>
        /// Per-instance; added only in state 16 and only for directories, together with
        /// syncThisFolderItem.
        /// </summary>
        private readonly SubCommandItem rootShareInviteItem =
                new SubCommandItem(new Guid(ShellResources.RootShareInviteMenu_GUID),
                                   ShellResources.InviteFriendsToSync,
                                   "",
                                   103u,
                                   EXPCMDFLAGS.ECF_DEFAULT,
                                   EXPCMDSTATE.ECS_ENABLED,
                                   INVITE_COMMAND);

        /// <summary>
        /// Disabled label added only in state 20, and then as the only state-specific item.
        /// </summary>
        private static readonly SubCommandItem syncDisabledItem = new SubCommandItem(new Guid(ShellResources.SyncDisableMenu_GUID),
                                                                                     ShellResources.ItemIgnored,
                                                                                     "",
                                                                                     null,
                                                                                     EXPCMDFLAGS.ECF_DEFAULT,
                                                                                     EXPCMDSTATE.ECS_DISABLED,
                                                                                     null);

        /// <summary>
        /// Disabled label whose static Title is replaced in state 24 by the payload text, or
        /// emptied when the payload is missing.
        /// </summary>
        private static readonly SubCommandItem syncErrorCommandItem = new SubCommandItem(new Guid(ShellResources.PathErroMenu_GUID),
                                                                                         ShellResources.PathError,
                                                                                         "",
                                                                                         null,
                                                                                         EXPCMDFLAGS.ECF_DEFAULT,
                                                                                         EXPCMDSTATE.ECS_DISABLED,
                                                                                         null);

        /// <summary>
        /// Enabled companion of syncErrorCommandItem, added only in state 24.
        /// </summary>
        private static readonly SubCommandItem viewSyncErrorCommandItem =
                new SubCommandItem(new Guid(ShellResources.SyncExceptionMenu_GUID),
                                   ShellResources.ViewSyncError,
                                   "",
                                   null,
                                   EXPCMDFLAGS.ECF_DEFAULT,
                                   EXPCMDSTATE.ECS_ENABLED,
                                   VIEW_SYNC_ERROR_COMMAND);

        /// <summary>
        /// Added only in state 16 for directories, the code GetState gives a folder outside every
        /// sync folder.
        /// </summary>
        private readonly SubCommandItem syncThisFolderItem =
                new SubCommandItem(new Guid(ShellResources.SyncThisFolderMenu_GUID),
                                   ShellResources.SyncThisFolder,
                                   "",
                                   101u,
                                   EXPCMDFLAGS.ECF_DEFAULT,
                                   EXPCMDSTATE.ECS_ENABLED,
                                   SYNC_THIS_FOLDER_COMMAND);

        #endregion

        /// <summary>
        /// Set by GetState from the shell item array; stays null until GetState runs, which is why
        /// EnumSubCommands checks for null before reading Length.
        /// </summary>
        private string[] selectedItemPaths;

        /// <summary>
        /// State code and payload for the single selected item as returned by the pipe client,
        /// possibly overwritten by GetState with 16 or 254 from where the path sits;
        /// EnumSubCommands switches on it.
        /// </summary>
        private NamedPipe.ItemStateInfo syncStateInfo = ItemStateInfo.Default;
        /// <summary>
        /// Path of the single selected item; empty until GetState sees exactly one item, and while
        /// empty EnumSubCommands returns an empty submenu.
        /// </summary>
        private string                  unitaryItemPath = string.Empty;

        #region ctor

        public ExplorerCommand()
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug("calling ctor");
            }
        }

        #endregion

        #region context menu function call helpers

        /// <summary>
        /// Normalises the path with GetFullPath, then walks the sync folders in listed order and
        /// returns the first hit, checking equality (ignoring case) before descent for each folder.
        /// With folder C:\Sync, "c:\sync" gives Exact, "C:\Sync\a.txt" gives Descendant and "D:\x"
        /// gives Unrelated.
        /// </summary>
        private PathScope PathState(string path)
        {
            var fullPath = Path.GetFullPath(path);
            foreach (var syncFolder in ThemeMonitor.Instance.Paths)
            {
                if (syncFolder.Equals(fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    return PathScope.Exact;
                }

                if (DirectoryUtils.IsDescendant(syncFolder, fullPath, false))
                {
                    return PathScope.Descendant;
                }
            }

            return PathScope.Unrelated;
        }

        #endregion

        #region IExplorerCommand Members

        /// <summary>
        /// Same resource title whatever the selection; the item array is not read.
        /// </summary>
        public int GetTitle(IShellItemArray psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug("GetTitle: Calling");
            }
            ppszName = ShellResources.Renlenia;
            return Functions.S_OK;
        }

        /// <summary>
        /// Icon location is the icon resource string appended to
        /// ExplorerSubCommandBase.RenleniaShellExt; the selection is not read.
        /// </summary>
        public int GetIcon(IShellItemArray psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszIcon)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug("GetIcon: Calling");
            }
            ppszIcon = ExplorerSubCommandBase.RenleniaShellExt + ShellResources.IconRenleNia;
            return Functions.S_OK;
        }

        /// <summary>
        /// An empty string gives the top entry no tooltip.
        /// </summary>
        public int GetToolTip(IShellItemArray psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszInfotip)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug("GetToolTip: Calling");
            }
            ppszInfotip = "";
            return Functions.S_OK;
        }

        public int GetCanonicalName(out Guid pguidCommandName)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug("GetCanonicalName: Calling");
            }
            pguidCommandName = GetType().GUID;
            return Functions.S_OK;
        }

        /// <summary>
        /// Decides visibility and caches selection data for EnumSubCommands. Every path returns
        /// S_OK; an exception, an empty selection, or several items while AppsUseLightTheme is
        /// false all end in the hidden state.
        /// </summary>
        public int GetState(IShellItemArray psiItemArray,
                            [MarshalAs(UnmanagedType.Bool)] bool fOkToBeSlow,
                            out EXPCMDSTATE pCmdState)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug($"GetState: fOkToBeSlow: {fOkToBeSlow}");
            }
            try
            {
                // Stores every selected path; EnumSubCommands later uses the count to choose
                // between the multi-item and single-item submenus.
                selectedItemPaths = ExplorerSubCommandBase.ConvertShellItemArray(psiItemArray).ToArray();
                if (selectedItemPaths.Length == 1)
                {
                    unitaryItemPath = selectedItemPaths[0];
                    if (s_logger.IsDebugEnabled)
                    {
                        s_logger.Debug("GetState: as selected item path is 1, selected path is: " +
                                       unitaryItemPath);
                    }
                    // The returned code drives the submenu switch, and its payload supplies the
                    // lock and error titles.
                    syncStateInfo = IconOverlayPipeClient.Instance.GetItemState(unitaryItemPath);
                    // Code 227 hides the whole entry before any path check is made.
                    if (syncStateInfo.State == 227)
                    {
                        // do not show up
                        pCmdState = EXPCMDSTATE.ECS_HIDDEN;
                        return Functions.S_OK;
                    }

                    var pathState = this.PathState(unitaryItemPath);
                    var isExcluded = CloudFileService.IsItemExcluded(unitaryItemPath);
                    // Example: a plain directory D:\Docs outside every sync folder that is not a
                    // cloud item gets state 16 and is shown, so EnumSubCommands offers only
                    // sync-this-folder and invite; a file there is hidden. An excluded path that
                    // is unrelated skips this block and is shown enabled.
                    if (pathState == PathScope.Unrelated &&
                        !isExcluded)
                    {
                        /// Outside the sync folders only a folder that is not yet a cloud item
                        /// gets the menu, so that it can be synced.
                        syncStateInfo.State = 16;
                        // For a path that cannot be read GetAttributes throws, and the catch below
                        // hides the entry.
                        var isDir = File.GetAttributes(unitaryItemPath)
                                        .HasFlag(FileAttributes.Directory);
                        pCmdState = isDir && !SyvoNor.Utils.CloudFileUtils.IsCloudFileItem(unitaryItemPath)
                                        ? EXPCMDSTATE.ECS_ENABLED
                                        : EXPCMDSTATE.ECS_HIDDEN;
                        return Functions.S_OK;
                    }

                    // A path equal to a sync folder gets state 254, answered by the folder
                    // settings and bookmark items; a descendant keeps the code from the pipe.
                    if (pathState == PathScope.Exact)
                    {
                        syncStateInfo.State = 254;
                    }
                    pCmdState = EXPCMDSTATE.ECS_ENABLED;
                    return Functions.S_OK;
                }
                else if (selectedItemPaths.Length > 1)
                {
                    // Several items get the entry only while AppsUseLightTheme is true and each
                    // item is inside a sync folder and not excluded; one failing item hides it.
                    if (ThemeMonitor.Instance.AppsUseLightTheme)
                    {
                        if (s_logger.IsDebugEnabled)
                        {
                            s_logger.Debug("GetState: as selected more than one item, not supported");
                        }
                        
                        foreach(var item in selectedItemPaths)
                        {
                            var pathState = this.PathState(item);
                            if (pathState == PathScope.Unrelated)
                            {
                                // do not show up
                                pCmdState = EXPCMDSTATE.ECS_HIDDEN;
                                return Functions.S_OK;
                            }
                            if (CloudFileService.IsItemExcluded(item))
                            {
                                pCmdState = EXPCMDSTATE.ECS_HIDDEN;
                                return Functions.S_OK;
                            }
                        }

                        pCmdState = EXPCMDSTATE.ECS_ENABLED;
                        return Functions.S_OK;
                    }
                }
            }
            catch (Exception e)
            {
                s_logger.Warn("GetState: has exception", e);
            }
            // Reached on an exception, on an empty selection, and on a multi-selection while
            // AppsUseLightTheme is false.
            pCmdState = EXPCMDSTATE.ECS_HIDDEN;
            return Functions.S_OK;
        }

        /// <summary>
        /// The top entry only opens its submenu, so this does nothing and reports success; actions
        /// come from the sub-items' command codes.
        /// </summary>
        public int Invoke(IShellItemArray psiItemArray, IBindCtx pbc)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug("Invoke: Calling");
            }

            return Functions.S_OK;
        }

        public int GetFlags(out EXPCMDFLAGS pFlags)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug("GetFlags: Calling");
            }
            // ECF_HASSUBCOMMANDS makes the shell ask EnumSubCommands for the submenu.
            pFlags = EXPCMDFLAGS.ECF_HASSUBCOMMANDS;
            return Functions.S_OK;
        }

        /// <summary>
        /// Builds the submenu from what GetState cached. An exception yields an empty enumerator
        /// with E_FAIL; when no single path is cached it yields an empty enumerator with S_OK.
        /// </summary>
        public int EnumSubCommands(out IEnumExplorerCommand ppEnum)
        {
            if (selectedItemPaths != null &&
                selectedItemPaths.Length > 1)
            {
                /// The triggered context menu is caused by multiple items selected
                if (s_logger.IsDebugEnabled)
                {
                    s_logger.Debug("EnumSubCommands: called to enum multi items");
                }

                // Matches GetState, which hides a multi-selection in this case; here the answer is
                // an empty list and E_FAIL.
                if (!ThemeMonitor.Instance.AppsUseLightTheme)
                {
                    ppEnum = new SubCommandEnumerator(Array.Empty<SubCommandItem>());
                    return Functions.E_FAIL;
                }

                try
                {
                    var multiItemSubcommandList = new List<SubCommandItem>();
                    int pinnedCount = 0, onlineOnlyCount = 0;
                    // Pinned is tested first, so a pinned item is never also counted as
                    // online-only; an item that is neither adds to no count.
                    foreach (var path in selectedItemPaths)
                    {
                        System.IO.FileAttributes attributes = File.GetAttributes(path);
                        if (0 < ((int)attributes & FILE_ATTRIBUTE_PINNED))
                        {
                            ++pinnedCount;
                        }
                        else if (this.IsOfflineStateSet(path, attributes))
                        {
                            ++onlineOnlyCount;
                        }
                    }

                    // Example: 3 items with 2 pinned and 1 placeholder file give an unchecked box
                    // (2 is not 3) and an enabled free-up item (1 is not 3); the box is checked
                    // only when all 3 are pinned.
                    bool alwaysIsOn = pinnedCount == selectedItemPaths.Length;
                    alwaysOnItem.State = alwaysIsOn ?
                        EXPCMDSTATE.ECS_CHECKBOX | EXPCMDSTATE.ECS_CHECKED :
                        EXPCMDSTATE.ECS_CHECKBOX;
                    multiItemSubcommandList.Add(alwaysOnItem);

                    // Free-up is disabled only when every selected item reports an offline state
                    // through IsOfflineStateSet.
                    bool allFreedUp = onlineOnlyCount == selectedItemPaths.Length;
                    freeUpSpaceItem.State = allFreedUp ?
                        EXPCMDSTATE.ECS_DISABLED :
                        EXPCMDSTATE.ECS_ENABLED;
                    multiItemSubcommandList.Add(freeUpSpaceItem);

                    ppEnum = new SubCommandEnumerator(multiItemSubcommandList);
                } 
                catch (Exception e)
                {
                    s_logger.Warn("EnumSubCommands: has exception: " + unitaryItemPath, e);
                    ppEnum = new SubCommandEnumerator(Array.Empty<SubCommandItem>());
                    return Functions.E_FAIL;
                }
                return Functions.S_OK;
            }

            // Also covers EnumSubCommands being called before GetState has seen exactly one item.
            if (string.IsNullOrEmpty(unitaryItemPath))
            {
                /// The unitary item is not found. Maybe triggered from directory background.
                ppEnum = new SubCommandEnumerator(Array.Empty<SubCommandItem>());
                return Functions.S_OK;
            }

            try
            {
                if (s_logger.IsDebugEnabled)
                {
                    s_logger.Debug($"EnumSubCommands called, path: {unitaryItemPath}");
                }
                var sccmi = new List<SubCommandItem>();

                // GetAttributes throws for a path that no longer exists, which sends control to
                // the catch and an empty submenu with E_FAIL.
                var baseAttributes = File.GetAttributes(unitaryItemPath);
                var isDir = baseAttributes.HasFlag(FileAttributes.Directory);

                // The keep-on-device, free-up-space and separator block is added only for an item
                // that is not excluded, whose state is not 16, while AppsUseLightTheme is true;
                // when added it always comes before the state-specific items.
                if (!CloudFileService.IsItemExcluded(unitaryItemPath))
                {
                    if (syncStateInfo.State != 16)
                    {
                        if (ThemeMonitor.Instance.AppsUseLightTheme)
                        {
                            var isPinned = 0 < ((int)baseAttributes & FILE_ATTRIBUTE_PINNED);
                            alwaysOnItem.State = isPinned
                                ? EXPCMDSTATE.ECS_CHECKBOX | EXPCMDSTATE.ECS_CHECKED
                                : EXPCMDSTATE.ECS_CHECKBOX;
                            sccmi.Add(alwaysOnItem);

                            // A folder disables free-up when its availability is VIRTUAL or MIXED
                            // and a file when it is a sparse placeholder, the same rule
                            // IsOfflineStateSet applies to multi-selections.
                            if (isDir)
                            {
                                var state = CloudFileService.GetFileOfflineAvailabilityStatusProp(unitaryItemPath);
                                // When a folder has no availability value, freeUpSpaceItem stays
                                // enabled.
                                freeUpSpaceItem.State = EXPCMDSTATE.ECS_ENABLED;
                                if (state.HasValue)
                                {
                                    if (state == FileOfflineAvailabilityStatus.VIRTUAL ||
                                        state == FileOfflineAvailabilityStatus.MIXED)
                                    {
                                        freeUpSpaceItem.State = EXPCMDSTATE.ECS_DISABLED;
                                    }
                                }
                            }
                            else
                            {
                                var isPlaceholder = CloudFileUtils.IsSparsePlaceholder(unitaryItemPath);
                                freeUpSpaceItem.State = isPlaceholder ? EXPCMDSTATE.ECS_DISABLED : EXPCMDSTATE.ECS_ENABLED;
                            }
                            sccmi.Add(freeUpSpaceItem);
                            sccmi.Add(separatorItem);
                        }
                    }
                }
                

                // Appends state-specific items after the optional block above; a code not listed
                // here adds nothing, leaving only that block or an empty submenu.
                switch (syncStateInfo.State)
                {
                    // Both codes get one item set: share link and bookmark, then settings and
                    // recent updates for folders, or discuss (unless IsLegacyShell) and file
                    // history for files, then conflict handling for the Office extensions.
                    case 18:
                    case 23:
                        // 获取共享链接;
                        sccmi.Add(d_shareLinkCommandItem);
                        sccmi.Add(createBookmarkItem);

                        if (isDir)
                        {
                            // folder recent updates
                            sccmi.Add(folderSettingsItem);
                            sccmi.Add(folderRecentUpdateItem);
                        }
                        else
                        {
                            if (!FeatureFlags.IsLegacyShell)
                            {
                                // discuss
                                sccmi.Add(discussItem);
                            }

                            // file recent updates
                            sccmi.Add(fileRecentUpdateItem);
                        }

                        foreach (var extension in _officeFileExtensions)
                        {
                            if (unitaryItemPath.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                            {
                                // handle conflicts for office documents
                                sccmi.Add(handleConflictItem);
                                // Stops after the first matching extension so handleConflictItem
                                // is added at most once.
                                break;
                            }
                        }

                        break;
                    // GetState assigns this code when the path equals a sync folder.
                    case 254:
                        // root sync folder
                        sccmi.Add(folderSettingsItem);
                        sccmi.Add(folderSettingsItemForRootShare);
                        sccmi.Add(createBookmarkItem);
                        break;
                    // Folders always get upload-now here; files get bookmark and, when neither a
                    // shortcut nor a sparse placeholder, upload-now.
                    case 17:
                        // share link
                        sccmi.Add(d_shareLinkCommandItem);
                        if (isDir)
                        {
                            // folder settings
                            sccmi.Add(folderSettingsItem);
                            sccmi.Add(folderRecentUpdateItem);
                            sccmi.Add(reuploadItem);
                        }
                        else
                        {
                            if (!FeatureFlags.IsLegacyShell)
                            {
                                sccmi.Add(discussItem);
                            }
                            sccmi.Add(fileRecentUpdateItem);
                            sccmi.Add(createBookmarkItem);
                            if (!IsSyncShortcutFile(unitaryItemPath) &&
                                !CloudFileUtils.IsSparsePlaceholder(unitaryItemPath))
                            {
                                sccmi.Add(reuploadItem);
                            }
                        }

                        break;
                    // Files get the disabled in-use label first, then share, discuss and history;
                    // folders get share, settings and recent updates.
                    case 19:
                        if (isDir)
                        {
                            // share link
                            sccmi.Add(d_shareLinkCommandItem);
                            // folder settings
                            sccmi.Add(folderSettingsItem);
                            sccmi.Add(folderRecentUpdateItem);
                        }
                        else
                        {
                            // file in use
                            sccmi.Add(inuseItem);

                            // share link
                            sccmi.Add(d_shareLinkCommandItem);

                            if (!FeatureFlags.IsLegacyShell)
                            {
                                // discuss
                                sccmi.Add(discussItem);
                            }

                            // file recent updates
                            sccmi.Add(fileRecentUpdateItem);
                        }

                        break;
                    // Folders get the same set as state 19; files get the lock label, share,
                    // discuss, history and, as in state 17, upload-now unless shortcut or
                    // placeholder.
                    case 21:
                        if (isDir)
                        {
                            // share link
                            sccmi.Add(d_shareLinkCommandItem);
                            // folder settings
                            sccmi.Add(folderSettingsItem);
                            sccmi.Add(folderRecentUpdateItem);
                        }
                        else
                        {
                            // file lockedby
                            lockbyItem.Title = string.Empty;
                            // The title was reset just above so text from an earlier build does
                            // not remain when this call has no payload.
                            if (!string.IsNullOrEmpty(syncStateInfo.Payload))
                            {
                                lockbyItem.Title = string.Format(ShellResources.LockedByTemplate, syncStateInfo.Payload);
                            }
                            sccmi.Add(lockbyItem);

                            // share link
                            sccmi.Add(d_shareLinkCommandItem);

                            if (!FeatureFlags.IsLegacyShell)
                            {
                                // discuss
                                sccmi.Add(discussItem);
                            }

                            // file recent updates
                            sccmi.Add(fileRecentUpdateItem);

                            if (!IsSyncShortcutFile(unitaryItemPath) &&
                                !CloudFileUtils.IsSparsePlaceholder(unitaryItemPath))
                            {
                                sccmi.Add(reuploadItem);
                            }
                        }

                        break;
                    // Read-only label, share and bookmark for both kinds; files also get discuss
                    // unless IsLegacyShell, and the recent-updates item matches the item kind.
                    case 22:
                        sccmi.Add(readonlyItem);
                        sccmi.Add(d_shareLinkCommandItem);
                        sccmi.Add(createBookmarkItem);
                        if (!isDir && !FeatureFlags.IsLegacyShell)
                        {
                            sccmi.Add(discussItem);
                        }

                        // folder recent updates
                        sccmi.Add(isDir
                                      ? folderRecentUpdateItem
                                      : fileRecentUpdateItem);
                        break;
                    case 20:
                        // this option is not added, sync is disable
                        sccmi.Add(syncDisabledItem);
                        break;
                    // Reset before use because the item is static and keeps the last title it was
                    // given.
                    case 24:
                        syncErrorCommandItem.Title = string.Empty;
                        if (!string.IsNullOrEmpty(syncStateInfo.Payload))
                        {
                            syncErrorCommandItem.Title = syncStateInfo.Payload;
                        }

                        sccmi.Add(syncErrorCommandItem);
                        sccmi.Add(viewSyncErrorCommandItem);
                        break;

                    // Also the code GetState assigns outside the sync folders; only directories
                    // get items here, so a file with this code gets nothing from the switch.
                    case 16:
                        if (isDir)
                        {
                            sccmi.Add(syncThisFolderItem);
                            sccmi.Add(rootShareInviteItem);
                        }
                        break;
                }

                ppEnum = new SubCommandEnumerator(sccmi);
            }
            catch (Exception e)
            {
                s_logger.Warn("EnumSubCommands: has exception: " + unitaryItemPath, e);
                ppEnum = new SubCommandEnumerator(Array.Empty<SubCommandItem>());
                return Functions.E_FAIL;
            }

            return Functions.S_OK;
        }

        /// <summary>
        /// Compares the extension ignoring case: "a.nssyncsc" and "a.NSSYNCSC" give true, while a
        /// name with no extension gives false before any comparison.
        /// </summary>
        private bool IsSyncShortcutFile(string path)
        {
            var ext = Path.GetExtension(path);
            if (string.IsNullOrEmpty(ext))
            {
                return false;
            }
            return ext.Equals(NSSYNCSC_EXTENSION, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Used by the multi-item count. A file is offline when it is a sparse placeholder, a
        /// folder when its availability is VIRTUAL or MIXED; a folder with no value, or an empty
        /// path, counts as not offline.
        /// </summary>
        private bool IsOfflineStateSet(string path, System.IO.FileAttributes attributes)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            var isDir = attributes.HasFlag(FileAttributes.Directory);
            if (!isDir)
            {
                return CloudFileUtils.IsSparsePlaceholder(path);
            }

            var state = CloudFileService.GetFileOfflineAvailabilityStatusProp(path);
            if (state.HasValue)
            {
                return state == FileOfflineAvailabilityStatus.VIRTUAL ||
                       state == FileOfflineAvailabilityStatus.MIXED;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Result of PathState; GetState acts on Unrelated and Exact, and Descendant keeps the
        /// state code from the pipe.
        /// </summary>
        private enum PathScope
        {
            Unrelated  = 0,
            Exact      = 1,
            Descendant = 2,
        }
    }
}
