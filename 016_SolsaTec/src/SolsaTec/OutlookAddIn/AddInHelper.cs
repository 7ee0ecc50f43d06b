/*
 * Detects the installed Outlook from COM registration and the registry, and makes Outlook load the
 * add-in at startup. It also finds the installed add-in's version and updater path, and repoints
 * the add-in's manifest registry value. TryAlwaysEnalbeOutlookAddIn is the main path: it reads the
 * major version, requires Outlook to be present, and only then writes HKCU registry values. Any
 * failure is logged and turned into false, 0 or null. Callers never see an exception, except from
 * UpdateAddInManifestRegValue, which catches nothing.
 */
using log4net;
using Pri.LongPath;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using SyvoNor.Utils;

namespace SolsaTec.OutlookAddIn
{
    public static class AddInHelper
    {
        private const string ADD_IN_UPDATER_EXE = "OutlookUpdater.exe";
        private const string outlookAddInDLL = "MileBex.dll";
        /// <summary>
        /// Full registry path, hive included, of the same key that UpdateAddInManifestRegValue
        /// writes with a literal string.
        /// </summary>
        private const string OUTLOOK_ADDIN_MANIFEST_REG_SUBKEY = @"HKEY_CURRENT_USER\Software\Microsoft\Office\Outlook\Addins\Renlenia Outlook Add-In";
        private static readonly ILog log = LogManager.GetLogger(typeof(AddInHelper));

        /// <summary>
        /// Returns true when either the version-independent ProgID or a versioned one resolves to a
        /// COM type. Exceptions are logged and give false.
        /// </summary>
        private static bool IsOutloookInstalled()
        {
            try
            {
                var t = Type.GetTypeFromProgID("Outlook.Application", false);
                if (t == null)
                {
                    // Either the type we are looking for is not installed or the Wow6432Node doesn't exist -
                    // Assume we're on a 32bit machine and do a little more digging
                    using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office", false))
                    {
                        if (rk != null)
                        {
                            // double of the installed OL version - 11.0 for 2003, 12.0 for 2007, 14.0 for 2010.
                            double Ver = 0;
                            // Failed parses leave buffer at 0, so non-numeric names such as
                            // "Common" never raise Ver. For example, subkeys "15.0", "16.0" and
                            // "Common" give Ver = 16.
                            foreach (string subKeyName in rk.GetSubKeyNames())
                            {
                                double buffer;
                                // Scroll through all the sub-keys Exp: 12.0, 11.0.
                                bool tryParseResult = double.TryParse(subKeyName, out buffer);
                                // If the key is numeric then set get the highest numeric key 
                                if (buffer > Ver)
                                    Ver = buffer;
                            }
                            // Ver 16 formats invariantly as "16", so the ProgID tried is
                            // "Outlook.Application.16". No numeric subkey leaves Ver at 0 and t
                            // null.
                            if (Math.Abs(Ver) > 0)
                                t = Type.GetTypeFromProgID("Outlook.Application." + Ver.ToString(CultureInfo.InvariantCulture).Replace(".0", null),
                                    false);
                        }
                    }
                }

                return t != null;
            }
            catch (Exception e)
            {
                log.Info(@"Error detecting Outlook .", e);
            }
            return false;
        }

