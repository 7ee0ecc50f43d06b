/*
 * Keeps the contacts a user can pick from: three server lists (team, invited, others) that
 * Json.NET fills from private fields, plus recently used accounts kept in the property database.
 * GetContacts(pattern, maxNum) searches all four lists in that order and drops repeated accounts.
 * SaveNewContactsToLocal puts new accounts ahead of the saved ones, stores at most 50 as a JSON
 * array of strings, and rebuilds the local list from what it stored.
 */
namespace SolsaTec.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using SolsaTec.DAO;
    using SyvoNor.Utils;
    using App.Resources;

    [JsonObject(MemberSerialization.OptOut)]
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
        /// Not serialized. It is null until LoadLocalSavedContacts or SaveNewContactsToLocal fills
        /// it, and the search skips it while it is null.
        /// </summary>
        private List<Contact> localSaved;

        public ContactList() { }

        /// <summary>
        /// 获得所有的联系人
        /// </summary>
        /// <returns>所有的联系人列表，包含三种类型</returns>
        public Dictionary<string, List<Contact>> GetContacts()
        {
            var contacts = new Dictionary<string, List<Contact>>();
            // Keys are localized resource strings. A value is null if the JSON that filled this
            // object had no such list.
            contacts.Add(LocalizedResources.CONTACT_INTEAM, inTeam);
            contacts.Add(LocalizedResources.CONTACT_INVITED, invited);
            contacts.Add(LocalizedResources.CONTACT_OTHERS, others);
            return contacts;
        }

        /// <summary>
        /// 输入关键字获取所有符合条件的联系人
        /// </summary>
        /// <param name="pattern">关键字</param>
        /// <param name="maxNum">最大返回结果数量, -1表示没有限制</param>
        /// <returns></returns>
        public List<Contact> GetContacts(String pattern, int maxNum)
        {
            Preconditions.CheckArgument(maxNum != 0, "最大数量不能为0");
            // -1 becomes int.MaxValue, which means no limit. Other negative values also act as no
            // limit, since the result count never equals them.
            if (maxNum == -1) maxNum = Int32.MaxValue;
            List<Contact> results = new List<Contact>();
            Dictionary<String, Object> addedAcountSet = new Dictionary<String, Object>(); //去重复使用

            // List order sets priority: team, invited, others, then local saved, and an account
            // already taken from an earlier list is skipped. With maxNum 2 and three matches in
            // the team list, the first two are returned and the other lists are not searched.
            List<Contact>[] allRefContactLists = new List<Contact>[] { this.inTeam, this.invited, this.others, this.localSaved };
            foreach (List<Contact> refContactList in allRefContactLists)
            {
                InjectContactsFromList(refContactList, pattern, maxNum, results, addedAcountSet);
                if (results.Count == maxNum) break;
            }
            return results;
        }

        public void LoadLocalSavedContacts()
        {
            // The stored value is a JSON array of account strings, and a missing or empty value
            // gives an empty list.
            var value = PropertyDAO.GetString(RenleniaDb.Instance, PropertyTable.LAST_ACTIVE_ACCOUNT, StringTable.DecodeString(185412), "");
            if (String.IsNullOrEmpty(value))
            {
                this.localSaved = new List<Contact>();
                return;
            }
            var parsedValue = JsonUtils.DeserializeObject<List<String>>(value);
            this.localSaved = new List<Contact>(parsedValue.Count);
            foreach (String account in parsedValue)
            {
                // Saved entries carry only the account, with an empty nickname, so IsMatch matches
                // them by account alone.
                this.localSaved.Add(new Contact("", account));
            }
        }

        public void SaveNewContactsToLocal(String email)
        {
            this.SaveNewContactsToLocal(new String[] { email });
        }

        /// <summary>
        /// New emails come first, then the old saved ones, capped at 50 in total. localSaved is
        /// updated to the saved list.
        /// </summary>
        public void SaveNewContactsToLocal(ICollection<String> emails)
        {
            // Loading first makes the old accounts known, so they can be used to drop duplicates
            // and to fill the rest of the list.
            if (this.localSaved == null)
            {
                this.LoadLocalSavedContacts();
            }
            var newSaveList = new List<String>((this.localSaved == null) ? 0 : this.localSaved.Count + emails.Count);
            var accountSet = new Dictionary<String, Object>();
            if (this.localSaved != null)
            {
                foreach (var item in this.localSaved)
                {
                    // Old accounts are seeded here, so a new email that is already saved is not
                    // added a second time and keeps its old position.
                    accountSet.Add(item.Account, null);
                }
            }
           
            foreach (String email in emails)
            {
                if (!accountSet.ContainsKey(email))
                {
                    // New emails fill the list first. Once it holds 50, the remaining new emails
                    // and all old ones are dropped.
                    if (newSaveList.Count >= MAX_LOCAL_CONTACTS) break;
                    newSaveList.Add(email);
                    accountSet.Add(email, null);
                }
            }
            
            if (this.localSaved != null)
            {
                // Old accounts follow in their previous order until the list reaches 50. Example:
                // 48 saved accounts and 3 unseen new emails give the 3 new ones, then the first 47
                // old ones.
                foreach (Contact item in this.localSaved)
                {
                    if (newSaveList.Count >= MAX_LOCAL_CONTACTS) break;
                    newSaveList.Add(item.Account);
                }
            }
            // Saves under the same key LoadLocalSavedContacts reads, then replaces localSaved so
            // memory matches storage.
            PropertyDAO.Save(RenleniaDb.Instance, PropertyTable.LAST_ACTIVE_ACCOUNT, StringTable.DecodeString(185412),
                            JsonUtils.SerializeObject(newSaveList));
            this.localSaved = newSaveList.ConvertAll(account => new Contact("", account));
        }

        /// <summary>
        /// Appends matching contacts from one list to result in list order and records each account
        /// in addedAcountSet, so later lists cannot add it again. Returns as soon as result reaches
        /// maxNum. A null source list adds nothing.
        /// </summary>
        private static void InjectContactsFromList(List<Contact> sourceList, String pattern, int maxNum, List<Contact> result, Dictionary<String, Object> addedAcountSet)
        {
            Preconditions.CheckNotNull(result);
            if (sourceList == null) return;
            foreach (var contact in sourceList)
            {
                if (contact.IsMatch(pattern))
                {
                    if (!addedAcountSet.ContainsKey(contact.Account))
                    {
                        result.Add(contact);
                        addedAcountSet.Add(contact.Account, null);
                        if (result.Count == maxNum) return;
                    }
                }
            }
        }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class Contact
    {
        [JsonProperty]
        private String nickName;
        [JsonProperty]
        private String account;

        public Contact(String nickName, String account)
        {
            this.nickName = nickName;
            this.account = account;
        }

        /// <summary>
        /// Case-insensitive substring match on the nickname, falling back to the account. A null or
        /// empty pattern matches nothing, so a search with an empty pattern returns an empty list.
        /// Example: "Li" matches nickname "Alice" or account "li01".
        /// </summary>
        public bool IsMatch(String pattern)
        {
            if (String.IsNullOrEmpty(pattern)) return false;
            String text = pattern.ToLower();
            bool result = false;
            if (!String.IsNullOrEmpty(nickName)) result = nickName.ToLower().Contains(text);
            if (!result) return account.ToLower().Contains(text);
            return result;
        }

        public String NickName { get { return nickName; } }

        public String Account { get { return account; } }

        public override string ToString()
        {
            return StringUtils.GetFriendlyAccoutName(account, nickName);
        }
    }
}
