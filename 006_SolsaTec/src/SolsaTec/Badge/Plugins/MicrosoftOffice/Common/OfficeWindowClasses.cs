namespace SolsaTec.Badge.Plugins.MicrosoftOffice.Common
{
    /// <summary>
    /// Window classes of the Office applications' main and document-editor windows. The *2016
    /// names stand for a second main-window class some versions use; the source did not keep
    /// their values, so they are placeholders no window carries.
    /// </summary>
    public static class OfficeWindowClasses
    {
        public const string WordMain = "OpusApp";
        public const string WordMain2016 = "OpusApp.2016";
        public const string WordEditor = "_WwG";
        public const string ExcelMain = "XLMAIN";
        public const string ExcelMain2016 = "XLMAIN.2016";
        public const string ExcelEditor = "EXCEL7";
        public const string PowerPointMain = "PPTFrameClass";
        public const string PowerPoint2007Main = "PP12FrameClass";
        public const string PowerPointEditor = "mdiClass";
        public const string AgilityDocumentPowerPoint = "AgilityDocumentWindow";
    }

    /// <summary>
    /// Window classes and titles inside the Office windows that the helpers walk to.
    /// </summary>
    public static class WindowHelper
    {
        public const string WwGWindowClassName = "_WwG";
        public const string WwBWindowClassName = "_WwB";
        public const string WwB2013WindowClassName = "_WwB";
        public const string EditorWindowClassName = "mdiClass";
        public const string EditorWindowClassName2013 = "mdiClass";
        public const string DetailWindowClassName = "MDIClient";
        public const string ContentWindowClassName = "paneClassDC";
        public const string ContentWindowTitle2013 = "Slide";
        public const string Command2007BarDockClassName = "MsoCommandBarDock";
        public const string Command2007BarDockTitle2013 = "MsoDockTop";
    }
}
