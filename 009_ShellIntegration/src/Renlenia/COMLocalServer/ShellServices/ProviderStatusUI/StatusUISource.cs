/*
 * Builds the File Explorer status flyout for one sync root. The constructor stores the sync root
 * id and the icon folder. It also hooks ProviderStatusServer's StatusRequested event, so each
 * request raises StatusUIChanged to the shell handlers kept in the token table. When the shell
 * then calls GetStatusUI, the current state comes from ProviderStatusClient, and the two private
 * helpers map it to a label and an icon. The state also decides which commands are attached: null
 * gets a start command, Offline gets a login command, and any other state gets the recent, primary
 * and secondary commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using ShellIntegration;
using Windows.Foundation;
using Windows.Storage.Provider;

namespace Renlenia.COMLocalServer.ShellServices.ProviderStatusUI
{
    public class StatusUISource : ReferenceCountedObjectBase, IStorageProviderStatusUISource
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(
            typeof(StatusUISourceFactory));


        /// <summary>
        /// The lambda below captures this instance and syncRootId, and the process-wide
        /// ProviderStatusServer.Instance holds it, so this object stays reachable as long as the
        /// server keeps that handler.
        /// </summary>
        public StatusUISource(string syncRootId)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Client => " + syncRootId);
            }

            _syncRootId = syncRootId;
            // Icon Uris below are absolute file paths under the application base directory, for
            // example BaseDirectory\Resources\CloudFilesShellExtCommon_res\16.synced.ico.
            _icoRootDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "CloudFilesShellExtCommon_res");

            // The handler ignores the server's sender and args and passes the captured sync root
            // id as the event argument, so every StatusRequested notification asks the shell to
            // refresh this source.
            ProviderStatusServer.Instance.StatusRequested += (sender, args) =>
            {
                try
                {
                    // GetOrCreate is used instead of reading the field directly. If no handler has
                    // been added yet, this creates an empty table whose InvocationList is null,
                    // and the ?. turns the raise into a no-op.
                    EventRegistrationTokenTable<TypedEventHandler<IStorageProviderStatusUISource, object>>
                        .GetOrCreateEventRegistrationTokenTable(ref _statusUIChanged)
                        .InvocationList?.Invoke(this, syncRootId);
                }
                catch (Exception ex)
                {
                    // An exception from a shell handler is logged and swallowed, so it never
                    // escapes into ProviderStatusServer's raising of StatusRequested.
                    Logger.Warn(string.Format("Failed to raise StatusUIChanged: {0}", ex));
                }
            };
        }

        private readonly string _syncRootId;
        private readonly string _icoRootDir;

        #region IStorageProviderStatusUISource
        /// <summary>
        /// This event fires whenever a change happens to the status UI source or its underlying components.
        /// </summary>
        private EventRegistrationTokenTable<TypedEventHandler<IStorageProviderStatusUISource, object>> _statusUIChanged;

        /// <summary>
        /// Both accessors go through the same lazily created _statusUIChanged table that the
        /// constructor's raise uses. Add returns the token from AddEventHandler, and remove hands
        /// the value back to that table.
        /// </summary>
        public event TypedEventHandler<IStorageProviderStatusUISource, object> StatusUIChanged
        {
            add
            {
                return EventRegistrationTokenTable<TypedEventHandler<IStorageProviderStatusUISource, object>>
                    .GetOrCreateEventRegistrationTokenTable(ref _statusUIChanged).AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<TypedEventHandler<IStorageProviderStatusUISource, object>>
                    .GetOrCreateEventRegistrationTokenTable(ref _statusUIChanged).RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// This method gets called by the Windows FileExplorer to retrieve the UI source of the application,
        /// including status, quota, and command for invoking the app for the selected syncRootId.
        /// </summary>
        /// <returns>The StorageProviderStatusUI object with updated data at the time of the method call.</returns>
        public StorageProviderStatusUI GetStatusUI()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("RequestHandler.GetRooStatusUI()");
            }

            StorageProviderStatusUI ui = new StorageProviderStatusUI();

            // A null state means the client reported no state for this sync root; the code below
            // treats it as the app not running.
            var state = ProviderStatusClient.Instance.GetStorageProviderState(_syncRootId);

            // A nullable state cannot be assigned directly, so Explorer sees null as Offline. The
            // label and icon helpers still receive the null, which gives the not-running label and
            // the offline icon.
            ui.ProviderState = state ?? StorageProviderState.Offline;
            ui.ProviderStateLabel = GetStatusLine(state);
            ui.ProviderStateIcon = GetStateIconFilePath(state);


            // Get app status and synchronize it to the storage provider.
            if (state == null)
            {
                // App is not running, return.
                var cmd = new StatusUICommand(
                    ShellResources.StatusUI_StartClient,
                    new Uri(Path.Combine(_icoRootDir, @"16.start.ico")),
                    StorageProviderUICommandState.Enabled,
                    "")
                {
                    CommandAction = ProviderStatusClient.Instance.LaunchSolsaTec
                };
                // The early return means a null state gets only this sync status command, with no
                // primary command, secondary commands or more-info UI.
                ui.SyncStatusCommand = cmd;

                return ui;
            }

            // Offline is treated as not logged in and also returns early, with only the login
            // command set.
            if (state == StorageProviderState.Offline)
            {
                // Not login yet
                var loginCommand = new StatusUICommand(
                    ShellResources.StatusUI_Login,
                    new Uri(Path.Combine(_icoRootDir, @"16.start.ico")),
                    StorageProviderUICommandState.Enabled,
                    "")
                {
                    CommandAction = ProviderStatusClient.Instance.SendAccountRequest
                };

                ui.SyncStatusCommand = loginCommand;

                return ui;
            }

            // app is running.
            StatusUICommand cmdViewRecent = new StatusUICommand(
                ShellResources.StatusUI_Recent,
                new Uri(Path.Combine(_icoRootDir, @"16.recent.ico")),
                StorageProviderUICommandState.Enabled,
                "")
            {
                CommandAction = ProviderStatusClient.Instance.SendRecentRequest
            };

            // In the Error state the recent command is still shown but disabled. Every other
            // running state leaves it enabled.
            if (state == StorageProviderState.Error)
            {
                cmdViewRecent.State = StorageProviderUICommandState.Disabled;
            }

            ui.SyncStatusCommand = cmdViewRecent;

            // Get space usage status.

            var moreInfoUI = ProviderStatusClient.Instance.GetMoreInfoUI();
            // When GetMoreInfoUI returns null, MoreInfoUI keeps whatever default the new
            // StorageProviderStatusUI has.
            if (moreInfoUI != null)
            {
                ui.MoreInfoUI = moreInfoUI;
            }

            // The value from GetStatusCode picks the primary command. When it equals 2, the Usage
            // label stays and the action is SendAccountRequest. Any other value swaps the label to
            // StatusUI_ViewTeamEdition and the action to SendRequestCode5. The icon follows the
            // state, so Syncing gives 16.syncing.ico.
            var productEdition = ProviderStatusClient.Instance.GetStatusCode();
            StatusUICommand cmdStatus = new StatusUICommand(
                ShellResources.StatusUI_Usage,
                GetStateIconFilePath(state),
                StorageProviderUICommandState.Enabled,
                "");
            if (productEdition != 2)
            {
                cmdStatus.Label = ShellResources.StatusUI_ViewTeamEdition;
                cmdStatus.CommandAction = ProviderStatusClient.Instance.SendRequestCode5;
            }
            else
            {
                cmdStatus.CommandAction = ProviderStatusClient.Instance.SendAccountRequest;
            }

            ui.ProviderPrimaryCommand = cmdStatus;

            StatusUICommand cmdRecommend = new StatusUICommand(
                ShellResources.StatusUI_ViewRecommend,
                new Uri(Path.Combine(_icoRootDir, @"16.recommend.ico")),
                StorageProviderUICommandState.Enabled,
                "")
            {
                CommandAction = ProviderStatusClient.Instance.SendRecommendRequest
            };

            StatusUICommand cmdWeb = new StatusUICommand(
                ShellResources.StatusUI_OpenWeb,
                new Uri(Path.Combine(_icoRootDir, @"16.web.ico")),
                StorageProviderUICommandState.Enabled,
                "")
            {
                CommandAction = ProviderStatusClient.Instance.SendRequestCode8
            };

            StatusUICommand cmdSetting = new StatusUICommand(
                ShellResources.StatusUI_ViewSetting,
                new Uri(Path.Combine(_icoRootDir, @"16.setting.ico")),
                StorageProviderUICommandState.Enabled,
                "")
            {
                CommandAction = ProviderStatusClient.Instance.SendRequestCode9
            };

            var secondaryCmds = new List<IStorageProviderUICommand>();
            // The order of the secondary commands is recommend, web, then settings. When
            // FeatureFlags.IsLegacyShell is true, recommend is left out and the list holds only
            // web and settings.
            if (!FeatureFlags.IsLegacyShell)
            {
                secondaryCmds.Add(cmdRecommend);
            }
            secondaryCmds.Add(cmdWeb);
            secondaryCmds.Add(cmdSetting);
            ui.ProviderSecondaryCommands = secondaryCmds;

            return ui;
        }
        #endregion


        /// <summary>
        /// A null state and any value not listed both fall back to StatusUI_NotRunning. Offline
        /// maps to StatusUI_NotLogin, matching the login command that GetStatusUI attaches for that
        /// state.
        /// </summary>
        private string GetStatusLine(StorageProviderState? state)
        {
            if (state == null)
            {
                return ShellResources.StatusUI_NotRunning;
            }

            switch (state)
            {
                case StorageProviderState.InSync:
                    return ShellResources.StatusUI_Synced;
                case StorageProviderState.Syncing:
                    return ShellResources.StatusUI_Syncing;
                case StorageProviderState.Paused:
                    return ShellResources.StatusUI_SyncPaused;
                case StorageProviderState.Error:
                    return ShellResources.StatusUI_SyncFailed;
                case StorageProviderState.Offline:
                    return ShellResources.StatusUI_NotLogin;
                default:
                    return ShellResources.StatusUI_NotRunning;
            }
        }

        /// <summary>
        /// Null, Error, Offline and any value not listed all share 16.offline.ico. Only InSync,
        /// Syncing and Paused get their own icons.
        /// </summary>
        private Uri GetStateIconFilePath(StorageProviderState? state)
        {
            if (state == null)
            {
                return new Uri(Path.Combine(_icoRootDir, @"16.offline.ico"));
            }

            switch (state)
            {
                case StorageProviderState.Error:
                    return new Uri(Path.Combine(_icoRootDir, @"16.offline.ico"));
                case StorageProviderState.InSync:
                    return new Uri(Path.Combine(_icoRootDir, @"16.synced.ico"));
                case StorageProviderState.Syncing:
                    return new Uri(Path.Combine(_icoRootDir, @"16.syncing.ico"));
                case StorageProviderState.Paused:
                    return new Uri(Path.Combine(_icoRootDir, @"16.paused.ico"));
                case StorageProviderState.Offline:
                    return new Uri(Path.Combine(_icoRootDir, @"16.offline.ico"));
                default:
                    return new Uri(Path.Combine(_icoRootDir, @"16.offline.ico"));
            }
        }
    }
}
