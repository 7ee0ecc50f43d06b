/*
 * Tracks which servers the client talks to: an application server, an optional comet sub-server
 * and a website root URL, plus which of these sets is in use. EndPoint fields are read-only, so
 * every change builds a new EndPoint. EndPointMgr is a singleton. It starts from the endpoint
 * saved in the server data file, or from app settings if none is saved, and it can persist or
 * clear a private server. Setting a list of alternate endpoints starts a background probe. The
 * probe pings each alternate's comet server several times and switches the accessed endpoint to
 * the lowest-latency one, keeping the default host unless it is clearly slower.
 */
using log4net;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;

namespace SolsaTec.Connection
{
    /// <summary>
    /// One immutable server configuration; every constructor insists that the website root URL ends
    /// with "/".
    /// </summary>
    class EndPoint
    {
        public static readonly string HTTP_SCHEME = Uri.UriSchemeHttp + Uri.SchemeDelimiter;
        public static readonly string HTTPS_SCHEME = Uri.UriSchemeHttps + Uri.SchemeDelimiter;
        private static readonly ILog log = LogManager.GetLogger(typeof(EndPoint));

        /// <summary>
        /// Application server
        /// </summary>
        private readonly EpServerInfo appServer;
        /// <summary>
        /// Holds an empty EpServerInfo when no comet server was supplied, so callers can read
        /// HostName without a null check on the server itself.
        /// </summary>
        private readonly EpServerInfo cometSubServer;
        private readonly string webSiteRootURL;

        /// <summary>
        /// Takes host names from the bean but protocol schemes from the given servers, so an
        /// alternate inherits the current endpoint's schemes.
        /// </summary>
        public EndPoint(EndPointBean bean, EpServerInfo appServer, EpServerInfo cometServer,
            string webSiteRootURL)
            : this(new EpServerInfo(bean.appServer, appServer.ProtoScheme),
            new EpServerInfo(bean.cometSubServer, cometServer.ProtoScheme),
            webSiteRootURL)
        {
        }

        /// <summary>
        /// Endpoint with an application server only; the comet server is left empty.
        /// </summary>
        public EndPoint(EpServerInfo appServer, string webSiteRootURL)
            : this(appServer, new EpServerInfo(), webSiteRootURL)
        {
        }

        /// <summary>
        /// Main constructor; rejects a null root URL, a root without a trailing slash, and an app
        /// server missing its host name or scheme.
        /// </summary>
        public EndPoint(EpServerInfo appServer, EpServerInfo cometSubServer, string webSiteRootURL)
        {
            Preconditions.CheckNotNull(webSiteRootURL, "Root uri is null");
            Preconditions.CheckArgument(webSiteRootURL.EndsWith("/"),
                webSiteRootURL + " should end with slash");
            Preconditions.CheckNotNull(appServer.HostName);
            Preconditions.CheckNotNull(appServer.ProtoScheme);

            this.appServer = appServer;
            this.cometSubServer = cometSubServer;
            this.webSiteRootURL = webSiteRootURL;
        }

        /// <summary>
        /// Used by FromJson; a null comet host yields an empty comet server. Unlike the main
        /// constructor, it does not check the app server fields.
        /// </summary>
        private EndPoint(string appServer, string appServerScheme,
            string cometSubServer, string cometSuberverScheme, string webSiteRootURL)
        {
            this.appServer = new EpServerInfo(appServer, appServerScheme);
            if (cometSubServer != null)
            {
                this.cometSubServer = new EpServerInfo(cometSubServer, cometSuberverScheme);
            }
            else
            {
                this.cometSubServer = new EpServerInfo();
            }
            Preconditions.CheckNotNull(webSiteRootURL, "Root uri is null");
            Preconditions.CheckArgument(webSiteRootURL.EndsWith("/"),
                webSiteRootURL + " should end with slash");
            this.webSiteRootURL = webSiteRootURL;
        }

        public EpServerInfo AppServer
        {
            get { return appServer; }
        }

        public EpServerInfo CometSubServer
        {
            get { return cometSubServer; }
        }

        public String WebSiteRootURL
        {
            get { return webSiteRootURL; }
        }

