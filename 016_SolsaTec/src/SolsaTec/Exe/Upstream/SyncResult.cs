/*
 * Mutable value type whose four public fields carry the outcome of syncing one object.
 */
using SolsaTec.Disk;

namespace SolsaTec.Exe.Upstream
{
    struct SyncResult {
        public bool isCompressible;
        public string fullObjectName;
        public string deltaObjectName;
        public BlockListName transformedBlockList;
    }
}
