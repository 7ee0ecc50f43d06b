/*
 * Exposes a shell folder whose children are the user's sync folders ("sandboxes"), and also acts
 * as a copy hook that can veto file moves. Sandbox data comes from the shared NsExtContext, and
 * actions go to the desktop client through NsExtPipeClient. The shell builds NsSandboxItem
 * children through GetChildren, GetChildFromDisplayName or DeserializeChild. GetMenuItems adds
 * menu entries under the VERB_* strings, and OnExecuteMenuItem dispatches on those same strings.
 * COM registration installs the namespace folder and the copy hook under the same class GUID, and
 * CopyCallback routes each file operation through ConfirmFileOperation.
 */
using App.Logging;
using LogicNP.EZNamespaceExtensions;
using Microsoft.Win32;
using Renlenia.NamespaceExt.CopyHook;
using Renlenia.NamespaceExt.NamedPipe;
using Renlenia.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using Renlenia.Common.Helpers;
using SolsaTec.Helpers;
using SolsaTec.Common;
using SyvoNor.Utils;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;
using Mirror = SolsaTec.Helpers.MirrorHelper;
using Shell = SolsaTec.Helpers.ShellHelper;

namespace Renlenia.NamespaceExt
{
  using log4net;

  [Guid("C18463BF-812E-4BA5-ABD3-C5EA6C473AE2")]
  public class NsRoot : NSEFolder, IShellExtension
  {
    /// <summary>
    /// A single logger shared by the static handlers, the registration helpers and the instance
    /// callbacks.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(typeof(NsRoot));

    /// <summary>
    /// OnExecuteMenuItem compares e.MenuItem.Verb with these fields by string value. Every verb the
    /// menu builders add must therefore come from these same fields, or execution reaches the
    /// InvalidOperationException branch.
    /// </summary>
    private static readonly string VERB_CREATE_SYNC_FOLDER = EncodedStrings.Get(10705);
    private static readonly string VERB_OPEN_IN_BROWSER = EncodedStrings.Get(10813);
    private static readonly string VERB_VIEW_BASIC_INFO = EncodedStrings.Get(10885);
    private static readonly string VERB_SYNC_TO_LOCAL = EncodedStrings.Get(10967);
    private static readonly string VERB_EXPLORER = EncodedStrings.Get(7567);
    private static readonly string VERB_COPY = EncodedStrings.Get(8697);
    private static readonly string VERB_SET_PERMISSION = EncodedStrings.Get(7621);
    private static readonly string VERB_ADD_BOOKMARK = EncodedStrings.Get(8577);
    private static readonly string VERB_CANCEL_JOIN = EncodedStrings.Get(11255);
    private static readonly string VERB_CANCEL_SYNC = EncodedStrings.Get(11335);
    private static readonly string VERB_CREATE_DESKTOP_SHORTCUT = EncodedStrings.Get(8051);

    /// <summary>
    /// Runs once, before the type is first used. This hooks assembly probing and
    /// unhandled-exception logging before any shell or registration callback can load dependent
    /// assemblies, and it switches cloud-file support off for this process.
    /// </summary>
    static NsRoot()
    {
      AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
      AppDomain.CurrentDomain.UnhandledException +=
        OnCurrentDomainOnUnhandledException;
      LoggingSetup.ConfigureLogging();
      CloudFileUtils.SetCloudFileEnabled(false);
    }

    /// <summary>
    /// Registers the namespace folder and the copy hook for the same type t, so both entries point
    /// at this class's GUID.
    /// </summary>
    [ComRegisterFunction]
    static void RegisterFunction(Type t)
    {
      NSEFolder.RegisterExtension(typeof(NsRoot));
      RegisterCopyHook(t, EncodedStrings.Get(9793), EncodedStrings.Get(9826));
    }

    /// <summary>
    /// Mirrors RegisterFunction: it removes the folder registration, then the copy hook key with
    /// the same name.
    /// </summary>
    [ComUnregisterFunction]
    static void UnregisterFunction(Type t)
    {
      NSEFolder.UnregisterExtension(typeof(NsRoot));
      UnregisterCopyHook(t, EncodedStrings.Get(9793));
    }

