/*
 * Presents one file of a sandbox as an item in a shell namespace extension: its name, icon,
 * thumbnail, attributes, column values, content stream, sync status and rename. Placeholder files
 * are handled differently from local files. Their size, modified time and thumbnail come from the
 * placeholder data, its alternate data stream, or the named-pipe clients. Local files are read
 * directly. The item's state is FullPath plus a lazily cached type, offline flag and FileInfo, all
 * cleared together on rename. Size and Mtime are filled only by UpdateAttributesFromAds, which the
 * column, compare, stream and descriptor methods call before reading them.
 */
extern alias ComServer;
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Logging;
using Humanizer;
using LogicNP.EZNamespaceExtensions;
using Renlenia.Common;
using Renlenia.Common.Exceptions;
using Renlenia.NamespaceExt.NamedPipe;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;
// The thumbnail helper of the shell side (009), not the client's class of the same name.
using ImageHelper = ComServer::SolsaTec.Helpers.ImageHelper;

namespace Renlenia.NamespaceExt
{
    public class NsFileItem : NSEItem
    {
        /// <summary>
        /// Backing field for _fileInfoObj. Null means not yet created, and OnChangeName sets it
        /// back to null.
        /// </summary>
        private FileInfo _fileInfo;

        /// <summary>
        /// Neither argument is checked here, so an item can describe a path that does not exist;
        /// IsValid reports that case later.
        /// </summary>
        public NsFileItem(string sandboxName, string fullPath)
        {
            _sandboxName = sandboxName;
            FullPath = fullPath;
        }

        private static readonly ILog _log = LogManager.GetLogger(typeof(NsFileItem));

        private string _fullPath;
        /// <summary>
        /// The setter is private and is changed only by OnChangeName, after File.Move has
        /// succeeded.
        /// </summary>
        public string FullPath
        {
            get
            {
                return _fullPath;
            }
            private set
            {
                _fullPath = value;
            }
        }

        private string _type;
        /// <summary>
        /// Used only by Serialize, which writes it ahead of the path.
        /// </summary>
        private readonly string _sandboxName;
        /// <summary>
        /// Null means not yet computed; the getter fills it on first read.
        /// </summary>
        private bool? _isAvailableOffline;

        /// <summary>
        /// The global HideFileExt setting is read on every call, so changing it affects items that
        /// already exist. For example, C:\x\report.pdf gives "report.pdf" when extensions are shown
        /// and "report" when they are hidden. This value backs the display name, the info tip, the
        /// name column and name sorting.
        /// </summary>
        public string FileName
        {
            get
            {
                if (!NsExtContext.Instance.HideFileExt)
                {
                    return Path.GetFileName(FullPath);
                }
                else
                {
                    return Path.GetFileNameWithoutExtension(FullPath);
                }
            }
        }
        public string Type
        {
            get
            {
                // IsNullOrEmpty is used, so an empty result from GetFileTypeFromExtension is
                // recomputed on every read rather than cached.
                if (string.IsNullOrEmpty(_type))
                {
                    // The type is computed from the extension and kept until a rename.
                    _type = Utils.GetFileTypeFromExtension(FullPath);
                }
                return _type;
            }
        }
        public bool IsAvailableOffline
        {
            get
            {
                if (_isAvailableOffline == null)
                {
                    // Cached on first read and reset only on rename, so the value does not change when the
                    // file is hydrated or dehydrated while this item exists.
                    _isAvailableOffline = !EvroTorPlaceholder.IsPlaceholder(FullPath);
                }
                // True means the path is not a placeholder, so a local file counts as available
                // offline.
                return (bool)_isAvailableOffline;
            }
        }

        private FileInfo _fileInfoObj
        {
            get
            {
                if (_fileInfo == null)
                {
                    // The FileInfo is created once and refreshed only on rename, so Exists, Length and the
                    // timestamps can be stale after the file changes on disk. A rename discards it
                    // so it describes the new path.
                    _fileInfo = new FileInfo(FullPath);
                }
                return _fileInfo;
            }
        }

        private long _size;
        /// <summary>
        /// Stays 0 until UpdateAttributesFromAds runs for an existing file.
        /// </summary>
        public long Size
        {
            get
            {
                return _size;
            }
            private set
            {
                _size = value;
            }
        }

