/*
 * Tracks the command currently being transferred and estimates how many seconds it has left.
 * Assigning Command resets every total. For a download or upload, it then records the object's
 * size and snapshots the context-wide byte counters from RuntimeContext. RemainingSeconds later
 * subtracts those snapshots from the live counters to learn how many bytes have moved since. Every
 * read and write of the shared fields goes through innerLock, so a reset and an estimate never
 * interleave.
 */
using System;
using SolsaTec.Helpers;
using log4net;
using System.IO;

using SolsaTec.Commands;
namespace SolsaTec.Context {
    class CurrentCommandMetering {
        public CurrentCommandMetering() { }

        /// <summary>
        /// Command that is currently being handled.
        /// </summary>
        public ICommand Command {
            get {
                ICommand ret;
                lock (innerLock) {
                    ret = command;
                }
                return ret;
            }
            set {
                lock (innerLock) {
                    ResetCommand(value);
                }
            }
        }
        public long TotalDownstreamBytes {
           
            get {
                long ret;
                lock (innerLock) {
                    ret = totalDownstreamBytes;
                }
                return ret;
            }
            set {
                lock (innerLock) {
                    totalDownstreamBytes = value; 
                }
            }
        }

        public long TotalUpstreamBytes {
            get {
                long ret;
                lock (innerLock) {
                    ret = totalUpstreamBytes;
                }
                return ret;
            }
            set {
                lock (innerLock) {
                    totalUpstreamBytes = value;
                }
            }
        }

        #region Private fields

        /// <summary>
        /// Runs under innerLock, called from the Command setter. All four values are zeroed first,
        /// so a null command or any type other than download or upload keeps them at 0 and returns
        /// before baselines are taken.
        /// </summary>
        private void ResetCommand(ICommand command) {
            this.command = command;
            totalDownstreamBytes = 0;
            totalUpstreamBytes = 0;
            lastDownstreamByteCounter = 0;
            lastUpstreamByteCounter = 0;

            if (command == null) {
                return;
            }

            if (command is DownstreamObjectCommand) {
                var dlCommand = command as DownstreamObjectCommand;
                totalDownstreamBytes = dlCommand.Size;
            } else if (command is UpstreamCommand) {
                var ulCommand = command as UpstreamCommand;
                var localPath = ulCommand.RenleniaPath;
                // For an upload the size is the local file's length. If the path cannot be
                // resolved, the file is missing or reading it throws, the exception is swallowed
                // and totalUpstreamBytes stays 0, which makes RemainingSeconds report 0.
                try {
                    string localAbsPath = localPath.ToAbsolutePath();
                    if (File.Exists(localAbsPath)) {
                        var file = new FileInfo(localAbsPath);
                        totalUpstreamBytes = file.Length;
                    }
                } catch (Exception) { }
            } else {
                return;
            }

            // Baselines are read after the size is set; from here on, bytes moved for this command
            // are the live counter minus these values.
            lastDownstreamByteCounter = RuntimeContext.GetContext().DownstreamByteCounter;
            lastUpstreamByteCounter = RuntimeContext.GetContext().UpstreamByteCounter;
        }

        /// <summary>
        /// Command that is currently being handled.
        /// </summary>
        private ICommand command;

        private long lastDownstreamByteCounter;
        private long lastUpstreamByteCounter;
        private long totalDownstreamBytes;
        private long totalUpstreamBytes;

        private readonly object innerLock = new object();

        /// <param name="trafficRateBytesPerSecond">the speed of handling the target command in bytes per second</param>
        public long RemainingSeconds(long trafficRateBytesPerSecond) {
            // A negative rate is rejected; a zero rate means nothing is moving and is reported as
            // Int64.MaxValue seconds.
            if (trafficRateBytesPerSecond < 0) {
                throw new ArgumentException("Invalid traffic rate " + trafficRateBytesPerSecond);
            }

            if (trafficRateBytesPerSecond == 0) {
                return Int64.MaxValue;
            }

            long totalBytes;
            lock (innerLock) {
                // Example: a 10,000-byte download started when the counter stood at 500. With the
                // counter now at 4,500, handledBytes is 4,000 and totalBytes is 6,000. Any other
                // command type, or no command, yields 0.
                if (command is DownstreamObjectCommand) {
                    long currentTotalDownstreamBytes = RuntimeContext.GetContext().DownstreamByteCounter;
                    long handledBytes = currentTotalDownstreamBytes - lastDownstreamByteCounter;
                    totalBytes = totalDownstreamBytes - handledBytes;

                } else if (command is UpstreamCommand) {
                    long currentTotalUpstreamBytes = RuntimeContext.GetContext().UpstreamByteCounter;
                    long handledBytes = currentTotalUpstreamBytes - lastUpstreamByteCounter;
                    totalBytes = totalUpstreamBytes - handledBytes;
                } else {
                    return 0;
                }
            }

            // When handledBytes reaches or passes the recorded size the result is clamped to 0.
            // Otherwise integer division truncates: 6,000 bytes at 1,000 bytes per second gives 6,
            // and so does 6,500.
            if (totalBytes <= 0) {
                return 0;
            } else {
                return totalBytes / trafficRateBytesPerSecond;
            }
        }

        #endregion
    }
}
