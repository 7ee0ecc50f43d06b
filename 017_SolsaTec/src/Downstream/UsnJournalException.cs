/*
 * Defines a binary exchange for a per-volume USN journal scan. JournalSnapshot writes a
 * length-prefixed record holding the volume letter, journal id, last USN and a list of paths.
 * JournalInfo reads a fixed 16-byte record of journal id and latest USN. UsnJournalException
 * carries the volume and a failure reason when either side fails. Parse raises MalformedResponse
 * itself when the declared length is wrong.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SyvoNor.Utils;

namespace Downstream {
    internal class UsnJournalException : Exception {
        public const int ExceptionCode = 4098;

        private readonly FailReason reason;

        private readonly char volume;

        public UsnJournalException(FailReason reason, char volume) : base(
            string.Format("Usn scan: {0}, reason: {1}", volume, reason)) {
            this.reason = reason;
            this.volume = volume;
        }

        /// <summary>
        /// Only NotFindUSN, IOCtrlError and DiskDataCorrupted count as recoverable; every other
        /// reason yields false.
        /// </summary>
        public bool IsRecoverable {
            get {
                if (Reason != FailReason.NotFindUSN)
                {
                    if (Reason != FailReason.IOCtrlError)
                    {
                        return Reason == FailReason.DiskDataCorrupted;
                    }
                }

                return true;
            }
        }

        public FailReason Reason {
            get { return reason; }
        }

        public char Volume {
            get { return volume; }
        }

        public enum FailReason {
            NotFindVolume = 3,
            NoNTFS = 4,
            NotFindUSN = 5,
            OutOfRange = 6,
            IdIsWrong = 7,
            MissedMethods = 8,
            CannotOpenVol = 9,
            IOCtrlError = 10,
            Unknown = 11,
            DiskDataCorrupted = 12,
            ConnectionError = 99,
            MalformedResponse = 100
        }
    }

    internal class JournalSnapshot {
        private const int Version = 1;

        private readonly char volume;

        private readonly long journalId;

        private readonly long lastUsn;

        private readonly List<string> paths;

        public JournalSnapshot(char volume, long journalId,
            long lastUsn, List<string> paths) {
            this.volume = volume;
            this.journalId = journalId;
            this.lastUsn = lastUsn;
            this.paths = paths;
        }

        /// <summary>
        /// The BinaryWriter is created with leaveOpen true, so disposing it leaves the caller's
        /// stream open.
        /// </summary>
        public void Serialize(Stream stream) {
            // 25 is the size of the fixed fields: Version (4) + volume byte (1) + journalId (8) +
            // lastUsn (8) + path count (4). The leading length field itself is not counted.
            int payloadLength = 25;

            foreach (string path in paths)
            {
                // Each path adds a 4-byte length prefix plus 2 bytes per UTF-16 code unit. For
                // example, one 4-character path gives 25 + 4 + 8 = 37.
                payloadLength += 4;
                payloadLength += 2 * path.Length;
            }

            using (var binaryWriter = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                binaryWriter.Write(payloadLength);
                binaryWriter.Write(Version);
                // Only the low 8 bits of the char are written.
                binaryWriter.Write((byte) volume);
                binaryWriter.Write(journalId);
                binaryWriter.Write(lastUsn);
                binaryWriter.Write(paths.Count);

                foreach (string path in paths)
                {
                    binaryWriter.Write(2 * path.Length);
                    // Encoding.Unicode is UTF-16, so the byte count equals the 2 * Length prefix
                    // written above.
                    binaryWriter.Write(Encoding.Unicode.GetBytes(path));
                }
            }
        }

        public override string ToString() {
            return
                string.Format("volume:{0}, ", volume) +
                string.Format("journalid:{0}, ", journalId) +
                string.Format("last_usn:{0}, ", lastUsn) + "paths:" +
                JsonUtils.SerializeObject(paths) + "}";
        }
    }

    internal class JournalInfo {
        public const int ResponseCode = 4097;

        private readonly long journalId;

        private readonly long latestUsn;

        public JournalInfo(long journalId, long latestUsn) {
            this.journalId = journalId;
            this.latestUsn = latestUsn;
        }

        public long JournalID {
            get { return journalId; }
        }

        public long LatestUSN {
            get { return latestUsn; }
        }

        /// <summary>
        /// The caller must already have read the length, leaving the reader at the payload. 16
        /// bytes are exactly two Int64 values.
        /// </summary>
        public static JournalInfo Parse(int length, BinaryReader reader,
            char volume) {
            if (length != 16)
                throw new UsnJournalException(UsnJournalException.FailReason.MalformedResponse, volume);

            long journalId = reader.ReadInt64();
            long latestUsn = reader.ReadInt64();

            return new JournalInfo(journalId, latestUsn);
        }

        public override string ToString() {
            return string.Format("journal_id:{0}, ", JournalID) +
                   string.Format("latest_usn: {0}", LatestUSN);
        }
    }
}
