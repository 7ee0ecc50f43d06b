using System;
using Prism.Events;

namespace SolsaTec.Badge.Common.Events
{
    /// <summary>A document was opened in the Office window MainWindowHandle.</summary>
    public class DocumentOpenedEvent : PubSubEvent<DocumentOpenedEventArgs> { }

    /// <summary>The document shown in the Office window MainWindowHandle was closed.</summary>
    public class DocumentClosedEvent : PubSubEvent<DocumentClosedEventArgs> { }

    /// <summary>An Office document window became active or inactive.</summary>
    public class DocWindowActivatedEvent : PubSubEvent<DocWindowActivatedEventArgs> { }

    public class DocumentOpenedEventArgs : EventArgs
    {
        public DocumentOpenedEventArgs(IntPtr mainWindowHandle, string filePath)
        {
            MainWindowHandle = mainWindowHandle;
            FilePath = filePath;
        }

        public IntPtr MainWindowHandle { get; }

        public string FilePath { get; }
    }

    public class DocumentClosedEventArgs : EventArgs
    {
        public DocumentClosedEventArgs(IntPtr mainWindowHandle, string filePath)
        {
            MainWindowHandle = mainWindowHandle;
            FilePath = filePath;
        }

        public IntPtr MainWindowHandle { get; }

        public string FilePath { get; }
    }

    public class DocWindowActivatedEventArgs : EventArgs
    {
        public DocWindowActivatedEventArgs(IntPtr windowHandle, string filePath, bool isActive)
        {
            WindowHandle = windowHandle;
            FilePath = filePath;
            IsActive = isActive;
        }

        public IntPtr WindowHandle { get; }

        public string FilePath { get; }

        public bool IsActive { get; }
    }
}
