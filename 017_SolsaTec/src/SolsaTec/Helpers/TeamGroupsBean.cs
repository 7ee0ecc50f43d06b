using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// 团队成员数据格式
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class TeamGroupsBean
    {
        /// <summary>
        /// Opt-out, so both lists bind by field name and stay null when missing.
        /// </summary>
        public List<Group> subGroups;
        public List<Member> members;
        public class Group
        {
            public string name;
            /// <summary>
            /// Zero when the key is absent.
            /// </summary>
            public int groupId;
            /// <summary>
            /// 是否可以分享到这些团队组
            /// </summary>
            public bool canShare;
        }
        /// <summary>
        /// 组成员
        /// </summary>
        public class Member
        {
            public long memberId;
            public string email;
            public string nickName;
        }
    }
}
