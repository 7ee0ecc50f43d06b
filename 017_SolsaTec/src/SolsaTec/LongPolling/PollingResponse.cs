using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using SolsaTec.LANSync;

namespace SolsaTec.LongPolling
{
    /// <summary>
    /// The comet server's answer to one long-poll round (<c>RenleniaRequest.MakePollingRequest</c>):
    /// per subscribed channel, whether its events moved on (with the new etag) and whether its
    /// LAN peer list changed (with the new peer timestamp). A 304 reply is the shared
    /// <see cref="NoMoreChangeResopnse"/>.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PollingResponse
    {
        public static readonly PollingResponse NoMoreChangeResopnse = new PollingResponse { IsNotModified = true };

        [JsonProperty("notModified")]
        public bool IsNotModified { get; set; }

        /// <summary>This machine's address as the server saw it; peers on the same public IP are LAN candidates.</summary>
        [JsonConverter(typeof(IpAddressConverter))]
        [JsonProperty("publicIP")]
        public IPAddress PubIP { get; set; }

        [JsonProperty("channels")]
        public List<ChannelResponse> Channels { get; set; } = new List<ChannelResponse>();

        public override string ToString()
        {
            return "PollingResponse{notModified=" + IsNotModified + ", publicIP=" + PubIP
                   + ", channels=" + (Channels == null ? 0 : Channels.Count) + "}";
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class ChannelResponse
        {
            [JsonProperty("channelId")]
            public string ChannelId { get; set; }

            [JsonProperty("hasNotification")]
            public bool HasNotification { get; set; }

            [JsonProperty("notifyEtag")]
            public string NotifyEtag { get; set; }

            [JsonProperty("hasNewPeers")]
            public bool HasNewPeers { get; set; }

            [JsonProperty("peerTs")]
            public long PeerTs { get; set; }

            [JsonProperty("peerList")]
            public List<NSPeer> PeerList { get; set; } = new List<NSPeer>();

            public override string ToString()
            {
                return ChannelId + "{notify=" + HasNotification + ", etag=" + NotifyEtag + ", newPeers=" + HasNewPeers
                       + ", peerTs=" + PeerTs + "}";
            }
        }
    }
}
