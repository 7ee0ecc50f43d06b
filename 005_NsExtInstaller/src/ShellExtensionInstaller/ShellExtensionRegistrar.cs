/*
 * Registers or removes a shell namespace extension from the command line. It runs external
 * registration executables, then edits registry keys named after one fixed CLSID. Main fills in
 * default arguments, and DoJob sends control either to the branch that moves the CLSID subtree
 * between locations or to install/uninstall. Install/uninstall waits for each registration process
 * to exit, then sets or deletes the pinned-to-namespace-tree flag. It then either adds the My
 * Computer namespace entry or deletes the CLSID subkeys from several parent keys. The move branch
 * uses RegistryKeyExtensions to copy the subtree recursively in each registry view, deletes the
 * old tree and sets a shellfolder Attributes value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using log4net;
using Microsoft.Win32;
using NsExtInstaller;
using Renlenia.Common;
using SyvoNor.Utils;

namespace ShellExtensionInstaller
{
    internal class ShellExtensionRegistrar
    {
        /// <summary>
        /// Subkey name used for every CLSID key this class creates, moves or deletes.
        /// </summary>
        private const string MY_COMPUTER_ROOT_CLSID = "{C18463BF-812E-4BA5-ABD3-C5EA6C473AE2}";
        private const string CLOUD_FILE_CHECKER_DLL = "System.IsPinnedToNamespaceTree";
        private const string NAMESPACE_EXTENSION_DLL = "Renlenia.ShellNamespace.dll";
        private const string EZ_NAMESPACE_EXTENSION_DLL = "LogicNP.EZNamespaceExtensions.dll";
        /// <summary>
        /// In DoJob this executable is always launched first; the /exefilename argument picks
        /// between it and the x86 name.
        /// </summary>
        private const string REGISTER_EXTENSION_DOT_NET_40_EXE = "RegisterExtensionDotNet40.exe";
        private const string REGISTER_EXTENSION_DOT_NET_40_X86_EXE = "RegisterExtensionDotNet40_x86.exe";
        private const string CLSID = "CLSID";
        private const string WOW6432NODE_CLSID = @"WOW6432Node\CLSID";

        private const string MY_COMPUTER_NAMESPACE_KEY =
            @"Software\Microsoft\Windows\CurrentVersion\Explorer\MyComputer\NameSpace";

        private const string DESKTOP_NAMESPACE_KEY =
            @"Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace";

        private const string
            HIDE_DESKTOP_ICONS_NEW_START_PANEL_KEY =
                @"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\NewStartPanel";

        /// <summary>
        /// Shared by all static methods; most failures are logged here rather than rethrown.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Folder of the running assembly; used as the default installation directory when no
        /// directory argument is passed.
        /// </summary>
        private static readonly string _installationDirectory =
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        private static void Main(string[] args)
        {
            // With no arguments the run behaves as "Install All" on the assembly's own folder.
            foreach (var arg in args) _logger.Info("Exe args: " + arg);
            if (args.Length == 0)
                args = new[] { "Install All", _installationDirectory };
            DoJob(args);
        }

        private static void DoJob(string[] args)
        {
            // Leading switch characters are stripped, so "--Uninstall", "/Uninstall" and
            // "Uninstall" all select the same option.
            var option = args[0].TrimStart('-', '/', '\\');
            if (option.Equals("RestoreExplorerDefaultCLSID", StringComparison.OrdinalIgnoreCase))
            {
                // This option skips the registration executables entirely and only moves the CLSID
                // subtree.
                StartEnsuringClsidOnHKLM();
            }
            else
            {
                var isUninstall = option.Equals("Uninstall", StringComparison.InvariantCultureIgnoreCase)
                                  || option.Equals("UnregDLL", StringComparison.InvariantCultureIgnoreCase);
                // Uninstall options bypass the check; any other option must pass HasValidOption,
                // which returns true for many unrecognised strings as well.
                if (!isUninstall && !HasValidOption(option))
                {
                    _logger.Info("Invalid option.");
                    return;
                }

                // The quote is trimmed before the backslashes, so an argument like C:\App\"
                // becomes C:\App.
                var installationDevDir = args.Length > 1
                    ? args[1].TrimEnd('"').TrimEnd('\\')
                    : _installationDirectory;
                _logger.Info("Installation directory: " + installationDevDir);
                // The /exefilename value depends on the mode: uninstall passes the non-x86 name,
                // install passes the x86 name.
                var regasm = isUninstall
                    ? REGISTER_EXTENSION_DOT_NET_40_EXE
                    : REGISTER_EXTENSION_DOT_NET_40_X86_EXE;
                var startInfo = new ProcessStartInfo
                {
                    WorkingDirectory = installationDevDir,
                    FileName = REGISTER_EXTENSION_DOT_NET_40_EXE,
                    Arguments =
                        "/exefilename:" + regasm + " /dllfilename:" + Renlenia.Common.NamespaceExtension.DllName +
                        " /dllfilename2:" + EZ_NAMESPACE_EXTENSION_DLL +
                        " /signkeyfile:" + NAMESPACE_EXTENSION_DLL + ".pfx",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = false,
                    UseShellExecute = false
                };
                try
                {
                    // WaitForExit blocks until registration finishes, so the registry edits below
                    // run only after it; a null process skips the wait.
                    Process.Start(startInfo)?.WaitForExit();
                    _logger.Info("Executed `RegisterExtensionDotNet40_x86.exe");
                    if (BasicUtils.Is64BitOperatingSystem)
                    {
                        // On 64-bit systems the same arguments are passed a second time, now with
                        // the x86 executable's full path as the program.
                        var path = Path.Combine(installationDevDir, REGISTER_EXTENSION_DOT_NET_40_X86_EXE);
                        startInfo.FileName = path;
                        Process.Start(startInfo)?.WaitForExit();
                        _logger.Info("Executed `RegisterExtensionDotNet40.exe");
                    }

                    // Install cloud file checker on both OS types
                    InstallCloudFileChecker(MY_COMPUTER_ROOT_CLSID, isUninstall);

                    // InstallCloudFileChecker catches its own errors, so a failure there still
                    // lets the CLSID step below run.
                    _logger.Info("Executed `ClsidCloningForNamespaceExtension.exe");

                    if (isUninstall)
                        RestoreClsid();
                    else
                        SetClsidToRenleniaMyComputer(MY_COMPUTER_ROOT_CLSID);
                }
                catch (Exception ex)
                {
                    // Catches failures from process start and from SetClsidToRenleniaMyComputer
                    // beyond access denial; the program then returns normally.
                    _logger.Error("Installation " + (isUninstall ? "Uninstall" : "Install All") + "Failed.", ex);
                }
            }
        }

        private static void RestoreClsid()
        {
            // Each removal catches and logs its own errors, so one failing parent key does not
            // stop the later removals.
            RemoveMyComputerClsidKey(Registry.ClassesRoot, CLSID);
            RemoveMyComputerClsidKey(Registry.ClassesRoot, WOW6432NODE_CLSID);
            RemoveMyComputerClsidKey(Registry.LocalMachine, DESKTOP_NAMESPACE_KEY);
            RemoveMyComputerClsidKey(Registry.LocalMachine, HIDE_DESKTOP_ICONS_NEW_START_PANEL_KEY);
            RemoveMyComputerClsidKey(Registry.LocalMachine, MY_COMPUTER_NAMESPACE_KEY);
            RemoveRegistryKey(Registry.LocalMachine, MY_COMPUTER_NAMESPACE_KEY, MY_COMPUTER_ROOT_CLSID);
            // The path here is the CLSID itself, so this targets HKLM\{clsid}\{clsid}.
            RemoveMyComputerClsidKey(Registry.LocalMachine, MY_COMPUTER_ROOT_CLSID);
        }

        private static void RemoveMyComputerClsidKey(RegistryKey registry, string path)
        {
            RemoveRegistryKey(registry, path, MY_COMPUTER_ROOT_CLSID);
        }

        /// <summary>
        /// Deletes registry\path\subKey and everything under it. A missing path makes OpenSubKey
        /// return null, and the false flag keeps a missing subKey from throwing, so absent keys are
        /// no-ops.
        /// </summary>
        private static void RemoveRegistryKey(RegistryKey registry, string path, string subKey)
        {
            if (registry == null)
                return;

            if (string.IsNullOrEmpty(path))
                return;

            try
            {
                // Opened writable because DeleteSubKeyTree needs write access on the parent.
                using (var regKey = registry.OpenSubKey(path, true))
                {
                    regKey?.DeleteSubKeyTree(subKey, false);
                }
            }
            catch (Exception ex)
            {
                _logger.Info(
                    string.Format(
                        "Failed when setting the CLSID for registry path `{0}` from subessesion `{1}` of`{2}`", registry,
                        path, subKey), ex);
            }
        }

        /// <summary>
        /// Writes the flag under the native CLSID key, and on 64-bit systems also under the
        /// WOW6432Node copy.
        /// </summary>
        private static void InstallCloudFileChecker(string clsid, bool isUnintall)
        {
            try
            {
                SetCloudFileChecker(@"CLSID\" + clsid, isUnintall);
                if (BasicUtils.Is64BitOperatingSystem)
                    SetCloudFileChecker(@"WOW6432Node\CLSID\" + clsid, isUnintall);

                _logger.Info("Executed InstallCloudFileChecker");
            }
            catch (Exception e)
            {
                _logger.Error("Execute InstallCloudFileChecker failed.", e);
            }
        }

        private static void SetCloudFileChecker(string subKey, bool isUninstall)
        {
            // CreateSubKey is used even when uninstalling, so the CLSID key is created if it is
            // absent before the value is removed.
            using (var clsidKey = Registry.ClassesRoot.CreateSubKey(subKey))
            {
                if (clsidKey == null)
                    return;

                if (isUninstall)
                {
                    // The false flag makes a missing value a no-op instead of an exception.
                    clsidKey.DeleteValue("System.IsPinnedToNameSpaceTree", false);
                }
                else
                {
                    clsidKey.SetValue("System.IsPinnedToNameSpaceTree", 1, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// Adds an empty HKLM ...\MyComputer\NameSpace\{clsid} key; the new subkey handle is
        /// disposed at once.
        /// </summary>
        private static void SetClsidToRenleniaMyComputer(string clsid)
        {
            try
            {
                using (var registryKey = Registry.LocalMachine.CreateSubKey(MY_COMPUTER_NAMESPACE_KEY))
                {
                    if (registryKey != null)
                        registryKey.CreateSubKey(clsid)?.Dispose();
                }
            }
            catch (UnauthorizedAccessException e)
            {
                _logger.Warn("FATAL!", e);
            }
        }

        /// <summary>
        /// Checks whether the CLSID key exists under HKLM Software\Classes\CLSID;
        /// StartEnsuringClsidOnHKLM uses the result to pick which location to move from.
        /// </summary>
        public static bool IsNamespaceExtensionRegistered()
        {
            var targetRegPath = $@"Software\Classes\CLSID\{MY_COMPUTER_ROOT_CLSID}";
            return RegistryUtils.IsRegistryKeyExists(RegistryHive.LocalMachine, targetRegPath);
        }

        private static void StartEnsuringClsidOnHKLM()
        {
            // If the HKLM CLSID key exists the source is Hkcu, otherwise Hklm, and the destination
            // is always the other one.
            var oldTarget =
                IsNamespaceExtensionRegistered()
                    ? NamespaceExtTarget.Hkcu
                    : NamespaceExtTarget.Hklm;
            _logger.Info("Ensure namespace is on: " + oldTarget);
            var newTarget = oldTarget == NamespaceExtTarget.Hklm ? NamespaceExtTarget.Hkcu : NamespaceExtTarget.Hklm;
            // The format string has one placeholder, so the path is Software\Classes\CLSID
            // followed by the enum name, for example Software\Classes\CLSID\Hkcu.
            var oldRegPath = string.Format(@"Software\Classes\CLSID\{0}", oldTarget.ToString(), MY_COMPUTER_ROOT_CLSID);
            var newRegPath = string.Format(@"Software\Classes\CLSID\{0}", newTarget.ToString(), MY_COMPUTER_ROOT_CLSID);

            try
            {
                // Attributes becomes 1 when moving to Hklm and 0 when moving to Hkcu.
                var setXp64FolderViewOName = newTarget != NamespaceExtTarget.Hkcu ? 1 : 0;
                // On 64-bit systems both the 64-bit and 32-bit views of HKLM get the same move and
                // Attributes update.
                if (BasicUtils.Is64BitOperatingSystem)
                {
                    // Case 1 - 64-bit OS
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    {
                        MoveClsidOnRegistryHive(baseKey, oldRegPath, newRegPath);
                        SetXp64FolderViewOName(baseKey, setXp64FolderViewOName);
                    }

                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {
                        MoveClsidOnRegistryHive(baseKey, oldRegPath, newRegPath);
                        SetXp64FolderViewOName(baseKey, setXp64FolderViewOName);
                    }
                }
                else
                {
                    // Case 2 - 32-bit OS
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                    {
                        MoveClsidOnRegistryHive(baseKey, oldRegPath, newRegPath);
                        SetXp64FolderViewOName(baseKey, setXp64FolderViewOName);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Fatal(
                    string.Format("FATAL: Cannot move registry for Renlenia on {0}", oldTarget),
                    e);
                // A failed move ends the process with exit code -1; this includes exceptions
                // rethrown by the copy's fallback.
                Environment.Exit(-1);
            }
        }

        /**
         * Moving from old key to new key
         */
        private static void MoveClsidOnRegistryHive(RegistryKey baseKey, string oldKey, string newKey)
        {
            // Both keys are opened before either is checked, so the target path is created even
            // when the source is missing.
            using (var source = baseKey.OpenSubKey(oldKey))
            using (var target = baseKey.CreateSubKey(newKey))
            {
                if (source == null)
                {
                    _logger.Warn(string.Format("Cannot open source regpath: {0} on {1}", oldKey, baseKey.View));
                    // Returning here also skips the delete below, so the old tree is kept when
                    // either key fails to open.
                    return;
                }
                else if (target == null)
                {
                    _logger.Warn(string.Format("Cannot create target regpath: {0} on {1}", newKey, baseKey.View));
                    return;
                }
                else
                {
                    // Maps each source key to the same relative position under newKey. With source
                    // named ...\CLSID\Hkcu, child ...\CLSID\Hkcu\Shell maps to newKey + "\Shell",
                    // and the source itself maps to newKey. The fallback rethrows, so copy errors
                    // stop the move before the delete.
                    RegistryKeyExtensions.CopyToRecursively(source,
                        name => baseKey.CreateSubKey(newKey + name.Substring(source.Name.Length)), e => throw e);
                }
            }

            // Reached only after a complete copy; false makes an already missing old key a no-op.
            baseKey.DeleteSubKeyTree(oldKey, false);
        }

        private static void SetXp64FolderViewOName(RegistryKey baseKey, int value)
        {
            try
            {
                // Created under the base key's root CLSID key, using the extension's DLL name as
                // the subkey.
                var xpFolderView =
                    baseKey.CreateSubKey(
                        @"CLSID\" + NamespaceExtension.DllName + @"\shellfolder");
                try
                {
                    if (xpFolderView == null)
                    {
                        _logger.Warn(string.Format("Warning: xp-64 hack have failed on {0}", baseKey.View));
                    }
                    else
                    {
                        xpFolderView.SetValue(@"Attributes", value, RegistryValueKind.DWord);
                    }
                }
                finally
                {
                    xpFolderView?.Dispose();
                }
            }
            catch (Exception e)
            {
                // Unlike a failed move, a failure here is only warned about, and the run
                // continues.
                _logger.Warn(string.Format("Warning: xp-64 hack have failed on {0}", baseKey.View), e);
            }
        }

        private static bool HasValidOption(string option)
        {
            try
            {
                // Where cloud files are unsupported, every option counts as valid.
                if (!CloudFileUtils.IsCloudFileSupported)
                    return true;

                // This is a case-sensitive prefix match, so "installcloudfilechecker" falls
                // through to the CLSID check.
                if (option.StartsWith("InstallCloudFileChecker"))
                    return true;
                // Any other option is valid only if HKCR\CLSID can be opened read-only; an
                // exception also makes it invalid.
                using (var keyCLSID = Registry.ClassesRoot.OpenSubKey(@"CLSID", false))
                {
                    if (keyCLSID == null)
                        return false;
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Warn("Exception when Registry.ClassesRoot.OpenSubKey(@\"CLSID\", false).", e);
                return false;
            }
        }
    }
}
