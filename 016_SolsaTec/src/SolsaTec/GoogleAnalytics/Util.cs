/*
 * EncodeParam URL-encodes a value and returns "" for null or empty; GetTimestamp returns the
 * current UTC time in 100-nanosecond ticks.
 */
using System;
using System.Web;

namespace SolsaTec.GoogleAnalytics
{
    static class Util
    {
        public static string EncodeParam(string param)
        {            
            return string.IsNullOrEmpty(param) ? "" : HttpUtility.UrlEncode(param);
        }


        public static long GetTimestamp()
        {
            var timestamp = DateTime.UtcNow.Ticks;
            return timestamp;
        }
    }
}
