/*
 * Checks which Outlook release is registered and, for release 15 or later, writes per-user
 * registry values meant to keep the add-in enabled: it clears a disable list and adds a policy
 * entry. It also finds the installed add-in through RegistryUtils, either to read the version of
 * its COM DLL or to build the updater path, and points the add-in's Manifest registry value at a
 * new binary folder. Every member is static and keeps no state. Most failures are logged and
 * turned into false, 0 or null, but the updater-path and manifest methods catch nothing.
 */
using Downstream;
using log4net;
using Microsoft.Win32;
using Renlenia.Common;
using SyvoNor;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;


namespace SolsaTec.OutlookAddIn
{
    public static class AddInHelper
    {
        private const string ADD_IN_UPDATER_NAME = "OutlookUpdater.exe";
        private const string COM_DLL_NAME = "MileBex.dll";
        private const string ADD_IN_MANIFEST_REG_PATH = @"HKEY_CURRENT_USER\Software\Microsoft\Office\Outlook\Addins\Renlenia Outlook Add-In";
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AddInHelper));

        /// <summary>
        /// Returns true if an Outlook COM class can be resolved from a ProgID. When the fixed
        /// ProgID fails, it parses each subkey name of the per-user Office key as a number and
        /// retries with the highest one appended. For subkeys 14.0, 15.0 and 16.0 the maximum is
        /// 16, so "16" is appended to the prefix. Names that fail to parse count as 0, and if none
        /// parse, no retry is made.
        /// </summary>
        private static bool TryDetectOutlook()
        {
            try
            {
                var type = Type.GetTypeFromProgID(Constants.OUTLOOK_PROG_ID_14X, false);
                if (type == null)
                {
                    using (var view = Registry.CurrentUser.OpenSubKey(Constants.OFFICE_PATH_14X, false))
                    {
                        if (view != null)
                        {
                            double maxVersion = 0.0;
                            foreach (var name in view.GetSubKeyNames())
                            {
                                double temp;
                                double.TryParse(name, out temp);
                                if (temp > maxVersion)
                                {
                                    maxVersion = temp;
                                }
                            }

                            if (Math.Abs(maxVersion) > 0.0)
                            {
                                type = Type.GetTypeFromProgID(Constants.OUTLOOK_PROG_ID_DOT +
                                    maxVersion.ToString(CultureInfo.InvariantCulture).Replace(",", "."), false);
                            }
                        }
                    }
                }
                return type != null;
            }
            catch (Exception ex)
            {
                LOG.Info(Strings.ERROR_DETECT_OUTLOOK_453213, ex);
            }
            return false;
        }

        /// <summary>
        /// Returns the number after the last dot of the Outlook application key's default value; a
        /// value ending in ".16" gives 16. It returns 0 when the key is missing, the value has no
        /// dot, or the conversion throws, and the caller treats 0 as too old.
        /// </summary>
        private static int DetectOutlookReleaseVersion()
        {
            try
            {
                using (var rk = Registry.ClassesRoot.OpenSubKey(Constants.OUTLOOK_REGISTRY_NAME_Application, false))
                {
                    if (rk != null)
                    {
                        var outlookRelease = rk.GetValue("").ToString();
                        int dotIndex = outlookRelease.LastIndexOf('.');
                        if (dotIndex >= 0)
                        {
                            outlookRelease =
                                outlookRelease.Remove(0, dotIndex + 1);
                            return Convert.ToInt32(outlookRelease);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Info(Strings.ERROR_DETECT_OUTLOOK_RELEASEVERSION, ex);
            }
            return 0;
        }

        /// <summary>
        /// Needs release 15 or later and a resolvable Outlook ProgID, then works in two stages: it
        /// writes the override value into the add-in's HKCU key, then handles the resiliency policy
        /// key. The first write is kept even if the second stage returns false.
        /// </summary>
        public static bool TryAlwaysEnalbeOutlookAddIn()
        {
            int officeRelease = DetectOutlookReleaseVersion();
            LOG.Info(string.Format(Strings.DETECT_OUTLOOK_RELEASE_414587, officeRelease));
            if (officeRelease < 15)
            {
                return false;
            }

            //未知的office版本直接返回假
            if (!TryDetectOutlook())
            {
                LOG.Info(Strings.ERROR_CANNOT_DETECT_OUTLOOK_3453601);
                return false;
            }

            try
            {
                string officePath = string.Format(Constants.OFFICE_PATH_153X, officeRelease);
                string policyPath = Path.Combine(officePath, Constants.RESILIENCY_REGISTRY_PATH);
                string defaultPath = Path.Combine(officePath, Constants.DISABLELIST_REGISTRY_PATH);
                string hkcuPath = Path.Combine(Constants.OFFICE_HKCU_PATH, Constants.OUTLOOK_ADDIN_NAME);

                // The add-in key is opened for writing but never created. If it is absent, the
                // add-in counts as not installed and nothing is written.
                using (var rk = Registry.CurrentUser.OpenSubKey(hkcuPath, true))
                {
                    //检查是否存在相关的重载启用信息
                    if (rk == null)
                    {
                        LOG.Info(Strings.INFO_OUTLOOKADDIN_NOT_INSTALLED);
                        return false;
                    }

                    if (LOG.IsDebugEnabled)
                    {
                        LOG.Debug(Strings.INFO_OUTLOOKADDIN_ALWAYS_ENABLED);
                    }

                    //设置为总是启用
                    rk.SetValue(Constants.MIN_OVERRIDE_KEY, 3);
                }

                // CreateSubKey opens the policy key or creates it. If the key already has a value
                // named after the add-in, the method returns true at once and leaves the disable
                // list untouched.
                using (var rk = Registry.CurrentUser.CreateSubKey(policyPath))
                {
                    if (rk == null)
                    {
                        LOG.Warn(Strings.INFO_OUTLOOKADDIN_DISABLE_RULE_REJECTED);
                        return false;
                    }
                    else if (rk.GetValueNames().ToList().Contains(Constants.OUTLOOK_ADDIN_NAME))
                    {
                        LOG.Info(Strings.INFO_OUTLOOKADDIN_DISABLE_RULE_NOT_FOUND);
                        return true;
                    }

                    // Every value in the disable-list key is deleted, not only the entries for
                    // this add-in. A missing key is skipped.
                    using (var defaultRk = Registry.CurrentUser.OpenSubKey(defaultPath, true))
                    {
                        if (defaultRk != null)
                        {
                            if (LOG.IsDebugEnabled)
                            {
                                LOG.Debug(Strings.INFO_OUTLOOKADDIN_RESTORE_DEFAULT_RULE);
                            }
                            foreach (var name in defaultRk.GetValueNames())
                            {
                                defaultRk.DeleteValue(name);
                            }
                        }
                    }

                    if (LOG.IsDebugEnabled)
                    {
                        LOG.Debug(Strings.INFO_OUTLOOKADDIN_STOP_POLICY_RULE);
                    }
                    // The policy entry is written as DWORD 1 only after the disable list has been
                    // cleared.
                    rk.SetValue(Constants.OUTLOOK_ADDIN_NAME, 1, RegistryValueKind.DWord);
                    return true;
                }
            }
            catch (Exception e)
            {
                LOG.Warn("Unexpected exception thrown while removing disable rules for add-in:" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Parses the FileVersion of the COM DLL in the install folder into a Version. Returns null
        /// when no install location is registered, the DLL is absent, or reading or parsing throws.
        /// </summary>
        public static Version GetInstalledOutlookAddInVersion()
        {
            try
            {
                string installedLoc = RegistryUtils.GetOutlookAddInInstallLocation();
                if (!string.IsNullOrEmpty(installedLoc))
                {
                    var dllPath = Path.Combine(installedLoc, COM_DLL_NAME);
                    if (System.IO.File.Exists(dllPath))
                    {
                        return new Version(FileVersionInfo.GetVersionInfo(dllPath).FileVersion);
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Warn(Strings.ERROR_GET_INSTALLED_OUTLOOK_ADDIN_VERSION, e);
            }
            return null;
        }

        /// <summary>
        /// Builds the updater's path from the registered install folder without checking that the
        /// file exists. Returns null when no location is registered.
        /// </summary>
        public static String GetAddInUpdaterPath()
        {
            String installedLoc = RegistryUtils.GetOutlookAddInInstallLocation();
            if (!string.IsNullOrEmpty(installedLoc))
            {
                return Path.Combine(installedLoc, ADD_IN_UPDATER_NAME);
            }
            return null;
        }

        public static bool UpdateAddInManifestRegValue(String newBinDir)
        {
            string manifestPath = Path.Combine(newBinDir, COM_DLL_NAME);
            if (!System.IO.File.Exists(manifestPath))
            {
                LOG.Info("The assembly file doesn't exists: " + manifestPath + ", update canceled.");
                return false;
            }

            string registryValue = "file:///" + newBinDir + "/MileBexManifest.xml";
            LOG.Info("Set the add-in updating registry path as: " + registryValue);
            Registry.SetValue(
                @"HKEY_CURRENT_USER\Software\Microsoft\Office\Outlook\Addins\Renlenia Outlook Add-In",
                "Manifest", registryValue);
            return true;
        }
    }
}
