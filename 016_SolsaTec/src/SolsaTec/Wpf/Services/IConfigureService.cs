/*
 * Defines the contract for application settings: a service exposing each option as a configure
 * item, mostly ConfigureItem<bool>, and an item interface that raises property-change
 * notifications and exposes an IsChanged flag.
 */
using System.ComponentModel;
using SolsaTec.Wpf.Helpers;
using SolsaTec.Helpers;

namespace SolsaTec.Wpf.Services {
    public interface IConfigureService {
        ProxyConfigureItem Proxy { get; }
        StorageConfigureItem Storage { get; }
        ConfigureItem<bool> IsShutdownOnIdle { get; }
        ConfigureItem<bool> IsSyncPaused { get; }
        ConfigureItem<bool> AutoStart { get; }
        ConfigureItem<bool> EnableLANSync { get; }
        ConfigureItem<bool> IsNotifyOnFilesUpdated { get; }
        ConfigureItem<bool> IsDirectOpen { get; }
        ConfigureItem<bool> IsExperimental { get; }
        ConfigureItem<bool> EnableSafeGuard { get; }
        ConfigureItem<bool> EnableFileProtectionLock { get; }
        ConfigureItem<GlobalHotKey>  SearchHotkey { get; }
        ConfigureItem<bool> AutoUploadLockedFile { get; }
    }

    public interface IConfigureItem : INotifyPropertyChanged {
        bool IsChanged { get; }
        bool IsAutoSave { get; set; }

        /// <summary>
        /// Save and Restore both default force to false, so callers omitting the argument pass
        /// false.
        /// </summary>
        void Save(bool force = false);
        void Restore(bool force = false);
    }
}
