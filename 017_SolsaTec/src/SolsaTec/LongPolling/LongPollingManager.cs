/*
 * Keeps one background thread long-polling the server for a user channel and for each registered
 * sandbox channel, and keeps the client state in step with the answers. Each channel carries a
 * PollingContext whose state decides whether it is polled, whether peers are accepted and whether
 * events are fetched. A poll answer can lead to a user-info refresh, through
 * HandleRequestUserUpdatesTask, or to fetching downstream events for each sandbox that has news.
 * Failures reset channels to the restart state and back off using the shared retry timer. A timer,
 * created in Start, walks the known LAN peers periodically. The instance lock guards the sandbox
 * list, the user channel id and the cached local address.
 */
using Downstream;
using log4net;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Exe.Downstream;
using SolsaTec.Helpers;
using SolsaTec.LANSync;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;

namespace SolsaTec.LongPolling
{
    public class LongPollingManager
    {
        /// <summary>
        /// Shared by every instance and used by the polling thread, the timer callback and the
        /// exception handlers.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(LongPollingManager));
        /// <summary>
        /// Created once in the constructor; because a Thread can be started only once, Start may
        /// run only once per instance.
        /// </summary>
        private readonly Thread pollingThread;
        private string UserChannelId;
        /// <summary>
        /// Cached local address; null means it must be resolved again on the next GetLocalIP call.
        /// </summary>
        private System.Net.IPAddress localIP = null;
        private Timer poller;
        /// <summary>
        /// Backoff source shared by every retry path, so consecutive failures in any handler
        /// advance the same delay sequence, and a successful poll resets it.
        /// </summary>
        private readonly ConnectionRetryTimer retryTimer = new ConnectionRetryTimer();
        /// <summary>
        /// Context for the user channel itself, keyed by UserChannelId rather than by a sandbox
        /// channel id.
        /// </summary>
        private readonly PollingContext InternalPollingContext = new PollingContext();
        private readonly List<NSSandboxContext> PollingContexts = new List<NSSandboxContext>();
        public LongPollingManager()
        {
            pollingThread = new Thread(this.PollingTask)
            {
                IsBackground = true,
                Name = "renlenia_event_polling",
            };
            // The user channel starts fully enabled, unlike a new PollingContext, which starts in
            // DISABLE_EVENT_POLLING.
            InternalPollingContext.EnableAllPolling();
        }

        /// <summary>
        /// Returns the cached address, or resolves and caches it; the lock covers only the field
        /// reads and writes, so the resolution runs unlocked, and two threads that find null at
        /// once may both resolve, the last write winning.
        /// </summary>
        public System.Net.IPAddress GetLocalIP()
        {
            System.Net.IPAddress ip = null;

            lock (this)
            {
                ip = this.localIP;
            }

            if (ip == null)
            {
                ip = RenleniaNetManager.GetLocalIP(
                    ProxyEndpoints.Instance.PreferredIPFlag
                );

                lock (this)
                {
                    this.localIP = ip;
                }
            }

            return ip;
        }

        /// <summary>
        /// True only when the local address and the peer are both IPv4 or both IPv6; any exception,
        /// including a null local address or null peer dereference, is logged and yields false.
        /// </summary>
        public bool IsConnectable(System.Net.IPAddress peer)
        {
            try
            {
                System.Net.IPAddress localIP = GetLocalIP();
                if (
                    (localIP.AddressFamily.Equals(System.Net.Sockets.AddressFamily.InterNetwork)
                            && peer.AddressFamily.Equals(System.Net.Sockets.AddressFamily.InterNetwork))
                    || (localIP.AddressFamily.Equals(System.Net.Sockets.AddressFamily.InterNetworkV6)
                            && peer.AddressFamily.Equals(System.Net.Sockets.AddressFamily.InterNetworkV6)))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                log.Debug("Failed to get localIP", e);
            }
            return false;
        }

        /// <summary>
        /// Clears the cache so the next GetLocalIP resolves the address again.
        /// </summary>
        public void EvictLocalIP()
        {
            lock (this)
            {
                this.localIP = null;
            }
        }

