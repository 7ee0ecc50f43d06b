using System.Threading;
using log4net;
using SolsaTec.Common;

namespace Downstream
{
    /// <summary>
    /// Bytes and transfers of the session. The totals only grow; the count of transfers since the
    /// last flush and the largest transfer since the last sync are logged and reset by the sync
    /// thread.
    /// </summary>
    public class FileTransferHistory
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FileTransferHistory));

        private long totalUploadedByte;
        private long totalDownloadedByte;
        private int fileTransferOpCount;
        private long maxTransferByte;

        public long TotalUploadedByte => Interlocked.Read(ref totalUploadedByte);

        public long TotalDownloadedByte => Interlocked.Read(ref totalDownloadedByte);

        public void AddUploaded(RenleniaPath path, long size, long transferredByte)
        {
            RecordFileTransferEvent(size, true, transferredByte);
            if (log.IsDebugEnabled) log.Debug($"Uploaded {path}: {transferredByte} of {size} bytes sent");
        }

        public void RecordFileTransferEvent(long size, bool isUpload, long transferredByte)
        {
            Interlocked.Add(ref isUpload ? ref totalUploadedByte : ref totalDownloadedByte, transferredByte);
            Interlocked.Increment(ref fileTransferOpCount);
            long max;
            while (transferredByte > (max = Interlocked.Read(ref maxTransferByte))
                   && Interlocked.CompareExchange(ref maxTransferByte, transferredByte, max) != max)
            {
            }
        }

        public void FlushFileTransferOpCount()
        {
            int count = Interlocked.Exchange(ref fileTransferOpCount, 0);
            if (count > 0 && log.IsDebugEnabled) log.Debug($"{count} file transfers since the last flush");
        }

        public void SyncAndFlushConsoleGraphAndTimeMax()
        {
            long max = Interlocked.Exchange(ref maxTransferByte, 0);
            if (log.IsDebugEnabled)
            {
                log.Debug($"Transferred: up {TotalUploadedByte} bytes, down {TotalDownloadedByte} bytes; largest transfer {max} bytes");
            }
        }
    }
}
