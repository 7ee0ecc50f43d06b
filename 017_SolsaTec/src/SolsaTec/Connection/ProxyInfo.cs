/*
 * Holds proxy settings, serialized through its opted-in JSON properties, and builds either a Uri
 * or a WebProxy from them; both builders require IsEnabled to be set. CheckAddress checks a bare
 * address and reports whether its scheme is recognized. It uses the LibCurl list when
 * Downstream.ProxyResolver.Instance.IsEnabled is true and the NetFx list otherwise.
 */
using Newtonsoft.Json;
using SyvoNor.Utils;

using System;
using System.Net;
using System.Linq;

namespace SolsaTec.Connection
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ProxyInfo
    {
        public ProxyInfo()
        {
        }

        // NFX supported proxy schemes
        private static readonly string[] NetFxSupportedProxySchemes = new string[]
        {
            "socks"
        };

        private static readonly string[] LibCurlSupportedProxySchemes = new string[]
        {
            "socks",
            "socks4",
            "socks4a",
            "socks5",
            "socks5h",
            "http",
        };

        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("port")]
        public string Port { get; set; }

        [JsonProperty("needAuth")]
        public bool NeedAuth { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        public Uri CreateProxyUri()
        {
            Preconditions.CheckState(IsEnabled);
            return new Uri(EnsureAddressScheme(Address + ":" + Port));
        }

        public WebProxy CreateWebProxy()
        {
            Preconditions.CheckState(IsEnabled, "Can't create WebProxy without enable Proxy");
            // Unlike CreateProxyUri, no scheme is added here. The true argument makes the proxy
            // bypass local addresses.
            WebProxy webProxy = new WebProxy(Address + ":" + Port, true);
            if (NeedAuth && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
            {
                webProxy.Credentials = new NetworkCredential(UserName, Password);
            }
            return webProxy;
        }

        public static (bool isAvailable, bool isRecognized) CheckAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return (false, false);
            }
            // A plain IP literal counts as both available and recognized, with no scheme check.
            if (IPAddress.TryParse(address, out _))
            {
                return (true, true);
            }

            address = EnsureAddressScheme(address);
            try
            {
                var uri = new Uri(address);
                if (Downstream.ProxyResolver.Instance.IsEnabled)
                {
                    return (true, LibCurlSupportedProxySchemes.Any(s => s.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)));
                }
                else
                {
                    return (true, NetFxSupportedProxySchemes.Any(s => s.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)));
                }
            }
            catch
            {
                // Any exception inside the try, including one from a malformed Uri, reports the
                // address as unavailable.
                return (false, false);
            }
        }

        private static string EnsureAddressScheme(string fullAddress)
        {
            if (!fullAddress.Contains("://"))
            {
                fullAddress = "http://" + fullAddress;
            }

            return fullAddress;
        }
    }
}
