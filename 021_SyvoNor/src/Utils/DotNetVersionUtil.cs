using System;
using Microsoft.Win32;

namespace SyvoNor.Utils
{
    /// <summary>
    /// The installed .NET Framework, read from the NDP registry keys.
    /// </summary>
    public static class DotNetVersionUtil
    {
        private const string NDP_V4_FULL_KEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        private const string NDP_V4_CLIENT_KEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client";
        private const string KB2468871_KEY = @"SOFTWARE\Microsoft\Updates\Microsoft .NET Framework 4 Client Profile\KB2468871";

        // The "Release" value of .NET Framework 4.6.2.
        private const int NET462_RELEASE = 394802;

        // Off Windows (Mono) there are no NDP keys: the framework is the runtime running this code,
        // which implements the 4.x profile this program targets.
        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        private static int GetRelease()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(NDP_V4_FULL_KEY))
            {
                return Convert.ToInt32(key?.GetValue("Release") ?? 0);
            }
        }

        public static bool IsNet40OrLaterInstalled()
        {
            if (!IsWindows)
            {
                return Environment.Version.Major >= 4;
            }
            using (RegistryKey full = Registry.LocalMachine.OpenSubKey(NDP_V4_FULL_KEY))
            using (RegistryKey client = Registry.LocalMachine.OpenSubKey(NDP_V4_CLIENT_KEY))
            {
                return Convert.ToInt32(full?.GetValue("Install") ?? client?.GetValue("Install") ?? 0) == 1;
            }
        }

        public static bool IsNet462OrLaterInstalled()
        {
            if (!IsWindows)
            {
                return Environment.Version.Major >= 4;
            }
            return GetRelease() >= NET462_RELEASE;
        }

        public static bool IsKB2468871Installed()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KB2468871_KEY))
            {
                return key != null || IsNet462OrLaterInstalled();
            }
        }

        /// <summary>
        /// The version the registry reports for .NET 4.x, or the running runtime's version.
        /// </summary>
        public static string GetInstalledDotNetVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(NDP_V4_FULL_KEY))
            {
                return key?.GetValue("Version") as string ?? Environment.Version.ToString();
            }
        }
    }
}