    private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
      if (log.IsDebugEnabled) log.Debug("Resolving... " + args.Name);
      Assembly thisAssembly = Assembly.GetExecutingAssembly();

      string assemblyFolder;
      // With shadow copying, Location names the cached copy, so the folder is taken from the
      // CodeBase URI, where the real install directory and its dependencies are.
      if (AppDomain.CurrentDomain.ShadowCopyFiles)
      {
        if (log.IsDebugEnabled) log.Debug("using AppDomain.CurrentDomain.ShadowCopyFiles");
        var codeBase = new Uri(thisAssembly.CodeBase);
        assemblyFolder = Path.GetDirectoryName(codeBase.LocalPath);
      }
      else
      {
        assemblyFolder = Path.GetDirectoryName(thisAssembly.Location);
      }

      // Returning null here makes this resolve attempt fail instead of probing a relative path.
      if (string.IsNullOrEmpty(assemblyFolder))
      {
        log.Warn("Can not determine executing assembly's path.");
        return null;
      }

      AssemblyName assemblyName = new AssemblyName(args.Name);
      string expectedPath = Path.Combine(assemblyFolder, assemblyName.Name + ".dll");

      if (!File.Exists(expectedPath))
      {
        //check in the subfolder
        expectedPath = Path.Combine(
          Path.Combine(assemblyFolder, "ext"),
          assemblyName.Name + ".dll");
        if (!File.Exists(expectedPath))
        {
          if (log.IsDebugEnabled)
            log.Debug("Loading of the assembly " + expectedPath +
              " cancelled, as it doesn't exist.");
          return null;
        }
      }

      return Assembly.LoadFrom(expectedPath);
    }

    /// <summary>
    /// Logs the exception, then rethrows it through ExceptionDispatchInfo so the original stack
    /// trace is kept. The attributes let this handler also receive corrupted-state exceptions.
    /// </summary>
    [SecurityCritical]
    [HandleProcessCorruptedStateExceptions()]
    private static void OnCurrentDomainOnUnhandledException(
      object sender,
      UnhandledExceptionEventArgs args)
    {
      var exception = ((Exception)args.ExceptionObject);
      log.Warn("根命名空间收到未处理异常", exception);
      ExceptionDispatchInfo.Capture(exception).Throw();
    }

    /// <summary>
    /// Describes the root node to the shell. The drive-style target comes from the registry, and
    /// the icon file is resolved relative to this assembly's folder, so the icon must sit beside
    /// the installed DLL.
    /// </summary>
    public override NSETargetInfo GetNSETargetInfo()
    {
      var target = GetRedirectedTarget();
      return new NSETargetInfo(
        UiStrings.TARGET_INFO_NAME,
        target,
        (NSEItemAttributes)unchecked((int)0xF8000008))
      {
        IconFile = Path.Combine(
          Path.GetDirectoryName(typeof(NsRoot).Assembly.Location),
          EncodedStrings.Get(10350),
          EncodedStrings.Get(10361)),
        IconIndex = 0,
        SortOrderIndex = 66,
        InfoTip = UiStrings.TARGET_INFO_TIP,
        TileInfo = UiStrings.TARGET_TILE_INFO,
        NSEVisibility = NSEVisibility.Both
      };
    }

    /// <summary>
    /// Any positive integer stored in the HKLM value selects the mapped-network-drive target. A
    /// missing key, a missing value (default 0), a non-numeric string or a read error all keep
    /// DRIVE_FIXED. For example, "1" gives the mapped target, while "0" or "abc" gives fixed.
    /// </summary>
    private static NSETarget GetRedirectedTarget()
    {
      try
      {
        using (var root = Registry.LocalMachine.OpenSubKey(
                 EncodedStrings.Get(10386),
                 writable: false))
        {
          var valueStr = root?.GetValue(EncodedStrings.Get(10421), 0)?.ToString();
          if (int.TryParse(valueStr, out var value) && value > 0)
            return NSETarget.DRIVE_MAPPED_NETWORK_DRIVE;
        }
      }
      catch (Exception ex)
      {
        log.Warn("Failed to retrieve redirect ability", ex);
      }

      return NSETarget.DRIVE_FIXED; // use default
    }

