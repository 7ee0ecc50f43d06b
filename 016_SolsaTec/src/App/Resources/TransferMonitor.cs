/*
 * Follows the single command currently being transferred and estimates how much of it remains.
 * Setting Command records the expected size: the command's Size for downloads, or the local file's
 * length for uploads. It also snapshots the shared SyncSession byte counters as a baseline, and
 * EstimateTimeLeft later subtracts the bytes counted since that snapshot. All fields are read and
 * written under one lock, so an estimate never sees a half-reset set of fields.
 */
#region

using System;
using SolsaTec.Commands;
using SolsaTec.Context;

#endregion

namespace App.Resources
{
    internal class TransferMonitor
    {
        private ICommand command;
        private long localFileSize;
        private long initDownloadSize;
        private long initUploadSize;
        private readonly object lockObject = new object();
        private long totalSize;

        /// <summary>
        /// Called only under lockObject. Resets every field first, so a null or unrecognised
        /// command leaves sizes and baselines at zero.
        /// </summary>
        private void NotifyCommand(ICommand source)
        {
            command = source;
            totalSize = 0;
            localFileSize = 0;
            initUploadSize = 0;
            initDownloadSize = 0;
            if (source == null)
                return;
            if (source is DownstreamObjectCommand)
            {
                totalSize = ((DownstreamObjectCommand) source).Size;
            }
            else if (source is UpstreamCommand)
            {
                var renleniaPath = ((UpstreamCommand) source).RenleniaPath;
                try
                {
                    // Any failure while resolving or reading the file is swallowed, which leaves
                    // localFileSize at zero.
                    var absPath = renleniaPath.ToAbsolutePath();
                    if (Pri.LongPath.File.Exists(absPath))
                    {
                        var info = new Pri.LongPath.FileInfo(absPath);
                        localFileSize = info.Length;
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                return;
            }
            // Baselines let EstimateTimeLeft count only the bytes moved since this command was
            // set, not the session totals.
            initUploadSize = SyncSession.GetInstance().UploadedBytes;
            initDownloadSize = SyncSession.GetInstance().DownloadedBytes;
        }

        public ICommand Command
        {
            get
            {
                lock (lockObject)
                {
                    return command;
                }
            }
            set
            {
                lock (lockObject)
                {
                    NotifyCommand(value);
                }
            }
        }

        public long LocalFileSize
        {
            get
            {
                lock (lockObject)
                {
                    return localFileSize;
                }
            }
            set
            {
                lock (lockObject)
                {
                    localFileSize = value;
                }
            }
        }

        public long TotalSize
        {
            get
            {
                lock (lockObject)
                {
                    return totalSize;
                }
            }
            set
            {
                lock (lockObject)
                {
                    totalSize = value;
                }
            }
        }

        /// <summary>
        /// Returns the remaining bytes divided by interval. The result is 0 for no command, for an
        /// unrecognised command type or when nothing is left, and long.MaxValue when interval is 0.
        /// A negative interval throws an ArgumentException.
        /// </summary>
        public long EstimateTimeLeft(long interval)
        {
            if (interval < 0)
                throw new ArgumentException(StringTable.DecodeString(172529) + interval);
            if (interval == 0)
                return long.MaxValue;
            long bytes;
            lock (lockObject)
            {
                if (command == null)
                    return 0;
                if (command is DownstreamObjectCommand)
                {
                    var diff =
                        SyncSession.GetInstance().DownloadedBytes - initDownloadSize;
                    // For example, totalSize 1000, a baseline of 200 and a counter now at 600 give
                    // 400 transferred and 600 remaining. An interval of 100 then yields 6.
                    bytes = totalSize - diff;
                }
                else if (command is UpstreamCommand)
                {
                    var diff =
                        SyncSession.GetInstance().UploadedBytes - initUploadSize;
                    bytes = localFileSize - diff;
                }
                else
                {
                    return 0;
                }
            }
            // The remainder goes negative when more bytes were counted than expected, and this
            // clamps it to zero.
            if (bytes <= 0)
                return 0;
            return bytes/interval;
        }
    }
}
