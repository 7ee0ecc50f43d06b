/*
 * Builds browser links to the web site and opens them with the system's default handler. Every
 * site link starts from GetBaseUrl, which prefers a static override and otherwise uses the
 * currently selected endpoint pair, so setting BaseUrlOverride redirects every later link.
 * BuildQueryString assembles query strings from alternating keys and values, and ids and magic
 * numbers are written in lowercase hex. Signed links go through OpenSignedUrl, which keeps only
 * the path, query and fragment, signs them with HMAC-SHA1 keyed by the session token, and wraps
 * them in a redirect URL that expires after 30 minutes before handing the result to OpenUrl.
 */
#pragma warning disable 1591

namespace App.Resources {
    using System;
    using System.Text;
    using System.Diagnostics;
    using System.Configuration;
    using System.ComponentModel;
    using System.Web;
    using log4net;
    using SyvoNor.Utils;
    using SolsaTec.Common;
    using SolsaTec.DAO;


    internal class WebLinks {

        private static ILog Logger = LogManager.GetLogger(typeof(WebLinks));

        /// <summary>
        /// Read once, when the class is first used. If the setting is absent this is null, and
        /// OpenConfiguredUrl then fails the well-formed check in OpenUrl, because
        /// Uri.IsWellFormedUriString returns false for null.
        /// </summary>
        private static readonly string ConfiguredUrl = ConfigurationManager.AppSettings[StringTable.DecodeString(78257)];
        public const string StartAction = "start";
        public const string BrowseAction = "browse";
        public const string BrowsePubAction = "browsepub";
        public const string ShareAction = "share";
        public const string SandboxAction = "sandbox";
        public const string ReferralAction = "referral";
        private const string TabParam = "tab";
        private const string IdParam = "id";
        private const string MagicParam = "magic";
        private const string PathParam = "path";
        private const string HistoryParam = "history";
        private const string HelpBaseUrl = "http://help.vendor.example/";
        private const string WebSiteSetting = "WebSite";
        /// <summary>
        /// Shared by all callers for the life of the process. Null or empty means no override, so
        /// assigning an empty string falls back to the selected endpoint.
        /// </summary>
        private static string baseUrlOverride = null;

        public static string BaseUrlOverride {
            get { return baseUrlOverride; }
            set { baseUrlOverride = value; }
        }

        public static string GetBaseUrl() {
            if (!string.IsNullOrEmpty(BaseUrlOverride)) {
                return BaseUrlOverride;
            }

            return EndPointManager.Instance.SelectedPair.WebsiteUrl;
        }

        public static string GetSandboxUrl(NSSandbox sandbox) {
            return GetSandboxUrl(sandbox.ID, sandbox.Magic);
        }

        /// <summary>
        /// Both numbers are formatted in lowercase hexadecimal with no prefix, so sandboxId 255
        /// becomes "ff". Negative values come out as two's-complement hex, so -1 becomes sixteen
        /// 'f' characters.
        /// </summary>
        public static string GetSandboxUrl(long sandboxId, long magic) {
            string query = string.Format(StringTable.DecodeString(77180),
                      Convert.ToString(sandboxId, 16),
                      Convert.ToString(magic, 16));

            return GetBaseUrl() + query;
        }

        public static string GetDefaultPageUrl() {
            return GetBaseUrl() + StringTable.DecodeString(77205);
        }

        public static string GetPathUrl(RenleniaPath renleniaPath) {
            return GetPathUrl(renleniaPath.Sandbox.ID, renleniaPath.Sandbox.Magic, renleniaPath.ToRenleniaPath());
        }

        public static string GetPathUrl(long sandboxId, long magic, string path) {
            string query = BuildQueryString(
				StringTable.DecodeString(77218), StringTable.DecodeString(77225), 
				StringTable.DecodeString(77238), Convert.ToString(sandboxId, 16), 
				StringTable.DecodeString(77243), Convert.ToString(magic, 16), 
				StringTable.DecodeString(77254), path
			);

            return GetBaseUrl() + query;
        }

        /// <summary>
        /// Keys and values alternate, so the array must be non-null, non-empty and of even length;
        /// an odd count fails the third check. The output is a leading marker followed by each key
        /// joined to its value, with one separator between pairs and the same separator appended
        /// after the last pair. For ("k1","v1","k2","v2") the shape is marker, k1, joiner, v1,
        /// separator, k2, joiner, v2, separator.
        /// </summary>
        private static string BuildQueryString(params string[] keyValuePairs) {
            Preconditions.CheckNotNull(keyValuePairs);
            Preconditions.CheckArgument(keyValuePairs.Length != 0);
            Preconditions.CheckArgument((keyValuePairs.Length & 1) == 0, StringTable.DecodeString(77263));

            StringBuilder builder = new StringBuilder();
            builder.Append(StringTable.DecodeString(77328));
            for (int i = 0; i < keyValuePairs.Length; i += 2) {
                if (i != 0) {
                    builder.Append(StringTable.DecodeString(77331));
                }

                builder.Append(keyValuePairs[i]).Append(StringTable.DecodeString(77336))
					.Append(keyValuePairs[i + 1]);
            }

            builder.Append(StringTable.DecodeString(77331));
            return builder.ToString();
        }

