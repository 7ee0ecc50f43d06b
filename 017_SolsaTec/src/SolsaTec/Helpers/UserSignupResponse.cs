/*
 * Declares three small JSON response shapes, each holding two string properties that Json.NET
 * fills from the named keys "token"/"uid", "jobId"/"signature" and "sandboxName"/"contactId".
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// 封装注册接口的response
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    class UserSignupResponse
    {
        /// <summary>
        /// The explicit JsonProperty lets Json.NET set this private setter, while other code can
        /// only read the value.
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; private set; }

        [JsonProperty("uid")]
        public string UID { get; private set; }

        /// <summary>
        /// Needed so Json.NET can construct the object before it assigns the properties.
        /// </summary>
        public UserSignupResponse() { }
    }

    /// <summary>
    /// 封装申请试用接口的response
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    class ApplyTrialResponse
    {
        [JsonProperty("jobId")]
        public string JobId { get; private set; }
        [JsonProperty("signature")]
        public string Signature { get; private set; }

        public ApplyTrialResponse() { }
    }

    /// <summary>
    /// 封装团队试用接口的response
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    class TeamFreeTrialResponse
    {
        [JsonProperty("sandboxName")]
        public string SandboxName { get; private set; }

        [JsonProperty("contactId")]
        public string ContactId { get; private set; }

        public TeamFreeTrialResponse() { }
    }
}