        private DateTime _mtime;
        /// <summary>
        /// Stays DateTime.MinValue until UpdateAttributesFromAds runs for an existing file. It is
        /// converted with ToLocalTime before display.
        /// </summary>
        public DateTime Mtime
        {
            get
            {
                return _mtime;
            }
            private set
            {
                _mtime = value;
            }
        }

        // icons & thumbnail
        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            // The shell takes the icon from the file at FullPath itself, so placeholders show the
            // icon of their extension.
            e.IconExtractMode = IconExtractMode.SOURCE_FILE_ITSELF;
            e.IconFile = FullPath;
        }

        public override CachingPolicy GetThumbnailCachingPolicy()
        {
            return CachingPolicy.UNTIL_INVALID;
        }

        /// <summary>
        /// There are two paths. For a placeholder, only image files with a CmdBean get a thumbnail.
        /// If the ADS thumbnail is not valid, one is requested over the pipe; a non-empty reply is
        /// used and the method returns. Otherwise it falls through to the ADS stream. For a local
        /// file, the file must exist, be non-empty and be an image, and the thumbnail is made at
        /// the requested width and height. Any exception is only logged.
        /// </summary>
        public override void GetThumbnail(GetThumbnailEventArgs e)
        {
            try
            {
                if (EvroTorPlaceholder.IsPlaceholder(FullPath))
                {
                    var placeholder = EvroTorPlaceholder.Read(FullPath);
                    if (placeholder?.CmdBean != null)
                    {
                        if (ImageHelper.IsImageFile(FullPath))
                        {
                            // Gets thumbnail from the server if ads stream is not valid.
                            if (!EvroTorPlaceholder.HasValidThumbnailAdsStream(FullPath))
                            {
                                // The table id, original size and version from the placeholder are
                                // sent with the request, together with the fixed maximum width
                                // NsDefines.THUMBNAIL_MAX_WIDTH.
                                var tblId = placeholder.CmdBean.tblId;
                                var originalFileSize = placeholder.OriginalFileSize;
                                var version = placeholder.CmdBean.version;
                                using (var thumbnailStream = NsExtPipeClient.Instance.GetThumbnailStream(FullPath, tblId, NsDefines.THUMBNAIL_MAX_WIDTH, originalFileSize, version))
                                {
                                    using (var ms = new System.IO.MemoryStream())
                                    {
                                        // The pipe stream is copied into memory so its length can
                                        // be checked and the Bitmap can decode from a seekable
                                        // stream.
                                        thumbnailStream.CopyTo(ms);
                                        if (ms.Length > 0)
                                        {
                                            using (var image = new Bitmap(ms))
                                            {
                                                // GDI+ needs the source stream to stay open for a
                                                // Bitmap's lifetime. A copy is therefore handed to
                                                // the shell before the MemoryStream is disposed.
                                                e.Thumbnail = new Bitmap(image);
                                            }
                                            return;
                                        }
                                    }
                                }
                            }

                            // Reached when the ADS thumbnail is valid, or when the server reply
                            // was empty. A null or zero-length ADS stream leaves e.Thumbnail
                            // unset.
                            using (var thumbnailStream = EvroTorPlaceholder.ReadAdsThumbnailStream(FullPath))
                            {
                                if (thumbnailStream != null)
                                {
                                    if (thumbnailStream.Length > 0)
                                    {
                                        using (var image = new Bitmap(thumbnailStream))
                                        {
                                            e.Thumbnail = new Bitmap(image);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (_fileInfoObj.Exists)
                    {
                        if (_fileInfoObj.Length > 0)
                        {
                            if (ImageHelper.IsImageFile(FullPath))
                            {
                                var image = ImageHelper.GetThumbnailForNamespaceExt(FullPath, e.Width, e.Height, true);
                                // This copy is likewise detached from whatever
                                // GetThumbnailForNamespaceExt returned.
                                e.Thumbnail = image != null ? new Bitmap(image) : null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged as a warning and not rethrown, so the shell just gets no
                // thumbnail.
                _log.Warn($"Failed to get thumbnail for file: {FullPath}", ex);
            }
        }

        // basic properties
        public override string GetInfoTip()
        {
            return FileName;
        }

        public override string GetDisplayName()
        {
            return FileName;
        }

        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            // The requested mask is ignored; this fixed set is always returned, and GHOSTED may be
            // added below.
            NSEItemAttributes attributes = NSEItemAttributes.CANCOPY |
                NSEItemAttributes.CANMOVE |
                NSEItemAttributes.CANLINK |
                NSEItemAttributes.STORAGE |
                NSEItemAttributes.CANRENAME |
                NSEItemAttributes.CANDELETE |
                NSEItemAttributes.HASPROPSHEET |
                NSEItemAttributes.STREAM |
                NSEItemAttributes.FILESYSTEM;

            // GHOSTED is added only for paths inside the mirror that are placeholders.
            if (MirrorHelper.IsPathInMirror(FullPath))
            {
                // Mark the file as an online-only file if its a placeholder.
                if (!this.IsAvailableOffline)
                {
                    attributes |= NSEItemAttributes.GHOSTED;
                }
            }

            return attributes;
        }

        // columns and content
        public override bool GetColumnValueEx(ref LogicNP.EZNamespaceExtensions.PropertySystem.VARIANT value, ShellColumn column)
        {
            // Column indices are 0 name, 1 blank, 2 date modified, 3 type, 4 size and 5
            // availability. The same numbering is used by CompareTo and the view column lists.
            int columnIndex = column.Index;

            switch (columnIndex)
            {
                // Name
                case 0:
                    value.SetValue(FileName);
                    return true;
                case 1:
                    // Column 1 reports success without setting a value, so its cell stays empty.
                    return true;
                // Date Modified
                case 2:
                    // Mtime is refreshed first because nothing else sets it.
                    UpdateAttributesFromAds();
                    // PT_DEFAULT gets a display string in the current culture; any other requested
                    // type gets the DateTime itself.
                    if (value.vt == LogicNP.EZNamespaceExtensions.PropertySystem.PropertyType.PT_DEFAULT)
                    {
                        value.SetValue(Mtime.ToLocalTime().ToString(System.Globalization.CultureInfo.CurrentCulture));
                    }
                    else
                    {
                        value.SetValue(Mtime.ToLocalTime());
                    }
                    return true;
                // Type
                case 3:
                    value.SetValue(Type);
                    return true;
                // Size
                case 4:
                    UpdateAttributesFromAds();
                    if (value.vt == LogicNP.EZNamespaceExtensions.PropertySystem.PropertyType.PT_DEFAULT)
                    {
                        // Humanizer formats the byte count with up to two decimals for display.
                        // The typed branch below keeps the raw long.
                        value.SetValue(Size.Bytes().ToString("#.##"));
                    }
                    else
                    {
                        value.SetValue(Size);
                    }
                    return true;
                // Availability
                case 5:
                    value.SetValue(IsAvailableOffline ? UiStrings.COLUMN_VALUE_AVAILABLE_OFFLINE : UiStrings.COLUMN_VALUE_ONLINE_ONLY);
                    return true;
                default:
                    break;
            }
            // Any column index other than 0 to 5 is reported as unhandled.
            return false;
        }

        public override System.IO.Stream GetStream()
        {
            // This refreshes Size, which the download decision below depends on.
            UpdateAttributesFromAds();
            if (EvroTorPlaceholder.IsPlaceholder(FullPath))
            {
                // Downloads the file content unless the placeholder is valid and the original file is empty.
                if (!EvroTorPlaceholder.IsAdsValid(FullPath) || this.Size > 0)
                {
                    return NsExtPipeClient.Instance.DownloadFileAsStream(FullPath);
                }
            }
            return File.OpenRead(FullPath);
        }

        /// <summary>
        /// Builds the descriptor the shell uses for copy and drag. Size and last-write time are
        /// placeholder-aware, but creation and access times come from the cached FileInfo. The name
        /// always keeps its extension, whatever HideFileExt says.
        /// </summary>
        public override FileDescriptor GetFileDescriptor()
        {
            UpdateAttributesFromAds();
            var fileDescriptor = new FileDescriptor
            {
                FileName = Path.GetFileName(FullPath),
                FileSize = this.Size,
                CreationTime = _fileInfoObj.CreationTime,
                LastAccessTime = _fileInfoObj.LastAccessTime,
                LastWriteTime = this.Mtime,
                Attributes = System.IO.FileAttributes.Normal,
                ShowProgressDialog = true,
            };
            
            return fileDescriptor;
        }

        public override string GetDisplayNameEx(DisplayNameFlags flags)
        {
            // Parsing requests get the full file system path; every other request gets the
            // possibly extension-less FileName.
            if ((flags & DisplayNameFlags.FORPARSING) != 0)
            {
                return FullPath;
            }
            else
            {
                return this.GetDisplayName();
            }
        }

        public override void GetOverlayIcon(GetOverlayIconEventArgs e)
        {
            // The overlay path comes from the icon overlay pipe. A missing path, or one that does
            // not exist on disk, results in no overlay.
            var iconPath = IconOverlayPipeClient.Instance.GetItemStateInfo(FullPath).OverlayIcon;
            if (string.IsNullOrEmpty(iconPath) || !File.Exists(iconPath))
            {
                e.OverlayIconType = OverlayIconType.NO_THREAD_SAFE_OVERLAY_ICON;
                return;
            }

            e.OverlayIconType = OverlayIconType.THREAD_SAFE_WITH_SYSTEM_IMAGELIST;
            e.IconFile = iconPath;
            // The overlay is taken as the first icon in that file.
            e.IconIndex = 0;
        }

        protected override SyncStatus GetSyncStatus()
        {
            var itemStateInfo = IconOverlayPipeClient.Instance.GetItemStateInfo(FullPath);
            // Maps the pipe's object state to the library's sync status. NO_SYNCED is split by the
            // legacy pin check, and CONFLICT by whether the file is a placeholder. Unlisted states
            // fall back to the base class.
            switch (itemStateInfo.ObjectState)
            {
                case ObjectState.SYNCED:
                    return SyncStatus.SYNCHRONIZED;
                case ObjectState.NO_SYNCED:
                {
                    if (ItemPinHelper.IsDataPinnedLegacy(FullPath))
                    {
                        return SyncStatus.AVAILABLE_OFFLINE;
                    }
                    else
                    {
                        return SyncStatus.NOT_AVAILABLE_OFFLINE;
                    }
                }
                case ObjectState.SYNCING:
                case ObjectState.DOWNLOADING:
                {
                    return SyncStatus.PARTIALLY_AVAILABLE_OFFLINE;
                }
                case ObjectState.CONFLICT:
                {
                    if (EvroTorPlaceholder.IsPlaceholder(FullPath))
                    {
                        return SyncStatus.UNHANDLED_CONFLICT_ONLINE_ONLY;
                    }
                    else
                    {
                        return SyncStatus.UNHANDLED_CONFLICT;
                    }
                }
                case ObjectState.UPLOADING:
                {
                    return SyncStatus.OUT_OF_SYNC;
                }
                case ObjectState.NOT_EXIST:
                case ObjectState.IGNORED:
                {
                    return SyncStatus.NO_STATUS;
                }
                default:
                    return base.GetSyncStatus();
            }
        }
        
        public override int[] GetContentViewColumnIndices()
        {
            return new int[] { 0, 1, 2, 3, 4, 5 };
        }
        
        public override int[] GetPreviewDetailsColumnIndices()
        {
            return new int[] { 0, 1, 2, 3, 4, 5 };
        }
        
        public override int[] GetTileViewColumnIndices()
        {
            // The tile view lists every column except 0.
            return new int[] { 1, 2, 3, 4, 5 };
        }
        
        public override int[] GetXPTaskPaneColumnIndices()
        {
            return new int[] { 0, 1, 2, 3, 4, 5 };
        }

        /// <summary>
        /// Each string is preceded by the byte 1, with the sandbox name first and then the path;
        /// anything reading this data must consume it in that order.
        /// </summary>
        public override void Serialize(System.IO.BinaryWriter writer)
        {
            writer.Write((byte)1);
            writer.Write(_sandboxName);
            writer.Write((byte)1);
            writer.Write(FullPath);
        }
        
        public override bool OnChangeName(ChangeNameEventArgs e)
        { 
            // An empty or null new name is rejected before any file operation.
            if (String.IsNullOrEmpty(e.NewName))
                return false;

            try
            {
                string ext = Path.GetExtension(FullPath);
                string parentFolder = Path.GetDirectoryName(FullPath);
                string newName = e.NewName;
                // With extensions hidden, the user edits the name without its extension, so the
                // old one is appended. For example, report.pdf renamed to "summary" becomes
                // summary.pdf.
                if(NsExtContext.Instance.HideFileExt)
                {
                    newName += ext;
                }
                string newFilePath = Path.Combine(parentFolder, newName);
                string newExt = Path.GetExtension(newFilePath);
                
                // Asks for confirmation when user is attempting to modify the file ext.
                if (!ext.Equals(newExt, StringComparison.OrdinalIgnoreCase))
                {
                    var result = MessageBox.Show(UiStrings.MESSAGE_BOX_TEXT_RENAME_CONFIRMATION
                        , UiStrings.MESSAGE_BOX_CAPTION_RENAME, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (result != DialogResult.Yes)
                    {
                        return false;
                    }
                }

                // The move happens before FullPath changes. If it throws, for example because the
                // target exists, the item keeps its old path and the catch returns false.
                File.Move(FullPath, newFilePath);
                FullPath = newFilePath;
                // These caches describe the old path and are rebuilt on next use. Size and Mtime
                // are not cleared here; the next UpdateAttributesFromAds replaces them.
                _fileInfo = null;
                _type = null;
                _isAvailableOffline = null;
                // Tells the shell the item changed so it refreshes the view.
                NotifyUpdated();
                return true;
            }
            catch (Exception ex)
            {
                _log.Warn($"Unable to rename file with ChangeNameEventArgs: {FullPath}", ex);
                return false;
            }
        }

        public override bool IsValid()
        {
            // The item stays valid only while a file exists at FullPath; a placeholder file counts
            // as existing.
            return File.Exists(FullPath);
        }

        // compare
        public override int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            // Any folder item, or any other non-file item, makes this file compare greater, which
            // places files after them.
            if (otherItem is NsFolderItem) return 1;
            var otherFileItem = otherItem as NsFileItem;
            if (otherFileItem == null) return 1;

            int columnIndex = column.Index;
            switch (columnIndex)
            {
                // Name
                case 0:
                    return StringUtils.StrCmpLogicalW(this.FileName, otherFileItem.FileName);
                // Date Modified
                case 2:
                    // Both items are refreshed because Size and Mtime are set only by
                    // UpdateAttributesFromAds.
                    this.UpdateAttributesFromAds();
                    otherFileItem.UpdateAttributesFromAds();
                    return Mtime.CompareTo(otherFileItem.Mtime);
                // Type
                case 3:
                    return StringUtils.StrCmpLogicalW(Type, otherFileItem.Type);
                // Size
                case 4:
                    this.UpdateAttributesFromAds();
                    otherFileItem.UpdateAttributesFromAds();
                    return Size.CompareTo(otherFileItem.Size);
                // Availability
                case 5:
                    // Boolean order puts false first, so online-only files sort before offline
                    // ones in ascending order.
                    return IsAvailableOffline.CompareTo(otherFileItem.IsAvailableOffline);
                default:
                    // Column 1 and unknown columns treat all files as equal.
                    return 0;
            }
        }

        /// <summary>
        /// Starts from the cached FileInfo length and write time, which can be stale. For a
        /// placeholder, these are replaced with the original file size and, when present, the
        /// server's modified time. If the file does not exist, Size and Mtime keep their previous
        /// values. Only PlaceholderDataCorruptedException is caught, so other read errors reach the
        /// caller.
        /// </summary>
        public void UpdateAttributesFromAds()
        {
            if (_fileInfoObj.Exists)
            {
                Size = _fileInfoObj.Length;
                Mtime = _fileInfoObj.LastWriteTime;

                // Returns the prefetched file size and modified time if it is placeholder.
                if (EvroTorPlaceholder.IsPlaceholder(FullPath))
                {
                    try
                    {
                        var placeHolder = EvroTorPlaceholder.Read(FullPath);
                        if (placeHolder != null)
                        {
                            Size = placeHolder.OriginalFileSize;
                            var obmLastTimeModified = placeHolder.CmdBean?.exAttr?.ModifiedTimeInSeconds;
                            // A missing or non-positive time, such as 0, keeps the FileInfo write
                            // time while Size still takes the original size.
                            if (obmLastTimeModified.HasValue && obmLastTimeModified > 0)
                            {
                                Mtime = DateTimeUtils.UnixEpochSecondsToLocalTime(obmLastTimeModified.Value);
                            }
                        }
                    }
                    catch (PlaceholderDataCorruptedException)
                    {
                        // With corrupted data, the local length and write time set above are kept.
                        _log.Warn($"NS: In function updateAttributesFromAds, file is corrupted: {FullPath}");
                    }
                }
            }
        }

        public override string ToString()
        {
            return FullPath;
        }
    }
}
