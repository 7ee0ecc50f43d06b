/*
 * Holds an immutable snapshot of a change-journal identifier and its latest update sequence
 * number, built from raw values, a UsnRecord or a JournalStatus. The snapshot is valid only when
 * both numbers are nonzero. CompareTo places invalid snapshots below valid ones and orders valid
 * ones by USN within a single journal.
 */
using App.Resources;
using SyvoNor.Utils;

namespace SolsaTec.Disk {
    public class ImmutableNTFSJournalInfo {
        private readonly long journalId;
        private readonly long latestUsn;
        private readonly bool isValid;
        public ImmutableNTFSJournalInfo() : this(0L, 0L) {
        }

        internal ImmutableNTFSJournalInfo(UsnRecord record)
            : this(record.JournalId, record.CurrentUSN) {
        }

        internal ImmutableNTFSJournalInfo(JournalStatus status)
            : this(status.JournalID, status.LatestUSN) {
        }

        public ImmutableNTFSJournalInfo(long journalID, long latestUSN) {
            journalId = journalID;
            latestUsn = latestUSN;
            // Computed once; the parameterless constructor's (0, 0), or a zero in either field,
            // gives false.
            isValid = (journalID != 0L && latestUSN != 0L);
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ImmutableNTFSJournalInfo));

        public long JournalID {
            get {
                return journalId;
            }
        }

        public long LatestUSN {
            get {
                return latestUsn;
            }
        }

        public bool IsValid {
            get {
                return isValid;
            }
        }

        /// <summary>
        /// Reads o's field directly, so a null argument throws NullReferenceException.
        /// </summary>
        public bool IsSameJournal(ImmutableNTFSJournalInfo o) {
            return o.journalId == journalId;
        }

        public int CompareTo(ImmutableNTFSJournalInfo o) {
            if (!IsValid) {
                if (o.IsValid) {
                    return -1;
                }
                return 0;
            }
            if (!o.IsValid) {
                return 1;
            }
            Preconditions.CheckState(IsSameJournal(o),
                StringTable.DecodeString(156805), this, o);
            // Examples: 5 vs 9 gives -1, 9 vs 9 gives 0 and 9 vs 5 gives 1. A pair of 5 vs -3 also
            // gives -1 through the second clause, because a positive USN compared with a
            // non-positive one is ordered first.
            if (latestUsn < o.latestUsn ||
                latestUsn > 0L && o.latestUsn <= 0L) {
                return -1;
            }
            if (latestUsn == o.latestUsn) {
                return 0;
            }
            return 1;
        }

        public bool Equals(ImmutableNTFSJournalInfo o) {
            if (o == null) {
                return false;
            }
            return journalId == o.JournalID &&
                   latestUsn == o.LatestUSN;
        }

        public override string ToString() {
            return
                string.Format(
                    StringTable.DecodeString(156876), journalId, latestUsn);
        }
    }
}
