using System;
using System.Runtime.InteropServices;

namespace SyvoNor.Utils
{
    /// <summary>
    /// The processor architecture of the operating system (not of this process).
    /// </summary>
    public static class WinPlatformUtils
    {
        public enum Platform
        {
            X86,
            X64,
            Arm64
        }

        public static Platform GetPlatform()
        {
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.Arm64:
                    return Platform.Arm64;
                case Architecture.X64:
                    return Platform.X64;
                default:
                    return Platform.X86;
            }
        }

        public static bool IsArm64Platform()
        {
            return GetPlatform() == Platform.Arm64;
        }
    }
}
