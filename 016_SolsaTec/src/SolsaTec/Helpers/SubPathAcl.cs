/*
 * Pairs a sandbox ACL with whether it is inherited; Json.NET serializes both public fields.
 */
using Newtonsoft.Json;
using SolsaTec.Shared;

namespace SolsaTec.Helpers {
    [JsonObject(MemberSerialization.OptOut)]
    public struct SubPathAcl {
        public bool isInherit;
        public SandboxACL acl;
    }
}
