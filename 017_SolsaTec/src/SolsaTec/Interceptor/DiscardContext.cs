using SolsaTec.Common;

namespace SolsaTec.Interceptor
{
    /// <summary>
    /// Returned by interceptors to say whether and how a command is dropped; null means it is kept.
    /// </summary>
    public class DiscardContext
    {
        /// <summary>
        /// Specify the reason for discarding command which will be used to
        /// add syncerror afterwards.
        /// </summary>
        private SyncErrorReason syncErrorReason;

        /// <summary>
        /// Indicate if the command is to be discarded or not.
        /// </summary>
        private bool shouldExclude;

        /// <summary>
        /// Whether the discarded command should also be recorded as a sync error, using
        /// SyncErrorReason.
        /// </summary>
        private bool addToSyncError;

        private bool isUpstream;

        public SyncErrorReason SyncErrorReason
        {
            get => syncErrorReason;
            set => syncErrorReason = value;
        }

        public bool ShouldExclude
        {
            get => shouldExclude;
            set => shouldExclude = value;
        }

        public bool AddToSyncError
        {
            get => addToSyncError;
            set => addToSyncError = value;
        }

        public bool IsUpstream
        {
            get => isUpstream;
            set => isUpstream = value;
        }
    }
}
