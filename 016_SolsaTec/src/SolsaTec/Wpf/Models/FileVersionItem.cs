/*
 * Turns one version record into fixed display values at construction: an editor label, the change
 * time in local time, the operation text and a human-readable size.
 */
using SolsaTec.Common;
using SyvoNor.Utils;
using System;
using Humanizer;

namespace SolsaTec.Wpf.Models
{
    class FileVersionItem
    {
        private readonly FileVersionObjectInfo source;
        private readonly string operationType;
        private readonly string size;
        private readonly string editor;
        private readonly DateTime modifiedTime;
        public FileVersionItem(FileVersionObjectInfo v)
        {
            source = v;
            editor = ResolveEditor(v);
            // Time is read as Unix epoch milliseconds and converted to the local time zone.
            modifiedTime = DateTimeUtils.UnixEpochMillisToLocalTime(v.Time);
            operationType = v.Operation;
            // Humanizer picks the largest unit that fits, and the format keeps up to two decimals,
            // so 1536 bytes reads "1.5 KB".
            size = v.FileSize.Bytes().ToString("0.##");
        }
        public FileVersionObjectInfo Source => source;
        public string DisplayOperationType => operationType;
        public string DisplayEditor => editor;
        public string DisplaySize => size;
        public DateTime ModifiedTime => modifiedTime;

        /// <summary>
        /// Another editor without a nickname is shown by account. The account match is exact and
        /// case-sensitive.
        /// </summary>
        static string ResolveEditor(FileVersionObjectInfo v)
        {
            string editor = null;
            // The current account is shown as the localized self label rather than by name.
            // EditorAccount must not be null, because Equals is called on it.
            if (v.EditorAccount.Equals(AccountContext.GetCurrentAccount().UserName))
            {
                editor = LocalizedStrings.MYSELF;
            }
            else if (v.HasNickname)
            {
                editor = StringUtils.GetFriendlyAccoutName(v.EditorAccount, v.EditorNickname);
            }
            else
            {
                editor = v.EditorAccount;
            }
            return editor;
        }
    }
}
