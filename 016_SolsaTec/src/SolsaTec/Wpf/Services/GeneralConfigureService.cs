/*
 * Collects the client's general settings into ConfigureItem objects and exposes them as
 * properties. The constructor builds each item from a getter lambda and a setter lambda. Getters
 * read current state from the RenleniaDb property store, the RuntimeContext singleton, NsConfig,
 * the auto-start registry check, the driver check or the shell. Setters write that state back and
 * often mirror it into RuntimeContext, so running code sees the change at once. Several setters
 * put a confirmation, password or warning dialog in front of the change and call Restore on their
 * own item when it is refused. Two items watch RuntimeContext values through their Observer.
 */
using log4net;
using SolsaTec.Wpf.Infrastructure.PropertyObservers;
using SolsaTec.Wpf.Languages;
using SolsaTec.Wpf.ViewModels.Dialogs;
using Renlenia.Common;
using Renlenia.Common.DAO;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SolsaTec.DAO;
using SolsaTec.GUI.RenleniaInteractor;
using SyvoNor.Utils;
using Prism.Mvvm;
using System.Windows;

namespace SolsaTec.Wpf.Services
{
    internal partial class GeneralConfigureService : BindableBase, IConfigureService
    {
        /// <summary>
        /// Shared by every instance. It logs the refused file protection lock change and a hotkey
        /// value that cannot be loaded.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(StorageConfigureItem));
        private readonly ProxyConfigureItem _proxyConfigureItem;
        private readonly StorageConfigureItem _storageConfigureItem;

        private readonly ConfigureItem<bool> _isShutdownOnIdle;
        private readonly ConfigureItem<bool> _isSyncPaused;
        private readonly ConfigureItem<bool> _autoStart;
        private readonly ConfigureItem<bool> _isNotifyOnFilesUpdated;
        private readonly ConfigureItem<bool> _isDirectOpen;
        private readonly ConfigureItem<bool> _isExperimental;
        private readonly ConfigureItem<bool> _enableSafeGuard;
        private readonly ConfigureItem<bool> _enableFileProtectionLock;
        private readonly ConfigureItem<bool> _enableLANSync;
        private readonly ConfigureItem<GlobalHotKey> _searchHotkey;
        private readonly ConfigureItem<bool> _showEntranceUnderMyComputer;

        /// <summary>
        /// Captured once from RuntimeContext.Instance in the constructor. The getters read through
        /// it, and the RuntimeContext property exposes it to the Observe calls.
        /// </summary>
        private readonly RuntimeContext _runtimeContext;
        private readonly ConfigureItem<bool> _autoUploadLockedFile;
        private readonly ConfigureItem<bool> _autoPauseSync;

