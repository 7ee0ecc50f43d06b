/*
 * Reports one-time user activity events to a report host stored on the signed-in user, and asks
 * that host whether an event was recorded. Each public Send method passes an event name, plus a
 * getter and a setter for a per-user flag, to SendUserActivityEventAsync. That method returns
 * early when the feature is disabled or the flag is set. Otherwise it posts on a background thread
 * and sets the flag only after a successful report. The POST body is the event wrapped in a "data"
 * JSON object, with a signature header computed from it using a resource key. Every request uses
 * libcurl-based types when ProxyResolver is enabled and System.Net otherwise.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using log4net;

using SolsaTec.Connection.Shims;

using SyvoNor.Utils;

using Downstream;
using SolsaTec.Common;


namespace SolsaTec.Helpers
{
    public static class ActivityHubHelper
    {
        static readonly ILog LOG = LogManager.GetLogger(typeof(ActivityHubHelper));

        private const string EVENT_INSTALL_AND_UPLOADED_FILE
            = "accomplish_installation_and_upload";

        private const string EVENT_WEB_CLICK_SHARE_LINK
            = "pc_share_link";

        private const string EVENT_PC_CREATE_PRIVATE_FOLDER
            = "pc_create_private_folder";

        private const string EVENT_PC_CREATE_SHARED_FOLDER
            = "pc_create_shared_folder";

        private const string REPORT_EVENT_URL_POSTFIX = "/api/task";

        /// <summary>
        /// Read once, when the class is first initialized, so every flag lookup and write below
        /// uses this name; the uid sent with each event is instead read fresh in ReportEventAsync.
        /// </summary>
        static readonly string UserName = UserSession.GetCurrentSignedInUser().UserName;

        /// <summary>
        /// OptIn serialization means only the members marked with JsonProperty are written, so the
        /// payload holds just "uid" and "event".
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        class EventInfo
        {
            public EventInfo() : base() { }

            /// <summary>
            /// Note: you MUST NOT change this field name, this field is used to identify user.
            /// </summary>
            [JsonProperty("uid")]
            public string Uid { get; set; } = string.Empty;

            [JsonProperty("event")]
            public string Event { get; set; }
        }

        static readonly Encoding AsciiEncoding = Encoding.ASCII;
        /// <summary>
        /// ASCII bytes of the resource string; CalculateSignature uses them as the key for every
        /// report.
        /// </summary>
        static readonly byte[] Key = AsciiEncoding.GetBytes(Properties.Resources.REPORT_EVENT_KEY);


        /// <summary>
        /// Nests the serialized event under a "data" property; for Uid "U" and Event
        /// "pc_share_link" the result has the shape {"data":{"uid":"U","event":"pc_share_link"}},
        /// with exact formatting left to JsonUtils.
        /// </summary>
        private static string GetSignedEventInfo(EventInfo eventInfo)
        {
            var data = new JObject();
            data.Add("data", JToken.FromObject(eventInfo));
            return JsonUtils.SerializeObject(data);
        }

        private static string CalculateSignature(string eventInfo)
        {
            // The signature is computed over the ASCII bytes of the same string that is later
            // written as the request body, so the body must not change after this call.
            return StringUtils.ToHMACSHA256(AsciiEncoding.GetBytes(eventInfo), Key);
        }

        /// <summary>
        /// Each public sender pairs one event constant with its own flag on the user's activity
        /// record, so every event type is tracked and reported independently.
        /// </summary>
        public static void SendUploadFileEventAsync()
        {
            SendUserActivityEventAsync(
                EVENT_INSTALL_AND_UPLOADED_FILE,
                h => h.HasSentUploadFileEvent,
                h => h.HasSentUploadFileEvent = true);
        }

        public static void SendShareLinkEventAsync()
        {
            SendUserActivityEventAsync(
                EVENT_WEB_CLICK_SHARE_LINK,
                h => h.HasSentShareLinkEvent,
                h => h.HasSentShareLinkEvent = true);
        }

        public static void SendCreatePrivateFolderEventAsync()
        {
            SendUserActivityEventAsync(
                EVENT_PC_CREATE_PRIVATE_FOLDER,
                h => h.HasSentCreatePrivateFolderEvent,
                h => h.HasSentCreatePrivateFolderEvent = true);
        }

        public static void SendCreateSharedFolderEventAsync()
        {
            SendUserActivityEventAsync(
                EVENT_PC_CREATE_SHARED_FOLDER,
                h => h.HasSentCreateSharedFolderEvent,
                h => h.HasSentCreateSharedFolderEvent = true);
        }

        /// <summary>
        /// Send user activity event with the specified event name.
        /// The event is not sent when it has already been sent before.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="shouldSkip">
        /// Returns true when the event has already been sent and must not be sent again.
        /// </param>
        /// <param name="setEventHasBeenSent">This delegate will be invoked after sending event successfully</param>
        private static async void SendUserActivityEventAsync(
            string eventName,
            Func<SignInUsersHistory.UserActivity, bool> shouldSkip,
            Action<SignInUsersHistory.UserActivity> setEventHasBeenSent)
        {
            // A disabled feature flag or an already-set flag returns before any network work, so
            // repeated calls after one success cost only a lookup.
            if (FeatureFlags.IsDisabled || shouldSkip(SignInUsersHistory.Instance.GetUserActivityInfo(UserName)))
            {
                return;
            }
            // Because this method is async void, callers cannot await it or see its errors. The
            // flag is written only when the report returns true (status 201 or 200), so a failed
            // report leaves it unset and the next call tries again.
            if (await ReportEventAsync(eventName))
            {
                SignInUsersHistory.Instance.SetUserActivityInfo(UserName, setEventHasBeenSent);
            }
        }

        private static Task<bool> ReportEventAsync(string eventName)
        {
            // The blocking HTTP calls run on a thread-pool thread rather than the caller's.
            return Task.Run(() =>
            {
                // The user's unique id is read at report time and becomes the "uid" field.
                var jsonStr = GetSignedEventInfo(
                    new EventInfo() { Uid = UserSession.GetCurrentSignedInUser().UserUniqueId, Event = eventName });
                var requestBody = jsonStr;

                var signature = CalculateSignature(requestBody);
                // The transport is chosen on every report, so toggling the proxy resolver takes
                // effect for the next event.
                if (ProxyResolver.Instance.IsEnabled)
                {
                    return ReportEventByLibCurl(requestBody, signature);
                }
                else
                {
                    return ReportEvent(requestBody, signature);
                }
            });
        }

        /// <summary>
        /// Get red envelope qr code.
        /// If fail, return null.
        /// </summary>
        public static string GetRedEnvelopeQrCode()
        {
            try
            {
                // QueryReportedEvent throws when the report host is empty; the catch below turns
                // that, and any network failure, into null.
                using (var webResponse = QueryReportedEvent())
                {
                    // Only a 200 status returns the response body, as an unparsed string; any
                    // other status returns null without reading the body.
                    if (webResponse.StatusCode == HttpStatusCode.OK)
                        using (var stream = webResponse.GetResponseStream())
                        using (var streamReader = new StreamReader(stream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    return null;
                }
            }
            catch (Exception e)
            {
                LOG.Info("Error when create web request to report event.", e);
                return null;
            }
        }

        /// <summary>
        /// Before you use this method, make sure that first upload file event has been sent, 
        /// otherwise you cannot get red envelope successfully.
        /// </summary>
        public static bool GetHasSendFirstUploadEvent()
        {
            try
            {
                // The GET reuses HandleReportResponse, so status 200 or 201 counts as the event
                // having been sent, and 401 or any other status as not.
                using (var webResponse = QueryReportedEvent())
                {
                    return HandleReportResponse(webResponse);
                }
            }
            catch (Exception e)
            {
                // Request exceptions from either HTTP stack are logged at Info, including the
                // error statuses that System.Net raises as WebException. Other exceptions, such as
                // the empty-host one from QueryReportedEvent, are logged at Warn, and every case
                // returns false.
                var webException = e as WebException;
                if (webException != null)
                {
                    LOG.Info("Get from event has not been send.", webException);
                }
                else
                {
                    var libCurlException = e as Renlenia.LibCurl.Http.WebException;
                    if (libCurlException != null)
                    {
                        LOG.Info("Get from event has not been send.", libCurlException);
                    }
                    else
                    {
                        LOG.Warn("Error when get from event has been send.", e);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This method should only be called after login successfully.
        /// </summary>
        private static HttpWebResponseShim QueryReportedEvent()
        {
            // Unlike the POST paths, which return false on an empty host, this throws, and each
            // caller catches it.
            var host = UserSession.GetCurrentSignedInUser().GiftMoneyReportHost;
            if (string.IsNullOrEmpty(host))
            {
                throw new Exception("Gift money report host is empty.");
            }
            var url = new StringBuilder();

            // For host H and user id U the URL becomes H/api/task?user_id=U&limit=1.
            url.Append(host + REPORT_EVENT_URL_POSTFIX);
            url.Append("?user_id=" + UserSession.GetCurrentSignedInUser().UserUniqueId);
            url.Append("&limit=1");
            if (ProxyResolver.Instance.IsEnabled)
            {
                var request = (Renlenia.LibCurl.Http.HttpWebRequest)Renlenia.LibCurl.Http.WebRequest.Create(url.ToString());
                request.Method = "GET";
                // Only the libcurl path applies the resolver header; the System.Net branch sends
                // the request without it.
                ProxyResolver.Instance.ApplyResolveHeader(request);
                return new HttpWebResponseShim((Renlenia.LibCurl.Http.HttpWebResponse)request.GetResponse());
            }
            else
            {
                var request =
                    (System.Net.HttpWebRequest)WebRequest.Create(url.ToString());
                request.Method = "GET";
                return new HttpWebResponseShim((System.Net.HttpWebResponse)request.GetResponse());
            }
        }

        /// <summary>
        /// Posts the signed body through System.Net. An empty host returns false before any request
        /// is made, and any exception during the request or response is logged and returns false.
        /// </summary>
        private static bool ReportEvent(string body, string signature)
        {
            try
            {
                var host = UserSession.GetCurrentSignedInUser().GiftMoneyReportHost;
                if (string.IsNullOrEmpty(host))
                { return false; }

                var systemRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(
                    (host + REPORT_EVENT_URL_POSTFIX));
                systemRequest.Method = "POST";
                systemRequest.ContentType = "application/json";
                systemRequest.Headers.Add("x-inshellisan-signature", signature);
                // The body is written and the stream closed before GetResponse, which completes
                // the request and reads the status.
                using (var requestStream = systemRequest.GetRequestStream())
                using (var streamWriter = new StreamWriter(requestStream))
                {
                    streamWriter.Write(body);
                }
                return HandleReportResponse(
                    new HttpWebResponseShim((System.Net.HttpWebResponse)systemRequest.GetResponse()));
            }
            catch (Exception e)
            {
                LOG.Info("Error when create web request to report event.", e);
                return false;
            }
        }

        /// <summary>
        /// Same flow as ReportEvent but with the libcurl request types, plus the resolver header
        /// from ProxyResolver.
        /// </summary>
        private static bool ReportEventByLibCurl(string body, string signature)
        {
            try
            {
                var host = UserSession.GetCurrentSignedInUser().GiftMoneyReportHost;
                if (string.IsNullOrEmpty(host))
                { return false; }

                Renlenia.LibCurl.Http.HttpWebRequest request;
                request = (Renlenia.LibCurl.Http.HttpWebRequest)Renlenia.LibCurl.Http.WebRequest.Create(
                    (host + REPORT_EVENT_URL_POSTFIX));
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Add("x-inshellisan-signature", signature);
                ProxyResolver.Instance.ApplyResolveHeader(request);
                using (var requestStream = request.GetRequestStream())
                using (var streamWriter = new StreamWriter(requestStream))
                {
                    streamWriter.Write(body);
                }
                return HandleReportResponse(
                    new HttpWebResponseShim((Renlenia.LibCurl.Http.HttpWebResponse)request.GetResponse()));
            }
            catch (Exception e)
            {
                LOG.Info("Error when create web request to report event.", e);
                return false;
            }
        }

        /// <summary>
        /// Return true means sent succcessfully or already sent before.
        /// Return false means send fail.
        /// </summary>
        private static bool HandleReportResponse(HttpWebResponseShim httpResponse)
        {
            // Maps the status code to success: 201 and 200 both return true, so the caller marks
            // the event as sent either way, while 401 and every other status return false.
            var status = httpResponse.StatusCode;
            switch (status)
            {
                case HttpStatusCode.Created:
                    LOG.Info("User activity has been send successfully.");
                    return true;
                // A 200 is logged as an earlier send of the same event, so it is not sent again.
                case HttpStatusCode.OK:
                    LOG.Info("The same url event has been sent before, do not send again.");
                    return true;
                case HttpStatusCode.Unauthorized:
                    LOG.Info("401 error when report event");
                    return false;
                default:
                    LOG.Info(string.Format("Error when report event, status: {0}", status));
                    return false;
            }
        }
    }
}
