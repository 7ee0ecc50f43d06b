/*
 * Mutable per-file sync state: dirty flag, local path, size, extended attribute, fingerprint, and
 * flags that start as an empty signature entry.
 */
using SolsaTec.Common;
using SyvoNor.Utils;

namespace Downstream
{
    internal class SyncRecord
    {
        public bool       IsDirty;
        public string     LocalPath;
        public long       FileSize;
        public LocalNSExAttribute ExAttribute;
        public FileFingerprint Fingerprint;
        public SignatureEntry Flags = SignatureEntry.CreateEmpty();
    }
}
