using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Microsoft.Win32;

namespace SyvoNor.Utils
{
    /// <summary>
    /// The registry entries the client reads and writes: its folder shortcuts under "This PC",
    /// its overlay handlers' rank, start-on-boot entries, installer values and Explorer settings.
    /// </summary>
    public static class RegistryUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RegistryUtils));

        private const string RENLENIA_KEY = @"Software\Renlenia";
        private const string AUTO_REMIND_FIX_OVERLAY_VALUE = "AutoRemindFixOverlay";
        private const string CLASSES_CLSID_KEY = @"Software\Classes\CLSID";
        private const string MY_COMPUTER_NAMESPACE_KEY = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MyComputer\NameSpace";
        private const string OVERLAY_IDENTIFIERS_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";
        private const string RUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string EXPLORER_ADVANCED_KEY = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
        private const string OUTLOOK_ADDIN_KEY = @"Software\Microsoft\Office\Outlook\Addins\Renlenia Outlook Add-In";
        private const string NORLERIO_KEY = @"SOFTWARE\NorleRio";

        // Explorer shows the overlays of the first 15 handlers in name order only.
        private const int MAX_DISPLAYED_OVERLAYS = 15;

        // The shell's folder-shortcut object: a CLSID whose instance points at a target folder.
        private const string FOLDER_SHORTCUT_CLSID = "{0E5AAE11-A475-4c5b-AB00-C66DE400274E}";

        public static string NextCLSID()
        {
            return Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        /// <summary>
        /// Shows the folder under "This PC" through a per-user folder shortcut with its own icon.
        /// </summary>
        public static void SetShortcutToMyComputer(string clsid, string targetPath, string iconPath)
        {
            using (RegistryKey clsidKey = Registry.CurrentUser.CreateSubKey(CLASSES_CLSID_KEY + "\\" + clsid))
            {
                clsidKey.SetValue(null, Path.GetFileName(targetPath.TrimEnd('\\')));
                clsidKey.SetValue("System.IsPinnedToNameSpaceTree", 1, RegistryValueKind.DWord);
                using (RegistryKey icon = clsidKey.CreateSubKey("DefaultIcon"))
                {
                    icon.SetValue(null, iconPath ?? string.Empty);
                }
                using (RegistryKey server = clsidKey.CreateSubKey("InProcServer32"))
                {
                    server.SetValue(null, @"%SystemRoot%\system32\shell32.dll", RegistryValueKind.ExpandString);
                }
                using (RegistryKey instance = clsidKey.CreateSubKey("Instance"))
                {
                    instance.SetValue("CLSID", FOLDER_SHORTCUT_CLSID);
                    using (RegistryKey bag = instance.CreateSubKey("InitPropertyBag"))
                    {
                        bag.SetValue("Attributes", 0x11, RegistryValueKind.DWord);
                        bag.SetValue("TargetFolderPath", targetPath);
                    }
                }
                using (RegistryKey shellFolder = clsidKey.CreateSubKey("ShellFolder"))
                {
                    shellFolder.SetValue("Attributes", unchecked((int)0xF080004D), RegistryValueKind.DWord);
                }
            }
            using (RegistryKey ns = Registry.CurrentUser.CreateSubKey(MY_COMPUTER_NAMESPACE_KEY + "\\" + clsid))
            {
                ns.SetValue(null, Path.GetFileName(targetPath.TrimEnd('\\')));
            }
        }

        public static bool TryDeleteShortcut(string clsid)
        {
            if (string.IsNullOrEmpty(clsid))
            {
                return false;
            }
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(MY_COMPUTER_NAMESPACE_KEY + "\\" + clsid, false);
                Registry.CurrentUser.DeleteSubKeyTree(CLASSES_CLSID_KEY + "\\" + clsid, false);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Failed to delete shortcut " + clsid, e);
                return false;
            }
        }

        public static bool ShouldAutoShowFixOverlayPrompt()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RENLENIA_KEY))
            {
                object value = key?.GetValue(AUTO_REMIND_FIX_OVERLAY_VALUE);
                return value == null || Convert.ToInt32(value) != 0;
            }
        }

        /// <summary>
        /// Stores whether the fix-overlay prompt may show itself; true when the value changed.
        /// </summary>
        public static bool SetAutoRemindFixOverlay(bool enabled)
        {
            bool before = ShouldAutoShowFixOverlayPrompt();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RENLENIA_KEY))
            {
                key.SetValue(AUTO_REMIND_FIX_OVERLAY_VALUE, enabled ? 1 : 0, RegistryValueKind.DWord);
            }
            return before != enabled;
        }

        private static List<string> GetOverlayIdentifiers()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(OVERLAY_IDENTIFIERS_KEY))
            {
                return key == null
                    ? new List<string>()
                    : key.GetSubKeyNames().OrderBy(n => n, StringComparer.Ordinal).ToList();
            }
        }

        private static bool IsRenleniaOverlay(string name)
        {
            return name.IndexOf("Renlenia", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True when the client's overlay handlers come before every other handler.
        /// </summary>
        public static bool IsRenleniaOverlaysOnTop()
        {
            List<string> names = GetOverlayIdentifiers();
            int ours = names.Count(IsRenleniaOverlay);
            return ours > 0 && names.Take(ours).All(IsRenleniaOverlay);
        }

        /// <summary>
        /// True when all of the client's overlay handlers are among those Explorer shows.
        /// </summary>
        public static bool CanRenleniaOverlaysBeDisplayed()
        {
            List<string> names = GetOverlayIdentifiers();
            return names.Any(IsRenleniaOverlay) && names.Skip(MAX_DISPLAYED_OVERLAYS).All(n => !IsRenleniaOverlay(n));
        }

        public static bool IsAppStartOnBoot(string appName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RUN_KEY))
            {
                return key?.GetValue(appName) != null;
            }
        }

        public static bool DisableAppStartOnBoot(string appName)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RUN_KEY, true))
                {
                    key?.DeleteValue(appName, false);
                }
                return !IsAppStartOnBoot(appName);
            }
            catch (Exception e)
            {
                Log.Warn("Failed to disable start on boot of " + appName, e);
                return false;
            }
        }

        public static bool IsHideFileExtEnabled()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(EXPLORER_ADVANCED_KEY))
            {
                object value = key?.GetValue("HideFileExt");
                return value != null && Convert.ToInt32(value) != 0;
            }
        }

        public static bool IsOutlookAddinInstalled()
        {
            return !string.IsNullOrEmpty(GetOutlookAddInInstallLocation());
        }

        /// <summary>
        /// The folder of the add-in's manifest ("file:///dir/Manifest.xml|..."), or null.
        /// </summary>
        public static string GetOutlookAddInInstallLocation()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(OUTLOOK_ADDIN_KEY))
            {
                string manifest = key?.GetValue("Manifest") as string;
                if (string.IsNullOrEmpty(manifest))
                {
                    return null;
                }
                string path = manifest.Split('|')[0];
                if (path.StartsWith("file:///", StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring("file:///".Length);
                }
                return Path.GetDirectoryName(path.Replace('/', Path.DirectorySeparatorChar));
            }
        }

        public static string TryGetNorleRioInstallLocation()
        {
            return ReadString(Registry.LocalMachine, NORLERIO_KEY, "InstallLocation");
        }

        public static string TryGetUserUniqueId()
        {
            return ReadString(Registry.CurrentUser, RENLENIA_KEY, "UniqueId");
        }

        public static string TryGetInstallChannel()
        {
            return ReadString(Registry.LocalMachine, RENLENIA_KEY, "Channel");
        }

        /// <summary>
        /// The language (LCID) chosen in the installer.
        /// </summary>
        public static bool TryGetInstallLanguage(out int languageId)
        {
            return int.TryParse(ReadString(Registry.LocalMachine, RENLENIA_KEY, "Language"), out languageId) && languageId > 0;
        }

        public static bool IsRegistryKeyExists(RegistryHive hive, string path)
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey key = root.OpenSubKey(path))
            {
                return key != null;
            }
        }

        public static void CreateSubKeyTree(RegistryKey root, string path)
        {
            using (root.CreateSubKey(path))
            {
            }
        }

        private static string ReadString(RegistryKey root, string path, string name)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(path))
                {
                    return key?.GetValue(name)?.ToString();
                }
            }
            catch (Exception e)
            {
                Log.Info("Failed to read " + path + "\\" + name, e);
                return null;
            }
        }
    }
}
