/*
 * Holds the known LAN peers, keyed by machine name, in an LRUMap sized to MAX_PERR_ALLOWED. From
 * an offered list, it admits only peers that are a different machine, pass the same-network test
 * and are reported connectable. Get and GetMostUpToDateSyncedPeer skip peers flagged unavailable.
 * RefreshPeerEventId sets that flag by asking the peer for its latest event id, so a peer whose
 * last refresh failed stays in the map but is hidden until a later refresh succeeds. Peers are
 * dropped one at a time after errors, or all at once with Clear.
 */
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.LANSync;
using SolsaTec.LANSync.Client;
using SyvoNor.DataStructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace SolsaTec.LANSync
{
    public class NSPeerContainer
    {
        private const int MAX_PERR_ALLOWED = 50;

        private readonly LRUMap<string, NSPeer> PEERS = new LRUMap<string, NSPeer>(MAX_PERR_ALLOWED);

        private static readonly ILog LOG = LogManager.GetLogger(typeof(NSPeerContainer));

        private static bool IsSameSubnetAsMine(IPAddress myPubIp, NSPeer other)
        {
            IPAddress subnet = other.PubIP;
            IPAddress localIp = other.LocalIP;
            if (subnet.Equals(localIp))
            {
                return true;
            }

            return subnet.Equals(myPubIp);
        }

        public void TryAcceptNewPeer(NSSandbox sandbox, IPAddress myPubIp,
            List<NSPeer> peerList)
        {
            if (LOG.IsDebugEnabled)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Trying to accept new peers...");
                foreach(NSPeer j in peerList)
                {
                    sb.Append(j).Append("\n\n");
                }
                LOG.Debug(sb);
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug(string.Format("Peers: {0}, for sandbox: {1}, myPubIp: {2}",
                        sb, sandbox, myPubIp));
                }
            }
            // The device name is compared with each peer's MachienName so this machine never adds
            // itself.
            string hostname = SyncSession.GetInstance().DeviceName;
            foreach (NSPeer p in peerList)
            {
                if (!hostname.Equals(p.MachienName))
                {
                    bool sameSubnet =
                        IsSameSubnetAsMine(myPubIp, p);
                    // The connectability check runs only for peers that are other machines.
                    bool sufficientSync = SyncSession
                        .GetInstance().IsServerConnectable(p.LocalIP);
                    if (sameSubnet && sufficientSync)
                    {
                        if (LOG.IsDebugEnabled)
                        {
                            LOG.Debug(string.Format("Accepted peer: {0}, for sandbox: {1}",
                                p, sandbox));
                        }
                        // Put replaces any existing entry with the same machine name, so
                        // re-offering a peer updates its record.
                        PEERS.Put(p.MachienName, p);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null both for an unknown name and for a known peer flagged unavailable; in the
        /// second case the entry is left in the map.
        /// </summary>
        public NSPeer Get(String machineName)
        {
            var p = PEERS.Get(machineName);
            if (p != null)
            {
                if (!p.IsAvailable)
                {
                    p = null;
                }
            }
            return p;
        }

        public void Remove(String machineName)
        {
            LOG.DebugFormat("Remove peer {0}, removed due to error", machineName);
            PEERS.Remove(machineName);
        }

        public void Remove(NSPeer peer)
        {
            Remove(peer.MachienName);
        }

        public void Clear()
        {
            LOG.Debug("Clearing all peers...");
            PEERS.Clear();
        }

        /// <summary>
        /// Picks the available, disk-synced peer with the highest LatestEventId that is at least
        /// minEventId. Because the test is &gt;=, a tie goes to the later peer in copy order, and
        /// the result is null if no peer qualifies. Example: with minEventId 100, available synced
        /// peers at 120 and 150, and an unavailable peer at 200, the peer at 150 is returned.
        /// </summary>
        public NSPeer GetMostUpToDateSyncedPeer(long minEventId)
        {
            NSPeer peer = null;
            long evtId = minEventId;
            var peers = new List<NSPeer>();
            PEERS.CopyValuesTo(peers);
            foreach (NSPeer p in peers)
            {
                if (p.IsAvailable)
                {
                    if (p.SyncToDisk && p.LatestEventId >= evtId)
                    {
                        evtId = p.LatestEventId;
                        peer = p;
                    }
                }
            }
            return peer;
        }

        /// <summary>
        /// Returns a copy, so callers can change the list without touching the map.
        /// </summary>
        public List<NSPeer> GetAllPeers()
        {
            var peers = new List<NSPeer>();
            PEERS.CopyValuesTo(peers);
            return peers;
        }

        /// <summary>
        /// Availability stays false unless both GetEventIdResponse and SetByResponse complete;
        /// every exception is caught and only logged at debug level.
        /// </summary>
        public static void RefreshPeerEventId(NSPeer peer, NSSandboxContext sandboxCtx)
        {
            bool availabe = false;
            try
            {
                LANSyncClient sync = new LANSyncClient(sandboxCtx, peer);
                EventIdResponseMetaData resp = sync.GetEventIdResponse(sandboxCtx.Name.ID);
                peer.SetByResponse(resp);
                availabe = true;
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug(string.Format("Connect to peer: {0} for event id: {1}",
                        peer.LocalIP, resp));
                }
            }
            catch (LANSyncPeerMisbehavingException ex)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug("Checking peer event status failed.", ex);
                }
            }
            catch (IOException ex)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug("Checking peer event status failed.", ex);
                }
            }
            catch (Exception ex)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug("Checking peer event status failed.", ex);
                }
            }
            finally
            {
                // Runs in every outcome, so each refresh overwrites the flag with its own result.
                peer.IsAvailable = availabe;
            }
        }
    }
}
