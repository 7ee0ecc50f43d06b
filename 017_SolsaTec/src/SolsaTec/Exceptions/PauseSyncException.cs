/*
 * Exception with a fixed message telling the sync thread to pause for manual intervention.
 */
using SolsaTec.Commands;
using System;


namespace SolsaTec.Exceptions
{
    public class PauseSyncException : Exception
    {
        const string MESSAGE = "Pause the SyncThread and wait for manual intervantion.";
        public PauseSyncException()
            : base(MESSAGE)
        {
        }
    }

}
