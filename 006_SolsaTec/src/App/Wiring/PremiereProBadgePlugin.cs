/*
 * Recognises a desktop editor's windows by their window class and turns the main window's title
 * into a path on disk. The constructor sets the process name, window class and title prefix that
 * the base class and the methods here compare against. GetFileFullPath reads the title, cuts off
 * the prefix and trailing asterisks, and returns the first candidate that exists, trying the title
 * path first and then versions with localized known-folder names swapped back. The two check
 * methods match windows by class name alone.
 */
using log4net;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Msaa;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.Adobe.Common;
using Pri.LongPath;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using static SolsaTec.Badge.Common.Msaa.AccessibleObject;
using static SolsaTec.Badge.Common.Win32Interops.WindowInterop;

namespace App.Wiring
{
    internal class PremiereProBadgePlugin : AdobePluginBase
    {
        private const string PremiereName = "Adobe Premiere Pro";
        private const string PremierseProTip = "Premiere Pro";
        private const string PremierProFilenameTipPrefix = "Adobe Premiere Pro 2022 - ";
        private static readonly ILog logger = LogManager.GetLogger(typeof(PremiereProBadgePlugin));

        public PremiereProBadgePlugin(MsaaEventSource msaaEventSource) : base(msaaEventSource)
        {
            ProcessName = "Adobe Premiere Pro";
            WindowClassName = "Premiere Pro";

            WindowTilePrefix = "Adobe Premiere Pro 2022 - ";
        }

        public override string Name => "Adobe Premiere Pro";

        public override string GetFileFullPath(IntPtr hWnd)
        {
            var len = NativeMethods.GetWindowTextLength(hWnd);
            var windowTitle = new StringBuilder(len + 1);
            NativeMethods.GetWindowText(hWnd, windowTitle, len + 1);
            // A title no longer than the prefix has no file part, so an empty string is returned;
            // the leading characters are skipped by length alone, without comparing them to the
            // prefix.
            if (windowTitle.Length <= WindowTilePrefix.Length) return string.Empty;
            // Example: a title of the prefix followed by "C:\Work\Clip.prproj*" yields
            // "c:\work\clip.prproj".
            var path = windowTitle.ToString().Substring(WindowTilePrefix.Length).TrimEnd('*').ToLower();
            if (logger.IsDebugEnabled) { logger.Debug($"{nameof(PremiereProBadgePlugin)}::{nameof(GetFileFullPath)} path:{path}"); }
            if (File.Exists(path)) return path;
            var localPath = path.ToLower();
            // Each map entry pairs a key with a localized value; entries whose value starts the
            // path are tried in turn, each replacement building on the previous one, and the
            // lowercased title path is returned if none exists.
            var knownFolderPath = LocalizedKnownFolder.Instance.LocalizedPathMap
                .Where(x => localPath.StartsWith(x.Value, StringComparison.OrdinalIgnoreCase));
            foreach (var knownPath in knownFolderPath)
            {
                localPath = localPath.Replace(knownPath.Value.ToLower(), knownPath.Key.ToLower());
                if (File.Exists(localPath)) { return localPath; }
            }
            return path;
        }

        public override bool CheckHWndFromAdobe(IntPtr hWnd)
        {
            // Tests the class name found for the window's ancestor, so windows nested under the
            // main window also match.
            return GetAncestorWindowClassName(hWnd) == WindowClassName;
        }

        public override bool CheckHWndIsAncestorWindow(IntPtr hWnd)
        {
            // Only the window itself is tested here; a null or empty class name counts as no
            // match.
            var className = WindowInterop.GetWindowClassName(hWnd);
            if (string.IsNullOrEmpty(className)) return false;
            return className == WindowClassName;
        }
    }
}
