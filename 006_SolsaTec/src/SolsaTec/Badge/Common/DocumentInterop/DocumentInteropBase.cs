using System;
using System.Runtime.InteropServices;

namespace SolsaTec.Badge.Common.DocumentInterop
{
    /// <summary>
    /// A document of application TApp (a COM object, or a plain object for applications driven
    /// another way) with the window it is shown in.
    /// </summary>
    public abstract class DocumentInteropBase<TApp, TDoc> : IDocumentInterop
    {
        protected DocumentInteropBase(TApp application, TDoc document, string filePath, IntPtr windowHandle)
        {
            Application = application;
            Document = document;
            FilePath = filePath;
            DocumentWindowHandle = windowHandle;
        }

        public TApp Application { get; private set; }

        public TDoc Document { get; private set; }

        public string FilePath { get; }

        public IntPtr DocumentWindowHandle { get; }

        public abstract bool IsValid();

        public abstract void Save();

        public abstract void Close();

        public abstract void OpenByApplication();

        public virtual void Reopen()
        {
            Close();
            OpenByApplication();
        }

        /// <summary>Lets go of the COM objects so the application can end.</summary>
        public virtual void Release()
        {
            if (Document != null && Marshal.IsComObject(Document)) Marshal.ReleaseComObject(Document);
            Document = default;
        }
    }
}
