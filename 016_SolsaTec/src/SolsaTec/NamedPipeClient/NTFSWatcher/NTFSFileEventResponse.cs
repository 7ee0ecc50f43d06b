/*
 * Holds one file-change notification read from the NTFS watcher's named pipe: journal ID, update
 * sequence number (USN), a directory flag and a volume-relative path. FromStream decodes a message
 * body laid out as an 8-byte journal ID, an 8-byte USN, one flag byte and then the path as UTF-16
 * text filling the rest. All fields are read-only after construction.
 */
using System.Text;
using System.IO;

namespace SolsaTec.NamedPipeClient.NTFSWatcher
{
    class NTFSFileEventResponse
    {
        public const int RESPONSE_CODE_FILE_EVENT = 0x1010;

        private readonly long currentUSN;
        public long CurrentUSN
        {
            get
            {
                return currentUSN;
            }
        }

        private readonly bool isDir;
        public bool IsDir
        {
            get
            {
                return isDir;
            }
        }

        private readonly string volumeRelativePath;
        public string VolumeRelativePath
        {
            get
            {
                return volumeRelativePath;
            }
        }

        private readonly long journalId;
        public long JournalId
        {
            get
            {
                return journalId;
            }
        }

        public NTFSFileEventResponse(long journalId, long currentUSN, bool isDir, string volumeRelativePath)
        {
            this.currentUSN = currentUSN;
            this.journalId = journalId;
            this.isDir = isDir;
            this.volumeRelativePath = volumeRelativePath;
        }

        public static NTFSFileEventResponse FromStream(int bodyLength, BinaryReader reader)
        {
            // The body must be longer than its 17 fixed bytes, so the path has at least one byte;
            // a body of 17 bytes or fewer throws MalformedResponse.
            if (bodyLength <= 8 + 8 + 1)
            {
                throw new NTFSWatcherException(NTFSWatcherException.FailReason.MalformedResponse);
            }

            // BinaryReader reads both 64-bit values little-endian.
            long journalId = reader.ReadInt64();
            long usn = reader.ReadInt64();
            // Only the byte value 1 marks a directory; any other value is treated as a file.
            byte isDir = reader.ReadByte();
            // The path takes the remaining bodyLength - 17 bytes, decoded as UTF-16 little-endian;
            // e.g. a 27-byte body leaves 10 bytes, which is five characters.
            byte[] data = reader.ReadBytes(bodyLength - 17);
            return new NTFSFileEventResponse(journalId, usn, isDir == 1, System.Text.Encoding.Unicode.GetString(data));
        }

        public override string ToString()
        {
            return string.Format("NTFSFileEventResponse: [JournalId: {0}], [CurrentUSN: {1}], [IsDir: {2}], [VolumeRelativePath: {3}]",
                journalId, currentUSN, isDir, volumeRelativePath);
        }
    }
}
