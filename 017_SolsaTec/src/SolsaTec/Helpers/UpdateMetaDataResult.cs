/*
 * Result of a metadata update, holding the resulting version and path.
 */
using SolsaTec.Common;

namespace SolsaTec.Helpers
{
    public struct UpdateMetaDataResult
    {
        public long version;
        public RenleniaPath path;
    }
}
