namespace SolsaTec.FileSeperator.Fingerprint
{
    /// <summary>
    /// Rolling fingerprint over a window of the most recent bytes.
    /// </summary>
    interface IFingerprint
    {
        /// <summary>
        /// Slides the window forward by one byte.
        /// </summary>
        void PushByte(byte b);

        /// <summary>
        /// Get the fingerprint for the windows
        /// </summary>
        /// <returns>the fingerprint value</returns>
        ulong GetFingerprint();

        /// <summary>
        /// Reinitializes the fingerprint computing for use on another input.
        /// </summary>
        void Reset();
    }

}
