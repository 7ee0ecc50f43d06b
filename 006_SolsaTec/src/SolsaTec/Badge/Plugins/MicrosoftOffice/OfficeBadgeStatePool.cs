/*
 * Keeps badge states for Office document windows in the inherited _badgeStates collection, keyed
 * by the window handle's string form. TryGetOrCreate reuses a window's entry only while its path
 * is unchanged. On a path change it publishes a closed event, drops the entry, publishes an opened
 * event and returns false, so a later call builds the new state. New states take lock status,
 * ownership and the interop object from the lock query and the plugin tracker.
 */
using System.Linq;
using System.Windows;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Events;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.Plugins.MicrosoftOffice.DocStateTrackers;
using Prism.Events;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice
{
    public class OfficeBadgeStatePool : CommonBadgeStatePool
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly OfficePluginTracker _tracker;

        public OfficeBadgeStatePool(IEventAggregator eventAggregator, OfficePluginTracker tracker)
        {
            _eventAggregator = eventAggregator;
            _tracker = tracker;
        }

        public override bool TryGet(string filePath, out BadgeState? state)
        {
            state = null;
            if (string.IsNullOrEmpty(filePath))
                return false;
            // Scans every entry with an ordinal, case-sensitive path match. If two windows show
            // the same file, enumeration order decides which state is returned.
            state = _badgeStates.Values.FirstOrDefault(c => filePath.Equals(c.DocumentPath));
            return state != null;
        }

        public bool TryGetOrCreate(nint hwnd, string filePath,
            out BadgeState state)
        {
            // Every false return leaves this empty BadgeState in the out value, not null.
            state = new BadgeState();
            if (_badgeStates.TryGetValue(hwnd.ToString(), out var badgeState))
            {
                if (badgeState.DocumentPath != null)
                {
                    if (badgeState.DocumentPath.Equals(filePath))
                    {
                        state = badgeState;
                        return true;
                    }
                }

                // The closed event carries the old path, or an empty string when none was stored,
                // and is sent before removal; the opened event follows with the new path.
                _eventAggregator.GetEvent<DocumentClosedEvent>().Publish(
                    new DocumentClosedEventArgs(hwnd, badgeState.DocumentPath ?? string.Empty)
                );
                Remove(hwnd);
                _eventAggregator.GetEvent<DocumentOpenedEvent>().Publish(
                    new DocumentOpenedEventArgs(hwnd, filePath)
                );
                return false;
            }

            var lockedStatus = filePath.GetDocumentLockedStatus(out var lockInfo);
            // Unlocked files get no entry, so each call for them repeats the lock query.
            if (lockedStatus == LockedStatus.None)
                return false;
            state = CreateBadgeState(filePath, lockInfo, lockedStatus);
            _badgeStates[hwnd.ToString()] = state;
            state.IsValid = true;
            return true;
        }

        private BadgeState CreateBadgeState(string filePath, GrpcLockInfo? lockInfo,
            LockedStatus lockedStatus)
        {
            var badgeState = new BadgeState
            {
                DocumentPath = filePath
            };

            badgeState.Features.CanOnlineEdit = BadgeManager.Instance.OnLineEditEnabled;
            badgeState.Features.DocumentCategory = filePath.GetDocumentCategory();
            badgeState.Features.LockedStatus = lockedStatus;
            // Without valid lock info or a current user, IsLockedBySelf and IsEditor keep their
            // defaults and no Locker is set.
            if (lockInfo.IsLockInfoValid() && BadgeManager.Instance.CurrentUser != null)
            {
                badgeState.Features.IsLockedBySelf = lockInfo.UserName.Equals(BadgeManager.Instance.CurrentUser.UserName);
                badgeState.Features.IsEditor = lockInfo.CurrentBadgeIsEditor();

                if (!badgeState.Features.IsEditor)
                    badgeState.Locker = new BadgeMember(lockInfo.UserName, lockInfo.NickName, lockInfo.MachineName);
            }

            // Uses the first tracker registered for this path; the interop stays null when none
            // exists.
            badgeState.DocumentInterop = _tracker.TrackerCollection.GetByFilePath(filePath).FirstOrDefault()
                ?.DocumentInterop;
            return badgeState;
        }

        public bool Remove(nint hwnd)
        {
            // The removed state is marked invalid, so existing references to it can be recognised
            // as stale.
            if (_badgeStates.TryRemove(hwnd.ToString(), out var badgeState))
            {
                badgeState.IsValid = false;
                return true;
            }

            return false;
        }
    }
}
