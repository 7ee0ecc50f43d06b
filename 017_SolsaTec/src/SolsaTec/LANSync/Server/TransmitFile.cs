/*
 * Tracks a temporary file being served for a RenleniaObject, with a reference count that starts at
 * 1. When DecrRefCount brings the count to zero, it arms a one-shot 15-second timer. If the count
 * is still zero when the timer fires, the entry is removed from the shared GetFileExecutorContext
 * map and the file is deleted; a reference taken in between keeps the file.
 */
using SolsaTec.Common;
using SyvoNor.Utils;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;

namespace SolsaTec.LANSync.Server
{
    public class TransmitFile
    {
        public TransmitFile(RenleniaObject renleniaObject, string tmpFile)
        {
            RenleniaObject renleniaObj = Preconditions.CheckNotNull(renleniaObject);
            string tmpf = Preconditions.CheckNotNull(tmpFile);

            refCount = 1;
            this.tmpFile = tmpFile;
            this.renleniaObject = renleniaObject;

            // Created disarmed; DecrRefCount arms it with a due time of 15000 ms and no period.
            cleanupTimer = new Timer(Cleanup, this, Timeout.Infinite, Timeout.Infinite);
        }

        private readonly Timer cleanupTimer;
        private int refCount;
        private readonly string tmpFile;

        private readonly RenleniaObject renleniaObject;

        public string TmpFile { get { return tmpFile; } }
        public RenleniaObject RenleniaObject { get { return renleniaObject; } }

        private void Cleanup(object state)
        {
            TransmitFile tf = state as TransmitFile;
            if (tf != null)
            {
                // Re-checking the count here lets an IncrRefCount during the 15 s delay cancel
                // deletion.
                if (tf.refCount == 0)
                {
                    TransmitFile dummy;
                    // Only the caller that removes the map entry deletes the file and disposes the
                    // timer.
                    if (GetFileExecutorContext.Instance.NsObjToTransmitFileMap.TryRemove(tf.RenleniaObject, out dummy))
                    {
                        try
                        {
                            IOUtils.DeleteFileQuietly(tf.TmpFile);
                        }
                        finally
                        {
                            cleanupTimer.Dispose();
                        }
                    }
                }
            }
        }

        public void IncrRefCount()
        {
            Preconditions.CheckArgument(refCount >= 0, "Oops!!RefCount is negative.");
            Interlocked.Increment(ref refCount);
        }

        public void DecrRefCount()
        {
            Preconditions.CheckArgument(refCount > 0, "Oops!! Cannot decr RefCount when refCount < 0");
            if (Interlocked.Decrement(ref refCount) == 0)
            {
                Preconditions.CheckState(cleanupTimer.Change(15 * 1000, Timeout.Infinite), "Cannot change time for cleanupTimer");
            }
        }
    }
}
