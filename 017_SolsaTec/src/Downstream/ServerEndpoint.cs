/*
 * Holds a server address as a primary host and scheme, an optional secondary host and scheme, and
 * a base path. The address is converted to and from JSON, or built from a bare host name. FromUrl
 * builds a primary-only endpoint from a host name using the configured SSL setting. ToJson and
 * FromJson round-trip all five values through a string dictionary. Equals and GetHashCode use the
 * same three parts, and fields are read-only after construction.
 */
using System;
using SolsaTec.Connection;
using SyvoNor.Utils;
using log4net;

namespace Downstream
{
	internal class ServerEndpoint
	{
		private readonly EpServerInfo primary;

		private readonly EpServerInfo secondary;

		private readonly string basePath;

		private static readonly ILog Log = LogManager.GetLogger(typeof(ServerEndpoint));

		/// <summary>
		/// The scheme followed by the delimiter. FromUrl builds the scheme it stores in
		/// EpServerInfo in this same form.
		/// </summary>
		public static readonly string HttpPrefix = Uri.UriSchemeHttp + Uri.SchemeDelimiter;

		public static readonly string HttpsPrefix = Uri.UriSchemeHttps + Uri.SchemeDelimiter;

		public EpServerInfo Primary => primary;

		public EpServerInfo Secondary => secondary;

		public string BasePath => basePath;

		/// <summary>
		/// Primary-only endpoint: the secondary is left as the default EpServerInfo.
		/// </summary>
		public ServerEndpoint(EpServerInfo primary, string basePath)
			: this(primary, default(EpServerInfo), basePath)
		{
		}

		/// <summary>
		/// An alternative endpoint from the server's list: its app and comet hosts with the schemes
		/// and base path of the endpoint in use.
		/// </summary>
		public ServerEndpoint(EndPointBean bean, EpServerInfo primary, EpServerInfo secondary, string basePath)
			: this(new EpServerInfo(bean.appServer, primary.ProtoScheme), new EpServerInfo(bean.cometSubServer, secondary.ProtoScheme), basePath)
		{
		}

		public ServerEndpoint(EpServerInfo primary, EpServerInfo secondary, string basePath)
		{
			// basePath must be non-null and end with the pooled suffix string. The primary host
			// name and scheme must also be set, but the secondary is not checked.
			Preconditions.CheckNotNull(basePath, StringPool.GetString(202639));
			Preconditions.CheckArgument(basePath.EndsWith(StringPool.GetString(48275)), basePath + StringPool.GetString(202672));
			Preconditions.CheckNotNull(primary.HostName);
			Preconditions.CheckNotNull(primary.ProtoScheme);
			this.primary = primary;
			this.secondary = secondary;
			this.basePath = basePath;
		}

		/// <summary>
		/// Used by FromJson. A null secondary host yields the default EpServerInfo, and unlike the
		/// public constructor the primary host and scheme are not checked.
		/// </summary>
		private ServerEndpoint(string primaryHostName, string primaryScheme, string secondaryHostName, string secondaryScheme, string basePath)
		{
			this.primary = new EpServerInfo(primaryHostName, primaryScheme);
			this.secondary = ((secondaryHostName != null) ? new EpServerInfo(secondaryHostName, secondaryScheme) : default(EpServerInfo));
			Preconditions.CheckNotNull(basePath, StringPool.GetString(202639));
			Preconditions.CheckArgument(basePath.EndsWith(StringPool.GetString(48275)), basePath + StringPool.GetString(202672));
			this.basePath = basePath;
		}

		public static ServerEndpoint FromUrl(string url)
		{
			Preconditions.CheckNotNull(url);
			Uri uri = null;
			// Only a bare host name passes. A string carrying a scheme or path makes CheckHostName
			// return Unknown, and the method returns null.
			if (Uri.CheckHostName(url) == UriHostNameType.Unknown)
			{
				return null;
			}
			string uriString = (ClientConfig.Instance.UseSsl ? HttpsPrefix : HttpPrefix) + url;
			try
			{
				uri = new Uri(uriString);
			}
			catch (UriFormatException ex)
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug(StringPool.GetString(202307) + url, ex);
				}
				return null;
			}
			if (!uri.Scheme.Equals(Uri.UriSchemeHttp) && !uri.Scheme.Equals(Uri.UriSchemeHttps))
			{
				return null;
			}
			// Rejects any URI whose path and query differ from the same pooled suffix that base
			// paths must end with.
			if (!uri.PathAndQuery.Equals(StringPool.GetString(48275)))
			{
				return null;
			}
			// Authority is the host plus any non-default port. The delimiter is appended to the
			// scheme to match the prefix form.
			EpServerInfo epServerInfo = new EpServerInfo(uri.Authority, uri.Scheme + Uri.SchemeDelimiter);
			// The base path is the URL up to and including its path, without query or fragment.
			string leftPart = uri.GetLeftPart(UriPartial.Path);
			return new ServerEndpoint(epServerInfo, leftPart);
		}

		public string ToJson()
		{
			return JsonUtils.SerializeObject(new global::System.Collections.Generic.Dictionary<string, string>
			{
				[StringPool.GetString(202342)] = Primary.HostName,
				[StringPool.GetString(202361)] = Primary.ProtoScheme,
				[StringPool.GetString(202392)] = Secondary.HostName,
				[StringPool.GetString(202421)] = Secondary.ProtoScheme,
				[StringPool.GetString(202456)] = BasePath
			});
		}

		public static ServerEndpoint FromJson(string json)
		{
			global::System.Collections.Generic.Dictionary<string, string> dictionary = JsonUtils.DeserializeObject<global::System.Collections.Generic.Dictionary<string, string>>(json);
			// A missing secondary-scheme key falls back to the primary scheme. Every other key
			// must be present, or the indexer throws KeyNotFoundException.
			string secondary_scheme = (dictionary.ContainsKey(StringPool.GetString(202421)) ? dictionary[StringPool.GetString(202421)] : dictionary[StringPool.GetString(202361)]);
			string host_name = dictionary[StringPool.GetString(202342)];
			string proto_scheme = dictionary[StringPool.GetString(202361)];
			string secondary_host_name = dictionary[StringPool.GetString(202392)];
			string base_path = dictionary[StringPool.GetString(202456)];
			return new ServerEndpoint(host_name, proto_scheme, secondary_host_name, secondary_scheme, base_path);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ServerEndpoint))
			{
				return false;
			}
			ServerEndpoint other = (ServerEndpoint)obj;
			// All three parts must match, and BasePath is compared ordinally and case-sensitively.
			return Primary.Equals(other.Primary) && Secondary.Equals(other.Secondary) && BasePath.Equals(other.BasePath);
		}

		public override int GetHashCode()
		{
			int seed = 31;
			int multiplier = 23;
			// Computes ((31*23 + P)*23 + S)*23 + B from the same three parts Equals compares, so
			// equal endpoints hash alike.
			return ((seed * multiplier + Primary.GetHashCode()) * multiplier + Secondary.GetHashCode()) * multiplier + BasePath.GetHashCode();
		}
	}
}
