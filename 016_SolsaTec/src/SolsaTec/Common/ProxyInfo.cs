/*
 * Holds proxy settings that Json.NET reads and writes, and turns them into a proxy Uri or a
 * WebProxy. Both factory methods require IsEnabled to be true and fail the Preconditions state
 * check otherwise. Both join Address and Port with ':' and do not check either value.
 */
using SyvoNor.Utils;
using System;
using System.Net;
using Newtonsoft.Json;

namespace SolsaTec.Common {
    public class ProxyInfo {
        private bool isEnabled;
        private string address;
        private string port;
        private string userName;
        private string password;

        public ProxyInfo() {}

        [JsonProperty("enabled")]
        public bool IsEnabled {
            get {
                return isEnabled;
            } set {
                isEnabled = value;
            }
        }

        [JsonProperty("address")]
        public string Address {
            get {
                return address;
            } set {
                address = value;
            }
        }

        [JsonProperty("port")]
        public string Port {
            get {
                return port;
            } set {
                port = value;
            }
        }

        [JsonProperty("username")]
        public string UserName {
            get {
                return userName;
            } set { 
                userName = value;
            }
        }

        [JsonProperty("password")]
        public string Password {
            get {
                return password;
            } set {
                password = value;
            }
        }

        public Uri CreateProxyUri() {
            Preconditions.CheckState(IsEnabled);
            string raw = address + ":" + port;
            if (raw.Contains("://") == false) {
                raw = "http://" + raw;
            }
            return new Uri(raw);
        }

        public WebProxy CreateWebProxy() {
            Preconditions.CheckState(IsEnabled, "proxy not enabeld");
            // The second argument, true, makes the proxy bypass local addresses.
            WebProxy ret = new WebProxy(address + ":" + port, true);
            // Credentials are set only when both UserName and Password are non-empty; a null in
            // either is treated as empty.
            if (!string.IsNullOrEmpty(UserName)) {
                if (!string.IsNullOrEmpty(Password)) {
                    ret.Credentials = new NetworkCredential(UserName, Password);
                }
            }
            return ret;
        }
    }
}
