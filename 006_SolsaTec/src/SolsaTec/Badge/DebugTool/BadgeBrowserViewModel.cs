/*
 * A debug-window view model that mirrors the badge log stream into a bounded observable list,
 * filters it by level and socket source, and lists the fields of one selected badge document
 * state. The constructor seeds the list from BadgeLogManager's stored logs, installs a callback
 * that marshals each new log onto the UI dispatcher, and starts a polling loop that calls Refresh
 * once per second. Refresh reads BadgeManager's plugin states and network client to update the
 * document flag, the default selection and the machine id. The view must set Dispatcher and
 * LogListBox; while either is null, new logs are not added or scrolling does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using log4net.Core;
using SolsaTec.Badge.DebugTool.Logging;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.ViewModels;
using SolsaTec.Badge.Views;
using SolsaTec.Wpf.Infrastructure.Commands;
using Polly;
using Prism.Mvvm;

namespace SolsaTec.Badge.DebugTool
{
    public class BadgeBrowserViewModel : BindableBase
    {
        private bool _isAnyDocument;
        private bool _isShowDebug;
        private bool _onlySocket;
        private bool _isStopNewLog;
        private string _machineName;
        private string _badgeToken;
        private string _testDocumentPath;
        private BadgeWindowViewModel? _badgeWindowData;
        private BadgeState? _selectedBadgeState;

        public BadgeBrowserViewModel()
        {
            // Debug-level logs are shown by default, and OnlySocket starts off.
            _isShowDebug = true;
            _machineName = string.Empty;
            _badgeToken = string.Empty;
            _testDocumentPath = string.Empty;

            BadgeBrowserLogs = new ObservableCollection<BadgeLog>();
            // The null-conditional comparison is false both for a null list and for an empty one,
            // so either case skips the seeding.
            if (BadgeLogManager.Instance.BadgeLogs?.Count > 0)
            {
                BadgeBrowserLogs.AddRange(BadgeLogManager.Instance.BadgeLogs);
            }

            // Plain assignment replaces any callback set earlier, so the most recently constructed
            // instance is the one that receives new logs.
            BadgeLogManager.Instance.AppendLogAction = log =>
            {
                // While paused, incoming logs are dropped rather than queued, so resuming does not
                // bring back what arrived in between.
                if (IsStopNewLog)
                {
                    return;
                }

                Dispatcher?.InvokeAsync(
                    delegate
                    {
                        BadgeBrowserLogs?.Add(log);
                        // Trimming example: the 2001st add crosses the limit, the notice makes
                        // 2002 entries, then 1900 removals from the front leave 102 with the
                        // notice last; each RemoveAt raises CollectionChanged and so a scroll.
                        if (BadgeBrowserLogs?.Count > 2000)
                        {
                            BadgeBrowserLogs.Add(new BadgeLog(Level.Debug, "列表长度过长， 删除最后的数据", null));
                            for (var i = 0; i < 1900; i++)
                            {
                                BadgeBrowserLogs.RemoveAt(0);
                            }
                        }
                    },
                    DispatcherPriority.Background);
            };

            // Every add, remove or clear triggers a synchronous scroll through the dispatcher,
            // which keeps the newest entry in view.
            BadgeBrowserLogs.CollectionChanged += (o, e) =>
            {
                Dispatcher?.Invoke(() => { ScrollToBottom(); });
            };

            // The window data is taken only if the badge window exists and its DataContext is a
            // BadgeWindowViewModel; otherwise it stays null.
            if (BadgeManager.Instance.BadgeWindow?.DataContext is BadgeWindowViewModel x)
            {
                BadgeWindowData = x;
            }

            RefreshCommand = new RelayCommand(Refresh);
            ClearLogCommand = new RelayCommand(ClearLog);
            StartCheckConnect();
        }

        /// <summary>
        /// 每秒轮询刷新一次状态
        /// </summary>
        private void StartCheckConnect()
        {
            // The delegate always yields false, which the policy counts as a failure, so it waits
            // 1000 ms and runs again indefinitely; the returned task is not awaited, and an
            // exception from Refresh is outside what this policy handles, ending the loop.
            Policy.HandleResult<bool>(false)
                  .WaitAndRetryForeverAsync(index => TimeSpan.FromMilliseconds(1000))
                  .ExecuteAsync(() =>
                  {
                      Refresh();
                      return System.Threading.Tasks.Task.FromResult<bool>(false);
                  });
        }

        /// <summary>
        /// Assigned by the view; while null, new logs, ClearLog and scrolling all do nothing.
        /// </summary>
        public Dispatcher? Dispatcher { get; set; }

        public ListBox? LogListBox { get; set; }

        public ObservableCollection<BadgeLog>? BadgeBrowserLogs { get; set; }

        /// <summary>
        /// The default view of a given collection is shared, so the Filter set in ApplyLogFilter
        /// stays on this view across reads.
        /// </summary>
        public ICollectionView BadgeLogsView => CollectionViewSource.GetDefaultView(BadgeBrowserLogs);

        /// <summary>
        /// 是否存在文档上下文
        /// </summary>
        public bool IsAnyDocument
        {
            get => _isAnyDocument;
            set => SetProperty(ref _isAnyDocument, value);
        }

        /// <summary>
        /// 是否显示调试
        /// </summary>
        public bool IsShowDebug
        {
            get => _isShowDebug;
            // Changing the flag reapplies the filter, so hidden or revealed debug entries update
            // at once.
            set => SetProperty(ref _isShowDebug, value, () => { ApplyLogFilter(); });
        }

        public bool OnlySocket
        {
            get => _onlySocket;
            set => SetProperty(ref _onlySocket, value, () => { ApplyLogFilter(); });
        }

        /// <summary>
        /// 是否停止拉取新的日志
        /// </summary>
        public bool IsStopNewLog
        {
            get => _isStopNewLog;
            set => SetProperty(ref _isStopNewLog, value);
        }

        /// <summary>
        /// 当前徽章的机器码
        /// </summary>
        public string MachineName
        {
            get => _machineName;
            set => SetProperty(ref _machineName, value);
        }

        /// <summary>
        /// Badge Token
        /// </summary>
        public string BadgeToken
        {
            get => _badgeToken;
            set => SetProperty(ref _badgeToken, value);
        }

        /// <summary>
        /// 文档地址
        /// </summary>
        public string TestDocumentPath
        {
            get => _testDocumentPath;
            set => SetProperty(ref _testDocumentPath, value);
        }

        /// <summary>
        /// 窗口数据
        /// </summary>
        public BadgeWindowViewModel? BadgeWindowData
        {
            get => _badgeWindowData;
            set => SetProperty(ref _badgeWindowData, value);
        }

        /// <summary>
        /// 徽章文档的状态
        /// </summary>
        public BadgeState? SelectedBadgeState
        {
            get => _selectedBadgeState;
            // Any change on the newly selected state or on its Features re-raises
            // BadgeStateProperties, so the property list is rebuilt from current values.
            set => SetProperty(ref _selectedBadgeState, value,
                delegate
                {
                    RaisePropertyChanged(nameof(BadgeStateProperties));
                    if (SelectedBadgeState == null)
                    {
                        return;
                    }

                    SelectedBadgeState.PropertyChanged += (s, e) => { RaisePropertyChanged(nameof(BadgeStateProperties)); };
                    SelectedBadgeState.Features.PropertyChanged += (s, e) => { RaisePropertyChanged(nameof(BadgeStateProperties)); };
                });
        }

        private void ApplyLogFilter()
        {
            // filter the log
            BadgeLogsView.Filter = result =>
            {
                // Items that are not BadgeLog pass. Example: with IsShowDebug false a Debug entry
                // is hidden; with OnlySocket true only messages containing "SocketClient"
                // (case-sensitive) remain.
                var log = result as BadgeLog;
                if (log != null)
                {
                    return (log.Level != Level.Debug || IsShowDebug) &&
                           (!OnlySocket || log.Message.Contains("SocketClient"));
                }

                return true;
            };
            // Refresh re-evaluates every item against the new filter.
            BadgeLogsView.Refresh();
            ScrollToBottom();
        }

        /// <summary>
        /// A new array is built on every read. RenleniaFile is dereferenced directly, while missing
        /// users give a null Value and a missing DocumentInterop shows "_NULL_".
        /// </summary>
        public IEnumerable<Property> BadgeStateProperties
        {
            get
            {
                if (SelectedBadgeState == null)
                {
                    return Array.Empty<Property>();
                }

                return new[]
                {
                    new Property { Name = nameof(Models.BadgeState.IsValid), Value = SelectedBadgeState.IsValid.ToString() },
                    new Property { Name = nameof(Models.BadgeState.DocumentPath), Value = SelectedBadgeState.DocumentPath },
                    new Property { Name = "NsFilePath", Value = SelectedBadgeState.RenleniaFile.RenleniaPath },
                    new Property { Name = "NsSandboxId", Value = SelectedBadgeState.RenleniaFile.SandboxId.ToString() },
                    new Property { Name = "NsVersion", Value = SelectedBadgeState.RenleniaFile.Version.ToString() },
                    new Property { Name = nameof(Models.BadgeState.DocumentInterop), Value = SelectedBadgeState.DocumentInterop?.GetType().Name ?? "_NULL_" },
                    new Property { Name = nameof(Models.BadgeState.IsVisibleMessage), Value = SelectedBadgeState.IsVisibleMessage.ToString() },
                    new Property { Name = nameof(Models.BadgeState.IsMessageHandled), Value = SelectedBadgeState.IsMessageHandled.ToString() },
                    new Property { Name = nameof(Models.BadgeState.IsSilenced), Value = SelectedBadgeState.IsSilenced.ToString() },
                    new Property { Name = nameof(Models.BadgeState.LatestCEInviter), Value = SelectedBadgeState.LatestCEInviter?.NickName },
                    new Property { Name = nameof(Models.BadgeState.LatestViewer), Value = SelectedBadgeState.LatestViewer?.NickName },
                    new Property { Name = nameof(Models.BadgeState.Locker), Value = SelectedBadgeState.Locker?.NickName },
                    new Property { Name = nameof(Features.HasOldViewer), Value = SelectedBadgeState.Features.HasOldViewer.ToString() },
                    new Property { Name = nameof(Features.HasNewViewer), Value = SelectedBadgeState.Features.HasNewViewer.ToString() },
                    new Property { Name = nameof(Features.LockerIsOnline), Value = SelectedBadgeState.Features.LockerIsOnline.ToString() },
                    new Property { Name = nameof(Features.IsEditor), Value = SelectedBadgeState.Features.IsEditor.ToString() },
                    new Property { Name = nameof(Features.IsInvited), Value = SelectedBadgeState.Features.IsInvited.ToString() },
                    new Property { Name = nameof(Features.IsLockedBySelf), Value = SelectedBadgeState.Features.IsLockedBySelf.ToString() },
                    new Property { Name = nameof(Features.IsSentInvitation), Value = SelectedBadgeState.Features.IsSentInvitation.ToString() },
                    new Property { Name = nameof(Features.LockedStatus), Value = SelectedBadgeState.Features.LockedStatus.ToString() },
                    new Property { Name = nameof(Features.DocumentCategory), Value = SelectedBadgeState.Features.DocumentCategory.ToString() },
                    new Property { Name = nameof(Features.CanOnlineEdit), Value = SelectedBadgeState.Features.CanOnlineEdit.ToString() },
                    new Property { Name = nameof(Features.HasNewVersion), Value = SelectedBadgeState.Features.HasNewVersion.ToString() },
                };
            }
        }

        /// <summary>
        /// 所有的可渲染状态
        /// </summary>
        public IEnumerable<BadgeState> BadgeStates => BadgeManager.Instance?.PluginController?.States ?? Array.Empty<BadgeState>();

        public ICommand RefreshCommand { get; }
        public ICommand ClearLogCommand { get; }
        public ICommand? CloseBadgeCommand { get; }
        public RelayCommandAsync? CreateSseClientCommand { get; }
        public RelayCommandAsync? CloseSseClientCommand { get; }
        public RelayCommandAsync? GetBadgeTokenCommand { get; }

        private void ScrollToBottom()
        {
            // Before the view assigns the list box there is nothing to scroll.
            if (LogListBox == null)
            {
                return;
            }

            // 获取ScrollViewer来滚动到底部
            if (VisualTreeHelper.GetChildrenCount(LogListBox) <= 0)
            {
                return;
            }

            // Relies on the template's first child being a Border that wraps a ScrollViewer; a
            // different template makes these casts throw. The count check above returns early
            // before the template's children exist.
            var border = (Border)VisualTreeHelper.GetChild(LogListBox, 0);
            ((ScrollViewer)VisualTreeHelper.GetChild(border, 0)).ScrollToBottom();
        }

        void Refresh()
        {
            // Recomputed on every poll, so the flag follows states appearing or disappearing.
            IsAnyDocument = BadgeStates?.Any() == true;

            // A default is chosen only when nothing is selected; an existing selection is kept
            // even if it is no longer among the states.
            if (SelectedBadgeState == null)
            {
                if (BadgeStates?.Any() == true)
                {
                    SelectedBadgeState = BadgeStates.First();
                }
            }

            // Becomes empty when no network client is present.
            MachineName = BadgeManager.Instance.BadgeNetworkClient?.MachineId ?? string.Empty;
            // Raised on every poll so bindings re-read the current state sequence.
            RaisePropertyChanged(nameof(BadgeStates));
        }

        void ClearLog()
        {
            // Runs on the UI thread because the collection's change handlers touch the ListBox; a
            // null Dispatcher makes this a no-op.
            Dispatcher?.Invoke(() => { BadgeBrowserLogs?.Clear(); });
        }
    }
}
