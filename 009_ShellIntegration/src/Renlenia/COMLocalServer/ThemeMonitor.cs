using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Renlenia.COMLocalServer.NamedPipe;

namespace Renlenia.COMLocalServer
{
    /// <summary>
    /// What the menu needs to know about the desktop: the light/dark theme settings of Windows
    /// (HKCU Themes\Personalize) and the client's sync folders, asked over the overlay pipe; the
    /// last folder the client lists is its mirror folder, in which shortcuts stand for sync folders.
    /// </summary>
    internal sealed class ThemeMonitor
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private static readonly Lazy<ThemeMonitor> LazyInstance = new Lazy<ThemeMonitor>(() =>
        {
            var monitor = new ThemeMonitor();
            monitor.Refresh();
            return monitor;
        });

        public static ThemeMonitor Instance => LazyInstance.Value;

        /// <summary>Null when Windows has no setting (light is the default).</summary>
        public bool? SystemUsesLightTheme { get; private set; }

        public bool AppsUseLightTheme { get; private set; } = true;

        /// <summary>Menus are drawn on the apps' background, white in the light theme.</summary>
        public bool BackgroundIsWhite => AppsUseLightTheme;

        public IReadOnlyList<string> Paths { get; private set; } = new string[0];

        public string LastPath => Paths.LastOrDefault();

        public void Refresh()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
            {
                var system = key?.GetValue("SystemUsesLightTheme");
                SystemUsesLightTheme = system == null ? (bool?)null : Convert.ToInt32(system) != 0;
                var apps = key?.GetValue("AppsUseLightTheme");
                AppsUseLightTheme = apps == null || Convert.ToInt32(apps) != 0;
            }

            Paths = IconOverlayPipeClient.Instance.GetSyncRootPaths();
        }
    }
}
