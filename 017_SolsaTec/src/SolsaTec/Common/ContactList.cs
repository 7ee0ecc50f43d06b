/*
 * Groups contacts into three server-provided lists plus a locally persisted list of recently used
 * accounts, and searches across them. The three lists are filled only by JSON deserialization of
 * the opt-in fields, and the constructor leaves them null. The local list is loaded from a
 * property store on demand and rewritten whenever new accounts are saved. Search walks all four
 * lists in a fixed order and shares one set of already-added accounts, so each account appears at
 * most once.
 */
using System;
using System.Collections.Generic;
using Downstream;
using SolsaTec.DAO;
using SyvoNor.Utils;
using Newtonsoft.Json;

namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ContactList
    {
        private const int MAX_LOCAL_CONTACTS = 50;

        [JsonProperty]
        private List<Contact> inTeam;

        [JsonProperty]
        private List<Contact> invited;

        [JsonProperty]
        private List<Contact> others;

        /// <summary>
        /// Not serialized; it stays null until LoadLocalSavedContacts or SaveNewContactsToLocal
        /// runs, and search skips it while null.
        /// </summary>
        private List<Contact> localSaved;

        public ContactList()
        {
        }

        public List<Contact> InTeam
        {
            get
            {
                return this.inTeam;
            }
        }

        public List<Contact> Invited
        {
            get
            {
                return this.invited;
            }
        }

        public List<Contact> Others
        {
            get
            {
                return this.others;
            }
        }

        /// <summary>
        /// Values can be null when the matching field was absent from the deserialized JSON.
        /// </summary>
        public Dictionary<string, List<Contact>> GetContacts()
        {
            return new Dictionary<string, List<Contact>>
            {
                {StringResources.CONTACT_INTEAM, inTeam}, 
                {StringResources.CONTACT_INVITED, invited}, 
                {StringResources.CONTACT_OTHERS, others}
            };
        }
        
        /// <summary>
        /// Get all contact items which match by the given pattern.
        /// </summary>
        /// <returns>group的规则与联想搜索一致, 支持模糊搜索email和nickname.</returns>
        /// <exception cref="ArgumentException">If maxNum is equals to   0</exception>
        public List<Contact> GetContacts(string pattern, int maxNum)
        {
            Preconditions.CheckArgument(maxNum != 0, StringPool.GetString(212432));
            // -1 becomes int.MaxValue, meaning no limit on results.
            if (maxNum == -1)
            {
                maxNum = int.MaxValue;
            }

            List<Contact> result = new List<Contact>();
            Dictionary<string, object> addedAcountSet = new Dictionary<string, object> ();
            // List order sets priority: an account found in inTeam is taken from there and skipped
            // in later lists. With maxNum 3, two matches in inTeam and two in invited give both
            // inTeam matches and the first invited one, then the loop stops.
            List<Contact>[] lists = new List<Contact>[] { inTeam, invited, others, localSaved };
            foreach(List<Contact> list in lists) {
                InjectContactsFromList(list, pattern, maxNum, result, addedAcountSet);
                // The cap is reached inside InjectContactsFromList; this stops later lists from
                // being scanned at all.
                if (result.Count == maxNum) {
                    break;
                }
            }

            return result;
        }

        public void LoadLocalSavedContacts() 
        {
            // The stored value is a JSON array of account strings; a missing or empty value yields
            // an empty list rather than null.
            string rawString = PropertyDAO.GetString (RenleniaDb.Instance, StringPool.GetString(38779), StringPool.GetString(212473), "");
            if (string.IsNullOrEmpty(rawString)) {
                localSaved = new List<Contact>();
                return;
            }

            List<string> tmpList = JsonUtils.DeserializeObject<List<string>> (rawString);
            this.localSaved = new List<Contact> (tmpList.Count);
            foreach (string item in tmpList) {
                // 此处将昵称设置为空是故意的, 因为这些联系人可能变了昵称.
                this.localSaved.Add (new Contact("", item));
            }
        }

        public void SaveNewContactsToLocal(string email)
        {
            this.SaveNewContactsToLocal(new string[]{email});
        }

        /// <summary>
        /// Builds the stored list as new emails first, then previous entries, capped at
        /// MAX_LOCAL_CONTACTS (50). Example: 48 old plus 5 new keeps the 5 new and the first 45
        /// old. Storage is written and localSaved is updated to the same list.
        /// </summary>
        public void SaveNewContactsToLocal(ICollection<string> emails)
        {
            // Loading first lets the new emails be checked against, and merged with, what storage
            // already holds.
            if (this.localSaved == null) {
                this.LoadLocalSavedContacts ();
            }
            // 为了保持已经保存联系人的相对新鲜度, 排到队列的头部.
            Dictionary<string, object> oldSet = new Dictionary<string, object> ();
            if (this.localSaved != null) {
                foreach (Contact c in this.localSaved) {
                    oldSet.Add (c.Account, null);
                }
            }

            List<string> newLocalSaved = new List<string> (this.localSaved == null ? 0 : localSaved.Count + emails.Count);
            foreach (string email in emails) {
                // An email that is already saved is skipped here and keeps its old position;
                // adding it to oldSet also drops repeats within emails.
                if (!oldSet.ContainsKey (email)) {
                    if (newLocalSaved.Count >= MAX_LOCAL_CONTACTS) {
                        break;
                    }
                    newLocalSaved.Add (email);
                    oldSet.Add (email, null);
                }
            }
            if (this.localSaved != null) {
                // Old entries never duplicate new ones, because the new ones were filtered against
                // oldSet.
                foreach (Contact oldItem in this.localSaved) {
                    if (newLocalSaved.Count >= MAX_LOCAL_CONTACTS) {
                        break;
                    }
                    newLocalSaved.Add (oldItem.Account);
                }
            }
            // Uses the same store keys as LoadLocalSavedContacts, so the next load reads back this
            // list.
            PropertyDAO.Save (RenleniaDb.Instance, StringPool.GetString(38779), StringPool.GetString(212473), JsonUtils.SerializeObject (newLocalSaved));
            // The rebuilt contacts carry empty nicknames, the same as a fresh load produces.
            this.localSaved = newLocalSaved.ConvertAll (account => new Contact ("", account));
        }

        /// <summary>
        /// Adds matches from one list to result in list order, skips accounts already in
        /// addedAcountSet, and stops as soon as result reaches maxNum; a null list adds nothing.
        /// </summary>
        private static void InjectContactsFromList(List<Contact> sourceList, string pattern, 
            int maxNum, List<Contact> result, Dictionary<string, object> addedAcountSet) 
        {
            List<Contact> curResult = Preconditions.CheckNotNull(result);
            if (sourceList == null) {
                return;
            }
            foreach (Contact contact in sourceList)
            {
                if (contact.IsMatch(pattern))
                {
                    if (!addedAcountSet.ContainsKey(contact.Account))
                    {
                        result.Add(contact);
                        addedAcountSet.Add(contact.Account, null);

                        if (result.Count == maxNum)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
