/*
 * Carries the settings of a published object as JSON, serializing only the members marked with
 * JsonProperty. The public constructor takes the ACL value from a WebACL and makes new copies of
 * its ACL and group lists, so adding or removing entries on one side does not change the other.
 * The private constructor lets Json.NET create instances and fill the properties, including those
 * with private setters.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PublishedObjectInfo
    {
        public PublishedObjectInfo(WebACL webAcl)
        {
            ACL = webAcl.Acl;
            Aclist = new List<string>(webAcl.ACLList);
            Groups = new List<WebACL.Group>(webAcl.Groups);
        }

        [JsonConstructor]
        // ReSharper disable once UnusedMember.Local
        private PublishedObjectInfo()
        {
        }

        [JsonProperty("url")]
        public string Url { get; private set; }

        /// <summary>
        /// Not serialized. Each read builds a new list of the gid of each group, in the order of
        /// Groups, and returns null when Groups is null.
        /// </summary>
        [JsonIgnore]
        public List<int> GroupIds {
            get
            {
                if (Groups == null)
                {
                    return null;
                }
                var ids = new List<int>();
                foreach (var g in Groups)
                {
                    ids.Add (g.gid);
                }
                return ids;
            }
        }

        [JsonProperty("version")]
        public int Version { get; private set; }

        [JsonProperty("acl")]
        public WebACL.ACL ACL {
            get; set; }

        [JsonProperty("aclist")]
        public List<string> Aclist { get; set; }

        [JsonProperty("groups")]
        public List<WebACL.Group> Groups {
            get; set; }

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
