using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SyvoNor.Utils
{
    /// <summary>
    /// HRESULT and Win32 error code conversions (HRESULT_FROM_WIN32 and back) and messages.
    /// </summary>
    public static class HResultUtils
    {
        private const int FACILITY_WIN32 = 7;

        /// <summary>
        /// HRESULT_FROM_WIN32: 0x8007xxxx for a non-zero code.
        /// </summary>
        public static int GetHRFromWin32Error(int win32Error)
        {
            return win32Error <= 0 ? win32Error : unchecked((int)(((uint)win32Error & 0x0000FFFF) | (FACILITY_WIN32 << 16) | 0x80000000));
        }

        /// <summary>
        /// The Win32 code inside a FACILITY_WIN32 failure HRESULT; false for any other HRESULT.
        /// </summary>
        public static bool TryConvertToWin32ErrorCode(int hresult, out int win32Error)
        {
            if ((hresult & unchecked((int)0xFFFF0000)) == unchecked((int)0x80070000))
            {
                win32Error = hresult & 0xFFFF;
                return true;
            }
            win32Error = 0;
            return false;
        }

        /// <summary>
        /// "0x80070005: Access is denied." style text.
        /// </summary>
        public static string GetErrorMessageFromHResult(int hresult)
        {
            string message = TryConvertToWin32ErrorCode(hresult, out int win32Error)
                ? new Win32Exception(win32Error).Message
                : Marshal.GetExceptionForHR(hresult)?.Message;
            return "0x" + hresult.ToString("X8") + ": " + message;
        }
    }
}
