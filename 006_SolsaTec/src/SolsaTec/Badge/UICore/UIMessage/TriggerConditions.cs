/*
 * Describes when a badge message applies. Each nullable property is a condition on the Features
 * property of the same name, and null means any value is accepted.
 */
using SolsaTec.Badge.Common;

namespace SolsaTec.Badge.UICore.UIMessage
{
    public class TriggerConditions
    {
        public bool? IsEditor { get; set; }

        public LockedStatus? LockedStatus { get; set; }

        public bool? CanOnlineEdit { get; set; }

        public bool? IsInvited { get; set; }

        public bool? IsSentInvitation { get; set; }

        public bool? HasOldViewer { get; set; }

        public bool? HasNewViewer { get; set; }

        public bool? LockerIsOnline { get; set; }

        public bool? IsLockedBySelf { get; set; }

        public bool? HasNewVersion { get; set; }

        public DocumentCategory? DocumentCategory { get; set; }

        /// <summary>
        /// Combines every condition with &amp;&amp;, so an instance whose properties are all null
        /// matches any Features. The first mismatch stops evaluation. A null features throws on the
        /// first access.
        /// </summary>
        public bool Match(Features features)
        {
            return M(IsEditor, features.IsEditor) &&
                   M(LockedStatus, features.LockedStatus) &&
                   M(CanOnlineEdit, features.CanOnlineEdit) &&
                   M(IsInvited, features.IsInvited) &&
                   M(IsSentInvitation, features.IsSentInvitation) &&
                   M(HasOldViewer, features.HasOldViewer) &&
                   M(HasNewViewer, features.HasNewViewer) &&
                   M(LockerIsOnline, features.LockerIsOnline) &&
                   M(IsLockedBySelf, features.IsLockedBySelf) &&
                   M(DocumentCategory, features.DocumentCategory) &&
                   M(HasNewVersion, features.HasNewVersion);
        }

        /// <summary>
        /// For example, IsEditor = true against features.IsEditor = false returns false, while
        /// IsEditor = null returns true.
        /// </summary>
        private static bool M<T>(T? val, T mode) where T : struct
        {
            return val == null || val.Value.Equals(mode);
        }
    }
}
