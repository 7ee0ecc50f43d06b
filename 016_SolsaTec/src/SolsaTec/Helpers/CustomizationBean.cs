/*
 * JSON data holder for settings: server address, SSL flag, default paths, a string map, token and
 * user identity. OptOut mode serializes all public fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaTec.Helpers {
    [JsonObject(MemberSerialization.OptOut)]
    public class CustomizationBean {
        public string serverIp;

        public bool useSSL;

        public string defaultSyncPath;

        public string defaultSandboxPath;

        public Dictionary<string, string> content;

        public string token;

        public string userName;

        public string userID;
    }
} 
