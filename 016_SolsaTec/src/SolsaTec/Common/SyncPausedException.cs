using System;
using App.Resources;

namespace SolsaTec.Common
{
    /// <summary>
    /// The sync paused by user exception
    /// </summary>
    public class SyncPausedException : Exception
    {
        /// <summary>
        /// Message
        /// </summary>
        private const String MESSAGE = "User just paused sync";

        /// <summary>
        /// Construct a SyncPausedException
        /// </summary>
        public SyncPausedException()
            : base(LocalizedResources.SYNCHRONIZATION_SYNC_INTERRUPTED_BY_USER)
        {
        }

        /// <summary>
        /// Construct a SyncPausedException
        /// </summary>
        /// <param name="msg">message</param>
        /// <param name="e">inner exception</param>
        public SyncPausedException(String msg, Exception e)
            : base(msg, e)
        {
        }
    }
}
