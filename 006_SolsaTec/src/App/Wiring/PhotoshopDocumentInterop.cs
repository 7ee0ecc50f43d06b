/*
 * Wraps a Photoshop document for the shared document-interop base, supplying its application, full
 * path and window handle, and maps validity checks, reopening, saving and closing onto Photoshop
 * automation calls.
 */
using Photoshop;
using System;
using SolsaTec.Badge.Common.DocumentInterop;

namespace App.Wiring
{
    internal class PhotoshopDocumentInterop : DocumentInteropBase<Application, Document>
    {
        public PhotoshopDocumentInterop(Document document, IntPtr hWnd)
            : base(document.Application, document, document.FullName, hWnd)
        {
        }

        public override bool IsValid()
        {
            try
            {
                // Reading FullName is only a probe; any exception here makes IsValid report false.
                var value = Document.FullName;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Optional Open arguments are passed as Type.Missing, leaving them to Photoshop's
        /// defaults.
        /// </summary>
        public override void OpenByApplication()
        {
            ((_Application) Application).Open(FilePath, Type.Missing, Type.Missing);
        }

        public override void Save()
        {
            Document.Save();
        }

        public override void Close()
        {
            Document.Close(Type.Missing);
        }
    }
}