        /// <summary>
        /// Stores the user channel and a copy of the sandbox list, then starts the polling thread;
        /// calling it a second time throws because the thread is already started.
        /// </summary>
        public void Start(string userChannelId, ReadOnlyCollection<NSSandboxContext> snds)
        {
            foreach (var sandbox in snds)
            {
                Debug.WriteLine("EnableEventPolling ");
            }

            lock (this)
            {
                this.UserChannelId = userChannelId;
                this.PollingContexts.Clear();
                this.PollingContexts.AddRange(snds);
                this.pollingThread.Start();

                // The callback first runs 30 seconds after Start and then every 10 minutes on a
                // thread-pool thread; the field reference keeps the timer from being collected.
                this.poller = new Timer(
                    new TimerCallback(this.ForceLanPeerEventPolling),
                    null,
                    (int)(System.TimeSpan.FromSeconds(30).TotalMilliseconds),
                    (int)(System.TimeSpan.FromMinutes(10).TotalMilliseconds));
            }
        }

        public void AddSandbox(NSSandboxContext sandbox)
        {
            lock (this)
            {
                PollingContexts.Add(sandbox);
            }
        }

        /// <summary>
        /// The context is disabled before removal so any code still holding it sees DISABLE_ALL and
        /// stops handling that sandbox.
        /// </summary>
        public void RemoveSandbox(NSSandboxContext sandbox)
        {
            lock (this)
            {
                sandbox.PollingContext.DisableAllPolling();
                this.PollingContexts.Remove(sandbox);
            }
        }

        /// <summary>
        /// Puts every active sandbox into the restart state and always puts the user channel there
        /// too, so the next answer triggers fresh event or user fetches.
        /// </summary>
        private void RestartAllPolling()
        {
            lock (this)
            {
                foreach (var item in this.PollingContexts)
                {
                    var pollingState = item.PollingContext.State;
                    if (
                        pollingState
                        != PollingState.DISABLE_ALL
                        && pollingState
                        != PollingState.DISABLE_EVENT_POLLING
                    )
                    {
                        Debug.WriteLine("EnableEventPolling RestartAllPolling");
                        // Sandboxes already restarting keep their peers; the others drop PeerTs to
                        // 0 and clear their peers so the server resends the full peer list.
                        if (pollingState != PollingState.RESART_EVENT_POLLING)
                        {
                            item.PollingContext.RestartEventPolling();
                            item.PollingContext.PeerTs = 0;
                            item.NSPeerContainer.Clear();
                        }
                    }
                }

                this.InternalPollingContext.RestartEventPolling();
            }
        }

        /// <summary>
        /// Runs forever on the background thread: ping when offline, poll with the current
        /// contexts, dispatch the answer, reset the backoff; each handled exception sleeps inside
        /// its handler before the next round.
        /// </summary>
        private void PollingTask()
        {
            while (true)
            {
                try
                {
                    if (!RenleniaNetManager.IsOnline)
                    {
                        ApiEndpoints.PingServer();
                    }
                    PollingResponse rc = ApiEndpoints.Poll(this.GetLocalIP(),
                        this.GetLatestPollingContexts()
                    );
                    this.HandlePollingResponse(rc);

                    retryTimer.ResetTimer();
                }
                catch (RemoteException e)
                {
                    this.handleRemoteException(e);
                }
                catch (RequestException e)
                {
                    // With the flag false, every branch of HandleRequestExceptionreturns true,
                    // unknown errors restart polling and sleep, so the loop keeps going.
                    if (!this.HandleRequestException(e, false))
                    {
                        throw;
                    }
                }
                catch (ServerException e)
                {
                    this.HandleServerException(e);
                }
            }
        }

        /// <summary>
        /// Builds the channel-to-context map sent with a poll, leaving out contexts in DISABLE_ALL;
        /// channel ids must be distinct and differ from UserChannelId, or Dictionary.Add throws.
        /// </summary>
        private Dictionary<string, PollingContext> GetLatestPollingContexts()
        {
            lock (this)
            {
                // Capacity is the sandbox count plus one for the user channel.
                Dictionary<string, PollingContext> map =
                    new Dictionary<string, PollingContext>(this.PollingContexts.Count + 1);

                if (
                    InternalPollingContext.State
                    != PollingState.DISABLE_ALL
                )
                {
                    map.Add(this.UserChannelId, InternalPollingContext);
                }

                foreach (var item in PollingContexts)
                {
                    if (item.PollingContext.State
                        != PollingState.DISABLE_ALL
                    )
                    {
                        map.Add(item.ChannelId, item.PollingContext);
                    }
                }

                return map;
            }
        }

