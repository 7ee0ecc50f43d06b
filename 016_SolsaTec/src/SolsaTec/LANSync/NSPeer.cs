using Newtonsoft.Json;
using System.Net;
using System.Threading;

namespace SolsaTec.LANSync
{
    /// <summary>
    /// Each peer is identified by its machine name and IP addresses.
    /// latestEventId, isAvailable and syncToDisk are mutable fields that
    /// change through its life cycle.
    /// 
    /// It's designed as immutable besides these states. Thus we don't have
    /// to associate it with concurrent control methods.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NSPeer
    {
        /// <summary>
        /// A new peer starts available, syncing to disk, with event id 0.
        /// </summary>
        public NSPeer(string machineName, IPAddress pubIP, IPAddress localIP)
        {
            // Property name MachienName is used as is; its JSON key is "machineName".
            MachienName = machineName;
            PubIP = pubIP;
            LocalIP = localIP;
            latestEventId = 0;
            syncToDisk = true;
            isAvailable = true;
        }
        
        [JsonProperty("machineName")]
        public string MachienName { get; }

        /// <summary>
        /// Both IPs go through IpAddressConverter, which writes text and reads text or base64.
        /// </summary>
        [JsonConverter(typeof(IpAddressConverter))]
        [JsonProperty("publicIP")]
        public IPAddress PubIP { get; }

        [JsonConverter(typeof(IpAddressConverter))]
        [JsonProperty("localIP")]
        public IPAddress LocalIP { get; }

        private long latestEventId = 0;

        public long LatestEventId {
            get
            {
                // Interlocked.Read gives an untorn 64-bit read on 32-bit processes.
                return Interlocked.Read(ref latestEventId);
            }
        }

        private volatile bool isAvailable = true;

        public bool IsAvailable {
            get
            {
                return isAvailable;
            }
            set
            {
                this.isAvailable = value;
            }
        }

        private volatile bool syncToDisk = true;

        public bool SyncToDisk
        {
            get
            {
                return syncToDisk;
            }
        }


        /// <summary>
        /// Updates latestEventId and syncToDisk from the response.
        /// </summary>
        public void SetByResponse(EventIdResponseMetaData rsp)
        {
            // The two fields are updated separately, so a reader may see the new syncToDisk with
            // the old event id.
            syncToDisk = !rsp.NotSyncToDisk;
            // Use Interlocked.Exchange to guarantee memory security
            Interlocked.Exchange(ref latestEventId, rsp.EventId);
        }

        /// <summary>
        /// Compares identity only; event id, availability and sync state are ignored. Throws if
        /// this peer's name or IPs are null.
        /// </summary>
        public bool EqualWithoutState(NSPeer that)
        {
            if (that == null) return false;
            return MachienName.Equals(that.MachienName) &&
                PubIP.Equals(that.PubIP) &&
                LocalIP.Equals(that.LocalIP);
        }

        public override string ToString()
        {
            return string.Format(
                    "local_ip: {0}, " +
                    "machine: {1}, " +
                    "public_ip: {2}, " +
                    "latest_event_id: {3}, " +
                    "is_available: {4}, " +
                    "sync_to_disk: {5}",
                    LocalIP, MachienName, PubIP, LatestEventId, IsAvailable,
                    SyncToDisk);
        }
    }
}
