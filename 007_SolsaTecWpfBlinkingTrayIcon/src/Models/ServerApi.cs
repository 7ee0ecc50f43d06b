/*
 * Fetches a gift task status overview for a uid from the task server by HTTP GET, signing each
 * request with HMAC-SHA1. The signature covers the user id, a per-process echo value and a Unix
 * timestamp, and all three go into the query string. The JSON body is deserialized; an empty body
 * or any exception, which is logged as a warning, yields null. The HttpClient lives as long as the
 * instance and is released by Dispose.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using log4net;
using SyvoNor.Utils;
using Tea.Net;

namespace SolsaTec.Wpf.BlinkingTrayIcon.Models
{
    public class ServerApi : IServerApi, IDisposable
    {
        public static readonly string ExceptionMessage = "Failed to get gift task overview";
        /// <summary>
        /// The doubled braces survive interpolation as a literal "{0}", which string.Format later
        /// fills with the uid.
        /// </summary>
        public static readonly string QueueTaskStatusUrlFormat = $"{StartupArgs.GiftTaskServer}/task/{{0}}/status";

        /// <summary>
        /// Created once per process and shared by every request, so the echo sent in the query
        /// always matches the one that was signed.
        /// </summary>
        public static readonly string Echo = Guid.NewGuid().ToString();
        public static readonly string HMACSHA1Key = "<HMAC_SHA1_KEY>";
        static readonly ILog Log = LogManager.GetLogger(typeof(ServerApi));

        readonly HttpClient _httpClient = new HttpClient();
        
        public async Task<OverviewResponse> QueueTaskStatusAsync(string uid)
        {
            try
            {
                var timestamp = DateTimeUtils.UtcTimeToUnixEpochSeconds(DateTime.UtcNow);
                var signature = GetSignature(timestamp);
                var result = await _httpClient.GetStringAsync(string.Format(QueueTaskStatusUrlFormat, uid) + $"?echo={Echo}&timestamp={timestamp}&signature={signature}");
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"The Json response of gift task overview : {result}");
                }

                return string.IsNullOrEmpty(result) ? null : JsonUtils.DeserializeObject<OverviewResponse>(result);
            }
            catch (Exception e)
            {
                Log.Warn(ExceptionMessage, e);
                return null;
            }
        }

        public static string GetSignature(long timestamp)
        {
            using (var hMACSHA1 = new HMACSHA1(Encoding.UTF8.GetBytes(HMACSHA1Key)))
            {
                // Signs UserId, Echo and timestamp concatenated with no separator, so the server
                // must rebuild the string in exactly this order.
                return StringUtils.BytesToURLSafeBase64String(hMACSHA1.ComputeHash(Encoding.UTF8.GetBytes($"{StartupArgs.UserId}{Echo}{timestamp}")));
            }
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
