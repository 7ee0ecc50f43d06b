using System;
using Windows.Storage.Provider;

namespace ShellIntegration
{
    /// <summary>A command of the sync-status flyout; invoking it runs CommandAction.</summary>
    public class StatusUICommand : IStorageProviderUICommand
    {
        public StatusUICommand(string label, Uri icon, StorageProviderUICommandState state, string description)
        {
            Label = label;
            Icon = icon;
            State = state;
            Description = description;
        }

        public string Label { get; set; }

        public string Description { get; set; }

        public Uri Icon { get; set; }

        public StorageProviderUICommandState State { get; set; }

        public Action CommandAction { get; set; }

        public void Invoke()
        {
            CommandAction?.Invoke();
        }
    }
}