        /// <summary>
        /// Builds every item as a getter/setter pair. Most setters persist to RenleniaDb under
        /// CLIENT and mirror the value into RuntimeContext. Some show a dialog first and call
        /// Restore on the item when the user declines or the step fails.
        /// </summary>
        public GeneralConfigureService()
        {
            // Assigned before any item is built, because the Observe calls below read it through
            // the RuntimeContext property.
            _runtimeContext = RuntimeContext.Instance;
            _proxyConfigureItem = new ProxyConfigureItem();
            _storageConfigureItem = new StorageConfigureItem();

            // shutdown on idle config item
            _isShutdownOnIdle = new ConfigureItem<bool>(
              () => _runtimeContext.IsShutdownOnIdle,
              (b) =>
              {
                  // Enabling needs an OK in a confirmation box. Disabling applies at once with no
                  // prompt.
                  if (b)
                  {
                      MessageBoxResult r = DialogUtils.ShowMessageBox(
                        UIStrings.CONFIRM_ENABLE_AUTO_SHUTDOWN,
                        UIStrings.TIPS_TITLE,
                        MessageBoxButton.OKCancel,
                        MessageLevel.Question,
                        false);
                      if (r == MessageBoxResult.OK)
                      {
                          RuntimeContext.Instance.IsShutdownOnIdle = true;
                          // Sleep is blocked while idle shutdown is on. The disable branch undoes
                          // this with RestoreSleep.
                          SystemPowerManagementUtils.PreventSleep();
                      }
                      else
                      {
                          // Cancel leaves RuntimeContext untouched and calls Restore on the item.
                          IsShutdownOnIdle.Restore(true);
                      }
                  }
                  else
                  {
                      RuntimeContext.Instance.IsShutdownOnIdle = false;
                      // Besides clearing the flag, any pending shutdown is cancelled before sleep
                      // is allowed again.
                      ShellHelper.CancelShutdown();
                      SystemPowerManagementUtils.RestoreSleep();
                  }
              },
              canBeTrigger: true
            );
            // Links the item to RuntimeContext.IsShutdownOnIdle, the same value its getter
            // returns.
            IsShutdownOnIdle.Observer.Observe(
              () => RuntimeContext.IsShutdownOnIdle);

            // sync paused config item
            _isSyncPaused = new ConfigureItem<bool>(
              getter: () => _runtimeContext.IsPaused,
              setter: (b) => Operation.AsyncPauseSync(b),
              canBeTrigger: true);
            // Observes RuntimeContext.IsPaused, which is also what the getter reads. The setter
            // stores nothing itself and hands the change to Operation.AsyncPauseSync.
            IsSyncPaused.Observer.Observe(
              () => RuntimeContext.IsPaused);

            // Reads true only when the stored flag and the registry check are both true; the
            // stored flag counts as true if it was never saved. A stored true with no registry
            // entry reads false.
            _autoStart = new ConfigureItem<bool>(
              getter: () => PropertyDAO.GetBool(RenleniaDb.Instance, CLIENT, AUTO_START, true) &&
                            AutoStarter.IsAutoStartEnabledInReg,
              setter: (b) =>
              {
                  if (b)
                  {
                      // Saves the result of SetAutoStart rather than b, so the stored flag records
                      // what the call returned.
                      PropertyDAO.Save(
                          RenleniaDb.Instance,
                          CLIENT,
                          AUTO_START,
                          AutoStarter.SetAutoStart());
                  }
                  else
                  {
                      // Saves the negated result of UnSetAutoStart. If removal returns true, false
                      // is stored; if it returns false, true stays stored.
                      PropertyDAO.Save(
                          RenleniaDb.Instance,
                          CLIENT,
                          AUTO_START,
                          !AutoStarter.UnSetAutoStart());
                  }
              },
              canBeTrigger: true);

            // Defaults to true when nothing is stored. The setter saves to the database first,
            // then mirrors into RuntimeContext.NotifyOnFilesUpdated.
            _isNotifyOnFilesUpdated = new ConfigureItem<bool>(
              getter: () => PropertyDAO.GetBool(RenleniaDb.Instance, CLIENT, NOTIFY_FILES_UPDATED, true),
              setter: (b) =>
              {
                  PropertyDAO.Save(
                    RenleniaDb.Instance,
                    CLIENT,
                    NOTIFY_FILES_UPDATED,
                    b);

                  RuntimeContext.Instance.NotifyOnFilesUpdated = b;
              },
              canBeTrigger: true);

            // Same save-then-mirror pattern as the notify item, but with a stored default of
            // false.
            _isDirectOpen = new ConfigureItem<bool>(
              getter: () => PropertyDAO.GetBool(RenleniaDb.Instance, CLIENT, DIRECT_OPEN, false),
              setter: (b) =>
              {
                  PropertyDAO.Save(
                    RenleniaDb.Instance,
                    CLIENT,
                    DIRECT_OPEN,
                    b);

                  RuntimeContext.Instance.IsDirectOpen = b;
              },
              canBeTrigger: true);

            // Captured once, so the getter and setter below both use the same NsConfig instance.
            var nsConfig = NsConfig.Instance;
            _isExperimental = new ConfigureItem<bool>(
              getter: () => nsConfig.IsExperimental,
              setter: (b) =>
              {
                  nsConfig.IsExperimental = b;
                  if (b)
                  {
                      // Only turning the option on wakes the upgrade thread. Turning it off just
                      // clears the flag.
                      LifeCycle.WakeupUpgradeThread();
                  }
              },
              canBeTrigger: true);

            // Reads the stored flag, falling back to the bool default, false, when nothing is
            // saved.
            _enableSafeGuard = new ConfigureItem<bool>(
              getter: () => PropertyDAO.GetBool(RenleniaDb.Instance, CLIENT, SAFEGUARD, default),
              setter: (b) =>
              {
                  // The setter saves nothing itself. It only passes the enable or disable data to
                  // the password dialog.
                  var data = b ? PasswordAuthenticationData.EnableSafeGuard : PasswordAuthenticationData.DisableSafeGuard;

                  var title = UiStrings.PasswordAuthenticationDialog_SafeGuard_WindowTitle;
                  // A false result from the dialog leads to Restore on the item.
                  if (!DialogUtils.ShowPasswordAuthenticationDialog(title, data))
                  {
                      EnableSafeGuard.Restore(true);
                  }
              },
              canBeTrigger: true);

            // Reports whether the driver is installed rather than a stored flag, so the value read
            // back follows the driver state.
            _enableFileProtectionLock = new ConfigureItem<bool>(
              getter: () => { return DriverUtils.IsDriverInstalled(); },
              setter: (b) =>
              {
                  if (!b)
                  {
                      // When RuntimeContext forces the driver on, a disable request is refused. It
                      // is logged, a warning is shown and Restore is called, and the password
                      // dialog is never reached.
                      if (RuntimeContext.Instance.ForceEnableDriver)
                      {
                          logger.Info(UIStrings.CANNOT_DISABLE_FILE_PROTECTION_LOCK_PLEASE_CONTACT_ADMIN);
                          var r = DialogUtils.ShowMessageBox(
                              UIStrings.CANNOT_DISABLE_FILE_PROTECTION_LOCK_PLEASE_CONTACT_ADMIN,
                              UIStrings.TIPS_TITLE,
                              MessageBoxButton.OK,
                              MessageLevel.Warning,
                              false);
                          EnableFileProtectionLock.Restore(true);
                          return;
                      }
                  }

                  // Enabling, or disabling when not forced, goes through the password dialog with
                  // the matching data.
                  var data = b ? PasswordAuthenticationData.EnableFileProtectionLock : PasswordAuthenticationData.DisableFileProtectionLock;

                  var title = UiStrings.PasswordAuthenticationDialog_FileProtectionLock_WindowTitle;
                  if (!DialogUtils.ShowPasswordAuthenticationDialog(title, data))
                  {
                      EnableFileProtectionLock.Restore(true);
                      return;
                  }
              },
              canBeTrigger: true);

            // Stored under MAINFORM_SYNCLANBTNVSB, with a default of true.
            _enableLANSync = new ConfigureItem<bool>(
              getter: () => PropertyDAO.GetBool(RenleniaDb.Instance, CLIENT, MAINFORM_SYNCLANBTNVSB, true),
              setter: (b) =>
              {
                  // The change is saved only after Yes in the restart prompt.
                  if (DialogUtils.ShowMessageBox(
                          UIStrings.TO_BE_RESTARTED_TEXT,
                          UIStrings.TO_BE_RESTARTED_TITLE,
                          MessageBoxButton.YesNo,
                          MessageLevel.None,
                          false) == MessageBoxResult.Yes)
                  {
                      PropertyDAO.Save(RenleniaDb.Instance, CLIENT, MAINFORM_SYNCLANBTNVSB, b);
                      RuntimeContext.Instance.IsLANSyncEnabled = b;
                      // The value is saved and mirrored before SyncExit is called, so it is
                      // already in the store when the process exits.
                      LifeCycle.SyncExit(false);
                  }
                  else
                  {
                      // On No nothing is saved and Restore is called. This item passes false to
                      // Restore where the others pass true, and it is built with canBeTrigger
                      // false.
                      EnableLANSync.Restore(false);
                  }
              },
              canBeTrigger: false);

            _searchHotkey = new ConfigureItem<GlobalHotKey>(
              getter: () =>
              {
                  try
                  {
                      // The hotkey is kept as a JSON string; an empty or missing value reads back
                      // as null.
                      var dbValue = PropertyDAO.GetString(
                          RenleniaDb.Instance,
                          CLIENT,
                          CLOUD_BRIDGE_EXPRESS_SEARCH_HOTKEY,
                          string.Empty);
                      return !string.IsNullOrEmpty(dbValue)
                          ? JsonUtils.DeserializeObject<GlobalHotKey>(dbValue)
                          : null;
                  }
                  catch (Newtonsoft.Json.JsonSerializationException e)
                  {
                      // A value that fails to deserialize is overwritten with an empty string, so
                      // later reads return null without hitting the same exception.
                      logger.Warn("Failed on loading searchHotkey from db", e);
                      PropertyDAO.Save(
                          RenleniaDb.Instance,
                          CLIENT,
                          CLOUD_BRIDGE_EXPRESS_SEARCH_HOTKEY,
                          string.Empty);
                      return null;
                  }
              },
              setter: (hotkey) =>
              {
                  // Clearing the hotkey empties the stored value and unregisters the search hotkey
                  // id.
                  if (hotkey is null)
                  {
                      PropertyDAO.Save(
                          RenleniaDb.Instance,
                          CLIENT,
                          CLOUD_BRIDGE_EXPRESS_SEARCH_HOTKEY,
                          string.Empty);
                      GlobalHotKey.UnregisterHotkey(GlobalHotKey.SearchHotkeyId);
                      return;
                  }

                  // registered is true on success. conflicted separates a clash with another
                  // hotkey from an otherwise rejected combination.
                  var (registered, conflicted) = GlobalHotKey.RegisterHotkey(
                      GlobalHotKey.SearchHotkeyId,
                      hotkey.Modifiers,
                      hotkey.Key);
                  if (registered)
                  {
                      // Only a successful registration is saved, so a failed attempt leaves the
                      // previously stored hotkey in the database.
                      PropertyDAO.Save(
                          RenleniaDb.Instance,
                          CLIENT,
                          CLOUD_BRIDGE_EXPRESS_SEARCH_HOTKEY,
                          JsonUtils.SerializeObject(hotkey));
                      return;
                  }

                  // Neither failure path saves anything or calls Restore; each only shows its own
                  // warning.
                  if (conflicted)
                  {
                      DialogUtils.ShowMessageBox(
                          UiStringResource.HotkeyConflictDialog_Description,
                          UiStringResource.HotkeyConflictDialog_Title,
                          MessageBoxButton.OK,
                          MessageLevel.Warning,
                          false);
                      return;
                  }

                  DialogUtils.ShowMessageBox(
                      UiStringResource.HotkeyInvalidDialog_Description,
                      UiStringResource.HotkeyInvalidDialog_Title,
                      MessageBoxButton.OK,
                      MessageLevel.Warning,
                      false);
              },
              canBeTrigger: true);
            _showEntranceUnderMyComputer = new ConfigureItem<bool>(
              getter: () =>
              {
                  // Reports false whenever cloud files are enabled, whatever the shell state.
                  // Otherwise it asks the shell whether the namespace sits under My Computer.
                  if (!SyvoNor.Utils.CloudFileUtils.IsCloudFileEnabled)
                      return ShellHelper.IsNamespaceUnderMyComputer();
                  else
                      return false;
              },
              setter: b =>
              {
                  // ToggleNamespaceLocation flips the current location rather than setting it from
                  // b; b only picks the caption of the prompt below.
                  if (NamespaceExtensionHelper.ToggleNamespaceLocation())
                  {
                      ShellHelper.UpdateNamespaceExtTarget();
                      // After a successful toggle, the target is updated and the shell is told to
                      // refresh before the user is asked about restarting Explorer.
                      ShellHelper.NotifyShellServiceRefresh();
                      // Yes starts an asynchronous Explorer restart. No returns without
                      // restarting, and the toggled location stays.
                      if (DialogUtils.ShowMessageBox(
                              null,
                              UiStringResource.MessageBoxText_RestartExplorerToApplySettings,
                              b ? UiStringResource.MessageBoxCaption_ShowCloudBridgeEntrance
                                : UiStringResource.MessageBoxCaption_HideCloudBridgeEntrance,
                              UiStringResource.MessageBoxTitle_CloudBridgeExpressEntrance,
                              MessageBoxButton.YesNo,
                              MessageLevel.Question,
                              false) == MessageBoxResult.Yes)
                      {
                          ShellHelper.RestartExplorerAsync();
                          return;
                      }
                  }
                  else
                  {
                      // Restore is called only when the toggle itself reports failure.
                      ShowEntranceUnderMyComputer.Restore(true);
                  }
              },
              canBeTrigger: true);

            // The getter reads RuntimeContext rather than the database, so the value read back is
            // the copy the setter mirrors after saving.
            _autoUploadLockedFile = new ConfigureItem<bool>(
              getter: () => _runtimeContext.IsAutoUploadLockedFile,
              setter: b =>
              {
                  PropertyDAO.Save(
                      RenleniaDb.Instance,
                      CLIENT,
                      AUTO_UPLOAD_LOCKED_FILE,
                      b);

                  RuntimeContext.Instance.IsAutoUploadLockedFile = b;
              },
              canBeTrigger: true);

            // Same as the locked-file item: it saves under
            // AUTO_PAUSE_SYNC_WHEN_UPLOAD_APPLICATION_START, then updates RuntimeContext, which
            // the getter reads.
            _autoPauseSync = new ConfigureItem<bool>(
              getter: () => _runtimeContext.IsAutoPauseSync,
              setter: (b) =>
              {
                  PropertyDAO.Save(
                      RenleniaDb.Instance,
                      CLIENT,
                      AUTO_PAUSE_SYNC_WHEN_UPLOAD_APPLICATION_START,
                      b);

                  _runtimeContext.IsAutoPauseSync = b;
              },
              canBeTrigger: true);
        }

