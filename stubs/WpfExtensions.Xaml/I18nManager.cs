// Stand-in for WpfExtensions.Xaml's I18nManager (the package is not served here): keeps the
// resource managers the programs add and the current interface culture, and looks up a string
// by its ComponentResourceKey (the key's ResourceId names the resource) in that culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Windows;

namespace WpfExtensions.Xaml
{
    public class CurrentUICultureChangedEventArgs : EventArgs
    {
        public CurrentUICultureChangedEventArgs(CultureInfo oldUICulture, CultureInfo newUICulture)
        {
            OldUICulture = oldUICulture;
            NewUICulture = newUICulture;
        }

        public CultureInfo OldUICulture { get; }

        public CultureInfo NewUICulture { get; }
    }

    public class I18nManager
    {
        private readonly List<ResourceManager> _managers = new List<ResourceManager>();
        private CultureInfo _currentUICulture = CultureInfo.CurrentUICulture;

        public static I18nManager Instance { get; } = new I18nManager();

        public event EventHandler<CurrentUICultureChangedEventArgs> CurrentUICultureChanged;

        public CultureInfo CurrentUICulture
        {
            get => _currentUICulture;
            set
            {
                if (Equals(_currentUICulture, value)) return;
                var old = _currentUICulture;
                _currentUICulture = value;
                CurrentUICultureChanged?.Invoke(this, new CurrentUICultureChangedEventArgs(old, value));
            }
        }

        public void Add(ResourceManager resourceManager)
        {
            lock (_managers)
            {
                if (!_managers.Contains(resourceManager)) _managers.Add(resourceManager);
            }
        }

        /// <summary>The resource named by the key's ResourceId, from the first manager that has it; null if none.</summary>
        public object Get(ComponentResourceKey key)
        {
            var name = key.ResourceId?.ToString();
            lock (_managers)
            {
                foreach (var manager in _managers)
                {
                    try
                    {
                        var value = manager.GetObject(name, _currentUICulture);
                        if (value != null) return value;
                    }
                    catch (MissingManifestResourceException)
                    {
                        // This manager has no resources for the culture; try the next.
                    }
                }
            }
            return null;
        }
    }
}
