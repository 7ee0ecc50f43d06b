using System;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace SolsaTec.Badge.Common.DocumentInterop
{
    /// <summary>A Word (or WPS Writer) document.</summary>
    public class WordDocumentInterop : DocumentInteropBase<Word.Application, Word.Document>
    {
        public WordDocumentInterop(Word.Document document, IntPtr windowHandle)
            : base(document.Application, document, document.FullName, windowHandle) { }

        public override bool IsValid()
        {
            try { return !string.IsNullOrEmpty(Document?.FullName); }
            catch { return false; }
        }

        public override void Save() => Document.Save();

        public override void Close() => Document.Close();

        public override void OpenByApplication() => Application.Documents.Open(FilePath);
    }

    /// <summary>An Excel (or WPS Spreadsheets) workbook.</summary>
    public class ExcelDocumentInterop : DocumentInteropBase<Excel.Application, Excel.Workbook>
    {
        public ExcelDocumentInterop(Excel.Workbook workbook, IntPtr windowHandle)
            : base(workbook.Application, workbook, workbook.FullName, windowHandle) { }

        public override bool IsValid()
        {
            try { return !string.IsNullOrEmpty(Document?.FullName); }
            catch { return false; }
        }

        public override void Save() => Document.Save();

        public override void Close() => Document.Close();

        public override void OpenByApplication() => Application.Workbooks.Open(FilePath);
    }

    /// <summary>A PowerPoint (or WPS Presentation) presentation.</summary>
    public class PowerPointDocumentInterop : DocumentInteropBase<PowerPoint.Application, PowerPoint.Presentation>
    {
        public PowerPointDocumentInterop(PowerPoint.Presentation presentation, IntPtr windowHandle)
            : base(presentation.Application, presentation, presentation.FullName, windowHandle) { }

        public override bool IsValid()
        {
            try { return !string.IsNullOrEmpty(Document?.FullName); }
            catch { return false; }
        }

        public override void Save() => Document.Save();

        public override void Close() => Document.Close();

        public override void OpenByApplication() => Application.Presentations.Open(FilePath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
    }
}