        /// <summary>
        /// The proxy and storage items are built in the constructor and exposed as they are.
        /// </summary>
        public ProxyConfigureItem Proxy => _proxyConfigureItem;

        public StorageConfigureItem Storage => _storageConfigureItem;

        public ConfigureItem<bool> IsShutdownOnIdle => _isShutdownOnIdle;

        public ConfigureItem<bool> IsSyncPaused => _isSyncPaused;

        public ConfigureItem<bool> AutoStart => _autoStart;

        public ConfigureItem<bool> IsNotifyOnFilesUpdated => _isNotifyOnFilesUpdated;

        public ConfigureItem<bool> IsDirectOpen => _isDirectOpen;

        public ConfigureItem<bool> IsExperimental => _isExperimental;

        public ConfigureItem<bool> EnableSafeGuard => _enableSafeGuard;

        public ConfigureItem<bool> EnableFileProtectionLock => _enableFileProtectionLock;

        public ConfigureItem<bool> EnableLANSync => _enableLANSync;

        public ConfigureItem<GlobalHotKey> SearchHotkey => _searchHotkey;

        public ConfigureItem<bool> ShowEntranceUnderMyComputer => _showEntranceUnderMyComputer;
        /// <summary>
        /// Exposes the captured RuntimeContext. The Observe lambdas in the constructor read through
        /// this property.
        /// </summary>
        public RuntimeContext RuntimeContext => _runtimeContext;
        public ConfigureItem<bool> AutoUploadLockedFile => _autoUploadLockedFile;
        public ConfigureItem<bool> AutoPauseSync => _autoPauseSync;
    }
}
