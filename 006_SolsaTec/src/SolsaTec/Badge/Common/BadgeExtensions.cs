using System;
using System.IO;
using System.Linq;
using SolsaTec.Badge.NamedPipe;

namespace SolsaTec.Badge.Common
{
    /// <summary>
    /// Lock and category look-ups on document paths and on the lock info the client sends.
    /// </summary>
    public static class BadgeExtensions
    {
        private static readonly string[] OfficeExtensions =
        {
            ".doc", ".docx", ".docm", ".dot", ".dotx", ".rtf", ".wps", ".wpt",
            ".xls", ".xlsx", ".xlsm", ".xlsb", ".xlt", ".xltx", ".csv", ".et", ".ett",
            ".ppt", ".pptx", ".pptm", ".pps", ".ppsx", ".pot", ".potx", ".dps", ".dpt",
        };

        private static readonly string[] DesignExtensions = { ".psd", ".psb", ".ai", ".prproj", ".aep" };

        public static DocumentCategory GetDocumentCategory(this string filePath)
        {
            var extension = Path.GetExtension(filePath ?? string.Empty).ToLowerInvariant();
            if (OfficeExtensions.Contains(extension)) return DocumentCategory.Office;
            if (DesignExtensions.Contains(extension)) return DocumentCategory.Design;
            return DocumentCategory.Other;
        }

        /// <summary>
        /// Asks the client for the file's lock. A missing file is invalid; no answer from the
        /// client is None.
        /// </summary>
        public static LockedStatus GetDocumentLockedStatus(this string filePath, out GrpcLockInfo lockInfo)
        {
            lockInfo = null;
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return LockedStatus.invalid;
            lockInfo = GrpcBadgeNamedPipeClient.Instance.GetLockInfo(filePath);
            return lockInfo?.GetLockedStatus() ?? LockedStatus.None;
        }

        public static bool IsLockInfoValid(this GrpcLockInfo lockInfo)
        {
            return lockInfo != null && !string.IsNullOrEmpty(lockInfo.UserName);
        }

        public static LockedStatus GetLockedStatus(this GrpcLockInfo lockInfo)
        {
            return lockInfo.IsLockInfoValid() ? LockedStatus.LockedByPc : LockedStatus.Unlocked;
        }

        /// <summary>True when the lock is held by the signed-in user on this machine.</summary>
        public static bool CurrentBadgeIsEditor(this GrpcLockInfo lockInfo)
        {
            var user = BadgeManager.Instance.CurrentUser;
            return lockInfo.IsLockInfoValid() && user != null &&
                   string.Equals(lockInfo.UserName, user.UserName, StringComparison.Ordinal) &&
                   string.Equals(lockInfo.MachineName, user.MachineName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
