using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Renlenia.LibCurl.Common
{
    /// <summary>
    /// Lets Windows find libcurl, libssl-3 and libcrypto-3 beside this assembly. Elsewhere the
    /// runtime's own mapping (Renlenia.LibCurl.dll.config) names the system libraries.
    /// </summary>
    internal static class NativeLibLoadUtil
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string path);

        internal static void InitDllSearchPath()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            SetDllDirectory(Path.GetDirectoryName(typeof(NativeLibLoadUtil).Assembly.Location));
        }
    }
}
