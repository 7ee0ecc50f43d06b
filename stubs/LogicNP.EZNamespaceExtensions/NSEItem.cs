// Stand-in for the item base classes of the LogicNP EZNamespaceExtensions core (see Core.cs): every
// overridable member has the library's "nothing special" answer; the tree (parent, children added,
// selection) and the registration of extensions are kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LogicNP.EZNamespaceExtensions.PropertySystem;

namespace LogicNP.EZNamespaceExtensions
{
    public abstract class NSEItem
    {
        private static readonly List<NSEItem> Updated = new List<NSEItem>();

        public NSEFolder ParentFolder { get; internal set; }

        /// <summary>The item's absolute ID list; the host gives it, here none (IntPtr.Zero).</summary>
        public IntPtr PidlAbsolute { get; internal set; }

        public bool IsSelected { get; private set; }

        public virtual string GetDisplayName() => GetType().Name;

        public virtual string GetDisplayNameEx(DisplayNameFlags flags) => GetDisplayName();

        public virtual string GetInfoTip() => string.Empty;

        public virtual NSEItemAttributes GetAttributes(NSEItemAttributes requested) => NSEItemAttributes.None;

        public virtual void Serialize(BinaryWriter writer)
        {
        }

        public virtual bool GetColumnValueEx(ref VARIANT value, ShellColumn column) => false;

        public virtual int CompareTo(NSEItem otherItem, ShellColumn column) =>
            string.Compare(GetDisplayName(), otherItem?.GetDisplayName(), StringComparison.CurrentCultureIgnoreCase);

        public virtual void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
        }

        public virtual void GetOverlayIcon(GetOverlayIconEventArgs e)
        {
        }

        public virtual void GetThumbnail(GetThumbnailEventArgs e)
        {
        }

        public virtual CachingPolicy GetThumbnailCachingPolicy() => CachingPolicy.DEFAULT;

        public virtual int[] GetContentViewColumnIndices() => new int[0];

        public virtual int[] GetPreviewDetailsColumnIndices() => new int[0];

        public virtual int[] GetTileViewColumnIndices() => new int[0];

        public virtual int[] GetXPTaskPaneColumnIndices() => new int[0];

        public virtual FileDescriptor GetFileDescriptor() => null;

        public virtual Stream GetStream() => null;

        public virtual bool OnChangeName(ChangeNameEventArgs e) => false;

        public virtual bool IsValid() => true;

        protected virtual SyncStatus GetSyncStatus() => SyncStatus.None;

        public virtual void GetMenuItems(GetMenuitemsEventArgs e)
        {
        }

        public virtual void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
        {
        }

        public virtual bool OnOpen(ExecuteMenuitemsEventArgs e) => false;

        public virtual bool OnExplore(ExecuteMenuitemsEventArgs e) => false;

        public virtual bool OnDelete(ExecuteMenuitemsEventArgs e) => false;

        public virtual void GetDataObject(GetDataObjectEventArgs e)
        {
        }

        protected virtual IntPtr GetContextMenuObjectPointer(NSEItem[] children) => IntPtr.Zero;

        /// <summary>Tells the host the item changed (it asks again for its name, icon and columns).</summary>
        public void NotifyUpdated()
        {
            lock (Updated)
            {
                Updated.Add(this);
            }
        }

        /// <summary>Removes the item from its folder.</summary>
        public void Delete()
        {
            ParentFolder?.RemoveChild(this);
        }

        public void Select(ItemSelectionCommand command)
        {
            IsSelected = command == ItemSelectionCommand.Select || command == ItemSelectionCommand.EnsureVisibleAndSelect;
        }

        internal static IList<NSEItem> TakeUpdated()
        {
            lock (Updated)
            {
                var items = Updated.ToList();
                Updated.Clear();
                return items;
            }
        }
    }

    public abstract class NSEFolder : NSEItem
    {
        private static readonly Dictionary<Type, string> Registered = new Dictionary<Type, string>();

        private readonly List<NSEItem> children = new List<NSEItem>();

        /// <summary>Which host shows this folder: Explorer (NotACommonDialog) or a common dialog.</summary>
        public CommonDialogType HostType { get; set; } = CommonDialogType.NotACommonDialog;

        public int RefreshCount { get; private set; }

        public virtual IEnumerable GetChildren(GetChildrenEventArgs e) => children;

        public virtual NSEItem DeserializeChild(BinaryReader reader) => null;

        public virtual NSEItem GetChildFromDisplayName(GetChildFromDisplayNameEventArgs e) =>
            children.FirstOrDefault(c => string.Equals(c.GetDisplayName(), e.DisplayName, StringComparison.OrdinalIgnoreCase));

        public virtual ShellColumn[] GetColumns() => new ShellColumn[0];

        public virtual bool ShouldDoBackgroundEnumeration() => false;

        public virtual NSETargetInfo GetNSETargetInfo() => null;

        public virtual void DragEnter(NSEDragEventArgs e)
        {
        }

        public virtual void DragOver(NSEDragEventArgs e)
        {
        }

        public virtual void DragDrop(NSEDragEventArgs e)
        {
        }

        public virtual void OnExternalDrop(NSEDragEventArgs e)
        {
        }

        public virtual void OnCommonDialogOKButtonClicked(CommonDialogOKButtonClickedEventArgs e)
        {
        }

        public virtual void OnSelectionChanged()
        {
        }

        public void AddChild(NSEItem child)
        {
            child.ParentFolder = this;
            children.Add(child);
        }

        internal void RemoveChild(NSEItem child)
        {
            children.Remove(child);
        }

        /// <summary>Asks the host to enumerate this folder again.</summary>
        public void RefreshView()
        {
            RefreshCount++;
        }

        public NSEItem[] GetSelectedItems() => children.Where(c => c.IsSelected).ToArray();

        public int GetSelectedItemCount() => children.Count(c => c.IsSelected);

        /// <summary>The host's IShellBrowser; there is no Explorer window here.</summary>
        public IntPtr GetShellBrowser() => IntPtr.Zero;

        /// <summary>Registers the extension's root class with the host (its COM class and target).</summary>
        public static bool RegisterExtension(Type rootType)
        {
            lock (Registered)
            {
                Registered[rootType] = rootType.GUID.ToString("B");
                return true;
            }
        }

        public static bool UnregisterExtension(Type rootType)
        {
            lock (Registered)
            {
                return Registered.Remove(rootType);
            }
        }

        internal static bool IsRegistered(Type rootType)
        {
            lock (Registered)
            {
                return Registered.ContainsKey(rootType);
            }
        }
    }
}
