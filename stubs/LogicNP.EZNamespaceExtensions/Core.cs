// Stand-in for the core of the LogicNP EZNamespaceExtensions library (commercial, not in the tree, not
// served): the base classes NSEFolder/NSEItem the extension (013) derives from, their event arguments,
// menus, data objects and enums - the members 013 calls and overrides, written from those callers. The
// host (Explorer asking a shell folder for children, columns, menus, drag and drop) is not here: this
// keeps the items' tree, selection and registration in memory so the extension's own code can run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LogicNP.EZNamespaceExtensions.PropertySystem;

namespace LogicNP.EZNamespaceExtensions
{
    [Flags]
    public enum DisplayNameFlags
    {
        SHGDN_NORMAL = 0x0,
        SHGDN_INFOLDER = 0x1,
        SHGDN_FOREDITING = 0x1000,
        SHGDN_FORADDRESSBAR = 0x4000,
        SHGDN_FORPARSING = 0x8000,
        FORPARSING = SHGDN_FORPARSING
    }

    public enum CachingPolicy
    {
        DEFAULT,
        UNTIL_INVALID,
        NO_CACHING
    }

    public enum SyncStatus
    {
        None,
        InSync,
        InSync_OnlineOnly,
        InSync_AvailableWhenOffline,
        InSync_HasError,
        Syncing,
        SyncPending,
        SyncPending_OnlineOnly,
        SyncPending_AvailableWhenOffline,
        Excluded,

        // The states the file items report (the library's older names).
        NO_STATUS = None,
        SYNCHRONIZED = 100,
        AVAILABLE_OFFLINE,
        NOT_AVAILABLE_OFFLINE,
        PARTIALLY_AVAILABLE_OFFLINE,
        OUT_OF_SYNC,
        UNHANDLED_CONFLICT,
        UNHANDLED_CONFLICT_ONLINE_ONLY
    }

    public enum IconExtractMode
    {
        Default,
        UseCustomIcon,
        NSEIED_ICONFILE,
        SOURCE_FILE_ITSELF
    }

    public enum OverlayIconType
    {
        None,
        OverlayIcon,
        THREAD_SAFE_WITH_SYSTEM_IMAGELIST,
        NO_THREAD_SAFE_OVERLAY_ICON,
        NSEOVERLAY_NOICON = None,
        NSEOVERLAY_ICONFILE = OverlayIcon
    }

    [Flags]
    public enum KeyStates
    {
        None = 0,
        MK_LBUTTON = 0x1,
        MK_RBUTTON = 0x2,
        MK_SHIFT = 0x4,
        MK_CONTROL = 0x8,
        MK_MBUTTON = 0x10,
        MK_ALT = 0x20
    }

    public enum ItemSelectionCommand
    {
        Select,
        Deselect,
        EnsureVisible,
        EnsureVisibleAndSelect,
        Edit
    }

    /// <summary>The children kinds asked for, by their older names (values of <see cref="ChildrenType"/>).</summary>
    public static class ChildrenTypes
    {
        public const ChildrenType CHILDREN_FOLDERS = ChildrenType.Folders;
        public const ChildrenType CHILDREN_FILES = ChildrenType.NonFolders;
    }

    public static class NSEChildrenTypes
    {
        public const ChildrenType NSECHILDREN_FOLDERS = ChildrenType.Folders;
        public const ChildrenType NSECHILDREN_ITEMS = ChildrenType.NonFolders;
    }

    public class ShellColumn
    {
        public ShellColumn(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>The column's position in the folder's GetColumns.</summary>
        public int Index { get; internal set; }

        public int Width { get; set; } = 100;

        public HorizontalAlignment Alignment { get; set; }

        public ColumnStates State { get; set; }

        public Guid FormatIdentifier { get; set; }

        public int PropertyIdentifier { get; set; }

        public override string ToString() => Name;
    }

    public class FileDescriptor
    {
        public string FileName { get; set; }

        public long FileSize { get; set; }

        public FileAttributes Attributes { get; set; }

        /// <summary>Whether the host shows its progress dialog while it copies the item's stream.</summary>
        public bool ShowProgressDialog { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime LastAccessTime { get; set; }

        public DateTime LastWriteTime { get; set; }
    }

    public class ShellMenuItem
    {
        internal ShellMenuItem(string text, string verb, string helpText)
        {
            Text = text;
            Verb = verb;
            HelpText = helpText;
        }

        public string Text { get; set; }

        public string Verb { get; }

        public string HelpText { get; set; }

        public bool DefaultItem { get; set; }

        public bool Checked { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Separator { get; set; }

        public bool HasSubMenu { get; set; }

        public string BitmapFile { get; private set; }

        public Image Bitmap { get; private set; }

        public ShellMenu SubMenu { get; } = new ShellMenu();

        public ShellMenuItem SetBitmap(string iconFile)
        {
            BitmapFile = iconFile;
            return this;
        }

        public ShellMenuItem SetBitmap(Image bitmap)
        {
            Bitmap = bitmap;
            return this;
        }
    }

    public class ShellMenu
    {
        public List<ShellMenuItem> Items { get; } = new List<ShellMenuItem>();

        public ShellMenuItem AddItem(string text, string verb = null, string helpText = null)
        {
            var item = new ShellMenuItem(text, verb, helpText);
            Items.Add(item);
            return item;
        }

    }

    /// <summary>The data of a drag and drop or clipboard operation (the shell's IDataObject and its formats).</summary>
    public class NSEDataObject
    {
        private readonly DataObject data = new DataObject();

        public NSEItem[] Children { get; set; } = new NSEItem[0];

        public DragDropEffects PreferredDropEffect { get; set; }

        public DragDropEffects PerformedDropEffect { get; set; }

        public DragDropEffects PasteSucceded { get; set; }

        public bool HasFileData { get; private set; }

        public bool AsyncMode { get; private set; }

        public bool ValidDrop { get; set; } = true;

        public bool DropTargetIsRecycleBin { get; set; }

        public List<FileDescriptor> FileDescriptors { get; } = new List<FileDescriptor>();

        public List<object> FileContents { get; } = new List<object>();

        public void SetData(string format, object value) => data.SetData(format, value);

        public object GetData(string format) => data.GetData(format);

        public bool GetDataPresent(string format) => data.GetDataPresent(format)
            || (format == "FileGroupDescriptorW" && FileDescriptors.Count > 0)
            || (format == "FileContents" && FileContents.Count > 0);

        public void SetHasFileData() => HasFileData = true;

        public void EnableAsyncMode(bool enable) => AsyncMode = enable;

        public bool ShouldDeleteSource() => PerformedDropEffect == DragDropEffects.Move && PasteSucceded != DragDropEffects.Move;

        public bool DidValidDrop() => ValidDrop;

        public bool IsDropTargetRecycleBin() => DropTargetIsRecycleBin;

        public FileDescriptor[] GetFileDescriptors() => FileDescriptors.ToArray();

        public object GetFileContent(int index) => FileContents[index];
    }
}