        /// <summary>
        /// Applies one poll answer under the lock, then runs the follow-up network calls after
        /// releasing it, so AddSandbox, RemoveSandbox and GetLatestPollingContexts are not blocked
        /// during those calls.
        /// </summary>
        private void HandlePollingResponse(PollingResponse rc)
        {
            Dictionary<string, PollingResponse.ChannelResponse> channelResponsesMap;
            // A not-modified answer is treated as an empty set of channel replies, so only
            // restart-state sandboxes get queued below.
            if (!rc.IsNotModified)
            {
                channelResponsesMap =
                    new Dictionary<string, PollingResponse.ChannelResponse>(rc.Channels.Count);
                foreach (PollingResponse.ChannelResponse item in rc.Channels)
                {
                    // Channel ids in the answer must be distinct, since Dictionary.Add throws on
                    // duplicates.
                    channelResponsesMap.Add(item.ChannelId, item);
                }
            }
            else
            {
                channelResponsesMap = new Dictionary<string, PollingResponse.ChannelResponse>(0);
            }

            List<NSSandboxContext> sandboxContextsNeedNotify
                = new List<NSSandboxContext>(channelResponsesMap.Count);

            bool needRequestUserUpdate = false;
            lock (this)
            {
                // Set when any sandbox has event or all polling disabled; it stops the user
                // channel from requesting a user update in this round.
                bool disableState = false;
                foreach (var item in this.PollingContexts)
                {
                    var pollingState = item.PollingContext.State;
                    if (
                        pollingState
                        == PollingState.DISABLE_ALL
                    )
                    {
                        disableState = true;
                        continue;
                    }
                    else if (
                        pollingState
                        == PollingState.DISABLE_EVENT_POLLING
                    )
                    {
                        // No continue here: sandboxes with only events disabled still take peer
                        // updates.
                        disableState = true;
                    }

                    PollingResponse.ChannelResponse channelRsp;
                    if (!channelResponsesMap.TryGetValue(item.ChannelId, out channelRsp))
                    {
                        // A restarting sandbox with no reply is still queued so its events are
                        // fetched again; for example sandbox B in RESART_EVENT_POLLING absent from
                        // the answer gets an events fetch, which switches it back to ENABLE_ALL.
                        if (
                            pollingState == PollingState.RESART_EVENT_POLLING)
                        {
                            sandboxContextsNeedNotify.Add(item);
                        }
                        continue;
                    }

                    if (channelRsp.HasNewPeers)
                    {
                        // PeerTs advances even when peer polling is disabled, so the same peer
                        // list is not reported again.
                        item.PollingContext.PeerTs = channelRsp.PeerTs;

                        if (
                            pollingState
                            != PollingState.DISABLE_PEER_POLLING
                        )
                        {
                            item.NSPeerContainer.TryAcceptNewPeer(item.Name, rc.PubIP, channelRsp.PeerList);

                        }
                    }

                    if (channelRsp.HasNotification)
                    {
                        item.PollingContext.NotifyEtag = channelRsp.NotifyEtag;

                        if (
                            pollingState
                            != PollingState.DISABLE_EVENT_POLLING
                        )
                        {
                            sandboxContextsNeedNotify.Add(item);
                        }

                    }
                }

                {
                    // Snapshot of the user channel state before this answer is applied; the check
                    // at the end uses it, while the notification branch reads the live state.
                    var pollingState = InternalPollingContext.State;
                    if (
                        pollingState
                        != PollingState.DISABLE_ALL
                    )
                    {
                        if (channelResponsesMap.TryGetValue(this.UserChannelId, out PollingResponse.ChannelResponse channelRsp))
                        {
                            if (channelRsp.HasNotification)
                            {
                                InternalPollingContext.NotifyEtag = channelRsp.NotifyEtag;
                                // A notification leads to an immediate user update only when fully
                                // enabled and no sandbox is disabled; otherwise the channel is
                                // left restarting, and a later round performs the update.
                                if (InternalPollingContext.State == PollingState.ENABLE_ALL && !disableState)
                                {
                                    needRequestUserUpdate = true;
                                }
                                else
                                {
                                    InternalPollingContext.RestartEventPolling();
                                }
                            }
                            if (channelRsp.HasNewPeers)
                            {
                                InternalPollingContext.PeerTs = channelRsp.PeerTs;
                            }
                        }
                        // A channel that was already restarting requests the update even without a
                        // reply for it, as long as no sandbox is disabled.
                        if (pollingState == PollingState.RESART_EVENT_POLLING && !disableState)
                        {
                            needRequestUserUpdate = true;
                        }
                    }
                }

            }

            if (needRequestUserUpdate)
            {
                this.HandleRequestUserUpdatesTask();
            }
            foreach (var item in sandboxContextsNeedNotify)
            {
                this.HandleRequestDownstreamEventsTask(item);
            }
        }

