/*
 * Backs a favorites tab that lists bookmark files from a folder inside the local sandbox, filters
 * them by typed search terms, and opens or deletes them. Selecting the tab runs the asynchronous
 * refresh command, which rebuilds both the full backup list and the bound list on a worker thread.
 * Typing a search text reruns a filter over the backup list and replaces only the bound list. A
 * blank search text first refreshes from disk, so clearing the box shows every file again. Delete
 * removes the file and its item from both lists.
 */
using SolsaTec.Wpf.Infrastructure.Commands;
using SolsaTec.Wpf.Infrastructure.ViewModels;
using SolsaTec.Wpf.Models;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SolsaTec.Languages;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Unity;

namespace SolsaTec.Wpf.ViewModels
{
    public class FavoritesTabViewModel : ViewModelBase, IAwareTabItemSelectionChanged
    {
        /// <summary>
        /// Only files whose full path ends with this exact, case-sensitive suffix are listed.
        /// </summary>
        private const string BookmarkFileSuffix = ".nslnk";

        private string _searchText;

        private ObservableCollection<FavoritedFileItem> _favoritedFileCollection;

        // Retain a backup collection, and update the bindable collection `_favoritedFileCollection` when
        // user type something in search box.
        private ObservableCollection<FavoritedFileItem> _favoritedFileCollectionBackup;

        public FavoritesTabViewModel(IUnityContainer container) : base(container)
        {
            // Both fields start on the same empty instance, so filtering and deleting have a list
            // to work on before the first refresh.
            _favoritedFileCollectionBackup = FavoritedFileCollection = new ObservableCollection<FavoritedFileItem>();
            RefreshFavoritedFileCollectionCommand = new RelayCommandAsync(() =>
                Task.Run(() =>
                {
                    try
                    {
                        // When the sandbox is not synced this returns false and nothing is
                        // assigned, so the lists keep whatever they held before.
                        if (GetFavoriteFolder(out var path))
                        {
                            if (Directory.Exists(path))
                            {
                                // Remember to filter out invalid items
                                var items = Directory.EnumerateFiles(path)
                                    .Where(c => c.EndsWith(BookmarkFileSuffix))
                                    .Select(c => new FavoritedFileItem(c))
                                    .ToArray();
                                // One instance goes to both fields; the property setter raises
                                // change notification so the view rebinds, while later searches
                                // replace only the bound list.
                                _favoritedFileCollectionBackup = FavoritedFileCollection =
                                    new ObservableCollection<FavoritedFileItem>(items);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("List files from favorite folder fail", e);
                        // On failure both lists become one new empty instance instead of showing
                        // stale entries.
                        _favoritedFileCollectionBackup = FavoritedFileCollection =
                            new ObservableCollection<FavoritedFileItem>();
                    }
                }), null);
            // Wrapped with a 0.2 second throttle, and enabled only while the bookmark file still
            // exists on disk.
            OpenCommand =
                new RelayCommand<FavoritedFileItem>(v => { ShellHelper.OpenFileWithApp(v.LocalPath); },
                        v => File.Exists(v.LocalPath))
                    .Throttle(TimeSpan.FromSeconds(0.2));
            DeleteCommand = new RelayCommand<FavoritedFileItem>(
                v =>
                {
                    File.Delete(v.LocalPath);
                    Logger.Info("Favorited file deleted: " + v.LocalPath);
                    // The item is removed from both lists because searching reads the backup,
                    // which would otherwise bring the deleted item back.
                    FavoritedFileCollection.Remove(v);
                    _favoritedFileCollectionBackup.Remove(v);
                },
                v => File.Exists(v.LocalPath)
            );
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (SetProperty(ref _searchText, value))
                {
                    UpdateSearchText(value);
                }
            }
        }

        public ObservableCollection<FavoritedFileItem> FavoritedFileCollection
        {
            get => _favoritedFileCollection;
            set => SetProperty(ref _favoritedFileCollection, value);
        }

        public RelayCommandAsync RefreshFavoritedFileCollectionCommand { get; }

        public ICommand OpenCommand { get; }
        public ICommand DeleteCommand { get; }

        /// <summary>
        /// Returns true with the favorites folder path under the sandbox's local root. If there is
        /// no sandbox or its sync state is zero, it returns false and path holds a browse URL
        /// instead of a folder.
        /// </summary>
        private bool GetFavoriteFolder(out string path)
        {
            var sandbox = SandboxInfo.FromSettings();
            sandbox.LoadLocalSandbox();
            var sandboxName = GetSandboxName();
            if (sandbox.Sandbox == null || sandbox.SyncState == 0)
            {
                var url = WebUrlHelper.GetBrowseFileUrl(
                    RenleniaPath.FromObjectNotSynced(sandbox.ToIdentifier(), Path.GetTempPath(), "/" + sandboxName, 
                    false));
                path = url;
                return false;
            }

            path = Path.Combine(sandbox.Sandbox.LocalAbsPath, sandboxName);
            return true;
        }

        /// <summary>
        /// Uses en-US only when the language setting is exactly "en", otherwise zh-CN, and looks up
        /// the folder name in the resources for that culture.
        /// </summary>
        private string GetSandboxName()
        {
            var cultureInfo =
                new System.Globalization.CultureInfo(LocalSettingsStore.Instance.LocalSettings.Language == "en"
                    ? "en-US"
                    : "zh-CN");
            return Resources.ResourceManager.GetString("收藏夹", cultureInfo);
        }

        private async void UpdateSearchText(string queriesText)
        {
            await UpdateSearchTextAsync(queriesText);
        }

        private Task UpdateSearchTextAsync(string queriesText)
        {
            return Task.Run(async () =>
            {
                // A blank query first reloads the backup from disk, then falls through to the
                // filter, which returns every item because there are no terms.
                if (string.IsNullOrEmpty(queriesText) || string.IsNullOrWhiteSpace(queriesText))
                {
                    if (RefreshFavoritedFileCollectionCommand.CanExecute())
                    {
                        await RefreshFavoritedFileCollectionCommand.Execute();
                    }
                }

                FavoritedFileCollection = new ObservableCollection<FavoritedFileItem>(FilterQueriesAsync(queriesText));
            });
        }

        private IEnumerable<FavoritedFileItem> FilterQueriesAsync(string queriesText)
        {
            // Terms are split on spaces with empties dropped, and every term must appear in the
            // file name, ignoring case. For "tax 2020", the name "Tax_2020.nslnk" matches but
            // "tax.nslnk" does not.
            var queries = queriesText.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (_favoritedFileCollectionBackup?.Any() ?? false)
            {
                return _favoritedFileCollectionBackup.Where(item =>
                    queries.All(s => item.FileInfo.FileName.ToLowerInvariant().Contains(s.ToLowerInvariant())));
            }
            else
            {
                return Enumerable.Empty<FavoritedFileItem>();
            }
        }

        /// <summary>
        /// Called when the tab becomes selected. The refresh is skipped while the command reports
        /// it cannot execute.
        /// </summary>
        public async void OnSelected()
        {
            if (RefreshFavoritedFileCollectionCommand.CanExecute())
            {
                await RefreshFavoritedFileCollectionCommand.Execute();
            }
        }

        /// <summary>
        /// Nothing is released on deselection; the lists stay loaded until the next selection
        /// refreshes them.
        /// </summary>
        public void OnUnselected()
        {
        }
    }
}
