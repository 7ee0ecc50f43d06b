/*
 * Wraps a document known only by its file path and window handle, with no automation object behind
 * it. The base class receives two new plain objects for its generic arguments, validity rests only
 * on the file existing on disk, Release, Save and Close just write a debug entry, and
 * OpenByApplication always throws.
 */
using System;
using System.IO;
using SolsaTec.Badge.Common.DocumentInterop;
using log4net;
using System.Windows;

namespace SolsaTec.Badge.Plugins.Adobe.Common
{
    public class AdobeDocumentInterop : DocumentInteropBase<object,object>
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AdobeDocumentInterop));

        public AdobeDocumentInterop(string filePath, IntPtr windowHandle) : base(new object(), new object(), filePath, windowHandle)
        {
            this.WindowHandle  = windowHandle;
        }

        public IntPtr WindowHandle { get; set; }
        
        public override bool IsValid()
        {
            try
            {
                // Any exception from the check, such as one from a malformed path, makes the
                // document count as invalid instead of propagating.
                return !string.IsNullOrEmpty(FilePath) && File.Exists(FilePath);
            }
            catch
            {
                return false;
            }
        }

        public override void Release()
        {
            if (logger.IsDebugEnabled) { logger.Debug($"{nameof(AdobeDocumentInterop)}::{nameof(Release)} 什么也不做"); }
        }
        
        public override void Save()
        {
            if (logger.IsDebugEnabled) { logger.Debug($"{nameof(AdobeDocumentInterop)}::{nameof(Save)} 什么也不做"); }
        }

        public override void Close()
        {
            if (logger.IsDebugEnabled) { logger.Debug($"{nameof(AdobeDocumentInterop)}::{nameof(Close)} 什么也不做"); }
        }

        public override void OpenByApplication()
        {
            // Callers cannot open the file through this type; every call ends in this exception.
            throw new InvalidOperationException("ShowDocumentNoApplication is not implements");
        }
    }
}
