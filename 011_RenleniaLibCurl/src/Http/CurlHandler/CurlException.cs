/*
 * Wraps libcurl error codes as exceptions, storing the code in HResult and, when no message is
 * given, looking up libcurl's text from the multi or non-multi error table.
 */
using Renlenia.LibCurl.Common;
using System;
using System.Runtime.InteropServices;

namespace Renlenia.LibCurl.Http.CurlHandler
{
    /// <summary>Represents an exception coming from libcurl and associated utilities.</summary>
    public sealed class CurlException : Exception
    {
        public CurlException(int error, string message) : base(message)
        {
            HResult = error;
        }

        /// <summary>
        /// The message always comes from the non-multi error table.
        /// </summary>
        public CurlException(int error, Exception innerException) : base(GetCurlErrorString(error, false), innerException)
        {
            HResult = error;
        }

        public CurlException(int error, bool isMulti) : this(error, GetCurlErrorString(error, isMulti))
        {
        }

        /// <summary>
        /// Converts the native ANSI string returned for the code into a managed string.
        /// </summary>
        public static string GetCurlErrorString(int code, bool isMulti)
        {
            IntPtr error = isMulti ? Native.LibCurl.GetMultiErrorString(code) : Native.LibCurl.GetErrorString(code);
            return Marshal.PtrToStringAnsi(error);
        }
    }
}
