/*
 * Backs the storage settings page. The user picks a cache directory, sees current local usage and
 * the configured maximum, chooses manual or automatic cleanup, and saves the storage settings. The
 * constructor wires it all: it registers SetDisplayMaxStorageUsage as a handler on the max-usage
 * percent value, builds the commands and fills the cleanup options. A chosen folder passes a chain
 * of checks before it is written to configuration: creation permission, signed-in user roots,
 * sandbox folders, then write access. Usage is summed on a background task, and IsBusy gates the
 * refresh command while that runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using log4net;
using Ookii.Dialogs.Wpf;
using Renlenia.Common;
using SolsaTec.Wpf.Common.Enum;
using SolsaTec.Wpf.Events;
using SolsaTec.Wpf.Helpers;
using SolsaTec.Wpf.Infrastructure.Commands;
using SolsaTec.Wpf.Infrastructure.ViewModels;
using SolsaTec.Wpf.Languages;
using SolsaTec.Wpf.Models;
using SolsaTec.Wpf.Models.Settings.Notification;
using SolsaTec.Wpf.Services;
using SolsaTec.Wpf.Utils;
using Prism.Events;
using Prism.Regions;
using Unity;
using MessageBox = System.Windows.MessageBox;
using Humanizer;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Placeholder;
using SolsaTec.UI.Utils;
using SyvoNor.Utils;
using SolsaTec.Wpf;
using SolsaTec.Helpers;

namespace SolsaTec.Wpf.ViewModels.Settings
{
    internal class StorageViewModel : ViewModelBase
    {
        /// <summary>
        /// Appended to another signed-in user's DbDir to locate the database whose sandbox list
        /// IsRenleniaBackupFolder reads.
        /// </summary>
        private const string RENLENIA_DB_FILE_NAME = "renlenia.db";

        private bool _isBusy;
        private bool _isCloudFileEnabled;
        private string _displayCurrentStorageUsage;
        private string _displayMaxStorageUsage;

        public StorageViewModel(IUnityContainer container, IRegionManager regionManager, IConfigureService configureService) :
            base(container)
        {
            ConfigureService = configureService;
            // Changes to the max-usage percent re-run SetDisplayMaxStorageUsage, so
            // DisplayMaxStorageUsage follows the configured value without the page polling it.
            ConfigureService!.Storage.CacheMaxUsagePercent.OnValueChanged(SetDisplayMaxStorageUsage, true);

            // Switches the SettingsTabRegion to the view registered under the name General.
            NavigateToGeneralCommand = new RelayCommand(() => { regionManager.RequestNavigate("SettingsTabRegion", nameof(General)); });
            // The second lambda makes this command executable only while cloud files are disabled,
            // so the directory cannot be changed in that mode.
            OpenFolderBrowserDialogCommand = new RelayCommand(
                () =>
                {
                    var folderBrowserDialog = new VistaFolderBrowserDialog() { SelectedPath = ConfigureService.Storage.CacheDirectory.Value };
                    if (folderBrowserDialog.ShowDialog() == true && folderBrowserDialog.SelectedPath.Length > 0)
                    {
                        // A failed creation-permission check returns without any message to the
                        // user.
                        var (success, error) = PathUtils.CheckCreationPermission(folderBrowserDialog.SelectedPath, true);
                        if (success != IOPermissionError.NoError)
                        {
                            return;
                        }

                        //Check if the path is under a signed-in user's root folder
                        if (IsRenleniaUserBaseFolder(folderBrowserDialog.SelectedPath))
                        {
                            // The user-root check runs before the sandbox checks, so a path
                            // matching both reports the user-path warning.
                            var result = MessageBoxHelper.Show(UiStringResource.Storage_CanNotMigrateToUserPathTip, iconKey: MessageLevel.Warning);
                            return;
                        }
                        else if (IsRenleniaSyncFolder(folderBrowserDialog.SelectedPath) || IsRenleniaBackupFolder(folderBrowserDialog.SelectedPath))
                        {
                            MessageBoxHelper.Show(UiStringResource.Storage_CanNotMigrateToSyncFodlerTip, iconKey: MessageLevel.Warning);
                            return;
                        }
                        else
                        {
                            // Write access is checked last, after the path has been ruled out as a
                            // user or sandbox folder.
                            if (!DirectoryUtils.DirectoryCanWrite(folderBrowserDialog.SelectedPath))
                            {
                                var noPermissionResult = MessageBoxHelper.Show(
                                    string.Format(SolsaTec.UI.Languages.UiStrings.NO_PERMISSION_TO_WRITE, folderBrowserDialog.SelectedPath),
                                    SolsaTec.UI.Languages.UiStrings.WARNING,
                                    MessageBoxButton.OK,
                                    MessageLevel.Warning
                                );

                                return;
                            }

                            // Only a path that passed every check reaches configuration;
                            // SaveCommand, enabled by Storage.IsChanged, is what calls Save.
                            ConfigureService!.Storage.CacheDirectory.Value = folderBrowserDialog.SelectedPath;
                        }
                    }
                },
                () => !CloudFileUtils.IsCloudFileEnabled
            );

            // Sums the placeholder sandboxes plus the temp, download-cache and web-edit
            // directories. The directory walk runs inside Task.Run to keep the UI thread free,
            // while the label shows the calculating text.
            var calcSize = new Func<Task>(async () =>
            {
                IsBusy = true;
                DisplayCurrentStorageUsage = SolsaTec.UI.Languages.UiStrings.CALCULATING;
                var size = await Task.Run(() =>
                {
                    var sandboxSize = PlaceholderCacheCleaner.SumAllPlaceholderSandboxDirSize();
                    var tmpDirSize = DirectoryUtils.CalculateDirSize(UserDataPathHelper.PATH_APP_TEMP);
                    var cacheDirSize = DirectoryUtils.CalculateDirSize(UserDataPathHelper.PATH_DLCACHE_DIR);
                    var webEditDirSize = DirectoryUtils.CalculateDirSize(DirectoryUtils.PATH_WEB_EDIT_DIR);
                    return sandboxSize + tmpDirSize + cacheDirSize + webEditDirSize;
                });
                // Humanizer picks the largest fitting unit. For example, a total of 1536 bytes
                // formats as "1.5 KB" with at most two decimals.
                DisplayCurrentStorageUsage = size.Bytes().ToString("0.##");
                IsBusy = false;
            });

            // Because of the !_isBusy guard, a second refresh cannot start while a calculation is
            // still running.
            RefreshDisplayCurrentStorageUsageCommand = new RelayCommandAsync(calcSize, () => !_isBusy);

            SaveCommand = new RelayCommand(() => { ConfigureService.Storage.Save(); }, () => ConfigureService.Storage.IsChanged);

            IsCloudFileEnabled = CloudFileUtils.IsCloudFileEnabled;

            // Manual cleanup is listed first and automatic second. These are the same static
            // instances that CleanMode returns.
            CleanOptions = new ComboBoxOption<bool>[] { DisableAutoClean, EnableAutoClean };
        }

        /// <summary>
        /// Static shared instances let CleanMode hand back the exact object held in CleanOptions,
        /// so a selector comparing by reference finds it.
        /// </summary>
        private static readonly ComboBoxOption<bool> DisableAutoClean = new ComboBoxOption<bool>(UiStrings.Storage_ManualCleanup, false);
        private static readonly ComboBoxOption<bool> EnableAutoClean = new ComboBoxOption<bool>(UiStrings.Storage_AutoCleanup, true);

        /// <summary>
        /// Display how much local space has been occupied.
        /// </summary>
        public string DisplayCurrentStorageUsage
        {
            get { return _displayCurrentStorageUsage; }
            set => SetProperty(ref _displayCurrentStorageUsage, value, nameof(DisplayCurrentStorageUsage));
        }

        /// <summary>
        /// Display maximum storage capacity that settings.
        /// </summary>
        public string DisplayMaxStorageUsage
        {
            get { return _displayMaxStorageUsage; }
            set => SetProperty(ref _displayMaxStorageUsage, value, nameof(DisplayMaxStorageUsage));
        }

        public bool IsCloudFileEnabled
        {
            get => _isCloudFileEnabled;
            set => SetProperty(ref _isCloudFileEnabled, value, nameof(IsCloudFileEnabled));
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set => SetProperty(ref _isBusy, value, nameof(IsBusy));
        }

        public IReadOnlyList<ComboBoxOption<bool>> CleanOptions { get; }

        /// <summary>
        /// Maps the stored IsAutoClean flag to one of the two shared options. Setting it writes the
        /// flag and rebuilds the max-usage text.
        /// </summary>
        public ComboBoxOption<bool> CleanMode
        {
            get => ConfigureService.Storage.IsAutoClean.Value
                ? EnableAutoClean
                : DisableAutoClean;

            set
            {
                ConfigureService.Storage.IsAutoClean.Value = value.Value;
                SetDisplayMaxStorageUsage(ConfigureService.Storage.CacheMaxUsagePercent.Value);
            }
        }

        public IConfigureService ConfigureService { get; }

        public ICommand NavigateToGeneralCommand { get; }

        public ICommand OpenFolderBrowserDialogCommand { get; }

        public ICommand RefreshDisplayCurrentStorageUsageCommand { get; }

        public ICommand SaveCommand { get; }

        /// <summary>
        /// Shows the percent next to the combined size of available drives, not the product of the
        /// two. For example, percent 20 with 500 GB of drives gives "20% (500 GB)".
        /// </summary>
        private void SetDisplayMaxStorageUsage(double percent)
        {
            var totalSize = PlaceholderCacheCleaner.SumAvailableDrivesTotalSize();
            DisplayMaxStorageUsage = $"{percent}% ({totalSize.Bytes():0.##})";
        }

        private bool IsRenleniaSyncFolder(string filePath)
        {
            // Tests the path against the sandboxes that SandboxManager currently holds.
            return IsRenleniaSandBoxFolder(filePath, SandboxManager.Instance.Sandboxes);
        }

        /// <summary>
        /// Only the first signed-in user whose account name differs from the active user is
        /// examined. With no such user, the result is false without opening any database.
        /// </summary>
        public bool IsRenleniaBackupFolder(string filePath)
        {
            var otherUserDataDir = SignedInUsers.Instance.GetAllUserPaths();
            var otherUserData = otherUserDataDir.FirstOrDefault(c => c.AccountName != SignedInUsers.Instance.ActiveUser);
            if (otherUserData == null)
            {
                return false;
            }

            var allSandboxes = NSSandboxDAO.ReadAllSandboxesFromDb(Path.Combine(otherUserData.DbDir, RENLENIA_DB_FILE_NAME));
            return IsRenleniaSandBoxFolder(filePath, allSandboxes);
        }

        /// <summary>
        /// Returns true as soon as the path lies under any sandbox's LocalAbsPath. An empty list
        /// yields false.
        /// </summary>
        private bool IsRenleniaSandBoxFolder(string filePath, List<NSSandbox> allSandboxes)
        {
            foreach (var item in allSandboxes)
            {
                if (DirectoryUtils.IsDescendant(item.LocalAbsPath, filePath, true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks every path under every signed-in user's root, the active user included, and stops
        /// at the first folder that contains the path.
        /// </summary>
        private bool IsRenleniaUserBaseFolder(string filePath)
        {
            foreach (var item in SignedInUsers.Instance.GetAllUserPaths())
            {
                foreach (var folder in item.AllPathsUnderUserRoot)
                {
                    if (DirectoryUtils.IsDescendant(folder, filePath, true))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

    }
}
