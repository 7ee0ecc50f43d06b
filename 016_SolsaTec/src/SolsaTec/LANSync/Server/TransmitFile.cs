/*
 * A reference-counted handle on a temp copy of a stored object, kept in GetFileExecutorContext's
 * map so concurrent file requests can reuse it. The count starts at 1, and each drop to zero arms
 * a one-shot 15-second timer. When the timer fires, it removes the map entry and deletes the file
 * only if the count is still zero, so a reader that increments the count during the delay keeps
 * the file alive.
 */
using SolsaTec.Common;
using SyvoNor.Utils;
using System.Threading;

namespace SolsaTec.LANSync.Server
{
    public class TransmitFile
    {
        private readonly Timer mTimer;
        private int mRefCount;
        private readonly string mTmpFile;
        private readonly RenleniaObject mNsObj;

        public TransmitFile(RenleniaObject renleniaObject, string tmpFile)
        {
            var nsObj = Preconditions.CheckNotNull(renleniaObject);
            Preconditions.CheckNotNull(tmpFile);
            mRefCount = 1; // will not removed immediately regardless of ref count
            mTmpFile = tmpFile;
            mNsObj = renleniaObject;
            // The timer is created disarmed, with infinite due time and period, so it runs only
            // after DecrRefCount schedules it.
            mTimer = new Timer(ClearTmpFileCache, this, Timeout.Infinite, Timeout.Infinite);
        }

        public string TmpFile { get { return mTmpFile; } }

        public RenleniaObject RenleniaObject { get { return mNsObj; } }

        private void ClearTmpFileCache(object o)
        {
            var tf = o as TransmitFile;
            if (tf != null)
            {
                if (tf.mRefCount == 0)
                {
                    TransmitFile removed;
                    // The file is deleted and the timer disposed only when this call actually
                    // removes the map entry.
                    if (GetFileExecutorContext.Instance.NsObjToTransmitFileMap.TryRemove(
                        tf.RenleniaObject, out removed))
                    {
                        // IO operation may ignored, don't worry
                        try
                        {
                            // Deletion failures are swallowed, so the timer is still disposed.
                            IOUtils.DeleteFileQuietly(tf.TmpFile);
                        }
                        finally
                        {
                            mTimer.Dispose();
                        }
                    }
                }
            }
        }

        public void IncrRefCount()
        {
            Preconditions.CheckArgument(mRefCount >= 0, "trying to increase refcount when it is < 0");
            var _refcount = Interlocked.Increment(ref mRefCount);
        }

        public void DecrRefCount()
        {
            Preconditions.CheckArgument(mRefCount > 0, "trying to decrease refcount when it is <= 0");
            var _refcount = Interlocked.Decrement(ref mRefCount);
            if (_refcount == 0)
            {
                // Change returns false when scheduling fails, and CheckState turns that into an
                // error. Each drop to zero restarts the 15000 ms delay.
                Preconditions.CheckState(mTimer.Change(15000, Timeout.Infinite), "Failed to schedule timer");
            }
        }
    }
}
