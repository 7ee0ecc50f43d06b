// Plain stand-in for the Microsoft Office interop assemblies (Office is a host that is not here):
// the COM interfaces and members the badge calls. Only a running Office implements them.
using System.Collections;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        Window ActiveWindow { get; }
        int Hwnd { get; }
    }

    public interface Workbooks : IEnumerable
    {
        int Count { get; }
        Workbook Open(string Filename);
    }

    public interface Workbook
    {
        string FullName { get; }
        string Path { get; }
        string Name { get; }
        bool Saved { get; set; }
        Application Application { get; }
        Windows Windows { get; }
        void Save();
        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
    }

    public interface Windows : IEnumerable
    {
        int Count { get; }
    }

    public interface Window
    {
        int Hwnd { get; }
        string Caption { get; }
        Application Application { get; }
        /// <summary>The workbook that owns the window.</summary>
        object Parent { get; }
    }
}

namespace Microsoft.Office.Interop.Word
{
    public interface Application
    {
        Documents Documents { get; }
        Document ActiveDocument { get; }
        Window ActiveWindow { get; }
    }

    public interface Documents : IEnumerable
    {
        int Count { get; }
        Document Open(object FileName);
    }

    public interface Document
    {
        string FullName { get; }
        string Path { get; }
        string Name { get; }
        bool Saved { get; set; }
        Application Application { get; }
        Window ActiveWindow { get; }
        void Save();
        void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null);
    }

    public interface Window
    {
        int Hwnd { get; }
        string Caption { get; }
        Document Document { get; }
        Application Application { get; }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface Application
    {
        Presentations Presentations { get; }
        Presentation ActivePresentation { get; }
        DocumentWindow ActiveWindow { get; }
        int HWND { get; }
    }

    public interface Presentations : IEnumerable
    {
        int Count { get; }
        Presentation Open(string FileName, Microsoft.Office.Core.MsoTriState ReadOnly, Microsoft.Office.Core.MsoTriState Untitled, Microsoft.Office.Core.MsoTriState WithWindow);
    }

    public interface Presentation
    {
        string FullName { get; }
        string Path { get; }
        string Name { get; }
        Microsoft.Office.Core.MsoTriState Saved { get; set; }
        Application Application { get; }
        void Save();
        void Close();
    }

    public interface DocumentWindow
    {
        int HWND { get; }
        string Caption { get; }
        Presentation Presentation { get; }
        Application Application { get; }
    }
}