        /// <summary>
        /// Returns whether the browser launch succeeded; no signature is inspected. The path is
        /// URL-path-encoded before it goes into the query, and the whole link is signed relative to
        /// the default page URL.
        /// </summary>
        public static bool IsPathLinkSigned(RenleniaPath renleniaPath) {
            string query = BuildQueryString(
				StringTable.DecodeString(77218), StringTable.DecodeString(77225), 
				StringTable.DecodeString(77254), HttpUtility.UrlPathEncode(renleniaPath.ToRenleniaPath()), 
				StringTable.DecodeString(77238), Convert.ToString(renleniaPath.Sandbox.ID, 16), 
				StringTable.DecodeString(77243), Convert.ToString(renleniaPath.Sandbox.Magic, 16), 
				StringTable.DecodeString(77339), StringTable.DecodeString(77354)
			);

            return OpenSignedUrl(GetDefaultPageUrl() + query);
        }

        public static bool IsSandboxLinkSigned(long sandboxId, long magic) {
            string query = BuildQueryString(
				StringTable.DecodeString(77218), StringTable.DecodeString(77363), 
				StringTable.DecodeString(77238), Convert.ToString(sandboxId, 16), 
				StringTable.DecodeString(77243), Convert.ToString(magic, 16)
			);

            return OpenSignedUrl(GetDefaultPageUrl() + query);
        }

        public static bool IsBaseLinkSigned() {
            string query = StringTable.DecodeString(77374);
            return OpenSignedUrl(GetBaseUrl() + query);
        }

        public static bool OpenConfiguredUrl() {
            return OpenUrl(ConfiguredUrl);
        }

        /// <summary>
        /// The url must be absolute, since Uri.PathAndQuery throws InvalidOperationException for a
        /// relative Uri. Scheme, host and port are dropped, so the signature covers only the path,
        /// query and fragment, and the redirect built from them always targets GetBaseUrl.
        /// </summary>
        public static bool OpenSignedUrl(string url) {
            var uri = new Uri(url, UriKind.RelativeOrAbsolute);
            var pathAndQuery = uri.PathAndQuery + uri.Fragment;

            var token = SyncSession.GetInstance().Token;
            // Signing needs a session token; if there is none, the state check stops here before
            // any launch.
            Preconditions.CheckState(!string.IsNullOrEmpty(token), StringTable.DecodeString(77405));
            // A stored boolean property, false when absent. It is folded into both the signature
            // and the redirect, so both must see the same value.
            var propertyFlag = PropertyDAO.GetBool(RenleniaDb.Instance, StringTable.DecodeString(41862), StringTable.DecodeString(77444), false);

            pathAndQuery = BuildSignedRedirectUrl(pathAndQuery, token, propertyFlag);

            return OpenUrl(pathAndQuery);
        }

        private static string BuildSignedRedirectUrl(string url, string token, bool propertyFlag) {
            var apiEndpoint = SyncSession.GetInstance().ApiEndpoint;
            // The expiry is 30 minutes from now, in whole seconds since the Unix epoch. It is
            // computed once so that the signed value and the value in the redirect match.
            var expires = DateTimeUtils.UtcTicksToUnixEpochSeconds(DateTime.UtcNow.AddMinutes(30).Ticks);
            int flagValue = propertyFlag ? 1 : 0;
            var signature = ComputeSignature(
                  token, apiEndpoint, url, expires, flagValue);

            // apiEndpoint, url and signature are URL-encoded because they can contain reserved
            // characters; a base64 signature may contain '+', '/' and '='. expires and flagValue
            // are numbers and are inserted as they are.
            return string.Format(StringTable.DecodeString(77479), new object[] {
                GetBaseUrl(),
                StringTable.DecodeString(77562),
                HttpUtility.UrlEncode(apiEndpoint),
                HttpUtility.UrlEncode(url),
                expires,
                HttpUtility.UrlEncode(signature),
                flagValue
            });
        }

