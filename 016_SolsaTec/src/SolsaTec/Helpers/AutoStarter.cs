/*
 * Registers, checks and removes a per-user Windows start-at-login entry. SetAutoStart writes a
 * command line built by GetExecuteCommandLine into a value under a current-user registry key,
 * creating the key path if needed. IsAutoStartEnabledInReg reads that value back and compares it
 * case-insensitively with a freshly built command line, and UnSetAutoStart deletes the value. Each
 * operation logs an exception and returns false instead of throwing.
 */
using System;
using System.Reflection;
using log4net;
using Microsoft.Win32;
using SyvoNor.Utils;
using App.Resources;

namespace SolsaTec.Helpers
{
    public static class AutoStarter
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AutoStarter));

        private const string AUTO_START_REGISTRY_KEY_PATH = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string AUTO_START_REGISTRY_KEY_VALUE_NAME = "Renlenia";

        /**
       * Renlenia 的可执行文件文件名, 不包含路径信息
       */
        private const string EXE_FILE_NAME = "Renlenia.exe";
        /**
       * 自动启动时的启动参数
       */
        private const string AUTO_START_ARGS = "--autostart";

        public static bool SetAutoStart()
        {
            RegistryKey key = null;
            try
            {
                // Opened writable because the value is set below; a null result means the key path
                // does not exist yet.
                using (key = Registry.CurrentUser.OpenSubKey(StringTable.DecodeString(78274), writable : true))
                {
                    if (key == null)
                    {
                        // Creates the missing path and reopens it; if it is still missing, the
                        // method gives up and returns false.
                        RegistryUtils.CreateSubKeyTree(Registry.CurrentUser, StringTable.DecodeString(78274));
                        key = Registry.CurrentUser.OpenSubKey(StringTable.DecodeString(78274), writable : true);
                        if (key == null)
                        {
                            Logger.Warn(StringTable.DecodeString(78365));
                            return false;
                        }
                    }

                    // Overwrites any existing value, so calling this again after the executable
                    // moves refreshes the stored command line.
                    key.SetValue(StringTable.DecodeString(62036), GetExecuteCommandLine());
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Warn(StringTable.DecodeString(78577), e);
                return false;
            }
        }

        public static bool IsAutoStartEnabledInReg
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(StringTable.DecodeString(78274)))
                    {
                        if (key == null)
                        {
                            return false;
                        }

                        // A value of a non-string registry type makes this cast throw, and the
                        // catch turns that into false.
                        String path = (String) key.GetValue(StringTable.DecodeString(62036));
                        // Matches only when the stored text equals the current command line,
                        // ignoring case; if the executable has moved, this reports false.
                        return path != null && path.ToLower().Equals(GetExecuteCommandLine().ToLower());
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(StringTable.DecodeString(78656), e);
                    return false;
                }
            }
        }

        public static bool UnSetAutoStart()
        {
            try
            {
                // A missing key yields null, and the null-conditional calls then skip the delete,
                // so the method returns true with nothing removed.
                var key = Registry.CurrentUser.OpenSubKey(StringTable.DecodeString(78274), writable : true);
                try
                {
                    // If the value itself is absent, RegistryKey.DeleteValue throws
                    // ArgumentException, so a second call in a row returns false.
                    key?.DeleteValue(StringTable.DecodeString(62036));
                    return true;
                }
                finally
                {
                    key?.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Warn(StringTable.DecodeString(78743), e);
                return false;
            }
        }

        private static string GetExecuteCommandLine()
        {
            string exePath = Assembly.GetExecutingAssembly().Location;
            // Goes up two levels from the assembly file: for C:\a\b\app.dll the directory is
            // C:\a\b and its parent is C:\a, to which a StringTable file name is joined. The
            // result is wrapped in a StringTable prefix and suffix.
            return StringTable.DecodeString(2928) + Pri.LongPath.Path.Combine(Pri.LongPath.Directory.GetParent(Pri.LongPath.Path.GetDirectoryName(exePath)).FullName, StringTable.DecodeString(78826)) +
                   StringTable.DecodeString(78851);
        }
    }
}
