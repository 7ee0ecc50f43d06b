/*
 * Json.NET classes for an enterprise setup: server endpoint strings plus two string-to-string
 * sandbox maps. Under OptOut every public field is serialized, with its field name as the JSON
 * key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EnterpriseConfigurationBean
    {
        public EnterpriseServerBean server;
        /// <summary>
        /// Stays null when the JSON has no matching key, as do the other fields here.
        /// </summary>
        public Dictionary<string, string> privateSandbox;
        public Dictionary<string, string> shareSandbox;
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class EnterpriseServerBean
    {
        public string appServer;
        public string appServerScheme;
        public string cometSubServer;
        public string cometSuberverScheme;
        public string webSiteRootURL;
    }
}
