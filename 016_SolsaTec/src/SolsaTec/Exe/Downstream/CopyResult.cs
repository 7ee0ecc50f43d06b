/*
 * Mutable data holder grouping a Base64 SHA-256 hash and a size with local extended attributes,
 * rdiff signature info and a local-file flag.
 */
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.Exe.Downstream
{
    class CopyResult
    {
        public string sha256HashBase64;
        public long size;
        public LocalNSExAttribute localExAttr;
        public RdiffSigInfo sigInfo = RdiffSigInfo.Init();
        public bool isLocalFileOK;
    }
}
