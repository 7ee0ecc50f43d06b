/*
 * Holds proxy settings that are read and written as JSON under the opt-in names below, and turns
 * them into a Uri or a WebProxy. Both factories require IsEnabled and build the target by joining
 * Address and Port with a colon. CheckAddress is a static check for an address string on its own,
 * without a port.
 */
using Newtonsoft.Json;
using SyvoNor.Utils;
using System;
using System.Net;

namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ProxyInfo
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("port")]
        public string Port { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        public Uri CreateProxyUri()
        {
            Preconditions.CheckState(IsEnabled);
            var proxAddr = Address + ':' + Port;
            return new Uri(EnsureAddressScheme(proxAddr));
        }

        public WebProxy CreateWebProxy()
        {
            Preconditions.CheckState(IsEnabled, "ProxyInfo is not enabled");
            // true for no proxy on local adderss
            var webProxy = new WebProxy(Address + ':' + Port, true);
            // Credentials are attached only when both name and password are non-empty, so a name
            // with a blank password gives an anonymous proxy.
            if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password))
            {
                return webProxy;
            }
            webProxy.Credentials = new NetworkCredential(UserName, Password);
            return webProxy;
        }

        public static bool CheckAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            // no need to append scheme for ip address
            if (IPAddress.TryParse(address, out _))
            {
                return true;
            }

            address = EnsureAddressScheme(address);
            try
            {
                // ReSharper disable once ObjectCreationAsStatement
                new Uri(address);
                return true;
            }
            catch
            {
                // Any exception from building the Uri counts as an invalid address.
                return false;
            }
        }

        private static string EnsureAddressScheme(string fullAddress)
        {
            // The test looks for "://" anywhere in the text, not only at its start.
            if (!fullAddress.Contains("://")) fullAddress = "http://" + fullAddress;
            return fullAddress;
        }
    }
}