    /// <summary>
    /// Returns one NsSandboxItem per known sandbox. It returns null instead of a list when
    /// folder-drop enumeration in the navigation pane runs without the desktop client, when the
    /// user is not logged in, when the sandbox list is null, or on any exception.
    /// </summary>
    public override IEnumerable GetChildren(GetChildrenEventArgs e)
    {
      // A folder-drop enumeration in the navigation pane is skipped while the desktop client is
      // not running, so no pipe calls are made.
      if (Shell.NamespaceExtTarget == NamespaceExtTarget.NavigationPane &&
          e.ChildrenType.HasFlag(ChildrenType.ctFOLDERDROP) &&
          !PipeClientBase.IsDesktopClientRunning())
      {
        return null;
      }

      try
      {
        // CheckAndRefresh runs before SandboxInfoList is read, so the items reflect the context's
        // current data.
        if (NsExtPipeClient.Instance.CheckIfUserLoggedIn())
        {
          NsExtContext.Instance.CheckAndRefresh();
          var items = new List<NsSandboxItem>();

          //Get each sandbox and create new NsSandboxItem for it.
          var sandboxInfoList = NsExtContext.Instance.SandboxInfoList;
          if (sandboxInfoList == null)
            return null;
          foreach (var sandboxInfo in sandboxInfoList)
          {
            var localPath = sandboxInfo.Sandbox?.LocalAbsPath ?? string.Empty;
            var isSyncedToDisk = sandboxInfo.SyncState == SandboxSyncState.SyncedToDisk;
            // A locally synced sandbox is named after the last segment of its local path, and an
            // unsynced one keeps its server name. For example, "D:\Sync\Team" becomes "Team".
            // tryCreateFromDisplayName applies the same rule, so both must change together.
            var name = string.IsNullOrEmpty(localPath)
              ? sandboxInfo.Name
              : Path.GetFileName(localPath);

            var item = new NsSandboxItem(
              sandboxInfo.SandboxId,
              name,
              sandboxInfo.IsDefaultSyncFolder,
              sandboxInfo.IsPrivate,
              sandboxInfo.IsOwner,
              isSyncedToDisk,
              localPath);
            items.Add(item);
          }

          return items;
        }
      }
      catch (SupportException)
      {
        // A SupportException shows the login-required message, and the method then falls through
        // to return null.
        var result = MessageBox.Show(
          UiStrings.NEED_LOGIN_TO_DEAKTOP_CLIENT,
          UiStrings.MESSAGE_BOX_ERROR,
          MessageBoxButtons.OK,
          MessageBoxIcon.Error);
      }
      catch (Exception ex)
      {
        log.Warn(ex);
      }

      return null;
    }

    public override ShellColumn[] GetColumns()
    {
      return NsSandboxItem.Columns;
    }

    /// <summary>
    /// Puts the selected items' full paths under a custom clipboard format. FileDrop is added only
    /// when the first path is outside the mirror. When the first path is inside the mirror, the
    /// desktop client is asked to show a drag-drop prompt instead. A child that is not an
    /// NsSandboxItem leaves a null slot in the array.
    /// </summary>
    public override void GetDataObject(GetDataObjectEventArgs e)
    {
      if (e.Children.Length == 0)
        return;

      string[] paths = new string[e.Children.Length];
      for (int i = 0; i < e.Children.Length; i++)
      {
        if (e.Children[i] is NsSandboxItem item)
          paths[i] = item.FullPath;
      }

      e.DataObject.SetData("renlenia/remote-synced-folder", paths);

      // Only the first selected path decides between offering FileDrop and showing the prompt,
      // even when several folders are dragged.
      var notInMirror = !Mirror.IsPathInMirror(paths[0]);

      if (paths.Length > 0 && notInMirror)
      {
        e.DataObject.SetData(DataFormats.FileDrop, paths);
      }
      else if (!notInMirror)
      {
        NsExtPipeClient.Instance.ShowDragDropPrompt();
      }

      e.DataObject.SetHasFileData();
      // Whichever branch ran, the object is marked as carrying file data and offers Copy as the
      // drop effect.
      e.DataObject.PreferredDropEffect = DragDropEffects.Copy;
    }

