using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Text;

namespace SyvoNor.Utils
{
    /// <summary>
    /// Environment facts (Windows version, bitness, language, elevation), time conversions,
    /// size formatting and the small data files the client keeps.
    /// </summary>
    public static class BasicUtils
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB", "PB" };

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        private static Version OSVersion => Environment.OSVersion.Version;

        public static bool IsXpOrWin2K3 => IsWindows && OSVersion.Major == 5;

        public static bool IsXpOrVisita => IsWindows && (OSVersion.Major == 5 || (OSVersion.Major == 6 && OSVersion.Minor == 0));

        public static bool IsWin7OrLater => IsWindows && OSVersion >= new Version(6, 1);

        public static bool IsWin10OrGreater => IsWindows && OSVersion.Major >= 10;

        // Windows 11 keeps major version 10; build 22000 is its first release.
        public static bool IsWin11OrGreater => IsWin10OrGreater && OSVersion.Build >= 22000;

        public static bool IsWin11_24H2_OrGreater => IsWin10OrGreater && OSVersion.Build >= 26100;

        public static bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;

        public static string SystemVersion => OSVersion.ToString();

        public static bool IsChinese => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh";

        /// <summary>
        /// The UI language sent to the server, e.g. "zh-CN" or "en-US".
        /// </summary>
        public static string LangCode => CultureInfo.CurrentUICulture.Name;

        public static bool IsDesignMode()
        {
            return LicenseManager.UsageMode == LicenseUsageMode.Designtime
                   || Process.GetCurrentProcess().ProcessName.Equals("devenv", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsRunAsAdmin()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static long GetNowTicks()
        {
            return DateTime.UtcNow.Ticks;
        }

        public static long FromUtcTicksToSecondsSince1970(long utcTicks)
        {
            return (utcTicks - UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
        }

        /// <summary>
        /// Milliseconds since 1970 (UTC), as the server sends times, to local time.
        /// </summary>
        public static DateTime FromJavaUtcTimeToLocalTime(long javaTimeMillis)
        {
            return UnixEpoch.AddMilliseconds(javaTimeMillis).ToLocalTime();
        }

        /// <summary>
        /// A byte count in the largest unit that keeps it at 1 or more, e.g. "1.5 MB".
        /// </summary>
        public static string ToShortFormatSize(double bytes)
        {
            int unit = 0;
            while (Math.Abs(bytes) >= 1024 && unit < SizeUnits.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return bytes.ToString(unit == 0 ? "0" : "0.##", CultureInfo.InvariantCulture) + " " + SizeUnits[unit];
        }

        /// <summary>
        /// The text of a data file; null when it is missing or empty.
        /// </summary>
        public static string GetStringFromDataFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            string content = File.ReadAllText(path, Encoding.UTF8);
            return string.IsNullOrEmpty(content) ? null : content;
        }

        public static void SetStringInDataFile(string path, string content)
        {
            DirectoryUtils.PrepareEnvironmentForCreatingFile(path);
            File.WriteAllText(path, content, new UTF8Encoding(false));
        }

        public static void OverWriteFileByString(string path, string content)
        {
            SetStringInDataFile(path, content);
        }
    }
}