        public static EndPoint ParseServerHost(string address)
        {
            Preconditions.CheckNotNull(address);

            Uri uri = null;
            // Rejects anything whose host part Uri cannot read as a host name before a scheme is added.
            if (Uri.CheckHostName(StripPort(address)) == UriHostNameType.Unknown)
            {
                return null;
            }
            // Picks the scheme from configuration, so the address itself must not carry one.
            string newAdd = (EtpConfig.Instance.UseSSL ? HTTPS_SCHEME : HTTP_SCHEME) + address;
            try
            {
                uri = new Uri(newAdd);
            }
            catch (UriFormatException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("invalid address: " + address, e);
                }
                return null;
            }

            // Guard that the parsed Uri kept an http or https scheme.
            if (!uri.Scheme.Equals(Uri.UriSchemeHttp)
                    && !uri.Scheme.Equals(Uri.UriSchemeHttps))
            {
                return null;
            }
            // Anything after the host, such as a path or a query string, makes PathAndQuery differ
            // from "/" and rejects the address.
            if (!uri.PathAndQuery.Equals("/"))
            {
                return null;
            }

            return new EndPoint(new EpServerInfo(uri.Authority, uri.Scheme + Uri.SchemeDelimiter), uri.GetLeftPart(UriPartial.Path));
        }

        /// <summary>
        /// Removes a port only when the address has exactly one colon after its first character.
        /// "files.local:8443" becomes "files.local", while "::1" keeps both colons because its
        /// first and last colons differ.
        /// </summary>
        private static string StripPort(string address)
        {
            int ci = address.LastIndexOf(':');
            if (ci > 0 && address.IndexOf(':') == ci)
            {
                return address.Substring(0, ci);
            }
            return address;
        }

        /// <summary>
        /// Serialises to a flat string map. FromJson reads these keys back, so they must stay in
        /// step.
        /// </summary>
        public string ToJson()
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            map["appServer"] = AppServer.HostName;
            map["appServerScheme"] = AppServer.ProtoScheme;
            map["cometSubServer"] = CometSubServer.HostName;
            map["cometServerScheme"] = CometSubServer.ProtoScheme;
            map["webSiteRootURL"] = WebSiteRootURL;

