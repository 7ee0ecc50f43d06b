// Stand-in for Windows.Storage.Provider (Windows Runtime): sync-root registration info, the status UI
// types Explorer asks a provider for, and StorageProviderSyncRootManager, which here keeps the
// registration where Windows keeps it: HKLM\...\Explorer\SyncRootManager\<id> (Mono's registry).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage.Provider
{
    public enum StorageProviderProtectionMode
    {
        Unknown = 0,
        Personal = 1
    }

    public enum StorageProviderHydrationPolicy
    {
        Partial = 0,
        Progressive = 1,
        Full = 2,
        AlwaysFull = 3
    }

    [Flags]
    public enum StorageProviderHydrationPolicyModifier : uint
    {
        None = 0,
        ValidationRequired = 1,
        StreamingAllowed = 2,
        AutoDehydrationAllowed = 4,
        AllowFullRestartHydration = 8
    }

    public enum StorageProviderPopulationPolicy
    {
        Full = 1,
        AlwaysFull = 2
    }

    [Flags]
    public enum StorageProviderInSyncPolicy : uint
    {
        Default = 0,
        FileCreationTime = 1,
        FileReadOnlyAttribute = 2,
        FileHiddenAttribute = 4,
        FileSystemAttribute = 8,
        DirectoryCreationTime = 16,
        DirectoryReadOnlyAttribute = 32,
        DirectoryHiddenAttribute = 64,
        DirectorySystemAttribute = 128,
        FileLastWriteTime = 256,
        DirectoryLastWriteTime = 512,
        PreserveInsyncForSyncEngine = 2147483648
    }

    public enum StorageProviderHardlinkPolicy : uint
    {
        None = 0,
        Allowed = 1
    }

    public enum StorageProviderState
    {
        InSync = 0,
        Syncing = 1,
        Paused = 2,
        Error = 3,
        Warning = 4,
        Offline = 5
    }

    public enum StorageProviderUICommandState
    {
        Enabled = 0,
        Disabled = 1,
        Hidden = 2
    }

    public sealed class StorageProviderItemPropertyDefinition
    {
        public int Id { get; set; }

        public string DisplayNameResource { get; set; }
    }

    public sealed class StorageProviderSyncRootInfo
    {
        public string Id { get; set; }

        public bool AllowPinning { get; set; }

        public StorageProviderProtectionMode ProtectionMode { get; set; }

        public IStorageFolder Path { get; set; }

        public string DisplayNameResource { get; set; }

        public string IconResource { get; set; }

        public StorageProviderHydrationPolicy HydrationPolicy { get; set; }

        public StorageProviderHydrationPolicyModifier HydrationPolicyModifier { get; set; }

        public StorageProviderPopulationPolicy PopulationPolicy { get; set; }

        public StorageProviderInSyncPolicy InSyncPolicy { get; set; }

        public StorageProviderHardlinkPolicy HardlinkPolicy { get; set; }

        public string Version { get; set; }

        public IBuffer Context { get; set; }

        public Uri RecycleBinUri { get; set; }

        public bool ShowSiblingsAsGroup { get; set; }

        public IList<StorageProviderItemPropertyDefinition> StorageProviderItemPropertyDefinitions { get; } = new List<StorageProviderItemPropertyDefinition>();
    }

    public static class StorageProviderSyncRootManager
    {
        private const string SyncRootManagerKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\SyncRootManager";

        /// <summary>
        /// Records the sync root; the id has the form provider!user-sid!account, and the folder is
        /// kept under UserSyncRoots by the user's sid.
        /// </summary>
        public static void Register(StorageProviderSyncRootInfo syncRootInformation)
        {
            var parts = syncRootInformation.Id.Split('!');
            if (parts.Length < 3 || syncRootInformation.Path == null)
            {
                throw new ArgumentException("The sync root id must be provider!sid!account and the path must be set.");
            }

            using (var key = Registry.LocalMachine.CreateSubKey(SyncRootManagerKey + "\\" + syncRootInformation.Id))
            {
                key.SetValue("DisplayNameResource", syncRootInformation.DisplayNameResource ?? string.Empty);
                key.SetValue("IconResource", syncRootInformation.IconResource ?? string.Empty);
                key.SetValue("Version", syncRootInformation.Version ?? string.Empty);
                key.SetValue("HydrationPolicy", (int)syncRootInformation.HydrationPolicy);
                key.SetValue("PopulationPolicy", (int)syncRootInformation.PopulationPolicy);
                key.SetValue("InSyncPolicy", unchecked((int)syncRootInformation.InSyncPolicy));
                using (var users = key.CreateSubKey("UserSyncRoots"))
                {
                    users.SetValue(parts[1], syncRootInformation.Path.Path);
                }
            }
        }

        /// <exception cref="COMException">No sync root has this id (element not found).</exception>
        public static void Unregister(string id)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(SyncRootManagerKey, true))
            {
                if (key == null || Array.IndexOf(key.GetSubKeyNames(), id) < 0)
                {
                    throw new COMException("Element not found.", unchecked((int)0x80070490));
                }

                key.DeleteSubKeyTree(id);
            }
        }
    }

    public interface IStorageProviderUICommand
    {
        string Label { get; }

        string Description { get; }

        Uri Icon { get; }

        StorageProviderUICommandState State { get; }

        void Invoke();
    }

    public sealed class StorageProviderMoreInfoUI
    {
        public string Message { get; set; }

        public IStorageProviderUICommand Command { get; set; }
    }

    public sealed class StorageProviderStatusUI
    {
        public StorageProviderState ProviderState { get; set; }

        public string ProviderStateLabel { get; set; }

        public Uri ProviderStateIcon { get; set; }

        public IStorageProviderUICommand SyncStatusCommand { get; set; }

        public StorageProviderMoreInfoUI MoreInfoUI { get; set; }

        public IStorageProviderUICommand ProviderPrimaryCommand { get; set; }

        public IList<IStorageProviderUICommand> ProviderSecondaryCommands { get; set; }
    }

    public interface IStorageProviderStatusUISource
    {
        event TypedEventHandler<IStorageProviderStatusUISource, object> StatusUIChanged;

        StorageProviderStatusUI GetStatusUI();
    }

    public interface IStorageProviderStatusUISourceFactory
    {
        IStorageProviderStatusUISource GetStatusUISource(string syncRootId);
    }
}

namespace Windows.Storage.Provider
{
    public sealed class StorageProviderItemProperty
    {
        public int Id { get; set; }

        public string Value { get; set; }

        public string IconResource { get; set; }
    }

    public interface IStorageProviderItemPropertySource
    {
        System.Collections.Generic.IEnumerable<StorageProviderItemProperty> GetItemProperties(string itemPath);
    }
}
