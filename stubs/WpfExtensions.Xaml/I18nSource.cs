// Stand-in for WpfExtensions.Xaml's I18nSource (the package is not served here): a localized text
// named by a ComponentResourceKey, read through I18nManager in the current interface culture; it
// tells bindings to read it again when that culture changes.
using System.ComponentModel;
using System.Windows;

namespace WpfExtensions.Xaml
{
    public class I18nSource : INotifyPropertyChanged
    {
        private readonly ComponentResourceKey _key;

        public I18nSource(ComponentResourceKey key)
        {
            _key = key;
            I18nManager.Instance.CurrentUICultureChanged += (_, __) =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Value => I18nManager.Instance.Get(_key);

        public static implicit operator I18nSource(ComponentResourceKey key) => new I18nSource(key);

        public override string ToString() => Value?.ToString() ?? string.Empty;
    }
}
