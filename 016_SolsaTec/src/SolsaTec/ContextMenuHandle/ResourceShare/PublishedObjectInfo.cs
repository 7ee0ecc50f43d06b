/*
 * A serialisable record of a published resource: its URL, an access level stored as an integer, a
 * list of names and a list of groups. Json.NET reads and writes only the private fields marked
 * JsonProperty.
 */
using static SolsaTec.Common.WebACL;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaTec.ContextMenuHandle.ResourceShare
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PublishedObjectInfo
    {
        [JsonProperty]
        private string url;
        [JsonProperty]
        private int acl;
        [JsonProperty]
        private List<string> aclist;
        [JsonProperty]
        private List<Group> groups;

        public PublishedObjectInfo(string url, int acl, List<string> aclist, List<Group> groups)
        {
            this.url = url;
            this.acl = acl;
            this.aclist = aclist;
            this.groups = groups;
        }

        public string Url
        {
            get { return url; }
        }

        /// <summary>
        /// Casts the stored integer to ACL. A value with no named member is still returned as that
        /// number.
        /// </summary>
        public ACL ACL
        {
            get { return (ACL)acl; }
        }

        /// <summary>
        /// Returns the stored list itself, so changes through it affect this object.
        /// </summary>
        public List<string> Aclist
        {
            get { return aclist; }
        }

        public List<Group> Groups
        {
            get { return groups; }
        }
    }
}
