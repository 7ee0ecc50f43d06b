/*
 * Describes a mirror sync root for one account. The constructor turns PopulateOnDemand on, and
 * GetSyncRootId joins a fixed string-table value, the current Windows user SID and the account.
 */
namespace Renlenia.StorageProvider.Models
{
    using Concurrency;
    using SyvoNor.Utils;
    using System.Text;

    public class MirrorSyncRootCreateInfo : SyncRootCreateInfoBase
    {
        public MirrorSyncRootCreateInfo(string mirrorRoot, string account)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(account), StringTable.GetString(9676));
            Account = account;
            // mirrorRoot is not checked; only the account must be non-empty.
            SyncRootPath = mirrorRoot;
            PopulateOnDemand = true;
        }

        public override string GetSyncRootId()
        {
            string guid = StringTable.GetString(9632);
            string userId = GetCurrentWindowsUserSid();
            // The account goes in as URL-safe Base64 of its UTF-8 bytes.
            return guid + StringTable.GetString(9673) + userId + StringTable.GetString(9673) + StringUtils.BytesToURLSafeBase64String(Encoding.UTF8.GetBytes(Account));
        }
    }
}
