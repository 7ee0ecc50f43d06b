using System;
using System.Linq;
using System.Windows;

namespace SolsaTec.Badge.Helpers
{
    /// <summary>
    /// Switches the badge between the client's themes (ThemeId as the client sends it: 0 light,
    /// 1 dark) by swapping the theme dictionary in the application resources.
    /// </summary>
    public static class ThemeHelper
    {
        private const string ThemeFolder = "/SolsaTec.Badge;component/UI/Themes/";

        public static event EventHandler ThemeChanged;

        public static int CurrentThemeId { get; private set; } = -1;

        public static void SwitchTheme(int themeId)
        {
            if (themeId == CurrentThemeId) return;
            CurrentThemeId = themeId;
            var app = Application.Current;
            app?.Dispatcher.Invoke(() =>
            {
                var dictionaries = app.Resources.MergedDictionaries;
                foreach (var old in dictionaries.Where(d => d.Source?.OriginalString.StartsWith(ThemeFolder, StringComparison.Ordinal) == true).ToList())
                {
                    dictionaries.Remove(old);
                }
                var name = themeId == 1 ? "Dark.xaml" : "Light.xaml";
                dictionaries.Add(new ResourceDictionary { Source = new Uri(ThemeFolder + name, UriKind.Relative) });
            });
            ThemeChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
