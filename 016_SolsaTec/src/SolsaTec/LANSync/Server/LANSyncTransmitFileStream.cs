/*
 * A read-only file stream over a TransmitFile's temp file that allows other readers, and that
 * drops one reference on the TransmitFile when disposed, so cleanup of the cached file is
 * scheduled once the last reader closes.
 */
using SolsaTec.Common;
using SyvoNor.Utils;
using System.IO;

namespace SolsaTec.LANSync.Server
{
    public class LANSyncTransmitFileStream : FileStream
    {
        private readonly TransmitFile mTf;
        private bool disposed;

        public LANSyncTransmitFileStream(TransmitFile tf) :
            base(tf.TmpFile, FileMode.Open, FileAccess.Read, FileShare.Read)
        {
            Preconditions.CheckNotNull(tf);
            mTf = tf;
        }

        protected override void Dispose(bool disposing)
        {
            // Stops a repeated Close or Dispose from decrementing the reference count twice.
            if (disposed) return;
            disposed = true;
            try
            {
                base.Dispose(disposing);
            }
            finally
            {
                mTf?.DecrRefCount();
            }
        }

        public RenleniaObject RenleniaObject { get { return mTf.RenleniaObject; } }
    }
}
