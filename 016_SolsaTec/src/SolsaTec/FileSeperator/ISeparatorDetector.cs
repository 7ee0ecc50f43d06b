namespace SolsaTec.FileSeperator
{
    /// <summary>
    /// Decides, byte by byte, where a file is cut into chunks.
    /// </summary>
    interface ISeparatorDetector
    {
        /// <summary>
        /// Add next byte
        /// </summary>
        /// <param name="nextByte">add a byte, if the byte is a separator return true</param>
        bool AddNextByte(byte nextByte);

        /// <summary>
        /// Starts over with a new mask, which sets how often separators occur.
        /// </summary>
        void Reset(ulong bitMask);
        void Reset();
    }
}
