/*
 * Holds a file's server-side size and Base64 SHA-256 hash, and turns them to and from JSON through
 * JsonUtils. With opt-in member serialization, only the two private fields marked JsonProperty are
 * written and read.
 */
using Newtonsoft.Json;
using SyvoNor.Utils;

namespace SolsaTec.DAO
{
	[Newtonsoft.Json.JsonObject(MemberSerialization.OptIn)]
	public class LocalNSExAttribute
	{
		[Newtonsoft.Json.JsonProperty]
		private long serverSize;

		[Newtonsoft.Json.JsonProperty]
		private string serverSHA256HashBase64;

		/// <summary>
		/// Leaves size at 0 and hash null until filled, for example by FromJson.
		/// </summary>
		public LocalNSExAttribute()
		{
		}

		public LocalNSExAttribute(long serverSize, string serverSHA256HashBase64)
		{
			this.serverSize = serverSize;
			this.serverSHA256HashBase64 = serverSHA256HashBase64;
		}

		public long ServerSize {
			get {
				return this.serverSize;
			}
		}

		public string ServerSHA256HashBase64 {
			get {
				return serverSHA256HashBase64;
			}
		}

		public string ToJson()
		{
			return JsonUtils.SerializeObject(this);
		}

		/// <summary>
		/// The result's fields are filled from the JSON names of the private fields, not the
		/// property names.
		/// </summary>
		public static LocalNSExAttribute FromJson(string js)
		{
			return JsonUtils.DeserializeObject<LocalNSExAttribute>(js);
		}

		public override string ToString()
		{
			return "LocalNSExAttribute [serverSHA256HashBase64=" + serverSHA256HashBase64 + ", serverSize=" + serverSize + "]";
		}
	}
}
