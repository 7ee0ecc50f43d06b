// Stand-in for part of the core of the LogicNP EZNamespaceExtensions library: the property-system types
// and the few Win32 conversions VARIANT (004) calls, done with .NET (BSTR via Marshal, times via DateTime).
using System;
using System.Runtime.InteropServices;

namespace LogicNP.EZNamespaceExtensions.PropertySystem
{
    /// <summary>The VARENUM type tag of a VARIANT.</summary>
    public enum PropertyType : ushort
    {
        VT_EMPTY = 0,
        VT_NULL = 1,
        VT_I2 = 2,
        VT_I4 = 3,
        VT_R4 = 4,
        VT_R8 = 5,
        VT_CY = 6,
        VT_DATE = 7,
        VT_BSTR = 8,
        VT_BOOL = 11,
        VT_I1 = 16,
        VT_UI1 = 17,
        VT_UI2 = 18,
        VT_UI4 = 19,
        VT_I8 = 20,
        VT_UI8 = 21,
        VT_LPWSTR = 31,

        /// <summary>No value set (the column shows nothing).</summary>
        PT_DEFAULT = VT_EMPTY
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;

        public static FILETIME FromTicks(long fileTime)
        {
            return new FILETIME { dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF), dwHighDateTime = (uint)(fileTime >> 32) };
        }

        internal long ToTicks()
        {
            return ((long)dwHighDateTime << 32) | dwLowDateTime;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }

    internal static class Win32
    {
        internal static IntPtr SysAllocString(string value)
        {
            return Marshal.StringToBSTR(value);
        }

        internal static bool FileTimeToLocalFileTime(ref FILETIME fileTime, out FILETIME localFileTime)
        {
            var local = DateTime.FromFileTimeUtc(fileTime.ToTicks()).ToLocalTime();
            localFileTime = FILETIME.FromTicks(DateTime.SpecifyKind(local, DateTimeKind.Utc).ToFileTimeUtc());
            return true;
        }

        internal static bool FileTimeToSystemTime(ref FILETIME fileTime, out SYSTEMTIME systemTime)
        {
            var time = DateTime.FromFileTimeUtc(fileTime.ToTicks());
            systemTime = new SYSTEMTIME
            {
                wYear = (ushort)time.Year,
                wMonth = (ushort)time.Month,
                wDayOfWeek = (ushort)time.DayOfWeek,
                wDay = (ushort)time.Day,
                wHour = (ushort)time.Hour,
                wMinute = (ushort)time.Minute,
                wSecond = (ushort)time.Second,
                wMilliseconds = (ushort)time.Millisecond
            };
            return true;
        }

        /// <summary>The variant time (a double, days since 1899-12-30) returned in the bits of a long.</summary>
        internal static int SystemTimeToVariantTime(ref SYSTEMTIME systemTime, out long variantTime)
        {
            var time = new DateTime(systemTime.wYear, systemTime.wMonth, systemTime.wDay, systemTime.wHour, systemTime.wMinute, systemTime.wSecond, systemTime.wMilliseconds);
            variantTime = BitConverter.DoubleToInt64Bits(time.ToOADate());
            return 1;
        }
    }
}
