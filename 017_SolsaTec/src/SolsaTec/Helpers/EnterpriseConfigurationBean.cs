using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// Opt-out: every public field is bound by its own name, so renaming a field changes the JSON
    /// key it reads.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class EtpConfBean
    {
        public bool preferNativeEMailClient;
        public long speedLimitInBytesPerSeconds;
        public string defaultSandboxName;
        public bool useSSL;
        public bool useCustomAuth;
        public string customUid;
        public long maxFileSize;
        public string resourceUrl;
        public string resourceCrc32;
        public string SSOAuthUri;
        public string SSOAuthCodeUri;
        public string SSOAppSigninUri;
    }
    [JsonObject(MemberSerialization.OptOut)]
    public class EnterpriseConfigurationBean
    {
        /// <summary>
        /// Null when the reply has no "server" object.
        /// </summary>
        public EnterpriseServerBean server;
        public Dictionary<string, string> privateSandbox;
        public Dictionary<string, string> shareSandbox;
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class EnterpriseServerBean
    {
        public string appServer;
        public string appServerScheme;
        public string cometSubServer;
        /// <summary>
        /// The field name is the JSON key, so its spelling must match the reply exactly.
        /// </summary>
        public string cometSuberverScheme;
        public string webSiteRootURL;
    }
}
