namespace Core {
    /// <summary>
    /// The mode a <see cref="DriverCommand"/> sets in the AccessValidator filter driver.
    /// </summary>
    internal enum AccessMode {
        Disabled = 0,
        Enabled = 1
    }
}
