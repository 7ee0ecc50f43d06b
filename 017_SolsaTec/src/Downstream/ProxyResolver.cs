/*
 * Adds a custom resolve header to outgoing requests for hosts under the renlenia.net domain,
 * listing the DNS addresses of the host that the current proxy endpoint maps to. A lazily created
 * singleton holds that endpoint under a lock. SetProxy stores the endpoint and saves a flag that
 * ReadEnabledSetting reads back. ApplyResolveHeader checks IsEnabled, maps the request host
 * through MapHost, resolves it, and drops the proxy when DNS names the configured base host.
 */
using System;
using System.Linq;
using System.Net;
using SolsaTec.DAO;
namespace Downstream
{
    // IP vhost for some specified domains.
    //
    // These domains have multiple vhost on server endpoints, need specify host header to resolve.
    internal class ProxyResolver
    {
        /// <summary>
        /// The name, not the value, serves as the storage key through nameof, so renaming this
        /// constant changes which saved flag is read.
        /// </summary>
        const string ResolveHeaderName = "X-Custom-Resolve";
        readonly object syncRoot = new object();

        // Host to IP.
        ServerEndpoint proxy;

        // The host that need to be replaced to IP.
        readonly Lazy<string> replacedHost = new Lazy<string>(() => new Uri(ProxyEndpoints.Instance.Endpoint.BasePath).Host);
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ProxyResolver));
        static readonly Lazy<ProxyResolver> LazyInstance = new Lazy<ProxyResolver>(() => new ProxyResolver());
        public static ProxyResolver Instance => LazyInstance.Value;

        ProxyResolver() { }

        public ServerEndpoint Proxy
        {
            get
            {
                lock (syncRoot)
                {
                    return proxy;
                }
            }
            private set
            {
                lock (syncRoot)
                {
                    proxy = value;
                }
            }
        }

        public bool IsEnabled => !FeatureFlags.IsDisabled
            && UserSession.IsInited
            && Proxy != null;

        public bool ReadEnabledSetting()
        {
            if (FeatureFlags.IsDisabled) return false;
            if (!UserSession.IsInited) return false;
            // Reads the flag saved by SetProxy and defaults to false when it is absent; the
            // endpoint itself is not restored here.
            return PropertyDAO.GetBool(RenleniaDb.Instance, nameof(ServerEndpoint), nameof(ResolveHeaderName), false);
        }

        public void ApplyResolveHeader(Renlenia.LibCurl.Http.HttpWebRequest request)
        {
            try
            {
                if (!IsEnabled) return;
                var host = MapHost(request.RequestUri.Host);
                if (host == null) return;
                // A lookup failure throws and is caught below, so the request goes out without the
                // header.
                var entry = Dns.GetHostEntry(host);
                // If the mapped host resolves back to the base host, the proxy is cleared and its
                // saved flag deleted, so later requests skip the header.
                if (IsReplacedHost(entry.HostName))
                {
                    Log.Info($"[IP resolve skipped] Host replacement {host} -> {entry.HostName} detected.");
                    SetProxy(null);
                    return;
                }
                if (entry.AddressList.Any())
                {
                    // With port 443 and two addresses, the value reads "host:443:a1,a2", using the
                    // original request host and not the mapped one.
                    var data = string.Format("{0}:{1}:{2}", request.RequestUri.Host, request.RequestUri.Port, string.Join(",", entry.AddressList.Select(it => it.ToString())));
                    request.Headers.Add(ResolveHeaderName, data);
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed set IP header", e);
            }
        }

        string MapHost(string host)
        {
            // Only hosts in this domain are mapped, and the Equals checks below are
            // case-sensitive.
            if (string.IsNullOrEmpty(host) || !host.EndsWith(".renlenia.net")) return null;
            // A single snapshot keeps a concurrent SetProxy from swapping the endpoint partway
            // through the mapping.
            var snapshot = Proxy;
            if (snapshot == null) return null;
            // A host matching either the default or the proxy primary maps to the proxy primary.
            // Primary is checked before secondary.
            if (host.Equals(ProxyEndpoints.Instance.Primary.HostName) ||
                host.Equals(snapshot.Primary.HostName))
            {
                return snapshot.Primary.HostName;
            }
            else if (host.Equals(ProxyEndpoints.Instance.Secondary.HostName) ||
                host.Equals(snapshot.Secondary.HostName))
            {
                return snapshot.Secondary.HostName;
            }
            // A host matching the default base path maps to the proxy's base host. An unparsable
            // path throws, and the caller catches it.
            var baseUrl = ProxyEndpoints.Instance.Endpoint.BasePath;
            if (!string.IsNullOrEmpty(baseUrl))
            {
                if (host.Equals(new Uri(baseUrl).Host))
                {
                    return new Uri(snapshot.BasePath).Host;
                }
            }
            if (!string.IsNullOrEmpty(snapshot.BasePath))
            {
                if (host.Equals(new Uri(snapshot.BasePath).Host))
                {
                    return new Uri(snapshot.BasePath).Host;
                }
            }
            return null;
        }

        bool IsReplacedHost(string hostName)
        {
            if (string.IsNullOrEmpty(hostName)) return false;
            // Unlike MapHost, this comparison ignores case.
            return hostName.Equals(replacedHost.Value, System.StringComparison.OrdinalIgnoreCase);
        }

        // This should be invoked soon after IP address resolved.
        internal void SetProxy(ServerEndpoint endpoint)
        {
            // Before the session is initialized, the call changes nothing, in memory or in
            // storage.
            if (!UserSession.IsInited) return;
            if (endpoint == null)
            {
                Proxy = null;
                PropertyDAO.Delete(RenleniaDb.Instance, nameof(ServerEndpoint), nameof(ResolveHeaderName));
                return;
            }
            Proxy = endpoint;
            PropertyDAO.Save(RenleniaDb.Instance, nameof(ServerEndpoint), nameof(ResolveHeaderName), true);
        }
    }
}
