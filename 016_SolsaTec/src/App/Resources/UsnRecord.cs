/*
 * Holds one USN journal entry (journal id, current USN, directory flag and volume-relative path)
 * and parses it from a binary stream. Read takes a fixed 17-byte header and treats the rest of the
 * given length as the path.
 */
namespace App.Resources
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// Description: USN 日志记录，包含日志 ID、当前 USN、是否为目录
    /// 以及卷内相对路径
    /// </summary>
    internal class UsnRecord
    {
        public const int RecordType = 0x1010;

        private readonly long currentUsn;

        private readonly bool isDir;

        private readonly string volumeRelativePath;

        private readonly long journalId;

        public UsnRecord(long journalId, long currentUsn, bool isDir, string volumeRelativePath)
        {
            this.currentUsn = currentUsn;
            this.journalId = journalId;
            this.isDir = isDir;
            this.volumeRelativePath = volumeRelativePath;
        }

        public long CurrentUSN
        {
            get
            {
                return currentUsn;
            }
        }

        public bool IsDir
        {
            get
            {
                return isDir;
            }
        }

        public string VolumeRelativePath
        {
            get
            {
                return volumeRelativePath;
            }
        }

        public long JournalId
        {
            get
            {
                return journalId;
            }
        }

        /// <summary>
        /// Layout: an 8-byte journal id, an 8-byte USN, one flag byte, then length minus 17 bytes
        /// of UTF-16 little-endian path. For length 27, the 10 path bytes decode to 5 characters. A
        /// length of 17 or less throws, so the path has at least one byte. Only a flag byte of
        /// exactly 1 marks a directory.
        /// </summary>
        public static UsnRecord Read(int length, BinaryReader reader)
        {
            if (length <= 17)
            {
                throw new JournalException(JournalException.JournalErrorReason.InvalidFormat);
            }

            long journal = reader.ReadInt64();
            long usn = reader.ReadInt64();
            byte dirFlag = reader.ReadByte();
            byte[] pathBytes = reader.ReadBytes(length - 17);
            return new UsnRecord(journal, usn, dirFlag == 1, Encoding.Unicode.GetString(pathBytes));
        }

        public override string ToString()
        {
            return string.Format(StringTable.DecodeString(7477), JournalId, CurrentUSN) + string.Format(StringTable.DecodeString(7598), IsDir, VolumeRelativePath);
        }
    }
}