    public override NSEItem GetChildFromDisplayName(GetChildFromDisplayNameEventArgs e)
    {
      if (string.IsNullOrEmpty(e.DisplayName))
        return null;

      // Only browsing lookups are supported, so a request that assumes the child exists throws
      // instead of inventing an item.
      if (e.AssumeChildExists)
      {
        throw new InvalidOperationException(
          "Only ctBROWSING is supported for children of root node.");
      }

      return tryCreateFromDisplayName(e.DisplayName);
    }

    /// <summary>
    /// Scans the refreshed list case-insensitively, using the same naming rule as GetChildren. The
    /// first match wins, so two sandboxes with the same derived name always resolve to the earlier
    /// one. It returns null when nothing matches or when the lookup throws.
    /// </summary>
    private NsSandboxItem tryCreateFromDisplayName(string displayName)
    {
      try
      {
        NsExtContext.Instance.CheckAndRefresh();
        var sandboxInfoList = NsExtContext.Instance.SandboxInfoList;
        if (sandboxInfoList == null)
          return null;
        foreach (var sandboxInfo in sandboxInfoList)
        {
          var localPath = sandboxInfo.Sandbox?.LocalAbsPath ?? string.Empty;
          var name = string.IsNullOrEmpty(localPath)
            ? sandboxInfo.Name
            : Path.GetFileName(localPath);
          if (name.Equals(displayName, StringComparison.InvariantCultureIgnoreCase))
          {
            var isSyncedToDisk = sandboxInfo.SyncState == SandboxSyncState.SyncedToDisk;
            return new NsSandboxItem(
              sandboxInfo.SandboxId,
              name,
              sandboxInfo.IsDefaultSyncFolder,
              sandboxInfo.IsPrivate,
              sandboxInfo.IsOwner,
              isSyncedToDisk,
              localPath);
          }
        }
      }
      catch (Exception ex)
      {
        log.Warn(ex);
      }

      return null;
    }

    /// <summary>
    /// Rebuilds a child from persisted bytes in a fixed order: a leading tag byte that must equal
    /// 3, an Int64 id, a name string, four booleans (isDefault, isPrivate, isOwner, syncedToLocal)
    /// and a full-path string. Any writer of this data must use the same order, and a different tag
    /// yields null.
    /// </summary>
    public override NSEItem DeserializeChild(BinaryReader reader)
    {
      if (reader.ReadByte() != 3)
      {
        return null;
      }

      var id = reader.ReadInt64();
      var name = reader.ReadString();
      var isDefault = reader.ReadBoolean();
      var isPrivate = reader.ReadBoolean();
      var isOwner = reader.ReadBoolean();
      var syncedToLocal = reader.ReadBoolean();
      var fullPath = reader.ReadString();
      return new NsSandboxItem(
        id,
        name,
        isDefault,
        isPrivate,
        isOwner,
        syncedToLocal,
        fullPath);
    }

