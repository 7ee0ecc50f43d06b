namespace DriverClientLibrary
{
    /// <summary>
    /// The state of the connection to the driver's communication port.
    /// </summary>
    public enum ConnectionState
    {
        Created,
        Connecting,
        Connected,
        Closing,
        Closed,
        Faulted
    }
}