        /// <summary>
        /// Retries GetUserInfo until it succeeds; a request error that HandleRequestException does
        /// not match is rethrown to the caller.
        /// </summary>
        private void HandleRequestUserUpdatesTask()
        {

            UserInfoBean user;
            while (true)
            {
                try
                {
                    user = ApiEndpoints.GetUserInfo();
                }
                catch (RequestException e)
                {
                    if (!this.HandleRequestException(e))
                    {
                        throw;
                    }
                    continue;
                }
                catch (RemoteException e)
                {
                    this.handleRemoteException(e);
                    continue;
                }
                catch (ServerException e)
                {
                    this.HandleServerException(e);
                    continue;
                }
                break;
            }

            if (user.isInTeam)
            {
                UserSession.Instance().ShouldRemoteWipe = user.remoteWipe;
                UserSession.Instance().ForceEnableDriver = user.enableDriver;
            }
            if (user.isPaidUser)
            {
                UserSession.Instance().IsTrafficRateExhausted = false;
                UserSession.Instance().NotifySyncManagerResumed();
            }
            UserSession.Instance().IsPaidUser = user.isPaidUser;
            SolsaTec.GUI.RenleniaInteractor.LifeCycle.WakeupSyncThread();
            // The successful fetch ends the restart state of the user channel.
            if (InternalPollingContext.State == PollingState.RESART_EVENT_POLLING)
            {
                Debug.WriteLine("EnableEventPolling needRequestUserUpdate");
                InternalPollingContext.EnableAllPolling();
            }
            /* update name */
            UserSession.Instance().NickName = user.nickName;

            // The server's user channel must equal the one given to Start; otherwise this check
            // fails.
            Preconditions.CheckState(this.UserChannelId.Equals(user.userChannel), "internal state corrupted");

            SandboxManager.ReconcileSandboxContexts(user.sandboxes, false, null);
            SandboxManager.SyncSandboxList(user.sandboxes);

        }

        /// <summary>
        /// Fetches events after the context's LatestEventId, runs them through
        /// DownstreamPreambleTask, and retries on handled errors.
        /// </summary>
        private void HandleRequestDownstreamEventsTask(NSSandboxContext context)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("HandleRequestDownstreamEventsTask: " + context.Name?.ToString());
            }