    /// <summary>
    /// 重写该方法，实现双击指定项执行特定操作。
    /// </summary>
    /// <returns>返回 true 表示执行了指定操作，返回
    /// false 表示未执行指定操作。</returns>
    public override bool OnExplore(ExecuteMenuitemsEventArgs e)
    {
      // Only a single NsSandboxItem selection is handled. Returning false reports that no action
      // was taken.
      if (e.Children.Length != 1)
      {
        return false;
      }

      var sandboxItem = e.Children[0] as NsSandboxItem;
      if (sandboxItem == null)
      {
        return false;
      }

      try
      {
        NsExtContext.Instance.CheckAndRefresh();
        var sandboxInfo = NsExtContext.Instance.GetSandboxInfoFromId(
          sandboxItem.SandboxId);

        if (sandboxInfo == null)
        {
          log.Warn(
            $"Sandbox with specific id {sandboxItem} does not existed on the client.");
          return false;
        }

        // An unsynced sandbox opens its access URL through the desktop client, and a synced one
        // opens its local folder in Explorer. Any other state defers to the base behaviour.
        switch (sandboxInfo.SyncState)
        {
          case SandboxSyncState.NotSynced:
            NsExtPipeClient.Instance.OpenSandboxAccessUrl(
              sandboxInfo.SandboxId,
              sandboxInfo.SandboxMagic);
            return true;
          case SandboxSyncState.SyncedToDisk:
            Shell.OpenFileInExplorer(sandboxInfo.Sandbox.LocalAbsPath, true);
            return true;
          default:
            return base.OnExplore(e);
        }
      }
      catch (Exception ex)
      {
        log.Warn(ex);
        return false;
      }
    }

    /// <summary>
    /// Always reports that nothing was deleted, for any selection.
    /// </summary>
    public override bool OnDelete(ExecuteMenuitemsEventArgs e)
    {
      return false;
    }

    /// <summary>
    /// For a single synced item, this returns the native context menu of the real local folder,
    /// built from its parent directory and folder name. For example, "D:\Sync\Team" gives parent
    /// "D:\Sync" and item "Team". The cast assumes the child is an NsSandboxItem.
    /// </summary>
    protected override IntPtr GetContextMenuObjectPointer(NSEItem[] children)
    {
      if (children != null && children.Length == 1)
      {
        var sandboxItem = (NsSandboxItem)children.First();
        if (sandboxItem.IsSyncedToDisk)
        {
          var path = Path.GetDirectoryName(sandboxItem.FullPath);
          var name = Path.GetFileName(sandboxItem.FullPath);
          return ShellContextMenu.GetNativeContextMenu(path, new[] { name });
        }
      }

      return base.GetContextMenuObjectPointer(children);
    }

    /// <summary>
    /// 实现用户右击根目录时弹出的菜单项.
    /// </summary>
    /// <param name="e">传入参数</param>
    public override void GetMenuItems(GetMenuitemsEventArgs e)
    {
      // No selected children means the menu is for the root itself.
      if (e.Children.Length == 0)
      {
        buildRootMenuItems(e);
        return;
      }

      buildSyncFolderMenuItems(e);
    }

    /// <summary>
    /// The root menu offers only the create-sync-folder entry, with a folder icon.
    /// </summary>
    private void buildRootMenuItems(GetMenuitemsEventArgs e)
    {
      e.Menu.AddItem(
          UiStrings.MENU_ITEM_CREATE_NEW_SYNC_FOLDER,
          VERB_CREATE_SYNC_FOLDER,
          EncodedStrings.Get(10736))
        .SetBitmap(UiStrings.NewFolderIcon);
    }

