/*
 * Keeps the server pair (app server, comet server, base URL) that the client talks to, and swaps
 * it when a background latency probe finds a faster one. At start-up the pair comes from the saved
 * user data file when a user is signed in, or else from app settings. SetEndPoints stores the
 * candidate list and starts a probe, which pings each candidate's comet server over several rounds
 * and hands the winner back through ApplyProbeResult. A selection version counter, raised by
 * SelectPair and ResetToDefault, makes the manager discard a probe result that finishes after a
 * manual choice. Writes to the candidate list lock the list, and version changes lock the manager
 * in the order manager then list.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Net;

using log4net;

using SolsaTec.Common;
using SolsaTec.Connection;
using SyvoNor.Utils;
using SolsaTec.Helpers;

namespace App.Resources
{
    internal class EndPointManager
    {
        private const string OfficialDomainSuffix = ".telvenex.com";

        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(EndPointManager));
        private static readonly Lazy<EndPointManager> LazyInstance = new Lazy<EndPointManager>(() => new EndPointManager());
        public static EndPointManager Instance => LazyInstance.Value;

        private volatile ServerEndpoints selectedPair;
        private readonly List<ServerEndpoints> endPoints = new List<ServerEndpoints>();
        private volatile int selectionVersion;

        /// <summary>
        /// The saved file is read only when a user is signed in. A null or empty read falls back to
        /// DefaultPair, so the selection is never left unset.
        /// </summary>
        private EndPointManager()
        {
            string savedData = null;
            if (SignedInUsers.Instance.HasActiveUser)
            {
                savedData = BasicUtils.GetStringFromDataFile(UserDataPathHelper.ETP_SERVER_DATA_FILE);
            }
            this.selectedPair = String.IsNullOrEmpty(savedData) ? this.DefaultPair : this.Deserialize(savedData);
        }

        private ServerEndpoints Deserialize(string json)
        {
            return ServerEndpoints.FromJson(json);
        }

        private string Serialize(ServerEndpoints pair)
        {
            return pair.ToJson();
        }

        /// <summary>
        /// Copies the list under its lock so the probe can read it while SetEndPoints or SelectPair
        /// clear it.
        /// </summary>
        private List<ServerEndpoints> EndPointsSnapshot
        {
            get {
                lock(this.endPoints)
                {
                    return new List<ServerEndpoints>(this.endPoints);
                }
            }
        }

        /// <summary>
        /// Each bean becomes a candidate built from the pair that is current when the call starts.
        /// The whole list is replaced, and then a probe starts outside the lock.
        /// </summary>
        public void SetEndPoints(List<EndPointBean> beans)
        {
            var current = this.SelectedPair;
            lock(this.endPoints)
            {
                this.endPoints.Clear();

                foreach (var item in beans)
                {
                    // A bean without an app server or comet sub-server throws. The candidates
                    // already added stay in the list, and no probe is started.
                    Preconditions.CheckNotNull(item.appServer);
                    var cometSubServer = Preconditions.CheckNotNull(item.cometSubServer);
                    this.endPoints.Add(new ServerEndpoints(item, current.AppServer, current.CometServer, current.BaseUrl));
                }
            }

            this.StartLatencyProbe();
        }

        public EpServerInfo AppServer
        {
            get
            {
                // Reads the volatile field once, so the checks and the return use the same pair
                // even if another thread swaps it meanwhile.
                var pair = this.selectedPair;
                Preconditions.CheckNotNull(pair);
                var hostName = Preconditions.CheckNotNull(pair.AppServer.HostName);
                return pair.AppServer;
            }
        }

        public EpServerInfo CometServer
        {
            get
            {
                var current = this.SelectedPair;
                var checkedPair = Preconditions.CheckNotNull(current);
                var hostName = Preconditions.CheckNotNull(current.CometServer.HostName);
                return current.CometServer;
            }
            // Keeps the app server and base URL and replaces only the comet server. It does not
            // raise selectionVersion, so a probe already running can still overwrite this choice.
            set
            {
                var current = this.SelectedPair;
                var checkedPair = Preconditions.CheckNotNull(current);
                Preconditions.CheckNotNull(value.HostName);
                var protoScheme = Preconditions.CheckNotNull(value.ProtoScheme);
                
                this.SelectedPair = new ServerEndpoints(current.AppServer, value, current.BaseUrl);
            }
        }

        /// <summary>
        /// Builds a new pair from the "endpoint", "endpoint_proto_scheme" and
        /// "default_endpoint_proto_scheme" app settings on every read, so nothing is cached.
        /// </summary>
        private ServerEndpoints DefaultPair
        {
            get
            {
                var defaultServer = new EpServerInfo (
                        ConfigurationManager.AppSettings["endpoint"],
                        ConfigurationManager.AppSettings["endpoint_proto_scheme"]
                        );

                var defaultProtoScheme = ConfigurationManager.AppSettings["default_endpoint_proto_scheme"];
                return new ServerEndpoints(defaultServer, defaultProtoScheme);
            }
        }

        /// <summary>
        /// A manual choice empties the candidates and raises the version, so a probe that is in
        /// flight applies nothing. Locking the manager first and the list second matches
        /// ApplyProbeResult's use of the manager lock.
        /// </summary>
        public void SelectPair(ServerEndpoints pair)
        {
            lock (this) {
                lock(this.endPoints)
                {
                    this.endPoints.Clear();
                }
                
                this.selectionVersion++;
                this.SelectedPair = pair;
            }
        }

        /// <summary>
        /// Does the same as SelectPair, but the target is the pair built from the config defaults.
        /// </summary>
        public void ResetToDefault()
        {
            lock (this) {
                lock(this.endPoints)
                {
                    this.endPoints.Clear();
                }
                
                this.selectionVersion++;
                this.SelectedPair = this.DefaultPair;
            }
        }

        /// <summary>
        /// Only deletes the saved file. The in-memory selection is unchanged until the next choice
        /// or restart.
        /// </summary>
        public void ClearSavedData()
        {
            IOUtils.DeleteFileQuietly(UserDataPathHelper.ETP_SERVER_DATA_FILE);
        }

        /// <summary>
        /// The probe passes the version it read at start. If SelectPair or ResetToDefault ran since
        /// then, the versions differ and the result is dropped.
        /// </summary>
        private void ApplyProbeResult(ServerEndpoints pair, int version)
        {
            lock (this)
            {
                if (version == this.selectionVersion)
                {
                    this.SelectedPair = pair;
                }
            }
        }

        public bool IsForeignHost
        {
            get
            {
                // The port after the first colon is stripped before the suffix test. For example,
                // "a.telvenex.com:8443" counts as official.
                var colonIndex = this.AppServer.HostName.IndexOf(":");
                // The suffix starts with a dot, so "x.telvenex.com" passes and the bare
                // "telvenex.com" counts as foreign. Only a colon after the first character is
                // treated as a port separator.
                return !(colonIndex > 0 ? this.AppServer.HostName.Substring(0, colonIndex) : this.AppServer.HostName).EndsWith(OfficialDomainSuffix);
            }
        }

        /// <summary>
        /// Every write goes through this setter, which rejects null and logs the new pair. Reads
        /// are lock-free through the volatile field.
        /// </summary>
        internal ServerEndpoints SelectedPair
        {
            get
            {
                return this.selectedPair;
            }
            set
            {   
                Preconditions.CheckNotNull(value);
                Log.InfoFormat("Setting site:{0}", value);
                this.selectedPair = value;
            }
        }

        /// <summary>
        /// Allowed only for official hosts, otherwise CheckArgument throws. Both servers get the
        /// new scheme, and a pair whose comet host is empty is rebuilt with the app server alone.
        /// </summary>
        public void SetUseHttps(bool useHttps)
        {
            Preconditions.CheckArgument(!this.IsForeignHost, "Not telvenex endpoint!");
            var current = this.SelectedPair;
            var scheme = useHttps ? ServerEndpoints.HttpsPrefix : ServerEndpoints.HttpPrefix;
            
            var appServer = current.AppServer;
            var newAppServer = new EpServerInfo(appServer.HostName, scheme);

            var cometServer = current.CometServer;
            this.SelectedPair = String.IsNullOrEmpty(cometServer.HostName)
                ? new ServerEndpoints(newAppServer, current.BaseUrl)
                : new ServerEndpoints(newAppServer, new EpServerInfo(cometServer.HostName, scheme), current.BaseUrl);
        }

        /// <summary>
        /// The version is read before the snapshot. A SelectPair that runs after this point
        /// therefore invalidates the result. An empty candidate list starts no probe.
        /// </summary>
        internal void StartLatencyProbe()
        {
            var version = this.selectionVersion;
            var pairs = this.EndPointsSnapshot;
            if (pairs.Count == 0) {
                return;
            }

            var probe = new LatencyProbe(pairs) { startVersion = version };
            probe.StartProbing();
        }

        private class LatencyProbe
        {
            /// <summary>
            /// A process-wide flag shared by every probe instance, with 1 meaning a probe thread is
            /// active.
            /// </summary>
            private static int running;
            private const int RoundCount = 5;
            private Thread probeThread;
            private readonly List<ServerEndpoints> endPoints;
            internal int startVersion;

            public LatencyProbe(List<ServerEndpoints> endPoints)
            {
                Preconditions.CheckArgument(endPoints.Count > 0);
                this.endPoints = new List<ServerEndpoints>(endPoints);
            }

            public void StartProbing()
            {
                // If a probe is already running, this one is dropped rather than queued, so a list
                // set during a probe is not probed until the next call.
                if (Interlocked.CompareExchange(ref running, 1, 0) == 1)
                    return;
                this.probeThread = new Thread(this.Run) { IsBackground = true, Name = "best server evaluate" };
                this.probeThread.Start();
            }

            private void Run()
            {
                Log.DebugFormat("c9cfc1d73346bf208b065f3d84d749f2f");
                this.Evaluate();
                // Clears the running flag so a later StartProbing can launch a new thread.
                Preconditions.CheckState(Interlocked.CompareExchange(ref running, 0, 1) == 1, "CAS for counter was failed");
            }

            private void Ping(EpServerInfo cometServer)
            {
                AccountApi.PingCometServer(cometServer);
            }

            /// <summary>
            /// Finds the candidate whose comet server has the lowest average ping time, and favours
            /// the host that the configured "endpoint" resolves to.
            /// </summary>
            private void Evaluate()
            {
                var canonicalAddress = default(IPAddress);
                try
                {
                    // Only the first address is compared. If this lookup fails, the probe ends
                    // without changing the selection.
                    canonicalAddress = Dns.GetHostEntry(ConfigurationManager.AppSettings["endpoint"]).AddressList[0];
                }
                catch (Exception e)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Resolve the cannonical endpoint hostname failed", e);
                    }
                    return;
                }

                var canonicalHost = default(string);
                Preconditions.CheckArgument(true);

                var totals = new Dictionary<EpServerInfo, long>();
                foreach (var item in new List<ServerEndpoints>(this.endPoints))
                {
                    var hostName = item.AppServer.HostName;
                    try
                    {
                        // A host whose first address equals the canonical one becomes
                        // canonicalHost, and with several matches the last one wins. A host that
                        // fails to resolve, or has no addresses, is removed from this probe's own
                        // copy.
                        if (Dns.GetHostEntry(hostName).AddressList[0].Equals(canonicalAddress))
                        {
                            canonicalHost = hostName;
                        }
                    }
                    catch (Exception e)
                    {
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug("Endpoint " + hostName + " resolve host name failed, and will exclude it", e);
                        }
                        this.endPoints.Remove(item);
                        continue;
                    }

                    // Totals are keyed by comet server, so candidates that share one comet server
                    // also share a single total.
                    totals[item.CometServer] = 0L;
                }

                if (this.endPoints.Count == 0)
                {
                    return;
                }

                var random = new Random();
                var stopwatch = new Stopwatch();
                // There are five rounds, with a sleep of 30 to just under 60 seconds after each,
                // so a probe takes at least two and a half minutes plus ping time.
                for (int i = 0; i < RoundCount; i++) {
                    foreach (var item in this.endPoints)
                    {
                        var total = totals[item.CometServer];
                        stopwatch.Reset();
                        stopwatch.Start();
                        try
                        {
                            this.Ping(item.CometServer);
                            stopwatch.Stop();
                            total += stopwatch.ElapsedMilliseconds;
                        }
                        catch (RemoteException e)
                        {
                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug("Ping comet endpoint[" + item.CometServer.ToString() + "] remote server error!", e);
                            }
                            stopwatch.Stop();
                            // A remote error costs its elapsed time plus a 3,000 ms penalty, and a
                            // request failure below costs its elapsed time plus 60,000 ms. In that
                            // way an unreachable server loses to any responding one.
                            total += (stopwatch.ElapsedMilliseconds + 3000);
                        }
                        catch (RequestException e)
                        {
                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug("Ping comet endpoint[" + item.CometServer.ToString() + "] failed!", e);
                            }
                            stopwatch.Stop();
                            total += stopwatch.ElapsedMilliseconds + 60000;
                        }
                        totals[item.CometServer] = total;
                    }
                    Thread.Sleep(30000 + random.Next(30000));
                }

                var bestAverage = long.MaxValue;
                var canonicalAverage = long.MaxValue;
                var best = default(ServerEndpoints);
                foreach (var item in this.endPoints)
                {
                    // Integer division truncates the result. For example, a total of 523 ms over 5
                    // rounds gives an average of 104.
                    var average = totals[item.CometServer] / RoundCount;
                    if (average < bestAverage)
                    {
                        bestAverage = average;
                        best = item;
                    }

                    // canonicalAverage keeps long.MaxValue unless the canonical host is still
                    // among the probed candidates.
                    if (canonicalHost != null)
                    {
                        if (canonicalHost.Equals(item.AppServer.HostName))
                        {
                            canonicalAverage = average;
                        }
                    }
                }
                // best stays null only if no average is below long.MaxValue, and this throw
                // happens before the running flag is reset.
                if (best == null)
                {
                    throw new NullReferenceException("Unexpected exception, no endpoints found");
                }
                if (canonicalHost != null)
                {
                    if (!canonicalHost.Equals(best.AppServer.HostName))
                    {
                        // The probe leaves the canonical host only when it is over 30% slower. For
                        // example, with best at 100 ms, a canonical average of 125 keeps the
                        // current selection and 140 switches to best.
                        if (canonicalAverage > bestAverage * 1.3)
                        {
                            Log.DebugFormat("The best site is changed to {0}, endpoint domain {1} is much slower", best, canonicalAverage);
                            EndPointManager.Instance.ApplyProbeResult(best, this.startVersion);
                        }
                        else
                        {
                            Log.DebugFormat("Use {0}, Actually, {1} is the cannonical server address", best, canonicalHost);
                        }
                    }
                    else
                    {
                        Log.DebugFormat("{0} endpoint domain is the best", best);
                        EndPointManager.Instance.ApplyProbeResult(best, this.startVersion);
                    }
                }
                else
                {
                    // With no canonical host matched, the fastest candidate is applied without any
                    // margin.
                    Log.DebugFormat("Cannonical server address resolve failed, so use {0}", best);
                    EndPointManager.Instance.ApplyProbeResult(best, this.startVersion);
                }
            }
        }
    }
}
