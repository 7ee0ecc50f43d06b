/*
 * Describes a sandbox sync root. Like the mirror variant, it requires a non-empty account, but it
 * turns PopulateOnDemand off. The first part of its id comes from a string-table pattern filled
 * with the root folder's name and the sandbox id.
 */
namespace Renlenia.StorageProvider.Models
{
    using Concurrency;
    using SyvoNor.Utils;
    using Pri.LongPath;
    using System.Text;

    public class SandboxSyncRootCreateInfo : SyncRootCreateInfoBase
    {
        /// <summary>
        /// Set once in the constructor; it is read only when the id is built.
        /// </summary>
        private readonly long _sndId;

        public SandboxSyncRootCreateInfo(string syncRootPath, long sndId, string account)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(account), StringTable.GetString(9676));
            this._sndId = sndId;
            Account = account;
            SyncRootPath = syncRootPath;
            PopulateOnDemand = false;
        }

        public override string GetSyncRootId()
        {
            // Only the last path component of SyncRootPath is used, so roots with the same folder
            // name and sandbox id share this part.
            string guid = string.Format(StringTable.GetString(9741), Path.GetFileName(SyncRootPath),
                    _sndId);
            string userId = GetCurrentWindowsUserSid();
            return guid + StringTable.GetString(9673) + userId + StringTable.GetString(9673) + StringUtils.BytesToURLSafeBase64String(Encoding.UTF8.GetBytes(Account));
        }
    }
}
