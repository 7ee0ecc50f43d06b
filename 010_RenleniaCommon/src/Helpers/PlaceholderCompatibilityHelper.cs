/*
 * Calls the ntdll routine that sets this process's placeholder compatibility mode, passing 2
 * (WIN10_MAX), and reports success when the returned byte is non-negative. Any exception from the
 * native call, such as a missing entry point, is logged and returns false.
 */
using log4net;
using System;
using System.Runtime.InteropServices;

namespace Renlenia.Common.Helpers
{
    public class PlaceholderCompatibilityHelper
    {
        /// <summary>
        /// These values mirror the native mode and status numbers used by the ntdll routines.
        /// </summary>
        private const sbyte COMPATIBILITY_MODE_NONE = 0;
        private const sbyte COMPATIBILITY_MODE_LEGACY = 1;
        private const sbyte COMPATIBILITY_MODE_WIN10_MAX = 2;
        private const sbyte COMPATIBILITY_MODE_NONE_MAX = COMPATIBILITY_MODE_WIN10_MAX;
        private const sbyte STATUS_INVALID_PARAMETER = -1;
        private const sbyte STATUS_NOT_SUPPORTED = -2;

        [DllImport("ntdll.dll", EntryPoint = "RtlQueryProcessPlaceholderCompatibilityMode")]
        private static extern sbyte RtlQueryProcessPlaceholderCompatibilityMode();

        [DllImport("ntdll.dll", EntryPoint = "RtlSetProcessPlaceholderCompatibilityMode")]
        private static extern sbyte RtlSetProcessPlaceholderCompatibilityMode(sbyte PLACEHOLDER_COMPATIBILITY_MODE);

        public PlaceholderCompatibilityHelper()
        { }

        /// <summary>
        /// Set placeholder compatibility mode to win10 max. Allow sync engine and shell extension to get placeholder state
        /// </summary>
        public static bool ExposePlaceholderAttributes()
        {
            try
            {
                // The call returns the previous mode, 0 to 2, on success, or a negative status
                // such as -1 or -2. Because of this, ">= 0" is the success test.
                return RtlSetProcessPlaceholderCompatibilityMode(COMPATIBILITY_MODE_WIN10_MAX) >= 0;
            }
            catch (Exception ex)
            {
                logger.Warn("failed to expose placeholder attributes", ex);
                return false;
            }
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(PlaceholderCompatibilityHelper));
    }
}
