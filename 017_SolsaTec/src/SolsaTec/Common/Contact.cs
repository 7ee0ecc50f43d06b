/*
 * Holds one contact's nickname and account, serialized to and from JSON through the two private
 * fields only, and tests whether the contact matches a search pattern for the contact list's
 * lookup.
 */
using Newtonsoft.Json;
using SyvoNor.Utils;
using System;

namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Contact
    {
        [JsonProperty]
        private string nickName;

        [JsonProperty]
        private string account;

        public Contact(string nickName, string account)
        {
            this.nickName = nickName;
            this.account = account;
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on nickname or account; pattern "Li"
        /// matches account "bob.li" because both sides are lowercased before Contains.
        /// </summary>
        public bool IsMatch(string pattern)
        {
            // A null or empty pattern matches nothing, so a search with no text returns no
            // contacts.
            if (String.IsNullOrEmpty(pattern)) 
            {
                return false;
            }
            
            string patternLowerCase = pattern.ToLower();
            bool nicknameMathced = false;

            // Nickname of contact are allowed to be empty.
            if (!string.IsNullOrEmpty(nickName))
            {
                nicknameMathced = nickName.ToLower().Contains(patternLowerCase);
            }

            return nicknameMathced || account.ToLower().Contains(patternLowerCase);
        }

        public string NickName
        {
            get
            {
                return this.nickName;
            }
        }

        public string Account
        {
            get
            {
                return this.account;
            }
        }

        public override string ToString()
        {
            return StringUtils.GetFriendlyAccoutName(account, nickName);
        }
    }
}
