namespace SolsaTec.Wpf.Controls {
    using System.Windows;

    /// <summary>
    /// None comes first, so an unset DragDropSelectionMode means no drag-drop selection.
    /// </summary>
    public enum DragDropSelectionMode {
        None,
        File,
        Folder
    }

    /// <summary>
    /// Item mode contains three types:
    ///    Content： Only show the content, no value inputting control
    ///    CheckBox：Show content and a checkbox on the right side
    ///    None: only shows value inputting control, no content discription
    /// </summary>
    public enum SettingItemMode {
        None,
        CheckBox,
        Content
    }
}
