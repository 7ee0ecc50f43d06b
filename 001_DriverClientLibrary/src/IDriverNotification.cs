namespace DriverClientLibrary
{
    using System;

    /// <summary>
    /// A notification received from the driver; Data points to DataLength bytes of unmanaged memory
    /// that stay valid only while the handler runs.
    /// </summary>
    public interface IDriverNotification
    {
        int Type { get; }

        int DataLength { get; }

        IntPtr Data { get; }
    }
}
