/*
 * Models a web access level together with a list of names and a list of groups. The constructor is
 * private, so code outside the class cannot create instances, and the class itself builds the
 * three static instances, each with empty lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolsaTec.Common
{
    public class WebACL
    {
        public static readonly WebACL PublicWebACL
            = new WebACL(ACL.PUBLIC, new List<string>(), new List<Group>());

        public static readonly WebACL SigninUserWebACL
            = new WebACL(ACL.SIGNIN_USER, new List<string>(), new List<Group>());

        public static readonly WebACL CurrentUserWebACL
            = new WebACL(ACL.AUTHORIZED, new List<string>(), new List<Group>());

        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class Group
        {
            [Newtonsoft.Json.JsonProperty]
            public int gid;

            [Newtonsoft.Json.JsonProperty]
            public string name;

            public Group(int gid, string name)
            {
                this.gid = gid;
                this.name = name;
            }
        }

        /// <summary>
        /// ACLID is the implicit enum value: PUBLIC 0, SIGNIN_USER 1, AUTHORIZED 2.
        /// </summary>
        public enum ACL
        {
            PUBLIC, SIGNIN_USER, AUTHORIZED
        };

        /// <summary>
        /// The constructor always replaces this initializer with its own argument.
        /// </summary>
        private readonly ACL myAcl = ACL.SIGNIN_USER;

        private readonly ICollection<string> aclList;

        private readonly ICollection<Group> groups;

        /// <summary>
        /// A null aclList throws ArgumentNullException; groups is stored unchecked and must be
        /// non-null for GroupIds to work.
        /// </summary>
        private WebACL(ACL acl, ICollection<string> aclList,
            ICollection<Group> groups)
        {
            if (aclList == null)
            {
                throw new ArgumentNullException("List未指定");
            }
            this.myAcl = acl;
            this.aclList = aclList;
            this.groups = groups;
        }

        public ACL Acl
        {
            get { return myAcl; }
        }

        public int ACLID
        {
            get { return (int)myAcl; }
        }

        public ICollection<string> ACLList
        {
            get { return aclList; }
        }

        public ICollection<Group> Groups
        {
            get { return groups; }
        }

        /// <summary>
        /// Builds a fresh list on every read, holding each group's gid in the collection's
        /// iteration order.
        /// </summary>
        public List<int> GroupIds
        {
            get
            {
                List<int> gidlist = new List<int>(groups.Count);
                foreach (Group group in groups)
                {
                    gidlist.Add(group.gid);
                }
                return gidlist;
            }
        }
    }
}