    private void buildSyncFolderMenuItems(GetMenuitemsEventArgs e)
    {
      if (e.Children.Length != 1)
        return;
      if (!(e.Children[0] is NsSandboxItem sandboxItem))
        return;

      // An empty FullPath marks a sandbox that is not on disk. Its menu is limited to opening it
      // in the browser, basic info for non-default folders, and syncing it to local.
      if (string.IsNullOrEmpty(sandboxItem.FullPath))
      {
        e.Menu.AddItem(
          UiStrings.MENU_ITEM_OPEN_IN_WEB_BROWSER,
          VERB_OPEN_IN_BROWSER,
          EncodedStrings.Get(10846));
        if (!sandboxItem.IsDefault)
        {
          e.Menu.AddItem(
              UiStrings.MENU_ITEM_VIEW_BASIC_INFO,
              VERB_VIEW_BASIC_INFO,
              EncodedStrings.Get(10912));
        }

        e.Menu.AddItem(
          UiStrings.MENU_ITEM_SYNC_TO_LOCAL,
          VERB_SYNC_TO_LOCAL,
          EncodedStrings.Get(10990));

        return;
      }

      e.Menu.AddItem(
          UiStrings.MENU_ITEM_EXPLORER,
          VERB_EXPLORER,
          EncodedStrings.Get(7582))
        .DefaultItem = true;
      var openInWebBrowserMenu = e.Menu.AddItem(
        UiStrings.MENU_ITEM_OPEN_IN_WEB_BROWSER,
        VERB_OPEN_IN_BROWSER,
        EncodedStrings.Get(10846));

      e.Menu.AddItem(UiStrings.MENU_ITEM_COPY, VERB_COPY, EncodedStrings.Get(11049))
        .DefaultItem = true;

      if (!sandboxItem.IsDefault)
      {
        e.Menu.AddItem(
            UiStrings.MENU_ITEM_VIEW_BASIC_INFO,
            VERB_VIEW_BASIC_INFO,
            EncodedStrings.Get(10912));
      }

      // Default folders get no permission entry. The owner of a private folder gets the invite
      // entry. Otherwise, an owner, or a user whose ACL carries the manage capability, gets the
      // set-permission entry. Both entries share VERB_SET_PERMISSION, so they run the same action.
      if (!sandboxItem.IsDefault)
      {
        ShellMenuItem setPermissionMenu = null;
        if (sandboxItem.IsOwner && sandboxItem.IsPrivate)
        {
          setPermissionMenu = e.Menu.AddItem(
            UiStrings.INVITE_FRIEND_TO_SYNC,
            VERB_SET_PERMISSION,
            EncodedStrings.Get(11082));
        }
        else if (sandboxItem.IsOwner || SandboxPathHasManageCaps(sandboxItem.FullPath))
        {
          setPermissionMenu = e.Menu.AddItem(
            UiStrings.MENU_ITEM_SET_PERMISSION,
            VERB_SET_PERMISSION,
            EncodedStrings.Get(11151));
        }

        setPermissionMenu?.SetBitmap(UiStrings.InviteFriendsIcon);
      }

      e.Menu.AddItem(
          UiStrings.MENU_ITEM_ADD_BOOKMARK,
          VERB_ADD_BOOKMARK,
          EncodedStrings.Get(11192))
        .SetBitmap(UiStrings.BookMarkIcon);

      // Leaving (cancel join) is offered only for shared folders the user does not own.
      if (!sandboxItem.IsPrivate)
      {
        if (!sandboxItem.IsOwner)
        {
          e.Menu.AddItem(
            UiStrings.MENU_ITEM_CANCEL_JOIN,
            VERB_CANCEL_JOIN,
            EncodedStrings.Get(11276));
        }
      }

      // IsSyncedToDisk chooses between the stop-sync entry and the sync-to-local entry, so exactly
      // one of them appears.
      if (sandboxItem.IsSyncedToDisk)
      {
        e.Menu.AddItem(
          UiStrings.MENU_ITEM_STOP_SYNC,
          VERB_CANCEL_SYNC,
          EncodedStrings.Get(11356));
      }
      else
      {
        e.Menu.AddItem(
          UiStrings.MENU_ITEM_SYNC_TO_LOCAL,
          VERB_SYNC_TO_LOCAL,
          EncodedStrings.Get(11397));
      }

      e.Menu.AddItem(
          UiStrings.MENU_ITEM_CREATE_DESKTOP_SHORTCUT,
          VERB_CREATE_DESKTOP_SHORTCUT,
          EncodedStrings.Get(8086));
    }