        /// <summary>
        /// Reads the default value of the CurVer key and returns the number after its last dot.
        /// "Outlook.Application.16" gives 16. A missing key, a value with no dot, or any exception
        /// gives 0.
        /// </summary>
        private static int GetInstalledOutlookMajorVersion()
        {
            try
            {
                using (RegistryKey regkey = Registry.ClassesRoot.OpenSubKey(@"\Outlook.Application\CurVer", false))
                {
                    if (regkey != null)
                    {
                        var curVer = regkey.GetValue("").ToString();
                        var lastIndexOf = curVer.LastIndexOf(".", StringComparison.Ordinal);

                        if (lastIndexOf >= 0)
                        {
                            curVer = curVer.Remove(0, lastIndexOf + 1);
                            return Convert.ToInt32(curVer);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Info("Error reading installed Outlook version", e);
            }
            return 0;
        }

        /// <summary>
        /// Enable the add-in to load during the Outlook startup.
        /// </summary>
        /// <returns></returns>
        public static bool TryAlwaysEnalbeOutlookAddIn()
        {
            // A 0 from a failed lookup also falls under the version gate below, so the method
            // returns false without touching the registry.
            var majorVersion = GetInstalledOutlookMajorVersion();
            log.Info($"Installed Outlook major version {majorVersion}");

            if (majorVersion < 15) // Not supported for Outlook 14(2010) or earlier.
            {
                return false;
            }

            if (!IsOutloookInstalled())
            {
                log.Info(@"Outlook is not installed");
                return false;
            }

            try
            {
                // For version 16 these become ...\Office\16.0, ...\Office\16.0\Outlook\Resiliency
                // and ...\Office\16.0\AddInList.
                string officekey = string.Format(@"Software\Microsoft\Office\{0}.0", majorVersion);
                string resiliency = Path.Combine(officekey, "Outlook\\Resiliency");
                string addinOptKey = Path.Combine(officekey, "AddInList");
                string subkey = Path.Combine(@"Software\Microsoft\Office\Outlook\Addins", outlookAddInDLL);

                /*** Turn off resiliency to enable add-in Loading ***/
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(subkey, true))
                {
                    // The add-in's own key must already exist, because it is opened rather than
                    // created. Without it nothing else is written.
                    if (rk == null)
                    {
                        log.Info("Outlook add-in not enabled since the Outlook add-in subkey is null.");
                        return false;
                    }
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Turning off resiliency setting");
                    }
                    // LoadBehavior 3 is set on every call that gets this far, even when the
                    // AddInList check below finds nothing to do.
                    rk.SetValue("LoadBehavior", 3);
                }

                using (RegistryKey wow = Registry.CurrentUser.CreateSubKey(addinOptKey))
                {
                    if (wow == null)
                    {
                        log.Warn("Failed to create subkey");
                        return false;
                    }
                    // If the DLL name is already an AddInList value, the Resiliency values are
                    // left untouched and the call reports success.
                    if (wow.GetValueNames().ToList().Contains(outlookAddInDLL))
                    {
                        log.Info("Outlook add-in is already enabled, no action needed.");
                        return true; /*** Add-In already set, so no need to Enable ***/
                    }
                    using (RegistryKey reg = Registry.CurrentUser.OpenSubKey(resiliency, true))
                    {
                        if (reg != null)
                        {
                            /*** Remove the DisabledItems entry so we can add it to the AddinList below ***/
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("Enbale the add-in list");
                            }
                            // Deletes every value directly under Resiliency, not only those for
                            // this add-in. Subkeys are kept.
                            foreach (string valueName in reg.GetValueNames())
                            {
                                reg.DeleteValue(valueName);
                            }
                        }
                    }
                    /*** Tell Outlook to load the addin when it starts ***/
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Enable recotery.");
                    }
                    // The DWORD 1 entry named after the DLL is what the earlier check looks for,
                    // so later calls stop at that check.
                    wow.SetValue(outlookAddInDLL, 1, RegistryValueKind.DWord);
                    return true;
                }

            }
            catch (Exception e1)
            {
                log.Warn("Failed to enable Outlook add-in, Message=" + e1.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns null when there is no install location, when the DLL is absent, or on any
        /// exception. A null or unparsable FileVersion makes the Version constructor throw inside
        /// the try, so it also ends as null.
        /// </summary>
        public static Version GetInstalledOutlookAddInVersion()
        {
            try
            {
                var location = RegistryUtils.GetOutlookAddInInstallLocation();
                if (!string.IsNullOrEmpty(location))
                {
                    var outlookDLL = Path.Combine(location, outlookAddInDLL);
                    if (System.IO.File.Exists(outlookDLL))
                    {
                        return new Version(FileVersionInfo.GetVersionInfo(outlookDLL).FileVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("GetOutlookAddInInstalledVersion failed", ex);
            }
            return null;
        }

        /// <summary>
        /// Only combines the install location with the updater's file name. It does not check that
        /// the file exists, and returns null when the location is empty.
        /// </summary>
        public static string GetAddInUpdaterPath()
        {
            var location = RegistryUtils.GetOutlookAddInInstallLocation();
            if (!string.IsNullOrEmpty(location))
            {
                return Path.Combine(location, ADD_IN_UPDATER_EXE);
            }
            return null;
        }

        /// <summary>
        /// Writes the manifest value only when the add-in DLL exists in newBinDir, and returns
        /// whether it wrote.
        /// </summary>
        public static bool UpdateAddInManifestRegValue(string newBinDir)
        {
            var outlookDLL = Path.Combine(newBinDir, outlookAddInDLL);
            if (!System.IO.File.Exists(outlookDLL))
            {
                log.Info("Not update manifest reg it not existed file: " + outlookDLL);
                return false;
            }
            var newManifestPath = @"file:///" + newBinDir + @"/MileBexManifest.xml";
            log.Info(@"Update Outlook add-in manifest key path to: " + newManifestPath);
            // Registry.SetValue creates the key if needed and stores a string value. Registry
            // exceptions propagate to the caller.
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\Outlook\Addins\Renlenia Outlook Add-In",
                "Manifest", newManifestPath);
            return true;
        }
    }
}
