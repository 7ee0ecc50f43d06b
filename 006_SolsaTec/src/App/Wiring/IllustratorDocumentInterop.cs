/*
 * Wraps an Illustrator document for the shared interop base, passing its path and window handle up
 * and mapping open, save, close and validity checks onto Illustrator calls.
 */
using System;
using Illustrator;
using SolsaTec.Badge.Common.DocumentInterop;

namespace App.Wiring
{
    internal class IllustratorDocumentInterop : DocumentInteropBase<Application, Document>
    {
        /// <summary>
        /// The path is read once here and later used by OpenByApplication to reopen the file.
        /// </summary>
        public IllustratorDocumentInterop(Document document, IntPtr windowHandle) : base(document.Application, document, document.FullName, windowHandle)
        {
        }

        public override bool IsValid()
        {
            try
            {
                // Reading FullName serves only as a probe: if the call throws, the document counts
                // as invalid.
                string fullName = base.Document.FullName;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override void OpenByApplication()
        {
            ((_Application)base.Application).Open(base.FilePath, Type.Missing, Type.Missing);
        }

        public override void Save()
        {
            base.Document.Save();
        }

        public override void Close()
        {
            // Type.Missing leaves Illustrator's save option for closing at its default.
            base.Document.Close(Type.Missing);
        }
    }
}
