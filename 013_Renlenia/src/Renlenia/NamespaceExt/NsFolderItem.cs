/*
 * Presents one directory under a named sandbox as a folder in a shell namespace extension. It
 * answers the shell's requests for children, columns, attributes, display names, icons, sync
 * status and context menus from the local disk and from state queried through the pipe clients.
 * Drag-and-drop runs in stages: GetDataObject publishes the dragged paths, SetEffect picks copy,
 * move or link while the pointer hovers, and DragDrop or OnExternalDrop then copy, move or remove
 * the files. Menu building and OnExecuteMenuItem share verb strings, so a verb handled here must
 * match the one added to the menu. Name, Mtime and the DirectoryInfo are read lazily from FullPath
 * and cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.VisualBasic.FileIO;
using Renlenia.Common;
using Renlenia.Common.Helpers;
using Renlenia.NamespaceExt.NamedPipe;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using App.Logging;
using File = Pri.LongPath.File;
using Directory = Pri.LongPath.Directory;
using DirectoryInfo = Pri.LongPath.DirectoryInfo;
using FileStream = System.IO.FileStream;
using Path = Pri.LongPath.Path;
using LogicNP.EZNamespaceExtensions;
using System.Windows.Forms;

namespace Renlenia.NamespaceExt
{
  /// <summary>
  /// Each instance wraps one directory path plus the sandbox name it belongs to; every child item
  /// created here receives the same sandbox name.
  /// </summary>
  public class NsFolderItem : NSEFolder
  {
    static readonly ILog _logger  = LogManager.GetLogger(typeof(NsFolderItem));
    /// <summary>
    /// Passed unchanged to every child item this folder creates, and written by Serialize so that a
    /// deserialized item keeps it.
    /// </summary>
    readonly        string _sandboxName;

    /// <summary>
    /// Bit tested against the invocation mask in OnDelete: when it is set the selection is deleted
    /// permanently, otherwise it goes to the recycle bin.
    /// </summary>
    const uint CMIC_MASK_SHIFT_DOWN = 0x10000000;

    string        _name;
    string        _fullPath;
    /// <summary>
    /// DateTime.MinValue means the time has not been read yet; see Mtime.
    /// </summary>
    DateTime      _mtime;
    DirectoryInfo _directoryInfo_;

    public string Name {
      get {
        // A null or empty cached name triggers a recompute from FullPath, e.g. C:\box\docs gives
        // docs; OnChangeName sets the name directly instead.
        if (string.IsNullOrEmpty(_name)) {
          _name = Path.GetFileName(this.FullPath);
        }

        return _name;
      }
      protected set { _name = value; }
    }

    DirectoryInfo _directoryInfo {
      get {
        // Built once from the FullPath current at first use, then reused by Mtime and
        // GetFileDescriptor.
        if (_directoryInfo_ == null) {
          _directoryInfo_ = new DirectoryInfo(this.FullPath);
        }

        return _directoryInfo_;
      }
    }

    public string FullPath {
      get { return _fullPath; }
      protected set { _fullPath = value; }
    }


    public DateTime Mtime {
      get {
        // MinValue marks the time as unread, so the disk is read on the first call only and later
        // calls return the cached value even if the folder changes afterwards.
        if (_mtime == DateTime.MinValue) {
          _mtime = _directoryInfo.LastWriteTime;
        }

        return _mtime;
      }
      protected set { _mtime = value; }
    }

    /// <summary>
    /// Holds the last non-empty selection, kept by OnSelectionChanged and read by
    /// OnCommonDialogOKButtonClicked when an Open dialog confirms.
    /// </summary>
    readonly List<NSEItem> _selectedChildren = new List<NSEItem>();
    /// <summary>
    /// Optional template files: whether each one exists decides if AddBackgroundMenuItem offers its
    /// New entry, and ActionCreateFileFromTemplate reads its bytes when that entry is chosen.
    /// </summary>
    static readonly string _ngmTemplatePath = Path.Combine(DirectoryUtils.SHELL_NEW_DIR, "template.ngm");
    static readonly string _nolTemplatePath = Path.Combine(DirectoryUtils.SHELL_NEW_DIR, "template.nol");
    static readonly string _nbmxTemplatePath = Path.Combine(DirectoryUtils.SHELL_NEW_DIR, "template.nbmx");

    public NsFolderItem(string sandboxName, string fullPath)
    {
      // Stores the values only; nothing touches the disk until Name, Mtime or another member reads
      // it.
      _sandboxName = sandboxName;
      FullPath = fullPath;
    }

    /// <summary>
    /// The order of this array fixes the indices used by GetColumnValueEx, CompareTo and the
    /// Get...ColumnIndices arrays, so inserting a column shifts every index used there. The status
    /// column uses the project's own format id, and the availability column sets no identifiers.
    /// </summary>
    static readonly ShellColumn[] _columns = new[] {
      new ShellColumn(UiStrings.COLUMN_NAME)                                                //  0
      { FormatIdentifier   = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"),
        PropertyIdentifier = 10,
        Width              = 50
      },
      new ShellColumn(UiStrings.COLUMN_STATUS)                                              //  1
      { FormatIdentifier   = NsPropertyConstants.NsSycnStateFormatId,
        PropertyIdentifier = 101,
        Width              = 10,
      },
      new ShellColumn(UiStrings.COLUMN_DATA_MODIFIED)                                       //  2
      { FormatIdentifier   = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"),
        PropertyIdentifier = 14,
        Width              = 15,
      },
      new ShellColumn(UiStrings.COLUMN_TYPE)                                                //  3
      { FormatIdentifier   = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"),
        PropertyIdentifier = 4,
        Width              = 20,
      },
      new ShellColumn(UiStrings.COLUMN_SIZE)                                                //  4
      { FormatIdentifier   = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"),
        PropertyIdentifier = 12,
        Width              = 10,
      },
      new ShellColumn(UiStrings.COLUMN_AVAILABILITY)                                        //  5
      { Width              = 15
      },
    };

    /// <summary>
    /// Shared by every instance; GetColumns hands out this same array.
    /// </summary>
    public static ShellColumn[] Columns {
      get { return _columns; }
    }

    public override void GetDataObject(GetDataObjectEventArgs e)
    {
      // With nothing selected the data object is left untouched.
      if (e.Children.Length == 0) {
        return;
      }

      // Both flags start true and are cleared per child: allDirs drops to false as soon as a
      // folder is found, and allSyncedFiles as soon as a file is still a placeholder.
      bool allDirs        = true;
      bool allSyncedFiles = true;

      var filePathArr = new string[e.Children.Length];
      for (int i = 0; i < e.Children.Length; i++) {
        // A child that is neither a folder item nor a file item leaves a null slot in filePathArr;
        // DragDrop skips such empty entries.
        if (e.Children[i] is NsFolderItem) {
          var folder = (NsFolderItem)e.Children[i];
          filePathArr[i] = folder.FullPath;
          allDirs        = false;
        }
        else if (e.Children[i] is NsFileItem) {
          var file = (NsFileItem)e.Children[i];
          filePathArr[i] = file.FullPath;
          if (EvroTorPlaceholder.IsPlaceholder(file.FullPath))
            allSyncedFiles = false;
        }
      }


      // The custom format always carries every path, and GetDragDropPaths and DragDrop read it
      // before the standard file-drop list.
      e.DataObject.SetData(UiStrings.DROP_ITEM_PATH_FORMAT, filePathArr);

      // The standard FileDrop list is offered only when the selection holds no folder and no
      // placeholder file, e.g. two local files qualify, while a file plus a folder gets only the
      // custom format.
      if (allDirs && allSyncedFiles) {
        // if user drags only files AND folders at the same time, dragdrop won't work.
        e.DataObject.SetData(DataFormats.FileDrop, filePathArr);
      }

      if (!allSyncedFiles) {
        // prompt user not to drag online-only files
        NsExtPipeClient.Instance.ShowDragDropPrompt();
      }

      // The default effect is copy; SetEffect on the target side can switch it to move or link.
      e.DataObject.SetHasFileData();
      e.DataObject.PreferredDropEffect = DragDropEffects.Copy;
    }

    public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
    {
      e.IconExtractMode = IconExtractMode.UseCustomIcon;
      e.IconFile        = Environment.SystemDirectory;
    }

    /// <summary>
    /// Every folder reports the same base attributes; only the sub-folder flag and the sync ban
    /// vary with the request and the path.
    /// </summary>
    public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
    {
      NSEItemAttributes attrs = NSEItemAttributes.NSEIATTR_FOLDER
                               | NSEItemAttributes.NSEIATTR_FILESYSTEM
                               | NSEItemAttributes.NSEIATTR_FILESYSANCESTOR
                               | NSEItemAttributes.NSEIATTR_BROWSABLE;

      if ((requested & NSEItemAttributes.NSEIATTR_HASSUBFOLDER) != 0) {
        // report sub folders only when they are asked for
        attrs |= NSEItemAttributes.NSEIATTR_HASSUBFOLDER;
      }

      attrs = attrs
              | NSEItemAttributes.NSEIATTR_RENAMEABLE          // supports renaming
              | NSEItemAttributes.NSEIATTR_DELETEABLE          // supports delete
              | NSEItemAttributes.NSEIATTR_COPYABLE            // we're always copyable
              | NSEItemAttributes.NSEIATTR_MOVEABLE            // supports move/drags/drop
              | NSEItemAttributes.NSEIATTR_LINKABLE            // we're always linkable
              | NSEItemAttributes.NSEIATTR_DROPTARGET          // accepts drops
              | NSEItemAttributes.NSEIATTR_STORAGE;

      // Folders outside the mirror never get the sync ban; inside it, the pin check decides.
      if (MirrorHelper.IsPathInMirror(FullPath)) {
        if (!ItemPinHelper.IsDataPinnedLegacy(FullPath)) {
          // if there is a file inside this folder is not pinned, sychronize this folder would be time-consuming
          attrs |= NSEItemAttributes.NSEIATTR_BANSYNCTO;  // disable sychronization
        }
      }

      return attrs;
    }

    public override ShellColumn[] GetColumns()
    {
      return Columns;
    }

    public override string GetInfoTip()
    {
      return Name;
    }

    public override bool GetColumnValueEx(ref LogicNP.EZNamespaceExtensions.PropertySystem.VARIANT value, ShellColumn column)
    {
      // The cases follow the positions in _columns. Returning false is used for the size column
      // and for unknown indices, which this folder does not fill.
      switch (column.Index) {
        case 0:
          value.SetValue(Name);
          return true;
        case 1:
          return true;
        case 2:
          // The VARIANT type supplied by the caller decides the form: a string request gets local
          // time formatted with the current culture, otherwise a date value is stored.
          if (value.vt == LogicNP.EZNamespaceExtensions.PropertySystem.PropertyType.VT_BSTR)
            value.SetValue(this.Mtime.ToLocalTime().ToString(CultureInfo.CurrentCulture));
          else
            value.SetValue(this.Mtime.ToLocalTime());
          return true;
        case 3:
          value.SetValue(UiStrings.TYPE_FOLDER);
          return true;
        case 4: {
          // Size
          return false;
        }
        case 5: {
          // Availability
          value.SetValue(ItemPinHelper.IsDataPinnedLegacy(FullPath) ? UiStrings.COLUMN_VALUE_AVAILABLE_OFFLINE : UiStrings.COLUMN_VALUE_ONLINE_ONLY);
          return true;
        }
        default:
          return false;
      }
    }

    /// <summary>
    /// Builds a fresh list on every call, with new item objects for each child, so no item state
    /// carries over between enumerations.
    /// </summary>
    public override IEnumerable GetChildren(GetChildrenEventArgs e)
    {
      // The shared context's CheckAndRefresh runs before each listing of the disk.
      NsExtContext.Instance.CheckAndRefresh();

      ArrayList ret = new ArrayList();

      // Folders are added before files, and each group keeps the order in which the directory
      // enumeration returns it.
      foreach (var subDir in Directory.EnumerateDirectories(this.FullPath)) {
        if ((e.ChildrenType & NSEChildrenTypes.NSECHILDREN_FOLDERS) != 0) {
          var subFolder = new NsFolderItem(_sandboxName, subDir);
          ret.Add(subFolder);
        }
      }

      foreach (var file in Directory.EnumerateFiles(this.FullPath)) {
        if ((e.ChildrenType & NSEChildrenTypes.NSECHILDREN_ITEMS) != 0) {
          var name = Path.GetFileName(file);
          // Files whose names start with the temp prefix are left out of the listing.
          if (name.StartsWith(UiStrings.RENLENIA_FILE_TEMP_PREFIX))
            continue;
          var subFile = new NsFileItem(_sandboxName, file);
          ret.Add(subFile);
        }
      }

      return ret;
    }

    public override FileDescriptor GetFileDescriptor()
    {
      // Describes the folder for shell transfers using the cached DirectoryInfo timestamps; the
      // attributes always combine Directory with Normal.
      return new FileDescriptor() {
        FileName      = this.Name,
        CreationTime  = _directoryInfo.CreationTime,
        LastAccessTime = _directoryInfo.LastAccessTime,
        LastWriteTime  = _directoryInfo.LastWriteTime,
        Attributes    = FileAttributes.Directory | FileAttributes.Normal
      };
    }

    public override void GetOverlayIcon(GetOverlayIconEventArgs e)
    {
      // The overlay path is queried from the overlay pipe client on every call; an empty path or a
      // missing icon file means no overlay.
      string iconPath = IconOverlayPipeClient.Instance.GetItemStateInfo(FullPath).OverlayIcon;
      if (string.IsNullOrEmpty(iconPath) || !File.Exists(iconPath)) {
        e.OverlayIconType = OverlayIconType.None;
        return;
      }

      e.OverlayIconType = OverlayIconType.OverlayIcon;
      e.IconFile        = iconPath;
    }

    protected override SyncStatus GetSyncStatus()
    {
      // Maps the pipe client's object state to a shell sync status. Synced and Pending split
      // according to whether the folder is pinned, Deleted and None both count as excluded, and
      // any other value falls back to the base class.
      var objectState = IconOverlayPipeClient.Instance.GetItemStateInfo(FullPath).ObjectState;
      switch (objectState) {
        case ObjectState.Unsynced:
          return SyncStatus.SyncPending;
        case ObjectState.Synced:
          if (!ItemPinHelper.IsDataPinnedLegacy(FullPath))
            return SyncStatus.InSync_OnlineOnly;
          return SyncStatus.InSync_AvailableWhenOffline;
        case ObjectState.Syncing:
        case ObjectState.UnsyncedDownloaded:
          return SyncStatus.Syncing;
        case ObjectState.Pending:
          if (!ItemPinHelper.IsDataPinnedLegacy(FullPath))
            return SyncStatus.SyncPending_OnlineOnly;
          return SyncStatus.SyncPending_AvailableWhenOffline;
        case ObjectState.Error:
          return SyncStatus.InSync_HasError;
        case ObjectState.Deleted:
          return SyncStatus.Excluded;
        case ObjectState.None:
          return SyncStatus.Excluded;
        default:
          return base.GetSyncStatus();
      }
    }

    public override string GetDisplayName()
    {
      return Name; // it's always short display name for NSEItem.Text
    }

    public override string GetDisplayNameEx(DisplayNameFlags flags)
    {
      // Address-bar parsing is checked first because it also carries the FORPARSING flag; it
      // yields the mirror-relative path instead of the full one.
      if ((flags & DisplayNameFlags.SHGDN_FORADDRESSBAR) != 0 && (flags & DisplayNameFlags.SHGDN_FORPARSING) != 0) {
        return MirrorHelper.ToRelativePath(FullPath);
      }

      // Parsing names requested outside folder context give the absolute path; every other flag
      // combination falls back to the short Name.
      if ((flags & DisplayNameFlags.SHGDN_INFOLDER) == 0 && (flags & DisplayNameFlags.SHGDN_FORPARSING) != 0) {
        return this.FullPath;
      }

      return GetDisplayName();
    }

    public override NSEItem GetChildFromDisplayName(GetChildFromDisplayNameEventArgs e)
    {
      // An empty name matches no child.
      if (string.IsNullOrEmpty(e.DisplayName)) {
        return null;
      }

      var subPath = Path.Combine(this.FullPath, e.DisplayName);

      // When the caller asserts that the child exists, the disk is not checked and a file item is
      // returned even if the name belongs to a directory.
      if (e.AssumeChildExists) {
        return new NsFileItem(_sandboxName, subPath);
      }

      // Files are tried before directories; if neither exists, the lookup fails with null.
      if (File.Exists(subPath)) {
        return new NsFileItem(_sandboxName, subPath);
      }

      if (Directory.Exists(subPath)) {
        return new NsFolderItem(_sandboxName, subPath);
      }

      return null;
    }

    public override int[] GetContentViewColumnIndices()
    {
      // The indices refer to positions in _columns; the tile view alone leaves out the name column
      // 0.
      return new[] { 0, 1, 2, 3, 4, 5 };
    }

    public override int[] GetPreviewDetailsColumnIndices()
    {
      return new[] { 0, 1, 2, 3, 4, 5 };
    }

    public override int[] GetTileViewColumnIndices()
    {
      return new[] { 1, 2, 3, 4, 5 };
    }

    public override int[] GetXPTaskPaneColumnIndices()
    {
      return new[] { 0, 1, 2, 3, 4, 5 };
    }

    public override void Serialize(BinaryWriter writer)
    {
      // The binary layout is an item type byte, the sandbox name string, a path type byte and then
      // the path string. DeserializeChild reads the same fields in the same order, so both methods
      // must change together.
      writer.Write((byte)SerializationItemType.Folder);
      writer.Write(_sandboxName);
      writer.Write((byte)PathType.Absolute);
      writer.Write(FullPath);
    }

    public override NSEItem DeserializeChild(BinaryReader reader)
    {
      var itemType = (SerializationItemType)reader.ReadByte();

      // Any leading byte other than Folder yields null, and the rest of the record is not read.
      if (itemType != SerializationItemType.Folder)
        return null;

      var sandboxName = reader.ReadString();
      var pathType    = (PathType)reader.ReadByte();
      var fullPath    = reader.ReadString();

      // An Absolute path type gives a folder item; any other path type gives a file item.
      return pathType == PathType.Absolute ? new NsFolderItem(sandboxName, fullPath) : new NsFileItem(sandboxName, fullPath);
    }

    public override bool OnChangeName(ChangeNameEventArgs e)
    {
      // Empty names are refused before the disk is touched.
      if (string.IsNullOrEmpty(e.NewName)) {
        return false;
      }

      try {
        // The new name stays in the same parent directory, e.g. renaming C:\box\old to new moves
        // it to C:\box\new.
        var newPath = Path.Combine(Path.GetDirectoryName(FullPath), e.NewName);
        Directory.Move(FullPath, newPath);
        // FullPath and Name are updated only after Directory.Move succeeds, so a failed rename
        // leaves the item pointing at its old path.
        this.FullPath = newPath;
        this.Name     = e.NewName;
        return true;
      }
      catch (Exception ex) {
        _logger.Warn("failed to rename file. path = " + FullPath, ex);
        return false;
      }
      finally {
        // Runs on both success and failure, so the view always redraws after a rename attempt.
        this.RefreshView();
        this.NotifyUpdated();
      }
    }

    public override bool OnDelete(ExecuteMenuitemsEventArgs e)
    {
      #region  Perform delete(recycle) action <==#

      // Returns false without any prompt when nothing is selected; lacking write access also
      // returns false, after HasWriteCap(true) shows its own message.
      if (e.Children.Length == 0) {
        return false;
      }

      if (!HasWriteCap(true)) {
        return false;
      }

      // A mask containing 0x10000000 gives a permanent delete, while a mask without that bit, e.g.
      // 0, recycles.
      var isPermanently = ((uint)e.Mask & CMIC_MASK_SHIFT_DOWN) > 0;
      DialogResult promptResult;
      // Several items get one question that states their count; a single item gets a file- or
      // folder-specific prompt that names it.
      if (e.Children.Length > 1) {
        promptResult = MessageBox.Show(string.Format(UiStrings.MESSAGE_BOX_TEXT_DELETE_MULTIPLE_ITEMS, e.Children.Length),
                                       UiStrings.MESSAGE_BOX_CAPTION_DELETE_MULTIPLE_ITEMS,
                                       MessageBoxButtons.YesNo,
                                       MessageBoxIcon.Exclamation);
      }
      else {
        var promptText = (e.Children[0] is NsFileItem)
                           ? UiStrings.MESSAGE_BOX_TEXT_DELETE_SINGLE_FILE + Environment.NewLine + Environment.NewLine + e.Children[0].GetDisplayName()
                           : UiStrings.MESSAGE_BOX_TEXT_DELETE_SINGLE_FOLDER + Environment.NewLine + Environment.NewLine + e.Children[0].GetDisplayName();
        var promptCaption = (e.Children[0] is NsFileItem) ? UiStrings.MESSAGE_BOX_CAPTION_DELETE_FILE : UiStrings.MESSAGE_BOX_CAPTION_DELETE_FOLDER;
        promptResult = MessageBox.Show(promptText,
                                       promptCaption,
                                       MessageBoxButtons.YesNo,
                                       MessageBoxIcon.Question);
      }

      // Any answer other than Yes cancels the delete with no changes.
      if (promptResult != DialogResult.Yes) {
        return false;
      }

      try {
        // Files rely only on this folder's write check made above; each folder is checked again on
        // its own and skipped without a message when access is denied.
        foreach (NSEItem child in e.Children) {
          var file = child as NsFileItem;
          if (file != null) {
            if (isPermanently) {
              _logger.Info("deleting file " + file.FullPath);
              File.Delete(file.FullPath);
            }
            else {
              _logger.Info("recycling file " + file.FullPath + " to recycle bin");
              Shell32Utils.SendToRecycleBinSilently(file.FullPath);
            }

            // After the disk change, the item's own Delete is called.
            file.Delete();
          }
          else {
            var folder = child as NsFolderItem;
            if (folder != null) {
              if (folder.HasWriteCap(true)) {
                if (isPermanently) {
                  _logger.Info("deleting folder " + folder.FullPath);
                  Directory.Delete(folder.FullPath, true);
                }
                else {
                  _logger.Info("recycling folder " + folder.FullPath + " to recycle bin");
                  Shell32Utils.SendToRecycleBinSilently(folder.FullPath);
                }

                folder.Delete();
              }
            }
          }
        }

        // The first exception stops the loop, so children after the failing one stay in place
        // while earlier ones are already gone, and false is returned.
        return true;
      }
      catch (Exception ex) {
        _logger.Warn("failed to delete child, the reason may be inappropriate cap of its parent, or deleting root folder", ex);
        return false;
      }
      finally {
        // The view refreshes whether the deletion finished, failed or only partly ran.
        this.RefreshView();
      }

      #endregion
    }

    public override bool OnOpen(ExecuteMenuitemsEventArgs e)
    {
      // Only single selections are handled; a file opens through OpenFile with version display,
      // and the base handler still runs afterwards for every single item.
      if (e.Children.Length != 1)
        return false;
      var file = e.Children[0] as NsFileItem;
      if (file != null) {
        OpenFile(file, FileOpenType.OpenInShowVersions, false);
      }
      return base.OnOpen(e);
    }

    public override void OnSelectionChanged()
    {
      // An empty selection keeps the previous list, so the dialog OK handler still sees the last
      // items that were picked.
      if (GetSelectedItemCount() > 0) {
        this._selectedChildren.Clear();
        this._selectedChildren.AddRange(GetSelectedItems());
      }
    }

    /// <summary>
    /// enable short-term local right
    /// </summary>
    /// <param name="e"></param>
    public override void OnCommonDialogOKButtonClicked(CommonDialogOKButtonClickedEventArgs e)
    {
      // Only the Open dialog starts downloads: files still marked as placeholders are fetched, and
      // folders are handed to the pipe client for placeholder download.
      if (HostType == CommonDialogType.Open) {
        foreach (var child in _selectedChildren) {
          var file = child as NsFileItem;
          if (file != null) {
            if (EvroTorPlaceholder.IsPlaceholder(file.FullPath)) {
              // Attributes are refreshed first so that file.Size is current when it is handed to
              // FileDownloader.
              file.UpdateAttributesFromAds();
              // sync file without 'open' hook
              new FileDownloader(file.FullPath, file.Size).Start();
            }
          }

          var folder = child as NsFolderItem;
          if (folder != null) {
            NsExtPipeClient.Instance.DownloadPlaceholderFolder(folder.FullPath, false);
          }
        }
      }
    }

    public override void OnExternalDrop(NSEDragEventArgs e)
    {
      #region Perform delete/recycle action if needed <==#

      // Runs after a drag from this folder ends somewhere else; the sources are removed only when
      // the drag asked for that and the target confirmed a valid drop.
      if (!e.Data.ShouldDeleteSource()) {
        return;
      }

      if (!e.Data.DidValidDrop()) {
        return;
      }

      // No message is shown here because the drop is already over; without write access the
      // sources simply stay in place.
      if (!HasWriteCap(notifyUser: false)) {
        return;
      }

      // A drop on the recycle bin recycles the sources; any other target leads to a permanent
      // delete of the files and folders.
      var isRecycle = e.Data.IsDropTargetRecycleBin();
      foreach (NSEItem child in e.Data.Children) {
        var file = child as NsFileItem;
        if (file != null) {
          var path = file.FullPath;
          // Each child has its own try, so one failure is logged and the rest still proceed; items
          // already gone from disk are skipped.
          try {
            if (File.Exists(path)) {
              if (isRecycle) {
                _logger.Info("recycling file due to drop to recycled bin " + path + " to recycle bin");
                Shell32Utils.SendToRecycleBinSilently(path);
              }
              else {
                _logger.Info("deleting file due to drop to recycled bin " + path);
                File.Delete(path);
              }

              file.Delete();
            }
          }
          catch (Exception ex) {
            _logger.Warn("failed to delete/recycle file. path = " + path, ex);
          }
        }
        else {
          var folder = child as NsFolderItem;
          if (folder != null) {
            // Each folder also needs its own write access before it is removed.
            if (folder.HasWriteCap(notifyUser: false)) {
              var path = folder.FullPath;
              try {
                if (Directory.Exists(path)) {
                  if (isRecycle) {
                    _logger.Info("recycling folder [" + path + "] to recycle bin");
                    Shell32Utils.SendToRecycleBinSilently(path);
                  }
                  else {
                    _logger.Info("deleting folder" + path);
                    Directory.Delete(path, true);
                  }

                  folder.Delete();
                }
              }
              catch (Exception ex) {
                _logger.Warn("failed to delete/recycle file. path = " + path, ex);
              }
            }
          }
        }
      }
      #endregion
    }

    #region Drag and drop support

    public override void DragOver(NSEDragEventArgs e)
    {
      // DragOver and DragEnter share SetEffect, so entering the folder and moving over it give the
      // same effect.
      SetEffect(e);
    }

    public override void DragEnter(NSEDragEventArgs e)
    {
      SetEffect(e);
    }

    private void SetEffect(NSEDragEventArgs e)
    {
      e.Data.EnableAsyncMode(true); // to improve SHDoDragDrop performance

      // The flip decides whether a plain drag means move or copy for this drop.
      bool isFlipped = FlipMoveEffect(e);

      // Ctrl plus Shift takes priority over every other rule and forces a link.
      if ((e.KeyState & KeyStates.MK_CONTROL) != 0 && (e.KeyState & KeyStates.MK_SHIFT) != 0) {
        // force create shortcut
        e.Data.PreferredDropEffect = DragDropEffects.Link;
        e.Effect                   = DragDropEffects.Link;
        return;
      }

      // Shift inverts the default: without a flip a plain drag copies and Shift moves; with a flip
      // a plain drag moves and Shift copies.
      if ((e.KeyState & KeyStates.MK_SHIFT) != 0) {
        var effect = isFlipped ? DragDropEffects.Copy : DragDropEffects.Move;
        e.Data.PreferredDropEffect = effect;
        e.Effect                   = effect;
      }
      else {
        var effect = isFlipped ? DragDropEffects.Move : DragDropEffects.Copy;
        e.Data.PreferredDropEffect = effect;
        e.Effect                   = effect;
      }
    }

    private bool FlipMoveEffect(NSEDragEventArgs e)
    {
      // Only the first dragged path decides the flip for the whole drag.
      var paths = GetDragDropPaths(e);
      if (paths == null)
        return false;
      if (paths.Length == 0)
        return false;

      var firstPath = paths[0];
      // A mirror path dragged from another folder flips to move. For example, with both paths in
      // the mirror, dragging C:\m\a\x.txt onto folder C:\m\b compares C:\m\b with parent C:\m\a,
      // finds them unequal and returns true, while dragging onto C:\m\a returns false. The
      // comparison is ordinal and case-sensitive.
      if (MirrorHelper.IsPathInMirror(firstPath)) {
        var parentDir = Path.GetDirectoryName(firstPath);
        return !this.FullPath.Equals(parentDir, StringComparison.Ordinal);
      }
      return false;
    }

    private string[] GetDragDropPaths(NSEDragEventArgs e)
    {
      string[] paths = null;
      // Prefers the custom path format and falls back to FileDrop; returns null when neither
      // format holds a string array.
      if (e.Data.GetDataPresent(UiStrings.DROP_ITEM_PATH_FORMAT) || e.Data.GetDataPresent(DataFormats.FileDrop)) {
        paths = e.Data.GetData(UiStrings.DROP_ITEM_PATH_FORMAT) as string[] ?? e.Data.GetData(DataFormats.FileDrop) as string[];
      }

      return paths;
    }

    public override void DragDrop(NSEDragEventArgs e)
    {
      // Write access to this folder is checked once, with a message on refusal, before any item is
      // processed.
      if (!HasWriteCap(notifyUser: true)) {
        return;
      }

      // Path lists come from drags between local folders; virtual file contents from other sources
      // take the FileContents branch below.
      if (e.Data.GetDataPresent(UiStrings.DROP_ITEM_PATH_FORMAT) || e.Data.GetDataPresent(DataFormats.FileDrop)) {
        var inputPaths = e.Data.GetData(UiStrings.DROP_ITEM_PATH_FORMAT) as string[] ?? e.Data.GetData(DataFormats.FileDrop) as string[];
        if (inputPaths == null) {
          return;
        }

        // The effect chosen by SetEffect decides move or copy for every item in the list.
        bool isMove = e.Effect == DragDropEffects.Move;
        foreach (string path in inputPaths) {
          // Empty entries, such as the null slots GetDataObject can leave, are skipped.
          if (string.IsNullOrEmpty(path))
            continue;

          string fileName   = Path.GetFileName(path);
          // The target keeps the source name inside this folder, e.g. C:\a\doc dropped on C:\b
          // becomes C:\b\doc.
          string outputPath = Path.Combine(this.FullPath, fileName);

          // The source attributes choose between the directory branch and the file branch; this
          // call sits outside the try blocks below.
          if ((File.GetAttributes(path) & FileAttributes.Directory) != 0) {
            // Sandbox roots may not be copied into a folder; after the message the whole drop
            // stops, later items included.
            if (NsExtContext.Instance.IsPathASandboxRoot(path)) {
              string caption = UiStrings.MESSAGE_BOX_ERROR;
              MessageBox.Show(UiStrings.CANNOT_COPY_SANDBOX_ROOT_TO_THIS_LOCATION, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
              return;
            }

            try {
              if (Directory.Exists(outputPath)) {
                // Source and target are equal only when an item is dropped onto its own parent: a
                // move then ends the drop as a no-op, while a copy gets a new name with the copy
                // suffix.
                if (path.Equals(outputPath)) {
                  if (isMove) {
                    return;
                  }
                  else {
                    var copyName   = Path.GetFileName(outputPath) + UiStrings.COPY_NAME_COUNTER_PART;
                    var newOutPath = Path.Combine(this.FullPath, copyName);
                    _logger.Info("copy dir due to dragdrop. from " + path + " to " + newOutPath);
                    // GetUniqueNewFolderPath is applied to the suffixed name before copying.
                    FileSystem.CopyDirectory(path, DirectoryUtils.GetUniqueNewFolderPath(newOutPath), UIOption.AllDialogs, UICancelOption.ThrowException);
                    continue;
                  }
                }
              }
              if (isMove) {
                _logger.Info("move dir due to dragdrop. from " + path + " to " + outputPath);
                // The FileSystem calls show the standard progress and conflict dialogs; with
                // UICancelOption.ThrowException a cancel raises OperationCanceledException, which
                // is caught below and stops the drop.
                FileSystem.MoveDirectory(path, outputPath, UIOption.AllDialogs, UICancelOption.ThrowException);
              }
              else {
                _logger.Info("copy dir due to dragdrop. from " + path + " to " + outputPath);
                FileSystem.CopyDirectory(path, outputPath, UIOption.AllDialogs, UICancelOption.ThrowException);
              }
            }
            catch (OperationCanceledException ex) {
              _logger.Info("user canceled dragdrop ", ex);
              return;
            }
            catch (PathTooLongException) {
              // Over-long paths are retried through the long-path helpers, which show no dialogs.
              if (isMove) {
                _logger.Info("directory move with long path, from " + path + " to " + outputPath);
                IOUtils.MoveDirectory(path, outputPath);
              }
              else {
                _logger.Info("directory copy with long path, from " + path + " to " + outputPath);
                IOUtils.RecursiveDirectoryCopy(path, outputPath);
              }
            }
            catch (Exception ex) {
              // Any other error is logged and ends the whole drop, so later items are not
              // processed.
              _logger.Warn("failed to copy path. from " + path + " to " + outputPath, ex);
              return;
            }
            finally {
              // After every item, whether it succeeded, was cancelled or failed, the shell is
              // notified about the source's parent and this view refreshes.
              ShellHelper.NotifyShellItemChange(Path.GetDirectoryName(path));
              this.RefreshView();
            }
          }
          else {
            try {
              // Dropping a file onto its own folder ends the drop for a move, while a copy inserts
              // the suffix before the extension, e.g. report.txt becomes report, then the suffix,
              // then .txt, before GetUniqueNewFilePath is applied.
              if (File.Exists(outputPath) && path.Equals(outputPath)) {
                if (isMove) {
                  return;
                }
                else {
                  var copyName   = Path.GetFileNameWithoutExtension(outputPath) + UiStrings.COPY_NAME_COUNTER_PART + Path.GetExtension(outputPath);
                  var newOutPath = Path.Combine(this.FullPath, copyName);
                  _logger.Info("copy file due to dragdrop. from " + path + " to " + newOutPath);
                  FileSystem.CopyFile(path, DirectoryUtils.GetUniqueNewFilePath(newOutPath), UIOption.AllDialogs, UICancelOption.ThrowException);
                }
              }
              else if (isMove) {
                _logger.Info("move file due to dragdrop. from " + path + " to " + outputPath);
                FileSystem.MoveFile(path, outputPath, UIOption.AllDialogs, UICancelOption.ThrowException);
              }
              else {
                _logger.Info("copy file due to dragdrop. from " + path + " to " + outputPath);
                FileSystem.CopyFile(path, outputPath, UIOption.AllDialogs, UICancelOption.ThrowException);
              }
            }
            catch (OperationCanceledException ex) {
              _logger.Info("user canceled dragdrop ", ex);
              return;
            }
            catch (PathTooLongException) {
              if (isMove) {
                _logger.Info("file move with long path, from " + path + " to " + outputPath);
                // Long-path fallback; unlike the move, the copy overwrites an existing target.
                File.Move(path, outputPath);
              }
              else {
                _logger.Info("file copy with long path, from " + path + " to " + outputPath);
                File.Copy(path, outputPath, true);
              }
            }
            catch (Exception ex) {
              _logger.Warn("failed to copy path. from " + path + " to " + outputPath, ex);
              return;
            }
            finally {
              ShellHelper.NotifyShellItemChange(Path.GetDirectoryName(path));
              this.RefreshView();
            }
          }
        }

        // Reached only when no item ended the drop early; the performed effect is reported back to
        // the data object.
        e.Data.PerformedDropEffect = e.Effect;

        // The paste is marked as succeeded only when the source preferred a move.
        if (e.Data.PreferredDropEffect == DragDropEffects.Move) {
          e.Data.PasteSucceded = e.Effect;
        }
      }
      else if (e.Data.GetDataPresent("FileContents")) {
        // Virtual items come with a descriptor list of names and one content entry per index.
        if (e.Data.GetDataPresent("FileGroupDescriptorW")) {
          FileDescriptor[] fd = e.Data.GetFileDescriptors();
          for (int index = 0; index < fd.Length; index++) {
            string  name        = fd[index].FileName;
            string  path        = Path.Combine(this.FullPath, name);
            // Descriptor names come from the drag source, so each one must resolve inside this
            // folder; e.g. ..\x.txt resolves to the parent folder and is skipped, and an empty
            // name is skipped too.
            if (string.IsNullOrEmpty(name) || !IsPathUnderFolder(this.FullPath, path)) {
              _logger.Warn("skipping dropped item outside target folder. name = " + name);
              continue;
            }
            object  contentData = e.Data.GetFileContent(index);
            Stream? stream      = null;
            // Content arrives either as a stream or as a storage pointer that is turned into a
            // stream; any other form writes nothing.
            if (contentData is Stream) {
              stream = (Stream)contentData;
            }
            else if (contentData is IntPtr) {
              stream = Utils.GetStreamFromStorage((IntPtr)contentData);
            }

            if (stream != null) {
              // Each item gets its own random temp subfolder, and the name is checked again
              // against that folder before anything is written.
              var tempDir  = Path.Combine(NsExtContext.Instance.AppTempDir, Path.GetRandomFileName());
              var tempFile = Path.Combine(tempDir, name);
              if (!IsPathUnderFolder(tempDir, tempFile)) {
                _logger.Warn("skipping dropped item outside temp folder. name = " + name);
                continue;
              }
              DirectoryUtils.PrepareEnvironmentForCreatingFile(tempFile);


              try {
                using (FileStream tempFileStream = File.Create(tempFile)) {
                  IOUtils.StreamCopy(stream, tempFileStream);
                }

                // The content is first copied to the temp file and then moved into place with the
                // move dialogs; UICancelOption.DoNothing means a cancel does not throw.
                FileSystem.MoveFile(tempFile, path, UIOption.AllDialogs, UICancelOption.DoNothing);
              }
              catch (PathTooLongException) {
                // When the path is too long, the temp file is copied over the target instead of
                // moved.
                File.Copy(tempFile, path, true);
              }
              catch (Exception ex) {
                _logger.Warn("failed to copy path. from " + tempFile + " to " + path, ex);
                continue;
              }
              finally {
                // The temp file is removed in every case, including a successful move where it is
                // already gone, and the view then refreshes.
                IOUtils.DeleteFileQuietly(tempFile);
                this.RefreshView();
              }
            }
          }
        }
      }
    }
    #endregion

    private static bool IsPathUnderFolder(string baseDir, string candidate)
    {
      // The trailing separator stops prefix matches on sibling names: base C:\a becomes C:\a\, so
      // C:\ab\x fails while C:\a\x passes. The base folder itself fails as well, and case is
      // ignored.
      var root = Path.GetFullPath(baseDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                 + System.IO.Path.DirectorySeparatorChar;
      var full = Path.GetFullPath(candidate);
      return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    public override void GetMenuItems(GetMenuitemsEventArgs e)
    {
      // No selected children means the menu is for the folder background.
      if (e.Children.Length == 0) {
        AddBackgroundMenuItem(e);
        return;
      }

      AddChildrenMenuItem(e);
    }

    protected override IntPtr GetContextMenuObjectPointer(NSEItem[] children)
    {
      string? parent;
      IEnumerable<string> names;
      // Falls back to the library's own menu unless every item is local and all of them share one
      // parent directory.
      if (!TryGetChildrenNames(children
                             , out parent  /* Output: parent or null  */
                             , out names)) /* Output: names or null   */
      {
        return base.GetContextMenuObjectPointer(children);
      }

      // Builds the native shell menu from the shared parent and the item names.
      return ShellContextMenu.GetNativeContextMenu(parent, names);
    }

    private bool TryGetChildrenNames(IList<NSEItem>? children, out string? parent, out IEnumerable<string> names)
    {
      // Both outputs start null, so every false return leaves them unset.
      parent = null;
      names  = null;
      if (children == null) {
        // Null children mean the menu is for this folder itself: only parent is filled, with this
        // folder's path, and names stays null.
        return TryGetLocalPath(this, out parent);
      }

      // An empty list fails.
      if (!children.Any())
        return false;

      var childrenNames = new List<string>();
      foreach (var child in children) {
        string path;
        if (TryGetLocalPath(child, out path)) {
          var fileParent = Path.GetDirectoryName(path);
          if (string.IsNullOrEmpty(fileParent))
            return false;

          // Each parent is compared case-insensitively with the one taken from earlier items; any
          // mismatch fails, e.g. C:\a\x with C:\b\y.
          if (!string.IsNullOrEmpty(parent)) {
            if (!string.Equals(parent, fileParent, StringComparison.InvariantCultureIgnoreCase))
              return false;
          }

          childrenNames.Add(Path.GetFileName(path));
          parent = fileParent;
        }
        else {
          // A single item that is not local fails the whole list.
          return false;
        }
      }

      names = childrenNames;
      return true;
    }

    static bool TryGetLocalPath(NSEItem item, out string path)
    {
      // path is set from the item before the locality check, so it is filled even when false is
      // returned.
      path = GetPathOrNull(item);
      if (item is NsFolderItem) {
        // A folder counts as local when its nearest sandbox ancestor reports IsSyncedToDisk; with
        // no such ancestor it is not local.
        var sandboxItem = TrtGetSandboxItem(item);
        if (sandboxItem != null) {
          return sandboxItem.IsSyncedToDisk;
        }
      }
      else if (item is NsFileItem) {
        // A file counts as local when it is not a placeholder.
        return !EvroTorPlaceholder.IsPlaceholder(path);
      }

      return false;
    }

    static string GetPathOrNull(NSEItem item)
    {
      // Only file and folder items carry a path; any other item gives null.
      NsFileItem? file = item as NsFileItem;
      if (file != null) {
        return file.FullPath;
      }

      NsFolderItem? folder = item as NsFolderItem;
      if (folder != null) {
        return folder.FullPath;
      }

      return null;
    }

    static NsSandboxItem TrtGetSandboxItem(NSEItem item)
    {
      // Starts with the item itself and walks ParentFolder upward until an NsSandboxItem is found
      // or the chain ends in null.
      NSEItem curItem = item;
      do {
        NsSandboxItem? box = curItem as NsSandboxItem;
        if (box != null) {
          return box;
        }

        curItem = curItem.ParentFolder;
      } while (curItem != null);

      return null;
    }

    protected void AddBackgroundMenuItem(GetMenuitemsEventArgs e)
    {
      // The background menu holds recent updates plus a New submenu with a folder entry and one
      // entry per document kind.
      e.Menu.AddItem(UiStrings.MENU_ITEM_VIEW_FOLDER_RECENT_UPDATES, UiStrings.MENU_ITEM_VIEW_FOLDER_RECENT_UPDATES_VERB, UiStrings.MENU_ITEM_VIEW_FOLDER_RECENT_UPDATES_HELP);
      var createNew = e.Menu.AddItem(UiStrings.MENU_ITEM_NEW);
      createNew.HasSubMenu = true;

      createNew.SubMenu.AddItem(UiStrings.MENU_ITEM_NEW_FOLDER, UiStrings.MENU_ITEM_NEW_FOLDER_VERB, UiStrings.MENU_ITEM_NEW_FOLDER_HELP)
               .SetBitmap(UiStrings.NormalFolderIcon);
      var txt = createNew.SubMenu.AddItem(UiStrings.MENU_ITEM_DOC, UiStrings.MENU_ITEM_DOC_VERB, UiStrings.MENU_ITEM_DOC_HELP);
      var txtsmallicon = WinAPIUtils.GetSmallIcon(".txt").ToBitmap();
      txt.SetBitmap(txtsmallicon);

      var ppt = createNew.SubMenu.AddItem(UiStrings.MENU_ITEM_PPT, UiStrings.MENU_ITEM_PPT_VERB, UiStrings.MENU_ITEM_PPT_HELP);
      var pptsmallicon = WinAPIUtils.GetSmallIcon(".pptx").ToBitmap();
      ppt.SetBitmap(pptsmallicon);

      var xls = createNew.SubMenu.AddItem(UiStrings.MENU_ITEM_XLS, UiStrings.MENU_ITEM_XLS_VERB, UiStrings.MENU_ITEM_XLS_HELP);
      var xlssmallicon = WinAPIUtils.GetSmallIcon(".xlsx").ToBitmap();
      xls.SetBitmap(xlssmallicon);

      // These three entries appear only while their template file exists, since
      // ActionCreateFileFromTemplate reads that file when the entry is chosen.
      if (File.Exists(_ngmTemplatePath)) {
        var ngm = createNew.SubMenu.AddItem(UiStrings.MENU_ITEM_NGM, UiStrings.MENU_ITEM_NGM_VERB, UiStrings.MENU_ITEM_NGM_HELP);
        var ngmsmallicon = WinAPIUtils.GetSmallIcon(Constants.NGM_FILEEXT).ToBitmap();
        ngm.SetBitmap(ngmsmallicon);
      }

      if (File.Exists(_nolTemplatePath)) {
        var nol = createNew.SubMenu.AddItem(UiStrings.MENU_ITEM_NOL, UiStrings.MENU_ITEM_NOL_VERB, UiStrings.MENU_ITEM_NOL_HELP);
        var nolsmallicon = WinAPIUtils.GetSmallIcon(Constants.NOL_FILEEXT).ToBitmap();
        nol.SetBitmap(nolsmallicon);
      }

      if (File.Exists(_nbmxTemplatePath)) {
        var nbmx = createNew.SubMenu.AddItem(UiStrings.MENU_ITEM_NBMX, UiStrings.MENU_ITEM_NBMX_VERB, UiStrings.MENU_ITEM_NBMX_HELP);
        var nbmxsmallicon = WinAPIUtils.GetSmallIcon(Constants.NBM_FILEEXT).ToBitmap();
        nbmx.SetBitmap(nbmxsmallicon);
      }

      var md = createNew.SubMenu.AddItem(UiStrings.MENU_ITEM_MD, UiStrings.MENU_ITEM_MD_VERB, UiStrings.MENU_ITEM_MD_HELP);
      var mdsmallicon = WinAPIUtils.GetSmallIcon(".md").ToBitmap();
      md.SetBitmap(mdsmallicon);

      var textfile    = createNew.SubMenu.AddItem(UiStrings.MENU_ITEM_TXT, UiStrings.MENU_ITEM_TXT_VERB, UiStrings.MENU_ITEM_TXT_HELP);
      var textsmallicon = WinAPIUtils.GetSmallIcon(".txt").ToBitmap();
      textfile.SetBitmap(textsmallicon);
    }

    protected void AddChildrenMenuItem(GetMenuitemsEventArgs e)
    {
      // Item-specific entries apply only to a single selection; several selected items get only
      // the shared entries further down.
      if (e.Children.Length == 1) {
        var folder = e.Children[0] as NsFolderItem;
        if (folder != null) {
          e.Menu.AddItem(UiStrings.MENU_ITEM_EXPLORER, UiStrings.MENU_ITEM_EXPLORER_VERB, UiStrings.MENU_ITEM_EXPLORER_HELP)
           .DefaultItem = true;
          var setPermissionItem = e.Menu.AddItem(UiStrings.MENU_ITEM_SET_PERMISSION, UiStrings.MENU_ITEM_SET_PERMISSION_VERB, UiStrings.MENU_ITEM_SET_PERMISSION_HELP);

          // Entries for mirror folders only: download when the folder is not pinned, upload when
          // its state is Unsynced or UnsyncedDownloaded, and free-up-space in every case.
          if (MirrorHelper.IsPathInMirror(folder.FullPath)) {
            if (!ItemPinHelper.IsDataPinnedLegacy(folder.FullPath)) {
              var syncFolder = e.Menu.AddItem(UiStrings.DOWNLOAD_AND_SYNC, UiStrings.MENU_ITEM_SYNC_FILE_OR_FOLDER_VERB, UiStrings.DOWNLOAD_AND_SYNC_FOLDER_HELP);
            }

            var objectStateInfo = IconOverlayPipeClient.Instance.GetItemStateInfo(folder.FullPath);
            if (objectStateInfo.ObjectState == ObjectState.Unsynced || objectStateInfo.ObjectState == ObjectState.UnsyncedDownloaded) {
              var uploadFolderToRenlenia = e.Menu.AddItem(UiStrings.UPLOAD_AND_SYNC, UiStrings.UPLOAD_AND_SYNC_VERB, UiStrings.UPLOAD_AND_SYNC_FOLDER_HELP);
            }

            var freeFolderSpaceItem = e.Menu.AddItem(UiStrings.MENU_ITEM_FREE_UP_SPACE, UiStrings.MENU_ITEM_FREE_UP_SPACE_VERB, UiStrings.MENU_ITEM_FREE_UP_SPACE_HELP);
          }

          // The desktop shortcut entry is offered for every single folder, whether or not it is in
          // the mirror.
          var createShortcutItem = e.Menu.AddItem(UiStrings.MENU_ITEM_CREATE_DESKTOP_SHORTCUT, UiStrings.MENU_ITEM_CREATE_DESKTOP_SHORTCUT_VERB, UiStrings.MENU_ITEM_CREATE_DESKTOP_SHORTCUT_HELP);
        }

        var file = e.Children[0] as NsFileItem;
        if (file != null) {
          var filePath = file.FullPath;
          bool isPathInMirror = MirrorHelper.IsPathInMirror(filePath);
          bool isFileSyncing  = EvroTorPlaceholder.IsPlaceholder(filePath);
          bool isShortCut     =  EvroTorShortcut.IsShortcut(filePath);

          // For a single file, Open is added first and set as the default entry, and open-with
          // follows.
          var openFile = e.Menu.AddItem(UiStrings.MENU_ITEM_OPEN, UiStrings.MENU_ITEM_OPEN_VERB, UiStrings.MENU_ITEM_OPEN_HELP);
          openFile.DefaultItem = true;

          var openWith = e.Menu.AddItem(UiStrings.MENU_ITEM_OPEN_WITH, UiStrings.MENU_ITEM_OPEN_WITH_VERB, UiStrings.MENU_ITEM_OPEN_WITH_HELP);

          // The state is fetched once and used for both the upload entry and the lock label.
          var objectlockinfo = IconOverlayPipeClient.Instance.GetItemStateInfo(file.FullPath);
          
            // Placeholders and shortcuts offer download; otherwise the unsynced states offer
            // upload, so the two entries never appear together.
            if (isFileSyncing||isShortCut) {
              var syncFile = e.Menu.AddItem(UiStrings.DOWNLOAD_AND_SYNC, UiStrings.DOWNLOAD_AND_SYNC_VERB, UiStrings.DOWNLOAD_AND_SYNC_FILE_HELP);
            }
            else if(objectlockinfo.ObjectState == ObjectState.Unsynced||objectlockinfo.ObjectState == ObjectState.UnsyncedDownloaded)
            {
                var uploadRecentFile = e.Menu.AddItem(UiStrings.UPLOAD_AND_SYNC, UiStrings.UPLOAD_AND_SYNC_VERB, UiStrings.UPLOAD_AND_SYNC_FILE_HELP);
            }
            //lock lable
            if (objectlockinfo.ObjectState == ObjectState.UnsyncedDownloaded)
            {
              // The lock label shows only for UnsyncedDownloaded with a non-empty Payload, which
              // is formatted into the text; the entry is disabled so it cannot be clicked.
              if (!string.IsNullOrEmpty(objectlockinfo.Payload))
              {
                var menuitem = e.Menu.AddItem(string.Format(UiStrings.MENU_ITEM_LOCKED_BY, objectlockinfo.Payload));
                menuitem.SetBitmap(UiStrings.LockedFileIcon);
                menuitem.Enabled = false;
              }
            }
          
        }

        // The zip entry joins single-item menus here and multi-item menus at the end.
        AddChildrenMenuItem_CompressFilesMenuItems(e);
        e.Menu.AddItem("").Separator = true;

        var shareLinkItem = e.Menu.AddItem(UiStrings.MENU_ITEM_GET_SAHRE_LINK, UiStrings.MENU_ITEM_GET_SAHRE_LINK_VERB, UiStrings.MENU_ITEM_GET_SAHRE_LINK_HELP);
        shareLinkItem.SetBitmap(UiStrings.GetShareLinkIcon);

        // Folders get recent updates and files get file history, both with the same icon.
        if (e.Children[0] is NsFolderItem) {
          var viewHistoyItem = e.Menu.AddItem(UiStrings.MENU_ITEM_VIEW_RECENT_UPDATES, UiStrings.MENU_ITEM_VIEW_RECENT_UPDATES_VERB, UiStrings.MENU_ITEM_VIEW_RECENT_UPDATES_HELP);
          viewHistoyItem.SetBitmap(UiStrings.FileHistoryIcon);
        }
        else {
          var viewHistoyItem = e.Menu.AddItem(UiStrings.MENU_ITEM_VIEW_FILE_HISTORY, UiStrings.MENU_ITEM_VIEW_FILE_HISTORY_VERB, UiStrings.MENU_ITEM_VIEW_FILE_HISTORY_HELP);
          viewHistoyItem.SetBitmap(UiStrings.FileHistoryIcon);
        }

        var bookmark = e.Menu.AddItem(UiStrings.MENU_ITEM_ADD_BOOKMARK, UiStrings.MENU_ITEM_ADD_BOOKMARK_VERB, UiStrings.MENU_ITEM_ADD_BOOKMARK_HELP);
        bookmark.SetBitmap(UiStrings.BookMarkIcon);
      }

      // The entries below appear for every non-empty selection.
      e.Menu.AddItem("").Separator = true;
      e.Menu.AddItem(UiStrings.MENU_ITEM_RENAME, UiStrings.MENU_ITEM_RENAME_VERB, UiStrings.MENU_ITEM_RENAME_HELP)
       .DefaultItem = true;
      e.Menu.AddItem(UiStrings.MENU_ITEM_COPY, UiStrings.MENU_ITEM_COPY_VERB, UiStrings.MENU_ITEM_COPY_HELP)
       .DefaultItem = true;
      e.Menu.AddItem(UiStrings.MENU_ITEM_CUT, UiStrings.MENU_ITEM_CUT_VERB, UiStrings.MENU_ITEM_CUT_HELP)
       .DefaultItem = true;
      e.Menu.AddItem(UiStrings.MENU_ITEM_DELETE, UiStrings.MENU_ITEM_DELETE_VERB, UiStrings.MENU_ITEM_DELETE_HELP)
       .DefaultItem = true;
      if (e.Children.Length > 1) {
        AddChildrenMenuItem_CompressFilesMenuItems(e);
      }
    }

    /// <summary>
    /// The zip verb is matched in the background switch of OnExecuteMenuItem, so it works for any
    /// number of children.
    /// </summary>
    static void AddChildrenMenuItem_CompressFilesMenuItems(GetMenuitemsEventArgs e)
    {
      e.Menu.AddItem(UiStrings.MENU_ITEM_ZIP, UiStrings.MENU_ITEM_ZIP_VERB, UiStrings.MENU_ITEM_ZIP_HELP).DefaultItem = false;
    }

    private void ActionCreateFolder()
    {
      // Write access is required; HasWriteCap(true) explains a refusal to the user.
      if (!HasWriteCap(true)) {
        return;
      }

      // Starts from the default new folder name and passes it through GetUniqueNewFolderPath.
      var outputPath = DirectoryUtils.GetUniqueNewFolderPath(Path.Combine(this.FullPath, UiStrings.NEW_FOLDER_NAME));
      try {
        Directory.CreateDirectory(outputPath);
      }
      catch (Exception err) {
        _logger.Warn("failed to create folder at " + outputPath, err);
        MessageBox.Show(err.Message, UiStrings.FAILED_TO_CREATE_FOLDER, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      // The folder is added to the view only after it exists on disk; the view is then refreshed
      // and the new item is selected and scrolled into view.
      var folder = new NsFolderItem(_sandboxName, outputPath);
      AddChild(folder);
      this.RefreshView();
      folder.Select(ItemSelectionCommand.EnsureVisibleAndSelect);
    }

    private void ActionCreateFileFromTemplate(TemplateType tp)
    {
      if (!HasWriteCap(true)) {
        return;
      }

      try {
        string filename;
        byte[] content;
        // Text and Markdown files start empty, the Office types use embedded bytes from UiStrings,
        // and the three template types read their file at this point, so a missing template throws
        // into the catch below.
        switch (tp) {
          case TemplateType.Txt:
            filename = UiStrings.NEW_TXT_NAME;
            content  = null;
            break;
          case TemplateType.Docx:
            filename = UiStrings.NEW_DOCX_NAME;
            content  = UiStrings.Word;
            break;
          case TemplateType.Xlsx:
            filename = UiStrings.NEW_XLSX_NAME;
            content  = UiStrings.Excel;
            break;
          case TemplateType.Pptx:
            filename = UiStrings.NEW_PPTX_NAME;
            content  = UiStrings.Powerpoint;
            break;
          case TemplateType.Ngm:
            filename = UiStrings.NEW_NGM_NAME;
            content  = File.ReadAllBytes(_ngmTemplatePath);
            break;
          case TemplateType.Nol:
            filename = UiStrings.NEW_NOL_NAME;
            content  = File.ReadAllBytes(_nolTemplatePath);
            break;
          case TemplateType.Nbmx:
            filename = UiStrings.NEW_NBMX_NAME;
            content  = File.ReadAllBytes(_nbmxTemplatePath);
            break;
          case TemplateType.Md:
            filename = UiStrings.NEW_MD_NAME;
            content  = null;
            break;
          default:
            throw new ArgumentOutOfRangeException("tp", $"Unknown template type {tp}");
        }

        var outputPath = DirectoryUtils.GetUniqueNewFilePath(Path.Combine(this.FullPath, filename));
        if (content == null) {
          // Null content creates a zero-length file whose stream is disposed at once, so the
          // handle is released before the item is added.
          using (File.Create(outputPath))
            ;
        }
        else {
          File.WriteAllBytes(outputPath, content);
        }

        var file = new NsFileItem(_sandboxName, outputPath);
        AddChild(file);
        this.RefreshView();
        file.Select(ItemSelectionCommand.EnsureVisibleAndSelect);
      }
      catch (Exception e) {
        // Any failure, including a missing template, is logged and shown in a message box, and no
        // item is added.
        _logger.Warn("failed to create file at " + tp, e);
        DialogResult result = MessageBox.Show(e.Message, UiStrings.FAILED_TO_CREATE_FILE, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private void ActionCompressToZipFile(NSEItem[] inputFiles)
    {
      // The selected items and this folder are passed together to the pipe client's CompressFiles.
      NsExtPipeClient.Instance.CompressFiles(inputFiles, this);
    }

    /// <summary>
    /// Verbs that do not depend on one selected item are matched first and return; the remaining
    /// verbs need exactly one child.
    /// </summary>
    public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
    {
      // deal with actions that doesn't rely on the current item
      #region Background menu item action <==#

      switch (e.MenuItem.Verb) {
        case UiStrings.MENU_ITEM_NEW_FOLDER_VERB:
          ActionCreateFolder();
          return;
        case UiStrings.MENU_ITEM_DOC_VERB:
          ActionCreateFileFromTemplate(TemplateType.Docx);
          return;
        case UiStrings.MENU_ITEM_PPT_VERB:
          ActionCreateFileFromTemplate(TemplateType.Pptx);
          return;
        case UiStrings.MENU_ITEM_XLS_VERB:
          ActionCreateFileFromTemplate(TemplateType.Xlsx);
          return;
        case UiStrings.MENU_ITEM_NGM_VERB:
          ActionCreateFileFromTemplate(TemplateType.Ngm);
          return;
        case UiStrings.MENU_ITEM_NOL_VERB:
          ActionCreateFileFromTemplate(TemplateType.Nol);
          return;
        case UiStrings.MENU_ITEM_NBMX_VERB:
          ActionCreateFileFromTemplate(TemplateType.Nbmx);
          return;
        case UiStrings.MENU_ITEM_MD_VERB:
          ActionCreateFileFromTemplate(TemplateType.Md);
          return;
        case UiStrings.MENU_ITEM_TXT_VERB:
          ActionCreateFileFromTemplate(TemplateType.Txt);
          return;
        case UiStrings.MENU_ITEM_VIEW_FOLDER_RECENT_UPDATES_VERB:
          NsExtPipeClient.Instance.ViewFolderRecentUpdates(FullPath);
          return;
        // Zip is matched here so that it works with several children, which the single-item switch
        // below never sees.
        case UiStrings.MENU_ITEM_ZIP_VERB:
          ActionCompressToZipFile(e.Children);
          return;
      }
      #endregion

      // deal with actions that relies on the current item
      string path = "";
      // With zero or several children an unmatched verb ends without action; with one child it
      // reaches the switch below, and an unknown verb throws.
      if (e.Children.Length == 1) {
        NsFileItem  file           = e.Children[0] as NsFileItem;
        NsFolderItem folder         = e.Children[0] as NsFolderItem;

        // path stays empty if the child is neither a file item nor a folder item.
        if (file != null) {
          path = file.FullPath;
        }
        else if (folder != null) {
          path = folder.FullPath;
        }

        switch (e.MenuItem.Verb) {
          case UiStrings.MENU_ITEM_GET_SAHRE_LINK_VERB:
            NsExtPipeClient.Instance.GetShareLink(path);
            return;
          case UiStrings.MENU_ITEM_VIEW_FILE_HISTORY_VERB:
            NsExtPipeClient.Instance.ViewFileHistory(path);
            return;
          case UiStrings.MENU_ITEM_OPEN_WITH_VERB:
            // Open-with and download need a file; for a folder, file is null and OpenFile returns
            // at once.
            OpenFile(file, FileOpenType.OpenWith, false);
            return;
          case UiStrings.MENU_ITEM_ADD_BOOKMARK_VERB:

            NsExtPipeClient.Instance.AddBookmark(path);
            return;
          case UiStrings.MENU_ITEM_VIEW_RECENT_UPDATES_VERB:
            NsExtPipeClient.Instance.ViewFolderRecentUpdates(path);
            return;
          case UiStrings.MENU_ITEM_SYNC_FILE_OR_FOLDER_VERB:
            NsExtPipeClient.Instance.DownloadPlaceholderFolder(path, true);
            return;
          case UiStrings.UPLOAD_AND_SYNC_VERB:
            NsExtPipeClient.Instance.UploadFileImmediately(path);
            return;
          case UiStrings.DOWNLOAD_AND_SYNC_VERB:
            OpenFile(file, FileOpenType.Open, true);
            return;
          case UiStrings.MENU_ITEM_FREE_UP_SPACE_VERB:
            NsExtPipeClient.Instance.FreeUpFolderSpace(path);
            return;
          case UiStrings.MENU_ITEM_SET_PERMISSION_VERB:
            NsExtPipeClient.Instance.SetPermission(path);
            return;
          case UiStrings.MENU_ITEM_CREATE_DESKTOP_SHORTCUT_VERB:
            IntPtr pidl;

            // Mirror items reuse the shell item's absolute id list, and other items get one built
            // from the path; the finally block frees it after the link is written.
            if (MirrorHelper.IsPathInMirror(path)) {
              pidl = e.Children[0].PidlAbsolute;
            }
            else {
              pidl = ShellHelper.GetPIDLFromPath(path);
            }

            try {
              var desktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
              // The link is placed on the desktop, named after the item's base name plus a fixed
              // suffix.
              var baseName          = Path.GetFileNameWithoutExtension(path) + " 的快捷方式";
              var dest              = Path.Combine(desktopFolderPath, baseName);
              ShellLinkHelper.CreateOrUpdateShellLink(path, pidl, dest);
            }
            finally {
              Marshal.FreeCoTaskMem(pidl);
            }

            return;
        }

        // Reached only for a single child whose verb matched neither switch.
        throw new InvalidOperationException("unknown action for " + e.MenuItem.Verb);
      }
    }

    #region Sorting

    public override int CompareTo(NSEItem otherItem, ShellColumn column)
    {
      // Folders sort before files whatever the column.
      if (otherItem is NsFileItem)
        return -1;

      var otherFolder = otherItem as NsFolderItem;
      // Items of any other kind compare as equal.
      if (otherFolder == null)
        return 0;

      // Only name, modified time and availability are compared; every other column leaves the
      // order as equal.
      switch (column.Index) {
        case 0:
          return StringUtils.StrCmpLogicalW(this.Name, otherFolder.Name);
        case 2:
          return this.Mtime.CompareTo(otherFolder.Mtime);
        case 5:
          return IsDataPinned().CompareTo(otherFolder.IsDataPinned());
        default:
          return 0;
      }
    }

    #endregion

    public override bool IsValid()
    {
      // Validity follows whether the directory still exists at FullPath, so an item whose folder
      // was renamed or removed on disk turns invalid.
      return Directory.Exists(FullPath);
    }

    public override bool ShouldDoBackgroundEnumeration()
    {
      return true;
    }

    public override string ToString()
    {
      return FullPath; // For ISecurityInformation.GetObjectInformation
    }

    protected bool HasWriteCap(bool notifyUser = false)
    {
      // An empty path means no write access.
      if (string.IsNullOrEmpty(FullPath)) {
        return false;
      }

      try {
        // The ACL comes from the pipe client as a number cast to SandboxACL.Caps; a failed query
        // counts as no write access and shows no message.
        var result = SandboxACL.HasWriteCap((SandboxACL.Caps)NsExtPipeClient.Instance.GetPathAcl(FullPath));
        // The message appears only for an actual denial, and only when notifyUser is set.
        if (!result && notifyUser) {
          MessageBox.Show(string.Format(UiStrings.DO_NOT_HAVE_WRITE_ACCESS, Path.GetFileName(FullPath)), UiStrings.MESSAGE_BOX_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        return result;
      }
      catch (Exception e) {
        _logger.Warn("failed to get acl for path " + FullPath, e);
        return false;
      }
    }


    bool IsDataPinned()
    {
      return false;
    }

    void OpenFile(NsFileItem file, FileOpenType fileOpenType, bool updateViewAfterwards)
    {
      // A null file is ignored, so callers may pass the result of a failed cast.
      if (file == null) {
        return;
      }

      // Attributes are refreshed first so the placeholder check below sees the current state.
      file.UpdateAttributesFromAds();

      // Local files open directly, and opens with version display are reported through the pipe
      // client; placeholders are handed to the pipe client to download and open, together with
      // updateViewAfterwards.
      if (!EvroTorPlaceholder.IsPlaceholder(file.FullPath)) {
        ShellHelper.OpenTargetFile(file.FullPath, fileOpenType);
        if (fileOpenType == FileOpenType.OpenInShowVersions) {
          NsExtPipeClient.Instance.NotifyFileBeingOpened(file);
        }
      }
      else {
        NsExtPipeClient.Instance.DownloadFileAndOpen(file.FullPath, fileOpenType, updateViewAfterwards);
      }

      // The view and the file item are refreshed once the open or download request has been made.
      RefreshView();
      file.NotifyUpdated();
    }
  }
}
