/*
 * Holds the current state of a document and user for the badge as bindable properties.
 * TriggerConditions.Match reads them all to decide whether a message applies. Each setter goes
 * through SetProperty, so a binding is notified only when the new value differs from the stored
 * one.
 */
using SolsaTec.Badge.Common;
using Prism.Mvvm;

namespace SolsaTec.Badge.UICore.UIMessage
{
    public class Features : BindableBase
    {
        private bool _isEditor;
        private bool _canOnlineEdit;
        private bool _isInvited;
        private bool _isSentInvitation;
        private bool _lockerIsOnline;
        private bool _hasOldViewer;
        private bool _hasNewViewer;
        private bool _isLockedBySelf;
        private bool _hasNewVersion;
        private LockedStatus _lockedStatus;
        /// <summary>
        /// A new instance has every flag false and both enums at their default value. A condition
        /// that requires true on any flag does not match until that flag is set.
        /// </summary>
        private DocumentCategory _documentCategory;

        public bool IsEditor
        {
            get => _isEditor;
            set => SetProperty(ref _isEditor, value);
        }

        public LockedStatus LockedStatus
        {
            get => _lockedStatus;
            set => SetProperty(ref _lockedStatus, value);
        }

        public bool CanOnlineEdit
        {
            get => _canOnlineEdit;
            set => SetProperty(ref _canOnlineEdit, value);
        }

        public bool IsInvited
        {
            get => _isInvited;
            set => SetProperty(ref _isInvited, value);
        }

        public bool IsSentInvitation
        {
            get => _isSentInvitation;
            set => SetProperty(ref _isSentInvitation, value);
        }

        public bool HasOldViewer
        {
            get => _hasOldViewer;
            set => SetProperty(ref _hasOldViewer, value);
        }

        public bool HasNewViewer
        {
            get => _hasNewViewer;
            set => SetProperty(ref _hasNewViewer, value);
        }

        public bool LockerIsOnline
        {
            get => _lockerIsOnline;
            set => SetProperty(ref _lockerIsOnline, value);
        }

        public bool IsLockedBySelf
        {
            get => _isLockedBySelf;
            set => SetProperty(ref _isLockedBySelf, value);
        }

        public bool HasNewVersion
        {
            get => _hasNewVersion;
            set => SetProperty(ref _hasNewVersion, value);
        }

        public DocumentCategory DocumentCategory
        {
            get => _documentCategory;
            set => SetProperty(ref _documentCategory, value);
        }
    }
}
