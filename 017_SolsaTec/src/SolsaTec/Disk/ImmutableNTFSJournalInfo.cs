/*
 * Holds an immutable pair of NTFS journal ID and latest USN, which can be built from journal
 * responses or journal info. It also provides value equality and an ordering that works only
 * within one journal.
 */
using Downstream;
using System;
using log4net;

namespace SolsaTec.Disk
{
    [Serializable]
    public class ImmutableNTFSJournalInfo
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ImmutableNTFSJournalInfo));
        public long JournalID { get; }
        public long LatestUSN { get; }
        public bool IsValid { get; }

        public ImmutableNTFSJournalInfo() : this(0, 0)
        { }

        internal ImmutableNTFSJournalInfo(JournalChangeResponse response) : this(response.JournalId, response.CurrentUSN)
        { }

        internal ImmutableNTFSJournalInfo(JournalInfo info) : this(info.JournalID, info.LatestUSN)
        { }

        public ImmutableNTFSJournalInfo(long journalID, long latestUSN)
        {
            JournalID = journalID;
            LatestUSN = latestUSN;
            // Valid only when both values are nonzero; the parameterless constructor therefore
            // yields an invalid instance.
            IsValid = (journalID != 0) && (latestUSN != 0);
        }

        public bool IsSameJournal(ImmutableNTFSJournalInfo o)
        {
            return o.JournalID == JournalID;
        }

        /// <summary>
        /// An invalid instance sorts before a valid one, and two invalid instances compare equal.
        /// For two valid instances the journal IDs must match or the precondition fails. The USNs
        /// then decide the order: 5 against 10 gives -1. A positive USN against a non-positive one
        /// also gives -1, so 5 against -3 gives -1.
        /// </summary>
        public int CompareTo(ImmutableNTFSJournalInfo o)
        {
            if (!IsValid)
            {
                if (o.IsValid)
                    return -1;
                return 0;
            }
            if (!o.IsValid)
                return 1;
            SyvoNor.Utils.Preconditions.CheckState(IsSameJournal(o), StringPool.GetString(162210), this, o);
            if (LatestUSN < o.LatestUSN || (LatestUSN > 0 && o.LatestUSN <= 0))
                return -1;
            if (LatestUSN == o.LatestUSN)
                return 0;
            return 1;
        }

        /// <summary>
        /// IsValid is not compared, so two instances with the same pair of values are equal whether
        /// or not they are valid.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as ImmutableNTFSJournalInfo;
            return (o != null)
                && (JournalID == o.JournalID)
                && ((LatestUSN == o.LatestUSN));
        }

        public override int GetHashCode()
        {
            var hashCode = 1097745564;
            // The multiplications may overflow and wrap in the default unchecked context. Equal
            // instances always hash alike.
            hashCode = hashCode * -1521134295 + JournalID.GetHashCode();
            hashCode = hashCode * -1521134295 + LatestUSN.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return string.Format(
                StringPool.GetString(162281),
                JournalID,
                LatestUSN);
        }
    }
}