            return JsonUtils.SerializeObject(map);
        }

        public static EndPoint FromJson(string json)
        {
            var map = JsonUtils.DeserializeObject<Dictionary<string, string>>(json);
            // Older settings may lack "cometServerScheme"; the app server scheme is used instead.
            // Any other missing key makes the Dictionary indexer throw.
            string cometServerScheme = map.ContainsKey("cometServerScheme") ?
                map["cometServerScheme"] : map["appServerScheme"];
            return new EndPoint(map["appServer"], map["appServerScheme"],
                map["cometSubServer"], cometServerScheme, map["webSiteRootURL"]);
        }

        public override string ToString()
        {
            return String.Format("EndPoint [appServer={0}, cometSubServer={1}, appServerScheme={2}, cometServerScheme={3}, webSiteRootURL={4}]", appServer.HostName, cometSubServer.HostName, appServer.ProtoScheme, cometSubServer.ProtoScheme, webSiteRootURL);
        }
    }

    /// <summary>
    /// Process-wide holder of the accessed endpoint and the alternate list; the probe thread and
    /// callers reach it through Instance.
    /// </summary>
    class EndPointMgr
    {
        /// <summary>
        /// App host names ending with this suffix count as public servers; all others count as
        /// private.
        /// </summary>
        private const string PUBLIC_SERVER_SUFFIX = ".filestore.example";
        private static readonly ILog log = LogManager.GetLogger(typeof(EndPointMgr));

        private static readonly EndPointMgr instance = new EndPointMgr();

        public static EndPointMgr Instance
        {
            get { return instance; }
        }

        EndPoint parseFromSettings(string settings)
        {
            return EndPoint.FromJson(settings);
        }

        string toSettings(EndPoint ep)
        {
            return ep.ToJson();
        }

        /// <summary>
        /// Alternates built by SetAltEps. Every access locks this list, and readers go through
        /// AltEps to get a snapshot.
        /// </summary>
        private readonly List<EndPoint> altEps = new List<EndPoint>();
        /// <summary>
        /// Volatile, so reads without a lock see the latest endpoint written by callers or by the
        /// probe thread.
        /// </summary>
        private volatile EndPoint accessedEp_;
        /// <summary>
        /// Prefers the endpoint saved in the server data file. A missing or empty file falls back
        /// to the app-settings default.
        /// </summary>
        private EndPointMgr()
        {
            string epString = BasicUtils.GetStringFromDataFile(DirectoryUtils.SERVER_DATA_FILE);
            if (string.IsNullOrEmpty(epString))
            {
                accessedEp_ = DefaultEndPoint;
            }
            else
            {
                this.accessedEp_ = parseFromSettings(epString);
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so the caller can iterate it while another thread
        /// replaces the alternates.
        /// </summary>
        private List<EndPoint> AltEps
        {
            get
            {
                List<EndPoint> copy;
                lock (altEps)
                {
                    copy = new List<EndPoint>(altEps);
                }
                return copy;
            }
        }

        /// <summary>
        /// Replaces the alternates with endpoints built from the beans, each reusing the current
        /// endpoint's schemes and root URL, then starts a latency probe. Every bean must have both
        /// host names.
        /// </summary>
        public void SetAltEps(List<EndPointBean> var)
        {
            // Read once, so all alternates are built from the same current endpoint even if it
            // changes during the loop.
            EndPoint theEp = AccessedEp;
            lock (altEps)
            {
                altEps.Clear();
                foreach (EndPointBean ep in var)
                {
                    Preconditions.CheckNotNull(ep.appServer);
                    Preconditions.CheckNotNull(ep.cometSubServer);
                    altEps.Add(new EndPoint(ep, theEp.AppServer,
                        theEp.CometSubServer, theEp.WebSiteRootURL));
                }
            }
            ProbeMinLatencyEp();
        }

        /// <summary>
        /// Throws through Preconditions if no endpoint is set or its app host is null.
        /// </summary>
        public EpServerInfo AppServer
        {
            get
            {
                EndPoint theEp = AccessedEp;
                Preconditions.CheckNotNull(theEp);
                Preconditions.CheckNotNull(theEp.AppServer.HostName);
                return theEp.AppServer;
            }
        }

        public EpServerInfo CometSubServer
        {
            get
            {
                EndPoint theEp = AccessedEp;
                Preconditions.CheckNotNull(theEp);
                Preconditions.CheckNotNull(theEp.CometSubServer.HostName);
                return theEp.CometSubServer;
            }
            // Builds a new endpoint with the current app server and root URL, because EndPoint
            // cannot be changed in place.
            set
            {
                EndPoint theEp = AccessedEp;
                Preconditions.CheckNotNull(theEp);
                Preconditions.CheckNotNull(value.HostName);
                Preconditions.CheckNotNull(value.ProtoScheme);
                AccessedEp = new EndPoint(theEp.AppServer, value, theEp.WebSiteRootURL);
            }
        }

        /// <summary>
        /// Built from the "AppServer", "AppServerScheme" and "WebSite" app settings; it has no
        /// comet server.
        /// </summary>
        private EndPoint DefaultEndPoint
        {
            get
            {
                return new EndPoint(
                new EpServerInfo(System.Configuration.ConfigurationManager.AppSettings["AppServer"],
                    System.Configuration.ConfigurationManager.AppSettings["AppServerScheme"]),
                System.Configuration.ConfigurationManager.AppSettings["WebSite"]);
            }
        }

        /// <summary>
        /// Clears the alternates, saves the endpoint to the data file and makes it current. The
        /// lock on this manager is the same lock SwitchTo takes, so a running probe cannot switch
        /// in between.
        /// </summary>
        public void SetPrivateServer(EndPoint ep)
        {
            lock (this)
            {
                lock (altEps)
                {
                    altEps.Clear();
                }
                BasicUtils.SetStringInDataFile(DirectoryUtils.SERVER_DATA_FILE, toSettings(ep));
                AccessedEp = ep;
            }
        }

        /// <summary>
        /// Reverts to the app-settings default and deletes the saved file, under the same locks as
        /// SetPrivateServer.
        /// </summary>
        public void ClearPrivateServer()
        {
            lock (this)
            {
                lock (altEps)
                {
                    altEps.Clear();
                }
                AccessedEp = DefaultEndPoint;
                IOUtils.DeleteFileQuietly(DirectoryUtils.SERVER_DATA_FILE);
            }
        }

        public bool IsPrivateServer
        {
            get
            {
                // Cuts the host at its first colon to drop a port. For example,
                // "node1.filestore.example:443" is checked as "node1.filestore.example" and
                // reports false.
                int ci = AppServer.HostName.IndexOf(":");
                string apphost;
                if (ci <= 0)
                {
                    apphost = AppServer.HostName;
                }
                else
                {
                    apphost = AppServer.HostName.Substring(0, ci);
                }
                return !apphost.EndsWith(PUBLIC_SERVER_SUFFIX);
            }
        }

        /// <summary>
        /// Setting it logs the change. Null is rejected.
        /// </summary>
        internal EndPoint AccessedEp
        {
            get { return accessedEp_; }
            set
            {
                Preconditions.CheckNotNull(value);
                log.InfoFormat("The new accessed ep is {0}", value);
                accessedEp_ = value;
            }
        }

        /// <summary>
        /// Does nothing without alternates. Otherwise it probes a snapshot of them on a background
        /// thread.
        /// </summary>
        internal void ProbeMinLatencyEp()
        {
            List<EndPoint> endpoints = AltEps;
            if (endpoints.Count == 0)
            {
                return;
            }

            EPProbeThread pingTask = new EPProbeThread(endpoints);
            pingTask.Start();
        }

        /// <summary>
        /// Measures comet-server latency for a fixed list of endpoints and may switch the manager
        /// to the fastest one.
        /// </summary>
        private class EPProbeThread
        {
            private const int HTTP_PING_REPEAT_TIMES = 5;
            /// <summary>
            /// Shared by all instances, so at most one probe runs at a time. A second Start while
            /// one is running returns at once and its list is never probed.
            /// </summary>
            private static int isProbing = 0;

            private readonly List<EndPoint> altEps;

            public EPProbeThread(List<EndPoint> altEps)
            {
                Preconditions.CheckArgument(altEps.Count > 0);
                // Copies the list so later changes to the caller's list do not affect the probe.
                this.altEps = new List<EndPoint>(altEps);
            }

            public void Start()
            {
                // Atomically sets the flag from 0 to 1. If it was already 1, another probe owns
                // it.
                if (System.Threading.Interlocked.CompareExchange(ref isProbing, 1, 0) == 1)
                {
                    return;
                }

                new System.Threading.Thread(Run)
                {
                    IsBackground = true,
                    Name = "EPProbeThread"
                }.Start();
            }

            private void Run()
            {
                log.DebugFormat("Probe the appserver with smallest latency ");
                SwitchEPByLatency();

                // Clears the flag so a later SetAltEps can probe again.
                int preValue = System.Threading.Interlocked.CompareExchange(ref isProbing, 0, 1);
                Preconditions.CheckState(preValue == 1, "Why the flag is not set");
            }

            private void PingServer(EpServerInfo server)
            {
                RenleniaRequestHelper.PingCometServer(server);
            }

            private static void SwitchTo(EndPoint ep)
            {
                EndPointMgr mgr = EndPointMgr.Instance;
                lock (mgr)
                {
                    // Switches only while alternates still exist. If SetPrivateServer or
                    // ClearPrivateServer cleared them during the probe, the result is dropped.
                    if (mgr.AltEps.Count > 0)
                    {
                        mgr.AccessedEp = ep;
                    }
                }
            }

            /// <summary>
            /// Resolves the default app server, marks the alternate that shares its first IP
            /// address as the default host, pings every comet server over five rounds, then
            /// switches to the lowest average latency.
            /// </summary>
            private void SwitchEPByLatency()
            {
                System.Net.IPAddress defaultHost;
                string defaultApp;
                try
                {
                    defaultApp = System.Configuration.ConfigurationManager.AppSettings["AppServer"];
                    // If the default host cannot be resolved, the probe ends without switching.
                    defaultHost = System.Net.Dns.GetHostEntry(defaultApp).AddressList[0];
                }
                catch (System.Exception e)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Unknown app server host. The client " +
                            "might not connect to Internet, so disable the host auto switch memchanism"
                            , e);
                    }
                    return;
                }

                string defaultHostName = null;

                Preconditions.CheckArgument(true);

                Dictionary<EpServerInfo, System.Int64> latencyMap =
                    new Dictionary<EpServerInfo, System.Int64>();
                foreach (EndPoint ep in altEps)
                {
                    EpServerInfo srr = ep.AppServer;
                    string host = srr.HostName;
                    try
                    {
                        // An alternate whose first address matches the default's is treated as the
                        // default host even if its name differs.
                        System.Net.IPAddress tmp = System.Net.Dns.GetHostEntry(host).AddressList[0];
                        if (tmp.Equals(defaultHost))
                        {
                            //probe the imcomparable one  and the default one
                            defaultHostName = host;
                        }
                    }
                    catch (System.Exception e)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("Unknown host " + host + ". The client " +
                             "might not connect to Internet, so disable the host auto switch memchanism"
                                , e);
                        }
                        // One unresolvable alternate aborts the whole probe, and nothing is
                        // switched.
                        return;
                    }
                    // Running totals are keyed by comet server and start at zero.
                    latencyMap[ep.CometSubServer] = 0;
                }

                System.Random rd = new System.Random();
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                // Each round pings every alternate in order and adds the elapsed milliseconds plus
                // any failure penalty, then waits 30 to just under 60 seconds, including after the
                // last round.
                for (int i = 0; i < HTTP_PING_REPEAT_TIMES; ++i)
                {
                    foreach (EndPoint ep in altEps)
                    {
                        System.Int64 elapsed = latencyMap[ep.CometSubServer];
                        sw.Reset();
                        sw.Start();
                        try
                        {
                            PingServer(ep.CometSubServer);
                            sw.Stop();
                            elapsed += sw.ElapsedMilliseconds;
                        }
                        catch (RemoteException e)
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("ping failed with host " + ep.CometSubServer,
                                        e);
                            }
                            sw.Stop();
                            elapsed += sw.ElapsedMilliseconds +
                                    3000L; //degrade this connection, as it is aborted because of timeout
                        }
                        catch (RequestException e)
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("ping failed with host" + ep.CometSubServer,
                                        e);
                            }
                            sw.Stop();
                            elapsed += sw.ElapsedMilliseconds +
                                    60000L; //degrade this connection, as it is aborted because of timeout
                        }
                        latencyMap[ep.CometSubServer] = elapsed;
                    }
                    //sleep 30s to 60s
                    System.Threading.Thread.Sleep(30000 + rd.Next(30000));
                }
                {
                    // Both start at Int64.MaxValue, so the first endpoint always becomes the
                    // minimum and a missing default never looks faster.
                    System.Int64 minLatency = System.Int64.MaxValue;
                    System.Int64 latencyDefault = System.Int64.MaxValue;
                    EndPoint minEp = null;
                    foreach (EndPoint ep in altEps)
                    {
                        // Integer average over five rounds. For example, pings of 100, 120, 90,
                        // 110 and one RemoteException taking 80 ms (80 + 3000) total 3500, which
                        // averages to 700.
                        System.Int64 latency = (latencyMap[ep.CometSubServer]) / HTTP_PING_REPEAT_TIMES; //latency average
                        // Strict comparison, so on a tie the earliest alternate in the list wins.
                        if (latency < minLatency)
                        {
                            minLatency = latency;
                            minEp = ep;
                        }
                        if (defaultHostName != null)
                        {
                            EpServerInfo srr = ep.AppServer;
                            if (srr.HostName.Equals(defaultHostName))
                            {
                                latencyDefault = latency;
                            }
                        }
                    }
                    if (minEp == null)
                    {
                        throw new System.NullReferenceException("Why no endpoint with minimum latency");
                    }

                    if (defaultHostName != null)// if default == null  why bother historyendpoint
                    {

                        // When the fastest endpoint is not the default host, it replaces the
                        // default only if the default is more than 30% slower. With a minimum of
                        // 100, a default of 125 stays and a default of 140 switches.
                        if (!minEp.AppServer.HostName.Equals(defaultHostName))
                        {
                            //set it if current default latency has degrade 30%
                            if (latencyDefault > minLatency * 1.3)
                            {
                                log.DebugFormat("The host with minimum latency is {0}, the latency to default server is {1}",
                                    minEp, latencyDefault);
                                SwitchTo(minEp);
                                return;
                            }
                            else
                            {
                                log.DebugFormat("The latency of host {0} is not marginally smaller than default host {1}",
                                    minEp, defaultHostName);
                                return;
                            }
                        }
                    }
                    log.DebugFormat("The host with minimum latency is {0}",
                        minEp);
                    // Reached when the fastest endpoint is the default host or no default host was
                    // found.
                    SwitchTo(minEp);
                }
            }
        }
    }
}
