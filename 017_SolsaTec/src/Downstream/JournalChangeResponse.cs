using System.IO;

namespace Downstream {
    /// <summary>
    /// One change record streamed by the USN change-journal service (<see cref="UsnJournalPipeClient"/>,
    /// response code 4112): journal id and USN (8 bytes each), a flag byte (bit 0: directory,
    /// bit 1: the service lost track and the folder needs a recursive scan), then the
    /// volume-relative path in UTF-16LE.
    /// </summary>
    internal class JournalChangeResponse {
        public JournalChangeResponse(long journalId, long currentUsn, bool isDir, bool needRecursiveScan,
            string volumeRelativePath) {
            JournalId = journalId;
            CurrentUSN = currentUsn;
            IsDir = isDir;
            NeedRecursiveScan = needRecursiveScan;
            VolumeRelativePath = volumeRelativePath;
        }

        public long JournalId { get; }
        public long CurrentUSN { get; }
        public bool IsDir { get; }
        public bool NeedRecursiveScan { get; }
        public string VolumeRelativePath { get; }

        public static JournalChangeResponse Parse(int length, BinaryReader reader, char volume) {
            if (length <= 8 + 8 + 1)
                throw new UsnJournalException(UsnJournalException.FailReason.MalformedResponse, volume);

            long journalId = reader.ReadInt64();
            long usn = reader.ReadInt64();
            byte flags = reader.ReadByte();
            byte[] data = reader.ReadBytes(length - 17);
            return new JournalChangeResponse(journalId, usn, (flags & 1) != 0, (flags & 2) != 0,
                System.Text.Encoding.Unicode.GetString(data));
        }

        public override string ToString() {
            return $"journal_id:{JournalId}, usn:{CurrentUSN}, dir:{IsDir}, rescan:{NeedRecursiveScan}, path:{VolumeRelativePath}";
        }
    }
}
