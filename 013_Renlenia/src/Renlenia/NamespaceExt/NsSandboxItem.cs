/*
 * Presents a sandbox as a folder item in a shell namespace extension, backed by a local directory
 * at FullPath. A static constructor builds one column set shared by all sandboxes, and
 * GetColumnValueEx and CompareTo pick values by each column's position in that set. GetChildren
 * reads the directory on each call and wraps subfolders and files in NsFolderItem and NsFileItem.
 * Attributes, icons and overlays are derived from the sync and privacy flags, from icon files on
 * disk and from a named-pipe query. Serialize writes a tag byte followed by every constructor
 * argument in a fixed order.
 */
using App.Logging;
using log4net;
using LogicNP.EZNamespaceExtensions;
using LogicNP.EZNamespaceExtensions.PropertySystem;
using Renlenia.NamespaceExt.NamedPipe;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Renlenia.NamespaceExt
{
    public class NsSandboxItem : NsFolderItem
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof( NsSandboxItem));

        /// <summary>
        /// These flags are set once in the constructor. IsSyncedToDisk drives the availability
        /// column, ghosting and sorting, IsPrivate picks the folder icon, and Serialize writes all
        /// of them.
        /// </summary>
        private readonly bool _isDefault;
        private readonly bool _isSyncedToDisk;
        private readonly long _sandboxId;
        private readonly bool _isPrivate;
        /// <summary>
        /// 是否为沙箱创建者
        /// </summary>
        private readonly bool _isOwner;

        /// <summary>
        /// Runs once for the type, so every sandbox shares the same columns; the position in the
        /// array is the column.Index that GetColumnValueEx and CompareTo switch on.
        /// </summary>
        static NsSandboxItem()
        {
            var srcCOlumn = new ShellColumn(UiStrings.COLUMN_NAME)
            {
                FormatIdentifier = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC"),
                PropertyIdentifier = 10,
                Width = 50,
            };
            ShellColumn statusColum = new ShellColumn(UiStrings.COLUMN_STATUS)
            {
                FormatIdentifier = NsPropertyConstants.NsSycnStateFormatId,
                PropertyIdentifier = 101,
                Width = 10,
            };
            ShellColumn typeColumn = new ShellColumn(UiStrings.COLUMN_TYPE)
            {
                FormatIdentifier = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC"),
                PropertyIdentifier = 4,
                Width = 20,
            };
            // Unlike the other three columns, this one sets no format or property identifier, so
            // its text comes only from GetColumnValueEx.
            ShellColumn availbilityColumn = new ShellColumn(UiStrings.COLUMN_AVAILABILITY)
            {
                Width = 15,
            };

            Columns = new ShellColumn[] {
            srcCOlumn,
            statusColum,
            typeColumn,
            availbilityColumn
            };
        }

        /// <summary>
        /// Name and FullPath are assigned again after the base constructor, so the display name is
        /// sandboxName and the backing folder is localAbsPath.
        /// </summary>
        public NsSandboxItem(
            long sandboxId,
            string sandboxName,
            bool isDefault,
            bool isPrivate,
            bool isOwner,
            bool isSyncedToDisk,
            string localAbsPath)
            : base(sandboxName, localAbsPath)
        {
            this._sandboxId = sandboxId;
            Name = sandboxName;
            this._isDefault = isDefault;
            this._isPrivate = isPrivate;
            this._isOwner = isOwner;
            this._isSyncedToDisk = isSyncedToDisk;
            FullPath = localAbsPath;
        }

        public bool IsDefault
        {
            get { return _isDefault; }
        }

        public bool IsSyncedToDisk
        {
            get { return _isSyncedToDisk; }
        }

        public long SandboxId
        {
            get { return _sandboxId; }
        }

        public bool IsPrivate
        {
            get { return _isPrivate; }
        }

        public bool IsOwner
        {
            get { return _isOwner; }
        }

        #region basic namespace extension operations

        public static ShellColumn[] Columns { get; private set; }

        public override bool GetColumnValueEx(ref VARIANT value, ShellColumn column)
        {
            switch (column.Index)
            {
                case 0:
                    {
                        value.SetValue(Name);
                        return true;
                    }

                // The status column reports success without setting value.
                case 1:
                    {
                        return true;
                    }

                case 2:
                    {
                        value.SetValue(UiStrings.TYPE_SYNC_FOLDER);
                        return true;
                    }

                case 3:
                    {
                        value.SetValue(this.IsSyncedToDisk ? UiStrings.COLUMN_VALUE_AVAILABLE_OFFLINE : UiStrings.COLUMN_VALUE_ONLINE_ONLY);
                        return true;
                    }
            }

            return false;
        }

        public override IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            // Refreshes the shared context before the directory is read, so the listing is built
            // only after that check has run.
            NsExtContext.Instance.CheckAndRefresh();
            ArrayList children = new ArrayList();
            // The leaf name of FullPath is passed as the first argument to every child; for a path
            // ending in "Docs" each child receives "Docs".
            string containingDir = Pri.LongPath.Path.GetFileName(FullPath);
            foreach (var localSubDir in System.IO.Directory.EnumerateDirectories(FullPath))
            {
                if ((e.ChildrenType & ChildrenTypes.CHILDREN_FOLDERS) != 0)
                {
                    NsFolderItem subFolder = new NsFolderItem(containingDir, localSubDir);
                    children.Add(subFolder);
                }
            }
            foreach (string localSubFile in System.IO.Directory.EnumerateFiles(FullPath))
            {
                if ((e.ChildrenType & ChildrenTypes.CHILDREN_FILES) != 0)
                {
                    // Files whose names start with a dot, such as ".sync", are skipped; subfolders
                    // get no such filter.
                    if (!Pri.LongPath.Path.GetFileName(localSubFile).StartsWith("."))
                    {
                        NsFileItem subFile = new NsFileItem(containingDir, localSubFile);
                        children.Add(subFile);
                    }
                }
            }

            return children;
        }

        public override FileDescriptor GetFileDescriptor()
        {
            return new FileDescriptor()
            {
                FileName = Name,
                Attributes = FileAttributes.Directory | FileAttributes.Normal,
            };
        }

        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            // Starts from a fixed set of flags. Contents is added only when the caller requested
            // it, while copy, link and drop target are added on every call.
            NSEItemAttributes attributes = (NSEItemAttributes)2013265928;
            if ((requested & NSEItemAttributes.NSEITEM_CONTENTS) != 0)
            {
                attributes |= NSEItemAttributes.NSEITEM_CONTENTS;
            }

            attributes |= NSEItemAttributes.NSEITEM_CANCOPY |
                NSEItemAttributes.NSEITEM_CANLINK |
                NSEItemAttributes.NSEITEM_DROPTARGET;

            // A sandbox that is not synced to disk is drawn ghosted, which matches the online-only
            // text in column 3.
            if (!this.IsSyncedToDisk)
            {
                attributes |= NSEItemAttributes.NSEITEM_GHOSTED;
            }

            return attributes;
        }

        public override void GetOverlayIcon(GetOverlayIconEventArgs e)
        {
            // The overlay path is fetched over the pipe on each call; an empty path or a missing
            // file yields no overlay rather than a broken icon.
            var overlayIconFile = IconOverlayPipeClient.Instance.GetItemStateInfo(FullPath).OverlayIcon;
            if (string.IsNullOrEmpty(overlayIconFile) || !Pri.LongPath.File.Exists(overlayIconFile))
            {
                e.OverlayIconType = OverlayIconType.NSEOVERLAY_NOICON;
                return;
            }

            e.OverlayIconType = OverlayIconType.NSEOVERLAY_ICONFILE;
            e.IconFile = overlayIconFile;
        }

        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            var personalSyncFolderIconFile = DirectoryUtils.PATH_PERSONAL_SYNC_FOLDER_ICON;
            var librarySyncFolderIconFile = DirectoryUtils.PATH_SHARED_SYNC_FOLDER_ICONS;
            // Custom icons are used only when both icon files exist. A private sandbox then gets
            // the personal icon, and any other gets the shared one. If either file is missing, the
            // base class chooses the icon.
            if (Pri.LongPath.File.Exists(personalSyncFolderIconFile))
            {
                if (Pri.LongPath.File.Exists(librarySyncFolderIconFile))
                {
                    e.IconExtractMode = IconExtractMode.NSEIED_ICONFILE;
                    e.IconFile = IsPrivate ? personalSyncFolderIconFile : librarySyncFolderIconFile;
                    return;
                }
            }
            base.GetIconFileAndIndex(e);
        }

        #endregion

        #region NsExtItem interface implementations

        public override void Serialize(BinaryWriter writer)
        {
            // The leading byte tags the record type. Any reader must consume the fields after it
            // in exactly this order, since BinaryWriter writes them back to back with no field
            // names.
            writer.Write((byte)3);
            writer.Write(SandboxId);
            writer.Write(Name);
            writer.Write(IsDefault);
            writer.Write(IsPrivate);
            writer.Write(IsOwner);
            writer.Write(IsSyncedToDisk);
            writer.Write(FullPath);
        }

        public override bool OnChangeName(ChangeNameEventArgs e)
        {
            // Returning false refuses every rename, so the shell cannot change a sandbox's name.
            return false;
        }

        public override int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            {
                NsSandboxItem other = otherItem as NsSandboxItem;
                if (other == null)
                {
                    // Against an item that is not a sandbox, this item always ranks after it.
                    return 1;
                }

                switch (column.Index)
                {
                    case 0:
                        return StringUtils.StrCmpLogicalW(Name, other.Name);
                    case 3:
                        // Booleans order false before true, so online-only sandboxes come before
                        // synced ones in ascending order.
                        return IsSyncedToDisk.CompareTo(other.IsSyncedToDisk);
                }

                // The status and type columns compare as equal, so they never reorder sandboxes.
                return 0;
            }
        }
        #endregion
    }
}
