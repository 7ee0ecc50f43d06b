/*
 * Captures a file's creation time, last write time and size as UTC ticks, read in one
 * GetFileAttributesEx call, or rebuilds the same triple from stored numbers. When a timestamp
 * reaches the fixed upper bound, the constructor treats it as damaged. It then resets both times
 * on disk to now and records now instead.
 */
using System;
using log4net;
using SyvoNor.Interop;
using SyvoNor.Utils;
using Pri.LongPath;

namespace SolsaTec.Common
{
    public class FileFingerprint
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(FileFingerprint));

        /// <summary>
        /// Timestamps at or beyond this instant are treated as corrupt.
        /// </summary>
        private static readonly DateTime MAX_VALID_FILE_TIME = new DateTime(2063, 10, 11, 11, 33, 20, DateTimeKind.Utc);

        private readonly long _createTimeUTCTicks;
        private readonly long _lastWriteTimeUTCTicks;
        private readonly long _size;

        public FileFingerprint(string path)
        {
            WIN32_FILE_ATTRIBUTE_DATA data;
            if (!Kernel32.GetFileAttributesEx(IOUtils.EnsureExtendedPrefixIfNeeded(path), GET_FILEEX_INFO_LEVELS.GetFileExInfoStandard, out data))
            {
                // Read right after the failing call so the Win32 error code is not overwritten; it
                // is formatted in hex.
                var lastErr = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                throw new System.IO.IOException($"{path}, GetFileAttributesEx() returned false, GetLastError=0x{lastErr:x}");
            }

            try
            {
                var lastWrite = data.LastWriteTimeUtc();
                var creation = data.CreationTimeUtc();
                if (lastWrite >= MAX_VALID_FILE_TIME)
                    throw new ArgumentOutOfRangeException("文件修改时间超过理论上限，视为损坏的数据");

                if (creation >= MAX_VALID_FILE_TIME)
                    throw new ArgumentOutOfRangeException("文件创建时间超过理论上限，视为损坏的数据");

                this._lastWriteTimeUTCTicks = lastWrite.Ticks;
                this._createTimeUTCTicks = creation.Ticks;
            }
            catch (ArgumentOutOfRangeException e)
            {
                _logger.Info("Damaged file timestamp encountered" + path, e);
                var now = DateTime.UtcNow;
                File.SetLastWriteTimeUtc(path, now);
                File.SetCreationTimeUtc(path, now);
                this._lastWriteTimeUTCTicks = now.Ticks;
                this._createTimeUTCTicks = now.Ticks;
            }

            // Size is taken from the attribute data on either path.
            this._size = data.FileSize();
        }

        /// <summary>
        /// Rebuilds a fingerprint from values read earlier, with no file access or range checks.
        /// </summary>
        public FileFingerprint(long createTimeUTCTicks, long lastWriteTimeUTCTicks, long size)
        {
            this._createTimeUTCTicks = createTimeUTCTicks;
            this._lastWriteTimeUTCTicks = lastWriteTimeUTCTicks;
            this._size = size;
        }

        public long LastWriteTimeUTCTicks => this._lastWriteTimeUTCTicks;

        public long CreateTimeUTCTicks => this._createTimeUTCTicks;

        public long Size => this._size;

        public override string ToString()
        {
            return $"{nameof(this.LastWriteTimeUTCTicks)}: {this.LastWriteTimeUTCTicks}, {nameof(this.CreateTimeUTCTicks)}: {this.CreateTimeUTCTicks}, {nameof(this.Size)}: {this.Size}";
        }
    }
}
