/*
 * Describes where the client connects: an app server, an optional comet server and the site URL,
 * which must end with "/". Instances come from a server-offered bean paired with the schemes in
 * use, from a bare host name that is checked and turned into a URL, or from the dictionary JSON
 * that ToJson writes and FromJson reads back. A comet server left as default(EpServerInfo) has a
 * null host and scheme and stands for none.
 */
using System;
using System.Collections.Generic;
using log4net;
using Newtonsoft.Json;
using SyvoNor.Utils;
using SolsaTec.Connection;

namespace
   App.Resources {
    internal class ServerEndpoints {
        private readonly EpServerInfo appServer;
        private readonly EpServerInfo cometServer;
        private readonly String siteName;

        private static readonly ILog logger = LogManager.GetLogger(typeof(ServerEndpoints));

        public static readonly String HttpPrefix = Uri.UriSchemeHttp + Uri.SchemeDelimiter;
        public static readonly String HttpsPrefix = Uri.UriSchemeHttps + Uri.SchemeDelimiter;

        public EpServerInfo AppServer { get { return appServer; } }
        public EpServerInfo CometServer { get { return cometServer; } }
        public String BaseUrl { get { return siteName; } }

        /// <summary>
        /// The site URL under the name the link builder reads.
        /// </summary>
        public String WebsiteUrl { get { return siteName; } }

        /// <summary>
        /// An alternative pair the server offers: its hosts, reached with the schemes of the pair in
        /// use, and the same site.
        /// </summary>
        public ServerEndpoints(EndPointBean bean, EpServerInfo currentAppServer, EpServerInfo currentCometServer, String siteName)
            : this(new EpServerInfo(bean.appServer, currentAppServer.ProtoScheme),
                   new EpServerInfo(bean.cometSubServer, currentCometServer.ProtoScheme ?? currentAppServer.ProtoScheme),
                   siteName)
            {}

        /// <summary>
        /// Builds an endpoint pair with no comet server.
        /// </summary>
        public ServerEndpoints(EpServerInfo appServer, String siteName)
            : this(appServer, default(EpServerInfo), siteName)
            {}

        /// <summary>
        /// Only the app server is checked here; the comet server may be default.
        /// </summary>
        public ServerEndpoints(EpServerInfo appServer, EpServerInfo cometServer, String siteName) {
            Preconditions.CheckNotNull(siteName, "the site name is null");
            Preconditions.CheckArgument(siteName.EndsWith("/"), siteName + " does not ends by /");
            Preconditions.CheckNotNull(appServer.HostName);
            Preconditions.CheckNotNull(appServer.ProtoScheme);
            this.appServer = appServer;
            this.cometServer = cometServer;
            this.siteName = siteName;
        }

        /// <summary>
        /// Used by FromJson. A null comet host yields default(EpServerInfo), so JSON written
        /// without a comet server reads back as none, while the app pair goes through the
        /// EpServerInfo checks.
        /// </summary>
        private ServerEndpoints(String appHostName, String appProtoScheme,
                        String cometHostName, String cometProtoScheme, String siteName) {
            this.appServer = new EpServerInfo(appHostName, appProtoScheme);
            this.cometServer = (cometHostName == null)
                                ? default(EpServerInfo) 
                                : new EpServerInfo(cometHostName, cometProtoScheme);
            Preconditions.CheckNotNull(siteName, "the site name is null");
            Preconditions.CheckArgument(siteName.EndsWith("/"), siteName + " does not ends by /");
            this.siteName = siteName;
        }

        public static ServerEndpoints FromHostName(String autostr) {
            Preconditions.CheckNotNull(autostr);
            Uri uri = null;
            // Rejects strings that are neither a DNS name nor an IP address, such as ones with a
            // path, before any URI is built.
            if (Uri.CheckHostName(autostr) == UriHostNameType.Unknown)
            {
                return null;
            }

            String fullUri = ((ClientConfigurator.Instance.UseSsl ? HttpsPrefix : HttpPrefix))
                                + autostr;

            try {
                uri = new Uri(fullUri);
            } catch (UriFormatException ex) {
                if (logger.IsDebugEnabled)
                    logger.Debug("Un-checkable uri: " + autostr, ex);
                return null;
            }

            if (!uri.Scheme.Equals(Uri.UriSchemeHttp) && !uri.Scheme.Equals(Uri.UriSchemeHttps))
                return null;

            if (!uri.PathAndQuery.Equals("/"))
                return null;

            return new ServerEndpoints(
                new EpServerInfo(uri.Authority, uri.Scheme + Uri.SchemeDelimiter),
                uri.GetLeftPart(UriPartial.Path)
                );
        }

        public String ToJson() {
            // The comet entries carry null when there is no comet server; FromJson maps a null
            // comet host back to default(EpServerInfo).
            String result = JsonUtils.SerializeObject(
                new Dictionary<String, String> {
                    {"ServerHost-App", AppServer.HostName},
                    {"ServerProtoScheme-App", AppServer.ProtoScheme},
                    {"ServerHost-Comet", CometServer.HostName},
                    {"ServerProtoScheme-Comet", CometServer.ProtoScheme},
                    {"SiteName", siteName}
                }
            );
            return result;
        }

        public static ServerEndpoints FromJson(String ep) {
            Dictionary<String, String> dict =
                JsonUtils.DeserializeObject<Dictionary<String, String>>(ep);
            // When the comet scheme key is absent, the app scheme is used instead. The other keys
            // are read with the indexer, which throws KeyNotFoundException if one is missing.
            String cometProtoScheme = dict.ContainsKey("ServerProtoScheme-Comet")
                ? dict["ServerProtoScheme-Comet"]
                : dict["ServerProtoScheme-App"];

            return new ServerEndpoints(
                dict["ServerHost-App"],
                dict["ServerProtoScheme-App"],
                dict["ServerHost-Comet"],
                cometProtoScheme,
                dict["SiteName"]);
        }

        public override String ToString() {
            return "EndPoint [appHostName=" + appServer.HostName + ", cometHostName="
                + cometServer.HostName + ", appProtoScheme=" + appServer.ProtoScheme
                + ", cometProtoScheme=" + cometServer.ProtoScheme
                + ", siteName=" + siteName + "]";
        }
    }
}
