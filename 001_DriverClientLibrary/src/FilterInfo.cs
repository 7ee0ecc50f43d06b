namespace DriverClientLibrary
{
    /// <summary>
    /// User-mode information about a mini-filter driver.
    /// </summary>
    public struct FilterInfo
    {
        /// <summary>
        /// Gets the name of the minifilter driver.
        /// </summary>
        /// <value>
        /// The name of the minifilter driver.
        /// </value>
        public string Name { get; internal set; }

        /// <summary>
        /// Altitude is the filter's load-order value; the setters are internal, so only this
        /// library fills these fields in.
        /// </summary>
        public int Altitude { get; internal set; }

        /// <summary>
        /// Gets the instance count for this filer.
        /// </summary>
        /// <value>
        /// The instances.
        /// </value>
        public int? Instances { get; internal set; }

        /// <summary>
        /// Gets the filter frame identifier.
        /// </summary>
        /// <value>
        /// The frame identifier.
        /// </value>
        public int? FrameId { get; internal set; }
    }
}
