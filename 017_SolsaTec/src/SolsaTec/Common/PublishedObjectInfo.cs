/*
 * Carries the sharing settings of a published object to and from JSON, with only members tagged
 * JsonProperty serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolsaTec.Common
{
	[JsonObject(MemberSerialization.OptIn)]
	public class PublishedObjectInfo
	{
		/// <summary>
		/// Copies the lists into new List instances, so later edits to either side's list do not
		/// change the other; Url, Version and ShareOutOfTeamDisabled stay default here and are
		/// filled only by JSON.
		/// </summary>
		public PublishedObjectInfo(WebACL webAcl)
		{
			this.ACL = webAcl.Acl;
			this.Aclist = new List<string>(webAcl.ACLList);
			this.Groups = new List<WebACL.Group>(webAcl.Groups);
		}

		[JsonConstructor]
		private PublishedObjectInfo()
		{
		}

		[JsonProperty("url")]
		public string Url { get; private set; }

		[JsonProperty("version")]
		public int Version { get; private set; }

		[JsonProperty("acl")]
		public WebACL.ACL ACL { get; set; }

		[JsonProperty("aclist")]
		public List<string> Aclist { get; set; }

		[JsonProperty("groups")]
		public List<WebACL.Group> Groups { get; set; }

		[JsonIgnore]
		public List<int> GroupIds
		{
			// Returns null rather than an empty list when Groups is null; otherwise it returns
			// each group's gid in list order.
			get
			{
				if (this.Groups == null)
				{
					return null;
				}
				List<int> list = new List<int>();
				foreach (WebACL.Group group in this.Groups)
				{
					list.Add(group.gid);
				}
				return list;
			}
		}

		[JsonProperty("shareOutOfTeamDisabled")]
		public bool ShareOutOfTeamDisabled { get; private set; }

		[JsonProperty("downloadDisabled")]
		public bool DownloadDisabled { get; set; }

		[JsonProperty("enableUpload")]
		public bool EnableUpload { get; set; }

		[JsonProperty("expireMillsSinceEpoch")]
		public long ExpireMillsSinceEpoch { get; set; }

		[JsonProperty("password")]
		public string Password { get; set; }
	}
}
