namespace DriverClientLibrary
{
    /// <summary>
    /// A command sent to the driver: its type code and its payload (may be null).
    /// </summary>
    public interface IDriverCommand
    {
        int Type { get; }

        byte[] Data { get; }
    }
}
