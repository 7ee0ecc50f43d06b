/*
 * Holds the badge state for one document: its path, lock holder, the members viewing it or
 * inviting to it, and a Features object from which the current BadgeMessage is picked. Member
 * lists change through the add, remove and refresh methods. Collection handlers wired in the
 * constructor keep a read-only snapshot of viewers sorted by start time, update Features flags
 * from it and call PopupCurrentMessage. That method sets message visibility and, when asked, shows
 * a system toast from a background task. The Renlenia file record is fetched lazily and dropped
 * when the path changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.DocumentInterop;
using SolsaTec.Badge.NamedPipe;
using SolsaTec.Badge.Network;
using SolsaTec.Badge.UICore.UIMessage;
using SolsaTec.Badge.ViewModels;
using SolsaTec.Wpf.Infrastructure.ViewModels;
using SolsaTec.Notification;
using Pri.LongPath;

// ReSharper disable PossibleNullReferenceException

namespace SolsaTec.Badge.Models
{
    public class BadgeState : BindableBaseEx
    {
        #region private fields

        private bool isValid;
        private bool silenced;
        private bool isMessageHandled;
        private bool isVisibleMessage;
        private string documentPath;
        private string errorMessage;
        private BadgeMember locker;
        private GrpcBadgeFile renleniaFile;
        /// <summary>
        /// Sorted snapshot of Viewers, ordered by StartMills, that is replaced whole rather than
        /// edited; it stays null until Viewers first changes, so every reader uses null-conditional
        /// access.
        /// </summary>
        private ReadOnlyCollection<BadgeMember> viewer;
        private IDocumentInterop documentInterop;

        /// <summary>
        /// Guards both the rebuild of the viewer snapshot and the building of the toast from the
        /// current message.
        /// </summary>
        private readonly object viewerLock = new object();

        private readonly Features features = new Features();

        private readonly MutableBadgeMessage mutableBadgeMessage = new MutableBadgeMessage();

        /// <summary>
        /// Inviters in the order they last invited; AddInviter moves a repeat inviter to the end.
        /// </summary>
        private readonly ObservableCollection<BadgeMember> ceInviters = new ObservableCollection<BadgeMember>();

        /// <summary>
        /// Live viewer list in arrival order; readers that need time order use the sorted snapshot
        /// instead.
        /// </summary>
        private readonly ObservableCollection<BadgeMember> viewers = new ObservableCollection<BadgeMember>();

        #endregion

        public BadgeState()
        {
            InitEvents();
        }

        /// <summary>
        /// Property names for which OnPropertyChanged re-evaluates the popup message.
        /// </summary>
        private static readonly IReadOnlyCollection<string> PropertyChangedReactions = new[]
        {
            nameof(RenleniaFile),
            nameof(Viewers),
        };

        internal GrpcBadgeFile RenleniaFile
        {
            get
            {
                // Loaded once per path over the named pipe; an empty file object is cached when
                // the pipe returns none, so IsUnderRenleniaRoot then reads false until the path
                // changes.
                return renleniaFile ??
                       (renleniaFile =
                           GrpcBadgeNamedPipeClient.Instance.GetRenleniaFile(DocumentPath) ?? new GrpcBadgeFile());
            }
            // Assigning replaces the cached record; assigning null makes the next read fetch it
            // again over the pipe.
            set => SetProperty(ref renleniaFile, value);
        }

        public bool IsValid
        {
            get => isValid;
            set => SetProperty(ref isValid, value);
        }

        public bool IsSilenced
        {
            get => silenced;
            private set => SetProperty(ref silenced, value);
        }

        public BadgeMember Locker
        {
            get => locker;
            set => SetProperty(ref locker, value);
        }

        public string DocumentPath
        {
            get => documentPath;
            // Passes OnDocumentPathChanged so the cached Renlenia record is cleared for the new
            // path.
            set => SetProperty(ref documentPath, value, OnDocumentPathChanged);
        }

        public bool IsMessageHandled
        {
            get => isMessageHandled;
            set => SetProperty(ref isMessageHandled, value);
        }

        public bool IsVisibleMessage
        {
            get => isVisibleMessage;
            set => SetProperty(ref isVisibleMessage, value);
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }

        public Features Features => features;

        public MutableBadgeMessage MutableBadgeMessage => mutableBadgeMessage;

        public IDocumentInterop DocumentInterop
        {
            get => documentInterop;
            set => documentInterop = value;
        }

        /// <summary>
        /// Re-selected from Features on every read and may be null, which is why callers use
        /// null-conditional access.
        /// </summary>
        public BadgeMessage BadgeMessage => BadgeMessage.FindByConditions(Features);
        /// <summary>
        /// Reading this can trigger the pipe fetch in RenleniaFile; it is true only when the record
        /// carries a non-default SandboxId.
        /// </summary>
        public bool IsUnderRenleniaRoot => RenleniaFile.SandboxId != default;

        public ObservableCollection<BadgeMember> CEInviters => ceInviters;

        public ObservableCollection<BadgeMember> Viewers => viewers;

        public BadgeMember LatestCEInviter => CEInviters.LastOrDefault();

        /// <summary>
        /// Because the snapshot is sorted ascending, this is the most recent joiner from another
        /// machine.
        /// </summary>
        public BadgeMember LatestViewer => viewer?.LastOrDefault(x =>
            x.MachineId != BadgeManager.Instance.BadgeNetworkClient?.MachineId);

        /// <summary>
        /// First match in the sorted snapshot, so the earliest entry for this machine when it
        /// appears more than once.
        /// </summary>
        public BadgeMember LocalViewer => viewer?.FirstOrDefault(x =>
            x.MachineId == BadgeManager.Instance.BadgeNetworkClient?.MachineId);

        /// <summary>
        /// The member is looked up in the viewer snapshot, so only a current viewer can become an
        /// inviter. With inviters [A, B], AddInviter(A) removes A and appends it, giving [B, A];
        /// the Add raises the handler that sets IsInvited and pops the message with the toast
        /// enabled.
        /// </summary>
        public void AddInviter(string machineId)
        {
            var item = viewer?.FirstOrDefault(x => x.MachineId == machineId);

            if (item == null) return;

            CEInviters.Remove(item);
            CEInviters.Add(item);
        }

        /// <summary>
        /// ToList copies the matches first because removing from Viewers while enumerating a query
        /// over it would fail; every entry with a matching MachineId is removed.
        /// </summary>
        public void RemoveViewers(MembersData data)
        {
            if (data?.Data?.Members == null) return;

            foreach (var user in data.Data.Members)
            {
                Viewers
                    .Where(x => x.MachineId == user.MachineId)
                    .ToList()
                    .ForEach(x => Viewers.Remove(x));
            }
        }

        /// <summary>
        /// Removing first makes a member that is already listed get replaced, not duplicated; each
        /// Add raises CollectionChanged, so the snapshot is rebuilt once per member.
        /// </summary>
        public void AddViewers(MembersData data)
        {
            if (data?.Data?.Members == null) return;

            RemoveViewers(data);

            foreach (var user in data.Data.Members)
                Viewers.Add(user);
        }

        /// <summary>
        /// The list is cleared before the null check, so null data leaves Viewers empty.
        /// </summary>
        public void RefreshViewers(MembersData data)
        {
            Viewers.Clear();

            if (data?.Data?.Members == null) return;

            foreach (var user in data.Data.Members)
            {
                Viewers.Add(user);
            }
        }

        /// <summary>
        /// When the document is locked by a PC and this side is not the editor, the target is the
        /// latest viewer on the locker's machine. Otherwise it is the earliest viewer whose machine
        /// name differs from the local one. Either way it is null when nothing matches.
        /// </summary>
        public BadgeMember GetOnlineEditRecipient()
        {
            if (Features.LockedStatus == LockedStatus.LockedByPc)
            {
                if (Locker != null && !Features.IsEditor)
                {
                    return viewer?.LastOrDefault(x => x.MachineName == Locker.MachineName);
                }
            }

            return viewer?.FirstOrDefault(x => x.MachineName != LocalViewer?.MachineName);
        }

        #region private 方法

        private void InitEvents()
        {
            Features.PropertyChanged += (_, _) =>
            {
                RaisePropertyChanged(nameof(PropertyChangedReactions));
                // Any change in Features clears the shown error text.
                ErrorMessage = string.Empty;
            };

            CEInviters.CollectionChanged += (_, e) =>
            {
                // IsInvited follows whether any inviter remains; only additions pop the message
                // with the toast enabled.
                Features.IsInvited = CEInviters.Any();

                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    PopupCurrentMessage(true);
                }
            };

            Viewers.CollectionChanged += (_, _) =>
            {
                lock (viewerLock)
                {
                    var temp = Viewers.ToList();
                    // Sorting by StartMills puts the earliest joiner first, which LatestViewer,
                    // LocalViewer and GetOnlineEditRecipient rely on.
                    temp.Sort((x, y) => x.StartMills.CompareTo(y.StartMills));

                    // Publishes the new list by swapping the reference, so readers keep whichever
                    // complete snapshot they already hold.
                    Interlocked.Exchange(ref viewer,
                        new ReadOnlyCollection<BadgeMember>(temp));
                }

                // The flags are recomputed only while this machine is among the viewers; otherwise
                // they keep their last values. With local StartMills 200 and other machines at 100
                // and 300, both HasOldViewer and HasNewViewer become true.
                if (LocalViewer != null)
                {
                    Features.HasOldViewer = viewer.Any(x => x.StartMills < LocalViewer.StartMills && x.MachineName != LocalViewer.MachineName);
                    Features.HasNewViewer = viewer.Any(x => x.StartMills > LocalViewer.StartMills && x.MachineName != LocalViewer.MachineName);
                    // The locker counts as online when any viewer shares its machine name.
                    Features.LockerIsOnline = Locker != null && viewer.Any(x => x.MachineName == Locker.MachineName);

                    PopupCurrentMessage();
                }
            };

            Make(nameof(CEInviters))
                .Observe(() => CEInviters.Count);

            Make(nameof(Viewers))
                .Observe(() => Viewers.Count);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            // When RenleniaFile or Viewers changes, the message is re-evaluated; for a non-editor
            // on an unlocked document it runs a second time with the toast enabled.
            if (PropertyChangedReactions.Contains(args.PropertyName))
            {
                PopupCurrentMessage();

                if (!Features.IsEditor)
                {
                    if (Features.LockedStatus == LockedStatus.Unlocked)
                    {
                        PopupCurrentMessage(true);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the message as unhandled and shows it when the selected message asks to pop up,
        /// false if none is selected. Nothing further happens without a badge window, and the toast
        /// needs both enableAltNotification and IsValid.
        /// </summary>
        public void PopupCurrentMessage(bool enableAltNotification = false)
        {
            IsMessageHandled = false;

            IsVisibleMessage = BadgeMessage?.PopupMessage ?? false;

            if (BadgeManager.Instance?.BadgeWindow == null) return;

            if (enableAltNotification)
            {
                if (IsValid)
                {
                    Task.Run(() =>
                    {
                        if (Application.Current.Dispatcher == null) return;

                        // The view model is read on the UI thread, before the viewer lock is
                        // taken, since the UI thread takes that lock too; the toast is shown only
                        // when that window displays this same valid document and the document
                        // window is not the active one.
                        var enabled = Application.Current.Dispatcher.Invoke(() =>
                        {
                            var badgeWindowViewModel = BadgeManager.Instance.BadgeWindowViewModel;

                            if (badgeWindowViewModel != null)
                            {
                                if (badgeWindowViewModel.CurrentBadgeState?.DocumentPath == DocumentPath)
                                {
                                    if ((badgeWindowViewModel.CurrentBadgeState?.IsValid ?? false))
                                    {
                                        return !badgeWindowViewModel.IsActiveDocWindow;
                                    }
                                }
                            }

                            return false;
                        });

                        // No toast when this document is not the one shown in the badge window, is
                        // not valid there, or its document window is active.
                        if (!enabled) return;

                        lock (viewerLock)
                        {
                            if (BadgeMessage == null) return;

                            // The command and its parameter are captured in locals, so a later
                            // click runs the command chosen now, even if the selected message
                            // changes meanwhile.
                            var badgeCommand = BadgeMessage.Button1Command;

                            if (badgeCommand == null) return;

                            var title = Path.GetFileName(DocumentPath);
                            var obj = BadgeMessage.Button1CommandParameter ?? string.Empty;

                            void NotificationAction()
                            {
                                // Validity is checked again at click time, since the toast can be
                                // clicked long after it was shown.
                                if (!IsValid) return;

                                if (badgeCommand.CanExecute(this, obj))
                                {
                                    _ = badgeCommand.Execute(this, obj);
                                }
                            }

                            var notificationData = new NotificationData
                            {
                                Title = title,
                                Message = BadgeMessage.Strings?.Message ?? string.Empty,
                                Icon = NotificationIcon.Info,
                                PrimaryAction = NotificationAction,
                                Tag = "badge_auto_popup"
                            };

                            SystemNotification.ShowToastNotification(notificationData);
                        }
                    });
                }
            }
        }

        private void OnDocumentPathChanged()
        {
            // Clears the backing field directly, so no change is raised; the next RenleniaFile
            // read fetches the record for the new path.
            renleniaFile = null;
        }

        #endregion

    }
}
