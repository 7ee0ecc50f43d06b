// Stand-in for the event arguments of the LogicNP EZNamespaceExtensions core: what the host hands to the
// extension's overrides and what the extension fills in for it (see Core.cs).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LogicNP.EZNamespaceExtensions
{
    public class GetChildrenEventArgs : EventArgs
    {
        public ChildrenType ChildrenType { get; set; }

        public bool AssumeChildExists { get; set; }
    }

    public class GetChildFromDisplayNameEventArgs : EventArgs
    {
        public string DisplayName { get; set; }

        /// <summary>The host only needs an item for the name; it need not check that it exists.</summary>
        public bool AssumeChildExists { get; set; }
    }

    public class GetMenuitemsEventArgs : EventArgs
    {
        public ShellMenu Menu { get; } = new ShellMenu();

        public NSEItem[] Children { get; set; } = new NSEItem[0];
    }

    public class ExecuteMenuitemsEventArgs : EventArgs
    {
        public ShellMenuItem MenuItem { get; set; }

        /// <summary>The CMIC_MASK_* flags of the invocation (e.g. shift held).</summary>
        public int Mask { get; set; }

        public NSEItem[] Children { get; set; } = new NSEItem[0];
    }

    public class GetIconFileAndIndexEventArgs : EventArgs
    {
        public IconExtractMode IconExtractMode { get; set; }

        public string IconFile { get; set; }

        public int IconIndex { get; set; }
    }

    public class GetOverlayIconEventArgs : EventArgs
    {
        public OverlayIconType OverlayIconType { get; set; }

        public string IconFile { get; set; }

        public int IconIndex { get; set; }
    }

    public class GetThumbnailEventArgs : EventArgs
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public Bitmap Thumbnail { get; set; }
    }

    public class ChangeNameEventArgs : EventArgs
    {
        public string NewName { get; set; }
    }

    public class GetDataObjectEventArgs : EventArgs
    {
        public NSEItem[] Children { get; set; } = new NSEItem[0];

        public NSEDataObject DataObject { get; } = new NSEDataObject();
    }

    public class NSEDragEventArgs : EventArgs
    {
        public NSEDataObject Data { get; set; } = new NSEDataObject();

        public DragDropEffects Effect { get; set; }

        public KeyStates KeyState { get; set; }

        public NSEItem[] Children { get; set; } = new NSEItem[0];
    }

    public class CommonDialogOKButtonClickedEventArgs : EventArgs
    {
        public bool Handled { get; set; }

        public NSEItem[] Children { get; set; } = new NSEItem[0];
    }
}
