/*
 * Holds sync bookkeeping for one object in public mutable fields; Queue is set from
 * SigFileInfo.Create() for each instance, while the other reference fields start null.
 */
using SolsaTec.Common;

namespace App.Resources
{
    class PendingObjectState
    {
        public bool IsInitialSync;
        public string ObjectPath;
        public long LastEventId;
        public LocalNSExAttribute LocalAttribute;
        public FileFingerprint Fingerprint;
        public SigFileInfo Queue = SigFileInfo.Create();
    }
}