            while (true)
            {
                // Read again on each retry so the latest context state is used.
                PollingContext PollingContext = context.PollingContext;
                try
                {
                    DownstreamEventsResponse rsp = ApiEndpoints.FetchDownstreamEvents(context.Name, PollingContext.LatestEventId);

                    // reset event ping timer
                    if (PollingContext.State == PollingState.RESART_EVENT_POLLING)
                    {
                        Debug.WriteLine("EnableEventPolling reset event ping timer");
                        PollingContext.EnableAllPolling();
                    }

                    // handle downstream event
                    new DownstreamPreambleTask(context, rsp).Run();

                    // increment latest event id
                    context.PollingContext.LatestEventId = rsp.Sequence;
                }
                catch (RequestException e)
                {

                    // A missing sandbox asks the app to exit; the loop continues and keeps
                    // retrying until the exit happens.
                    if ("E_SandboxNotFound".Equals(e.ErrorCode))
                    {
                        log.Fatal("!!!!!!!!!!! DEAD STATE!!!!!!");
                        SolsaTec.GUI.RenleniaInteractor.LifeCycle.AsyncExit(false);
                    }
                    else if (!this.HandleRequestException(e))
                    {
                        throw;
                    }
                    continue;
                }
                catch (RemoteException e)
                {
                    handleRemoteException(e);
                    continue;
                }
                catch (ServerException e)
                {
                    HandleServerException(e);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Resets all channels to restart, then blocks the calling thread for the next backoff
        /// delay.
        /// </summary>
        private void HandleServerException(ServerException e)
        {
            RestartAllPolling();
            log.Info($"{nameof(HandleServerException)} -> ", e);
            int msleft = retryTimer.GetNextTimer();
            if (log.IsDebugEnabled)
            {
                log.Debug(string.Format("Sleeping for {0} ms.", msleft));
            }

            Thread.Sleep(msleft);
        }

        private void handleRemoteException(RemoteException e)
        {
            RestartAllPolling();
            log.Info($"{nameof(handleRemoteException)} -> ", e);
            // A connection failure may mean the local address changed, so the cached one is
            // dropped.
            if (e is ConnectionException)
            {
                this.EvictLocalIP();
            }
            int msleft = retryTimer.GetNextTimer();
            if (log.IsDebugEnabled)
            {
                log.Debug(string.Format("Sleeping for {0} ms.", msleft));
            }

            Thread.Sleep(msleft);
        }

        /// <summary>
        /// Returns true after handling and sleeping, or false without sleeping for an unmatched
        /// error when rethrowIfErrorCodeIsNotMatch is true; the backoff advances in every case
        /// because it is taken first.
        /// </summary>
        private bool HandleRequestException(RequestException e, bool rethrowIfErrorCodeIsNotMatch = true)
        {
            int msleft = retryTimer.GetNextTimer();

            if (e.IsInternalServerError)
            {
                RestartAllPolling();
                log.InfoFormat("Retrying after {0} ms.", msleft);
            }
            else if (e.IsUnauthorized)
            {
                UserSession.Instance().IsAuthFailed = true;
                SolsaTec.GUI.RenleniaInteractor.LifeCycle.AsyncShowAuthFailedSignInDialogAndQuitApp("E_TicketExpired".Equals(e.ErrorCode));

                log.Info($"{nameof(HandleRequestException)} ->  Request unauthorized.", e);

                // wait for restart.
                Thread.Sleep(new TimeSpan(12, 0, 0));
            }
            else if ("E_AppUpgradeRequired".Equals(e.ErrorCode))
            {
                SolsaTec.GUI.RenleniaInteractor.Ui.AsyncOpenAppUpgradeRequiredDialog();

                // The user may dismiss the dialog accidentally, so we need to
                // infinitely sleep to let the value of ShouldQuitApp last.
                Thread.Sleep(-1);
            }
            else
            {
                log.Info($"{nameof(HandleRequestException)} -> ", e);
                if (rethrowIfErrorCodeIsNotMatch)
                {
                    return false;
                }
                RestartAllPolling();
            }

            Thread.Sleep(msleft);
            return true;
        }

        /// <summary>
        /// Copies the sandbox list under the lock and walks the copy unlocked, so peer refreshes
        /// run without holding the lock while sandboxes can be added or removed.
        /// </summary>
        private void PollLanPeers()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Polling lan peers.");
            }

            ReadOnlyCollection<NSSandboxContext> snds;
            lock (this)
            {
                var sandboxContextArray = new NSSandboxContext[this.PollingContexts.Count];
                this.PollingContexts.CopyTo(sandboxContextArray);
                snds = new ReadOnlyCollection<NSSandboxContext>(sandboxContextArray);
            }

            foreach (var sandbox in snds)
            {
                List<NSPeer> peers = sandbox.NSPeerContainer.GetAllPeers();
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Peers in {0}: ", sandbox.Name);
                }

                // Null lists, empty lists and null entries are skipped; each remaining peer gets
                // its event id refreshed for its sandbox.
                if (peers != null)
                {
                    if (peers.Count > 0)
                    {
                        foreach (var peer in peers)
                        {
                            if (peer is null)
                            {
                                continue;
                            }
                            { // request lan peer events
                                NSPeerContainer.RefreshPeerEventId(peer, sandbox);
                            }
                        }
                    }
                }
            }
        }

        private void ForceLanPeerEventPolling(object state)
        {
            PollLanPeers();
        }
    }
}
