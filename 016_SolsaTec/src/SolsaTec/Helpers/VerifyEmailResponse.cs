/*
 * Json.NET reads the two flags isNotReg and needPhone; a missing key leaves false.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptOut)]
    internal class VerifyEmailResponse
    {
        public bool isNotReg;
        public bool needPhone;
    }
}