    /// <summary>
    /// With one selected item, the target path is its FullPath, or its mirror location derived from
    /// the name when FullPath is empty. With zero or several items, only the create-sync-folder
    /// verb does anything. RefreshView runs afterwards unless the browser branch returns early or a
    /// branch throws.
    /// </summary>
    public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
    {
      if (e.Children.Length == 1)
      {
        // The cast assumes the single child is an NsSandboxItem.
        var sandboxItem = (NsSandboxItem)e.Children[0];
        var path = string.IsNullOrEmpty(sandboxItem.FullPath) ?
          Mirror.GetSandboxMirrorLocation(sandboxItem.Name) :
          sandboxItem.FullPath;
        var sandboxId = sandboxItem.SandboxId;
        var verb = e.MenuItem.Verb;
        if (verb == VERB_SET_PERMISSION)
        {
          NsExtPipeClient.Instance.SetPermission(path);
        }
        else if (verb == VERB_OPEN_IN_BROWSER)
        {
          SandboxInfo sandboxInfo = NsExtContext.Instance
            .GetSandboxInfoFromId(sandboxId);
          // A sandbox missing from the context ends the call without opening anything and without
          // refreshing the view.
          if (sandboxInfo == null)
          {
            return;
          }

          NsExtPipeClient.Instance.OpenSandboxAccessUrl(
            sandboxInfo.SandboxId,
            sandboxInfo.SandboxMagic);
        }
        else if (verb == VERB_ADD_BOOKMARK)
        {
          NsExtPipeClient.Instance.AddBookmark(path);
        }
        else if (verb == VERB_SYNC_TO_LOCAL)
        {
          NsExtPipeClient.Instance.SyncToLocal(sandboxId);
        }
        else if (verb == VERB_CANCEL_JOIN)
        {
          NsExtPipeClient.Instance.CancelJoin(sandboxId);
        }
        else if (verb == VERB_CANCEL_SYNC)
        {
          NsExtPipeClient.Instance.CancelSync(sandboxId);
        }
        else if (verb == VERB_VIEW_BASIC_INFO)
        {
          NsExtPipeClient.Instance.ViewSyncFolderBasicInfo(path);
        }
        else if (verb == VERB_CREATE_DESKTOP_SHORTCUT)
        {
          // A path inside the mirror uses the item's own absolute PIDL, and any other path gets a
          // PIDL resolved from the filesystem. The finally block frees it whether or not link
          // creation succeeds.
          IntPtr pidl = MirrorHelper.IsPathInMirror(path) ? sandboxItem.PidlAbsolute : ShellHelper.GetPIDLFromPath(path);

          try
          {
            var desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var sandboxName = sandboxItem.Name;
            // A sandbox named "Team" produces "<Desktop>\Team.lnk". An existing link with that
            // name is created or updated rather than duplicated.
            var lnkFile = Path.Combine(desktopDir, $"{sandboxName}.lnk");
            ShellLinkHelper.CreateOrUpdateShellLink(path, pidl, lnkFile);
          }
          finally
          {
            Marshal.FreeCoTaskMem(pidl);
          }
        }
        else
        {
          // Any unrecognised verb on a single selection throws, so each verb added to the menus
          // needs a branch here.
          throw new InvalidOperationException(
            $"Shell extension menuitem verb `{e.MenuItem.Verb}` is" +
            " not yet supported");
        }
      }
      else if (e.MenuItem.Verb == VERB_CREATE_SYNC_FOLDER)
      {
        NsExtPipeClient.Instance.OpenRenleniaWebFromBrowser();
      }
      RefreshView();
    }

    /// <summary>
    /// 如果您想在框架调用 GetChildren 虚函数时对该调用进行异步
    /// 枚举，请重写该方法并返回 true，否则返回 false。
    /// </summary>
    /// <returns>如果想在框架调用 GetChildren 虚函数时对该调用进行异步
    /// 枚举则返回 true，否则返回 false。</returns>
    public override bool ShouldDoBackgroundEnumeration()
    {
      return true;
    }

    /// <summary>
    /// Asks the desktop client for the path's ACL, casts it to SandboxACL.Caps and checks for the
    /// manage capability. An empty path or any failure yields false, and failures are logged at
    /// Info level.
    /// </summary>
    private static bool SandboxPathHasManageCaps(string selectedFullPath)
    {
      if (string.IsNullOrEmpty(selectedFullPath))
      {
        return false;
      }

      try
      {
        return SandboxACL.HasManageCap((SandboxACL.Caps)NsExtPipeClient.Instance.GetPathAcl(selectedFullPath));
      }
      catch (Exception ex)
      {
        log.Info("Failed to get path acl, the path is : " + selectedFullPath, ex);
      }

      return false;
    }

