/*
 * Reads a TransmitFile's temporary file as a read-only FileStream that others may also open for
 * reading, and releases one reference on that TransmitFile when disposed.
 */
using SolsaTec.Common;
using SyvoNor.Utils;
using System.IO;

namespace SolsaTec.LANSync.Server
{
    public class LANSyncTransmitFileStream : FileStream
    {
        private readonly TransmitFile transmitFile;
        private bool isDisposed;

        public LANSyncTransmitFileStream(TransmitFile tf) : base(tf.TmpFile, FileMode.Open, FileAccess.Read, FileShare.Read)
        {
            Preconditions.CheckNotNull(tf);
            transmitFile = tf;
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls decrement the reference count only once, and
            // the finally block decrements it even if closing the file throws.
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            try
            {
                base.Dispose(disposing);
            }
            finally
            {
                transmitFile?.DecrRefCount();
            }
        }

        public RenleniaObject RenleniaObject { get { return transmitFile.RenleniaObject; } }
    }
}
