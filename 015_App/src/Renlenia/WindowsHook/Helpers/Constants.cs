namespace Renlenia.WindowsHook
{
    /// <summary>
    /// Window class names (as UI Automation reports them) of the file dialog and the controls the
    /// quick-switch button fills in: the dialog, its file-name box (control 1148), the address
    /// toolbar (control 1001) and its edit, the open button, and WPS's own path edit.
    /// (In Renlenia.WindowsHook, so the view finds it before Renlenia.Common.Constants, which it also imports.)
    /// </summary>
    public static class Constants
    {
        public const string CLASS_NAME_DIALOG = "#32770";
        public const string CLASS_EDIT_1148 = "ComboBoxEx32";
        public const string CLASS_TOOLBAR_1001 = "ToolbarWindow32";
        public const string CLASS_EDIT = "Edit";
        public const string CLASS_OPEN = "ComboBox";
        public const string CLASS_OPEN_CHILD = "Button";
        public const string CLASS_WPS_DIALOG_EDIT = "Edit";
    }
}