    /// <summary>
    /// Wraps the native parent handle in a NativeWindow so message boxes can be owned by it.
    /// ReleaseHandle in finally detaches the wrapper without destroying the shell's window. The
    /// DialogResult is returned as its numeric value.
    /// </summary>
    public uint CopyCallback(
      IntPtr parentWindow,
      FileOperation fileOperation,
      uint flags,
      [In, MarshalAs(UnmanagedType.LPWStr)] string source,
      uint sourceAttributes,
      [In, MarshalAs(UnmanagedType.LPWStr)] string destination,
      uint destinationAttributes)
    {
      var owner = new NativeWindow();
      owner.AssignHandle(parentWindow);
      try
      {
        if (log.IsDebugEnabled)
          log.Debug(string.Format(EncodedStrings.Get(11577), fileOperation, source, destination));

        var result = ConfirmFileOperation(
          owner,
          fileOperation,
          flags,
          source,
          sourceAttributes,
          destination,
          destinationAttributes);

        if (log.IsDebugEnabled)
          log.Debug(string.Format(EncodedStrings.Get(11735), result));

        return (uint)result;
      }
      finally
      {
        owner.ReleaseHandle();
      }
    }

    /// <summary>
    /// Allows every operation except one: a Move from inside a shared sandbox root to a path
    /// outside all such roots while the desktop client is running. That move gets a warning box and
    /// returns Cancel. An empty destination, or a client that is not running, always returns Yes.
    /// </summary>
    private DialogResult ConfirmFileOperation(
      IWin32Window owner,
      FileOperation fileOperation,
      uint flags,
      string source,
      uint sourceAttributes,
      string destination,
      uint destinationAttributes)
    {
      if (string.IsNullOrEmpty(destination))
        return DialogResult.Yes;

      if (fileOperation == FileOperation.Move)
      {
        if (!PipeClientBase.IsDesktopClientRunning())
          return DialogResult.Yes;

        if (NsExtContext.Instance.IsPathInSharedSandboxRoots(source) &&
            !NsExtContext.Instance.IsPathInSharedSandboxRoots(destination))
        {
          WinAPIUtils.ShowWindow(owner.Handle, 0);
          MessageBox.Show(
            owner,
            UiStrings.MESSAGE_BOX_TEXT_DETECT_MOVING_OUT_OF_SYNC_FOLDER,
            UiStrings.MESSAGE_BOX_CAPTION_MOVING_FOLDER,
            MessageBoxButtons.OK,
            MessageBoxIcon.Exclamation);
          return DialogResult.Cancel;
        }
      }

      return DialogResult.Yes;
    }

    /// <summary>
    /// Registers the COM class, then creates an HKCR key made of a fixed prefix plus name, with the
    /// class GUID as its default value. If the key cannot be created, the method logs and stops.
    /// Exceptions are logged rather than thrown, so a failed copy hook does not abort the folder
    /// registration done before it.
    /// </summary>
    private static void RegisterCopyHook(Type t, string name, string description)
    {
      try
      {
        ComRegistrar.Register(t, description);
        var keyPath = EncodedStrings.Get(11820) + name;
        using (var key = Registry.ClassesRoot.CreateSubKey(keyPath))
        {
          if (key == null)
          {
            log.Warn(EncodedStrings.Get(11891) + keyPath);
            return;
          }

          key.SetValue(string.Empty, t.GUID.ToString(EncodedStrings.Get(11950)));
        }
      }
      catch (Exception ex)
      {
        log.Error(EncodedStrings.Get(11953), ex);
      }
    }

    /// <summary>
    /// Unregisters the COM class and deletes the named copy hook subkey. A missing parent key or
    /// subkey is tolerated, and errors are logged, not thrown.
    /// </summary>
    private static void UnregisterCopyHook(Type t, string name)
    {
      try
      {
        ComRegistrar.Unregister(t);
        using (var key = Registry.ClassesRoot.OpenSubKey(EncodedStrings.Get(12024), true))
        {
          key?.DeleteSubKey(name, false);
        }
      }
      catch (Exception ex)
      {
        log.Error(EncodedStrings.Get(12093), ex);
      }
    }
  }
}
