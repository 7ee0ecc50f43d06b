/*
 * JSON struct pairing an ACL with an inherit flag, and OptOut serializes both fields.
 */
using Newtonsoft.Json;
using Renlenia.Common;
using SolsaTec.Common;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptOut)]
    public struct SubPathAcl
    {
        public bool isInherit;
        public SandboxACL acl;
    }
}
