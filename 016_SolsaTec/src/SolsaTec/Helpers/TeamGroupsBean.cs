/*
 * Json.NET class for a team listing: subgroups with name, id and share flag, and members with id,
 * email and nickname.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptOut)]
    public class TeamGroupsBean
    {
        public List<Group> subGroups;
        public List<Member> members;

        /// <summary>
        /// The nested types carry no JsonObject attribute, but Json.NET's default mapping still
        /// reads their public fields.
        /// </summary>
        public class Group
        {
            public string name;
            public int groupId;
            public bool canShare;
        }

        public class Member
        {
            public long memberId;
            public string email;
            public string nickName;
        }
    }
}
