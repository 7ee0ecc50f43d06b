using System.IO;

namespace SolsaTec.LANSync
{
    /// <summary>
    /// This exception will be thrown if the read speed falls below the limit
    /// for certain period of time.
    /// </summary>
    public class LANSyncSpeedBelowLimitException : IOException
    {
        /// <summary>
        /// An IOException, so callers catching IOException also catch this.
        /// </summary>
        public LANSyncSpeedBelowLimitException(string msg) : base(msg)
        {
        }
    }
}
