/*
 * Carries a FailReason code from the NTFS watcher. The enum values are fixed integers, and the
 * message embeds the reason's name, for example "NTFS watcher exception, reason: NoNTFS".
 */
using System;

namespace SolsaTec.NamedPipeClient.NTFSWatcher
{
    class NTFSWatcherException : Exception
    {
        public const int RESPONSE_CODE_FAILD = 0x1002;

        public enum FailReason : int
        {
            NotFindVolumn           =   3, 
            NoNTFS                  =   4, 
            NotFindUSN              =   5, 
            OutOfRange         =   6, 
            IdIsWrong               =   7, 
            MissedMethods      =   8, 
            CannotOpenVol      =   9, 
            IOCtrlError             =   10,
            Unknown                 =   11,
            ConnectionError         =   99,
            MalformedResponse       =   100
        } ;

        private readonly FailReason reason;
        public FailReason Reason
        {
            get
            {
                return reason;
            }
        }

        /// <summary>
        /// A value outside the enum still constructs; its number then appears in the message
        /// instead of a name.
        /// </summary>
        public NTFSWatcherException(FailReason reason)
            : base("NTFS watcher exception, reason: " + reason)
        {
            this.reason = reason;
        }
    }
}
