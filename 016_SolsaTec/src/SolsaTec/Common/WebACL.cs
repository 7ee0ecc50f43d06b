/*
 * Describes who may access a web resource: a level from the ACL enum plus, for authorized access,
 * a list of names and a set of groups. PUBLIC and SIGNIN_USER use shared static instances with
 * empty lists, while AUTHORIZED gets a new instance per call. Instances come only from these
 * fields and getInstance, since the constructor is private. Group serializes its gid and name to
 * JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SolsaTec.Common
{

    public class WebACL
    {

        public enum ACL
        {
            PUBLIC,
            SIGNIN_USER,
            AUTHORIZED
        }

        public static readonly WebACL PublicWebACL = new WebACL(ACL.PUBLIC,
            new List<string>(), new List<Group>());

        public static readonly WebACL SigninUserWebACL = new WebACL(
            ACL.SIGNIN_USER, new List<string>(),
            new List<Group>());

        public static readonly WebACL CurrentUserWebACL = new WebACL(
            ACL.AUTHORIZED, new List<string>(),
            new List<Group>());

        /// <summary>
        /// For PUBLIC and SIGNIN_USER the lists are ignored and the shared instance is returned;
        /// only AUTHORIZED builds a new object from aclList and groups.
        /// </summary>
        public static WebACL getInstance(ACL acl, ICollection<string> aclList,
            ICollection<Group> groups)
        {
            switch (acl)
            {
                case ACL.PUBLIC:
                    return WebACL.PublicWebACL;
                case ACL.SIGNIN_USER:
                    return WebACL.SigninUserWebACL;
                case ACL.AUTHORIZED:
                    return new WebACL(ACL.AUTHORIZED, aclList, groups);
                default:
                    // Reached only for a value cast from an int outside the enum, such as (ACL)7.
                    throw new System.ApplicationException("Invalid ACL: " + acl);
            }
        }

        private readonly ACL _acl = ACL.SIGNIN_USER;

        public ACL Acl
        {
            get
            {
                return this._acl;
            }
        }

        /// <summary>
        /// The enum's position: PUBLIC 0, SIGNIN_USER 1, AUTHORIZED 2.
        /// </summary>
        public int ACLID
        {
            get
            {
                return (int)this._acl;
            }
        }

        private readonly ICollection<string> _aclList;

        public ICollection<string> ACLList
        {
            get
            {
                return this._aclList;
            }
        }

        private readonly ICollection<Group> _groups;

        public ICollection<Group> Groups
        {
            get
            {
                return this._groups;
            }
        }

        public List<int> GroupIds
        {
            get
            {
                // Ids follow the enumeration order of the groups collection.
                List<int> l = new List<int>(this._groups.Count);
                foreach (Group g in this._groups)
                {
                    l.Add(g.gid);
                }
                return l;
            }
        }

        private WebACL(ACL acl, ICollection<string> aclList,
            ICollection<Group> groups)
        {
            // Only aclList is checked; groups is stored as given.
            if (aclList == null)
            {
                throw new ArgumentNullException("Invalid arguments");
            }
            this._acl = acl;
            this._aclList = aclList;
            this._groups = groups;
        }

        /// <summary>
        /// Only gid and name are serialized.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class Group
        {
            [JsonProperty]
            public int gid;

            [JsonProperty]
            public String name;

            public Group(int gid, String name)
            {
                this.gid = gid;
                this.name = name;
            }
        }
    }

}
