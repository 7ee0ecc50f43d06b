/*
 * Keeps the server endpoint the client talks to and, in the background, picks it again by timing
 * pings. A lazily created singleton starts from the endpoint saved for a signed-in user, or else
 * from application settings. Callers read its app (Primary) and comet (Secondary) servers through
 * the properties below. UpdateEndPoints replaces the candidate list and calls
 * ScheduleEndPointSelection, which hands a copy plus optional built-in defaults to
 * EndPointSelector. That class runs at most one thread at a time and then switches
 * CurrentEndPoint, sets or clears a proxy on ProxyResolver, or leaves things as they are.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Threading;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace Downstream
{
    internal class ProxyEndpoints
    {
        public const string DefaultHostSuffix =
            ".telvenex.com";

        /// <summary>
        /// Volatile because the selector thread writes it through CurrentEndPoint while other
        /// threads read it. Readers copy it to a local once, so a single call sees a single
        /// endpoint.
        /// </summary>
        private volatile ServerEndpoint currentEndPoint;

        /// <summary>
        /// Cache filled on the first GetDefaultEndPoints call; it stays null until then.
        /// </summary>
        private List<ServerEndpoint> defaultEndPoints;

        /// <summary>
        /// Candidates last received by UpdateEndPoints. The list object is also the lock for every
        /// read and change of its contents, which is why it is readonly and never replaced.
        /// </summary>
        private readonly List<ServerEndpoint> endPoints =
            new List<ServerEndpoint>();

        /// <summary>
        /// Runs once, through lazy. A saved endpoint is read only when a user is signed in, and a
        /// missing or empty result falls back to the settings-built endpoint. ClearSavedEndPoints
        /// deletes that same file.
        /// </summary>
        private ProxyEndpoints()
        {
            string data = null;
            if (SignedInUsers.Instance.HasActiveUser)
            {
                data =
                    BasicUtils.GetStringFromDataFile(
                        UserDataPathHelper.ETP_SERVER_DATA_FILE);
            }
            currentEndPoint =
                !string.IsNullOrEmpty(data)
                    ? Decode(data)
                    : ConfiguredEndPoint;
        }

        private static readonly ILog logger =
            LogManager.GetLogger(typeof(ProxyEndpoints));

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe creation, so concurrent first reads of Instance
        /// build one object.
        /// </summary>
        private static readonly Lazy<ProxyEndpoints> lazy =
            new Lazy<ProxyEndpoints>(() => new ProxyEndpoints());

        public static ProxyEndpoints Instance => lazy.Value;

        private ServerEndpoint Decode(string json)
        {
            return ServerEndpoint.FromJson(json);
        }

        private string Encode(ServerEndpoint endPoint)
        {
            return endPoint.ToJson();
        }

        public List<ServerEndpoint> EndPoints
        {
            get
            {
                // Returns a copy taken under the lock, so callers, including the selector thread,
                // can iterate while UpdateEndPoints or UseEndPoint clear the original.
                List<ServerEndpoint> list = endPoints;
                lock (list)
                {
                    return new List<ServerEndpoint>(endPoints);
                }
            }
        }

        #region The names the other callers use for the current endpoint

        public static ProxyEndpoints Current => Instance;

        /// <summary>True once an endpoint with a host is in use (configured, saved or chosen).</summary>
        public bool IsConfigured => currentEndPoint != null && !string.IsNullOrEmpty(currentEndPoint.Primary.HostName);

        /// <summary>
        /// The aliases in this region forward to CurrentEndPoint, AppServer, CometServer,
        /// IsCustomHost or UpdateEndPoints, so they share those members' checks.
        /// </summary>
        public ServerEndpoint Endpoint => CurrentEndPoint;

        public EpServerInfo Primary => AppServer;

        /// <summary>
        /// Setting replaces the whole current endpoint; see the CometServer setter.
        /// </summary>
        public EpServerInfo Secondary
        {
            get => CometServer;
            set => CometServer = value;
        }

        /// <summary>The long-poll (comet) server.</summary>
        public EpServerInfo PollingServer => CometServer;

        /// <summary>The server the local address is chosen for (GetLocalIP picks the interface that reaches it).</summary>
        public EpServerInfo PreferredIPFlag => AppServer;

        /// <summary>A private or test deployment: the host is not one of the official ones.</summary>
        public bool IsPrivateDeployment => IsCustomHost;

        /// <summary>
        /// Same value as IsPrivateDeployment; both report IsCustomHost.
        /// </summary>
        public bool IsTestEnvironment => IsCustomHost;

        public ProxyEndpoints Settings => this;

        public EpServerInfo EpServer => AppServer;

        public void InstallEps(List<EndPointBean> endpointList) => UpdateEndPoints(endpointList);

        #endregion

        /// <summary>
        /// Rebuilds the candidate list from the beans and then starts a selection. Each new
        /// candidate gets the bean plus the current endpoint's Primary, Secondary and BasePath. The
        /// list is cleared first, so an empty endpointList leaves no candidates, and the selection
        /// then uses only the defaults, if they are enabled.
        /// </summary>
        public void UpdateEndPoints(List<EndPointBean> endpointList)
        {
            // Read before taking the lock, so every rebuilt candidate copies the same endpoint.
            ServerEndpoint current = CurrentEndPoint;
            List<ServerEndpoint> list = endPoints;
            lock (list)
            {
                endPoints.Clear();
                foreach (EndPointBean endpoint in endpointList)
                {
                    // Both bean fields are checked before the candidate is built.
                    string appServer =
                        Preconditions.CheckNotNull(endpoint.appServer);
                    string subServer =
                        Preconditions.CheckNotNull(endpoint.cometSubServer);
                    endPoints.Add(
                        new ServerEndpoint(
                            endpoint,
                            current.Primary,
                            current.Secondary,
                            current.BasePath));
                }
            }
            // Called after the lock is released. Selection takes its own snapshot through
            // EndPoints.
            ScheduleEndPointSelection();
        }

        /// <summary>
        /// Builds the six built-in candidates on the first call and returns the same list object
        /// afterwards, so callers share it. The first three have separate app and comet hosts; the
        /// last three use one host for both. Each base path is the HTTPS prefix plus a pooled
        /// string.
        /// </summary>
        public List<ServerEndpoint> GetDefaultEndPoints()
        {
            if (defaultEndPoints != null)
            {
                return defaultEndPoints;
            }
            defaultEndPoints =
                new List<ServerEndpoint>(6)
                {
                    new ServerEndpoint(
                        new EpServerInfo(StringPool.GetString(202717), ServerEndpoint.HttpsPrefix),
                        new EpServerInfo(StringPool.GetString(202758), ServerEndpoint.HttpsPrefix),
                        ServerEndpoint.HttpsPrefix + StringPool.GetString(202805)),
                    new ServerEndpoint(
                        new EpServerInfo(StringPool.GetString(202842), ServerEndpoint.HttpsPrefix),
                        new EpServerInfo(StringPool.GetString(202883), ServerEndpoint.HttpsPrefix),
                        ServerEndpoint.HttpsPrefix + StringPool.GetString(202930)),
                    new ServerEndpoint(
                        new EpServerInfo(StringPool.GetString(202967), ServerEndpoint.HttpsPrefix),
                        new EpServerInfo(StringPool.GetString(203008), ServerEndpoint.HttpsPrefix),
                        ServerEndpoint.HttpsPrefix + StringPool.GetString(203055)),
                    new ServerEndpoint(
                        new EpServerInfo(StringPool.GetString(203092), ServerEndpoint.HttpsPrefix),
                        new EpServerInfo(StringPool.GetString(203092), ServerEndpoint.HttpsPrefix),
                        ServerEndpoint.HttpsPrefix + StringPool.GetString(203133)),
                    new ServerEndpoint(
                        new EpServerInfo(StringPool.GetString(203176), ServerEndpoint.HttpsPrefix),
                        new EpServerInfo(StringPool.GetString(203176), ServerEndpoint.HttpsPrefix),
                        ServerEndpoint.HttpsPrefix + StringPool.GetString(203223)),
                    new ServerEndpoint(
                        new EpServerInfo(StringPool.GetString(203272), ServerEndpoint.HttpsPrefix),
                        new EpServerInfo(StringPool.GetString(203272), ServerEndpoint.HttpsPrefix),
                        ServerEndpoint.HttpsPrefix + StringPool.GetString(203327))
                };
            return defaultEndPoints;
        }

        public EpServerInfo AppServer
        {
            get
            {
                // Reads the field once, so the null checks and the returned value refer to the
                // same endpoint even if the selector swaps it meanwhile.
                ServerEndpoint endpoint = currentEndPoint;
                Preconditions.CheckNotNull(endpoint);
                string host =
                    Preconditions.CheckNotNull(endpoint.Primary.HostName);
                return endpoint.Primary;
            }
        }

        public EpServerInfo CometServer
        {
            get
            {
                // Same pattern as AppServer for the comet server, reading through CurrentEndPoint.
                ServerEndpoint endpoint = CurrentEndPoint;
                ServerEndpoint checkedEndpoint = Preconditions.CheckNotNull(endpoint);
                string host =
                    Preconditions.CheckNotNull(endpoint.Secondary.HostName);
                return endpoint.Secondary;
            }
            set
            {
                ServerEndpoint entry = CurrentEndPoint;
                ServerEndpoint checkedEntry = Preconditions.CheckNotNull(entry);
                Preconditions.CheckNotNull(value.HostName);
                string protoScheme =
                    Preconditions.CheckNotNull(value.ProtoScheme);
                // Builds a new endpoint that keeps Primary and BasePath and assigns it through
                // CurrentEndPoint. The change is logged, and the reference is replaced instead of
                // the shared endpoint being changed.
                CurrentEndPoint =
                    new ServerEndpoint(
                        entry.Primary,
                        value,
                        entry.BasePath);
            }
        }

        /// <summary>
        /// Built fresh on each read from three app settings. The first is the app host, which the
        /// selector also resolves; the second goes with it into EpServerInfo; the third is passed
        /// as the base path.
        /// </summary>
        private ServerEndpoint ConfiguredEndPoint =>
            new ServerEndpoint(
                new EpServerInfo(
                    ConfigurationManager.AppSettings[StringPool.GetString(203384)],
                    ConfigurationManager.AppSettings[StringPool.GetString(203403)]),
                ConfigurationManager.AppSettings[StringPool.GetString(203434)]);

        /// <summary>
        /// Clears the candidates before switching, so a later selection without new UpdateEndPoints
        /// data ranks only the defaults. Takes the lock on this, then on the list, the same order
        /// as ResetToConfiguredEndPoint.
        /// </summary>
        public void UseEndPoint(ServerEndpoint endPoint)
        {
            lock (this)
            {
                List<ServerEndpoint> list = endPoints;
                lock (list)
                {
                    endPoints.Clear();
                }
                CurrentEndPoint = endPoint;
            }
        }

        /// <summary>
        /// Same as UseEndPoint, but the endpoint comes from the settings. The saved file is left in
        /// place; see ClearSavedEndPoints.
        /// </summary>
        public void ResetToConfiguredEndPoint()
        {
            lock (this)
            {
                List<ServerEndpoint> list = endPoints;
                lock (list)
                {
                    endPoints.Clear();
                }
                CurrentEndPoint = ConfiguredEndPoint;
            }
        }

        public void ClearSavedEndPoints()
        {
            // With the file gone, the next process start falls back to the settings, because the
            // constructor decodes only non-empty data.
            IOUtils.DeleteFileQuietly(
                UserDataPathHelper.ETP_SERVER_DATA_FILE);
        }

        public bool IsCustomHost
        {
            get
            {
                // Cuts the host at the first pooled separator when that separator sits after index
                // 0, then reports true when the remainder does not end with another pooled suffix.
                // A host with no separator is tested whole.
                int port_index =
                    AppServer.HostName.IndexOf(StringPool.GetString(48677));
                return
                    !(port_index > 0
                        ? AppServer.HostName.Substring(0, port_index)
                        : AppServer.HostName)
                    .EndsWith(StringPool.GetString(192398));
            }
        }

        internal ServerEndpoint CurrentEndPoint
        {
            get
            {
                return currentEndPoint;
            }
            set
            {
                // Every endpoint switch after construction goes through this setter, so each one
                // is checked and logged.
                Preconditions.CheckNotNull(value);
                logger.InfoFormat(StringPool.GetString(203449), value);
                currentEndPoint = value;
            }
        }

        public void SetUseSsl(bool useSsl)
        {
            // Only custom hosts may change scheme, and the check runs before anything is read.
            Preconditions.CheckArgument(
                IsCustomHost,
                StringPool.GetString(203502));
            ServerEndpoint entry = CurrentEndPoint;
            string scheme =
                useSsl
                    ? ServerEndpoint.HttpsPrefix
                    : ServerEndpoint.HttpPrefix;
            EpServerInfo appServer = entry.Primary;
            EpServerInfo newAppServer = new EpServerInfo(appServer.HostName, scheme);
            EpServerInfo cometServer = entry.Secondary;

            ServerEndpoint result;
            // An endpoint without a comet host is rebuilt with the two-argument constructor, so no
            // comet server is added. Otherwise both servers get the same scheme.
            if (!string.IsNullOrEmpty(cometServer.HostName))
            {
                result =
                    new ServerEndpoint(
                        newAppServer,
                        new EpServerInfo(cometServer.HostName, scheme),
                        entry.BasePath);
            }
            else
            {
                result = new ServerEndpoint(newAppServer, entry.BasePath);
            }

            CurrentEndPoint = result;
        }

        internal void ScheduleEndPointSelection()
        {
            // EndPoints returns a copy, so the selector keeps its own list. The built-in defaults
            // join only when ProxyResolver's enabled setting is on.
            List<ServerEndpoint> candidates = EndPoints;
            List<ServerEndpoint> localCandidates = new List<ServerEndpoint>();
            if (ProxyResolver.Instance.ReadEnabledSetting())
            {
                localCandidates = GetDefaultEndPoints();
            }
            // Returning when both lists are empty keeps EndPointSelector's constructor check from
            // failing.
            if (candidates.Count == 0)
            {
                if (localCandidates.Count == 0)
                {
                    return;
                }
            }
            EndPointSelector selector =
                new EndPointSelector(candidates, localCandidates);
            selector.Start();
        }

        /// <summary>
        /// One pass of background endpoint ranking. running is static, so at most one pass runs
        /// across all instances.
        /// </summary>
        private class EndPointSelector
        {
            private static int running;
            private const int Iterations = 5;
            private Thread thread;
            private readonly List<ServerEndpoint> endPoints;
            private readonly List<ServerEndpoint> localEndPoints;

            public EndPointSelector(
                List<ServerEndpoint> endPoints,
                List<ServerEndpoint> localEndPoints)
            {
                Preconditions.CheckArgument(
                    endPoints.Count > 0 ||
                    localEndPoints.Count > 0);
                // The candidates are copied again, while localEndPoints keeps the shared default
                // list, which the selector only reads.
                this.endPoints = new List<ServerEndpoint>(endPoints);
                this.localEndPoints = localEndPoints;
            }

            public void Start()
            {
                // Atomically sets running from 0 to 1. If another pass already holds it, this call
                // returns without starting a thread.
                if (Interlocked.CompareExchange(ref running, 1, 0) == 1)
                {
                    return;
                }
                // IsBackground lets the process exit while a pass is still sleeping between
                // rounds.
                thread = new Thread(Run)
                {
                    IsBackground = true,
                    Name = StringPool.GetString(203597)
                };
                thread.Start();
            }

            private void Run()
            {
                logger.DebugFormat(StringPool.GetString(203624));
                SelectBestEndPoint();
                // Resets running to 0 so a later Start can run; the check expects it to still be
                // 1.
                Preconditions.CheckState(
                    Interlocked.CompareExchange(ref running, 0, 1) == 1,
                    StringPool.GetString(203709));
            }

            private void Ping(EpServerInfo server)
            {
                ApiEndpoints.PingServer(server);
            }

            private void SelectBestEndPoint()
            {
                // Merges both lists. An endpoint found in both appears once, as ServerEndpoint's
                // equality decides.
                HashSet<ServerEndpoint> candidates =
                    new HashSet<ServerEndpoint>(endPoints);
                localEndPoints?.ForEach(endPoint => { candidates.Add(endPoint); });

                IPAddress configuredAddress;
                try
                {
                    // Resolves the configured app host to its first address. If that fails, the
                    // pass ends without changing anything.
                    configuredAddress =
                        Dns.GetHostEntry(
                            ConfigurationManager.AppSettings[StringPool.GetString(203384)]
                        ).AddressList[0];
                }
                catch (Exception e)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(StringPool.GetString(203756), e);
                    }
                    return;
                }

                string currentHost = null;
                Preconditions.CheckArgument(true);
                Dictionary<EpServerInfo, long> scores =
                    new Dictionary<EpServerInfo, long>();
                // Finds the candidate whose app host resolves to that same first address, which
                // marks the endpoint in use. A resolution failure for any candidate ends the whole
                // pass. Scores are keyed by the comet server, so candidates that share one share a
                // total.
                foreach (ServerEndpoint candidate in candidates)
                {
                    string host = candidate.Primary.HostName;
                    try
                    {
                        if (Dns.GetHostEntry(host).AddressList[0].Equals(configuredAddress))
                        {
                            currentHost = host;
                        }
                    }
                    catch (Exception e)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug(
                                StringPool.GetString(203974) + host + StringPool.GetString(204001),
                                e);
                        }
                        return;
                    }
                    scores[candidate.Secondary] = 0L;
                }

                Random random = new Random();
                Stopwatch stopWatch = new Stopwatch();
                // Five rounds, each adding one timed ping per candidate. A RemoteException adds
                // 3000 ms to the elapsed time, a RequestException adds 60000 ms, and any other
                // exception leaves the loop. For example, pings of 120, 80, 100, 90 and 110 ms
                // total 500.
                for (int ring = 0; ring < Iterations; ring++)
                {
                    foreach (ServerEndpoint candidate in candidates)
                    {
                        long score = scores[candidate.Secondary];
                        stopWatch.Reset();
                        stopWatch.Start();
                        try
                        {
                            Ping(candidate.Secondary);
                            stopWatch.Stop();
                            score += stopWatch.ElapsedMilliseconds;
                        }
                        catch (RemoteException remote_e)
                        {
                            if (logger.IsDebugEnabled)
                            {
                                logger.Debug(
                                    StringPool.GetString(204173) + candidate.Secondary.ToString(),
                                    remote_e);
                            }
                            stopWatch.Stop();
                            score += stopWatch.ElapsedMilliseconds + 3000L;
                        }
                        catch (RequestException request_e)
                        {
                            if (logger.IsDebugEnabled)
                            {
                                logger.Debug(
                                    StringPool.GetString(204218) + candidate.Secondary.ToString(),
                                    request_e);
                            }
                            stopWatch.Stop();
                            score += stopWatch.ElapsedMilliseconds + 60000L;
                        }
                        scores[candidate.Secondary] = score;
                    }
                    // Waits from 30 to just under 60 seconds between rounds, and also after the
                    // last round, so a pass takes at least two and a half minutes.
                    Thread.Sleep(30000 + random.Next(30000));
                }

                long bestScore = long.MaxValue;
                long currentHostScore = long.MaxValue;
                ServerEndpoint best = null;
                foreach (ServerEndpoint candidate in candidates)
                {
                    // Integer average over the five rounds: 500 / 5 = 100. One RequestException at
                    // 50 ms among four 100 ms pings gives (60050 + 400) / 5 = 12090. Ties keep the
                    // earlier candidate, whose order comes from the HashSet.
                    long score = scores[candidate.Secondary] / Iterations;
                    if (score < bestScore)
                    {
                        bestScore = score;
                        best = candidate;
                    }
                    if (currentHost != null)
                    {
                        if (candidate.Primary.HostName.Equals(currentHost))
                        {
                            currentHostScore = score;
                        }
                    }
                }

                // best stays null only if the loop saw no candidate.
                Preconditions.CheckNotNull(best, StringPool.GetString(204261));
                // A winner that came only from the defaults is applied as a proxy, not as the
                // current endpoint. If it is the host already in use, the proxy is cleared;
                // otherwise the proxy is set to the winner.
                if (!endPoints.Contains(best))
                {
                    if (localEndPoints.Contains(best))
                    {
                        if (currentHost != null)
                        {
                            if (best.Primary.HostName.Equals(currentHost))
                            {
                                logger.DebugFormat(StringPool.GetString(204334), best);
                                ProxyResolver.Instance.SetProxy(null);
                                return;
                            }
                        }
                        logger.DebugFormat(StringPool.GetString(204443), best);
                        ProxyResolver.Instance.SetProxy(best);
                        return;
                    }
                }

                // For a winner from the received list, when another host is in use, the switch
                // happens only if that host's average exceeds the winner's by more than 30
                // percent. For example, a 100 ms winner replaces a 131 ms host but not a 125 ms
                // one.
                if (currentHost != null)
                {
                    if (!best.Primary.HostName.Equals(currentHost))
                    {
                        if (currentHostScore > bestScore * 1.3)
                        {
                            logger.DebugFormat(
                                StringPool.GetString(204611),
                                best,
                                currentHostScore);
                            ProxyEndpoints.Instance.CurrentEndPoint = best;
                            return;
                        }
                        logger.DebugFormat(
                            StringPool.GetString(204761),
                            best,
                            currentHost);
                        return;
                    }
                }

                // Reached when no host in use was identified or the winner already is that host;
                // the winner then becomes current.
                logger.DebugFormat(StringPool.GetString(204905), best);
                ProxyEndpoints.Instance.CurrentEndPoint = best;
            }
        }
    }
}
