/*
 * Holds one notification's type, payload length and unmanaged payload pointer; only code in this
 * assembly can set them.
 */
namespace DriverClientLibrary
{
    using System;

    public class DriverNotification : IDriverNotification
    {
        public int Type { get; internal set; }

        public int DataLength { get; internal set; }

        public IntPtr Data { get; internal set; }
    }
}