        /// <summary>
        /// The HMAC is keyed with the UTF-8 token. The message is the endpoint bytes, the url
        /// bytes, big-endian expires and big-endian flag, concatenated in that order with no
        /// separators, so a verifier must rebuild exactly this byte sequence. The result is the
        /// base64 form of the 20-byte SHA-1 HMAC, which is 28 characters.
        /// </summary>
        private static string ComputeSignature(string token, string apiEndpoint, string url, long expires, int flagValue) {
            var hmac = new System.Security.Cryptography.HMACSHA1(StringUtils.StringToUTF8Bytes(token));
            byte[] endpointBytes = StringUtils.StringToUTF8Bytes(apiEndpoint);
            byte[] urlBytes = StringUtils.StringToUTF8Bytes(url);
            byte[] expiresBytes = BinaryNumberUtils.ToBigEndianBytes(expires);
            byte[] flagBytes = BinaryNumberUtils.ToBigEndianBytes(flagValue);
            byte[] key = new byte[endpointBytes.Length + urlBytes.Length + expiresBytes.Length + flagBytes.Length];
            int offset = 0;
            endpointBytes.CopyTo(key, offset);
            offset += endpointBytes.Length;
            urlBytes.CopyTo(key, offset);
            offset += urlBytes.Length;
            expiresBytes.CopyTo(key, offset);
            offset += expiresBytes.Length;
            flagBytes.CopyTo(key, offset);
            offset += flagBytes.Length;
            // Confirms that the four copies filled the buffer exactly, keeping the running offsets
            // in step with the summed length.
            Preconditions.CheckState(offset == key.Length);
            return StringUtils.BytesToBase64String(hmac.ComputeHash(key));
        }

        /// <summary>
        /// Returns false only when both launch attempts fail. A Win32Exception from the first
        /// attempt is logged and still yields true.
        /// </summary>
        public static bool OpenUrl(string url) {
            // Relative or malformed URLs fail this argument check and never reach Process.Start.
            Preconditions.CheckArgument(Uri.IsWellFormedUriString(url, UriKind.Absolute), StringTable.DecodeString(77601));
            try {
                Process p = Process.Start(url);
            } catch (Win32Exception w) {
                Logger.Info(StringTable.DecodeString(77642), w);
            } catch (Exception e) {
                Logger.Info(StringTable.DecodeString(77642), e);
                try {
                    // The second attempt starts a program named by StringTable and passes the URL
                    // as its argument.
                    Process p = Process.Start(new ProcessStartInfo(StringTable.DecodeString(77719), url));
                } catch (Exception e2) {
                    Logger.Warn(StringTable.DecodeString(77744), e2);
                    return false;
                }
            }
            return true;
        }

        public static bool OpenHelpLinkA() {
            return OpenUrl(StringTable.DecodeString(77809));
        }

        public static bool OpenHelpLinkB() {
            return OpenUrl(StringTable.DecodeString(77864));
        }

        public static bool OpenHelpLinkC() {
            return OpenUrl(StringTable.DecodeString(77931));
        }

        public static bool OpenBaseLinkA() {
            return OpenUrl(GetBaseUrl() + StringTable.DecodeString(78010));
        }

        /// <summary>
        /// Like every signed link, this needs a session token.
        /// </summary>
        public static bool OpenSignedBaseLinkA() {
            return OpenSignedUrl(GetBaseUrl() + StringTable.DecodeString(78035));
        }

        public static bool OpenHelpLinkD() {
            return OpenUrl(StringTable.DecodeString(78054));
        }

        public static bool OpenHelpLinkE() {
            return OpenUrl(StringTable.DecodeString(78119));
        }

        public static bool OpenHelpLinkF() {
            return OpenUrl(StringTable.DecodeString(78188));
        }

        public static bool OpenSignedBaseLinkB() {
            // Signs the same path that IsBaseLinkSigned appends to the base URL.
            return OpenSignedUrl(GetBaseUrl() + StringTable.DecodeString(77374));
        }

        public const string HelpUrlP4903 = "http://help.vendor.example/?p=4903";
        public const string HelpUrlP2924 = "http://help.vendor.example/?p=2924";
        private const string OpenUrlFromClientPath = "d/openUrlFromClient";
        public const string ForgotPasswordUrl = "https://www.vendor.example/d/forget_pwd";
        private const string HelpUrlP871 = "http://help.vendor.example/?p=871";
        private const string HelpUrlPage490 = "http://help.vendor.example/?page_id=490";
        private const string EnterpriseUrl = "http://vendor.example/s/enterprise";
        private const string HelpUrlP1808 = "http://help.vendor.example/?p=1808";
        private const string HelpUrlP29 = "http://help.vendor.example/?p=29";
        public const string HelpUrlP4220 = "http://help.vendor.example/?p=4220";
        public const string HelpUrlP5644 = "http://help.vendor.example/?p=5644";
        public const string FeedbackEmail = "windows.feedback@vendor.example";
    }

}
#pragma warning restore 1591
