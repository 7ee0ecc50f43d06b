/*
 * Builds web-site URLs for the client and opens them in the default browser. The site root is a
 * user-set override or else the accessed endpoint's root. Console links add a fragment of
 * key=value pairs joined by '::', with sandbox id and magic in hex. Pages that need a signed-in
 * user are wrapped in an auto-login URL carrying the user name, target path, a two-hour expiry, a
 * force-login flag and an HMAC-SHA1 signature keyed by the session token. OpenWebSiteUrl requires
 * an absolute URL and, in its one-argument form, reports failure as false instead of throwing.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SyvoNor.Utils;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Web;


namespace SolsaTec.Helpers {
    class WebUrlHelper {
        private static readonly ILog log = LogManager.GetLogger(typeof(WebUrlHelper));
        /// <summary>
        /// Read once when the type initializes. If the setting is absent the value is null, and
        /// OpenUpgradeLog then fails the absolute-URL check.
        /// </summary>
        private static readonly string URL_WHATS_NEW = ConfigurationManager.AppSettings["WhatsNew"];
        /// <summary>
        /// Root override shared by all callers. Null or empty means the endpoint's root is used.
        /// </summary>
        private static string userWebSiteRootURL = null;

        public static string UserWebSiteRootURL {
            get {
                return WebUrlHelper.userWebSiteRootURL;
            }
            set {
                WebUrlHelper.userWebSiteRootURL = value;
            }
        }

        public const string TAB_START = "start";
        public const string TAB_BROWSE = "browse";
        public const string TAB_BROWSE_PUB = "browsepub";
        public const string TAB_SANDBOX = "sandbox";
        public const string TAB_REFERRAL = "referral";

        private const string KEY_TAB = "tab";
        private const string KEY_SANDBOX_ID = "id";
        private const string KEY_SANDBOX_MAGIC = "magic";
        private const string KEY_PATH = "path";
        private const string KEY_HISTORY = "history";  
      
      
      
      
        private const string WEB_SERVER_CONFIG_PARAMETER = "WebSite";

        private const string URL_HELPER_CENTER = "http://help.sync.example/";
        private const string URL_MULTI_SYNC_FOLDER_TIP = "http://help.sync.example/?p=871";
        private const string URL_SERVICE_TERMS = "http://help.sync.example/?page_id=490";
        private const string URL_ENTERPRISE = "http://sync.example/s/enterprise";
        private const string URL_SSL_ERROR_HELP = "http://help.sync.example/?p=1808";
        private const string URL_AUTOLOGIN = "d/openUrlFromClient";
        public const string EMAIL_ADDRESS_FEED_BACK = "windows.feedback@sync.example";

        /// <summary>
        /// Relative paths such as d/home are appended with no separator, so the root is expected to
        /// end with '/'.
        /// </summary>
        public static string GetWebSiteRootURL() {
            if (String.IsNullOrEmpty(UserWebSiteRootURL)) {
                return EndPointMgr.Instance.AccessedEp.WebSiteRootURL;
            }
            return WebUrlHelper.UserWebSiteRootURL;
        }
        /// <summary>
        ///  generate the public page url of a sync folder
        ///  if sandbox is {id: 1, magic: 2} `c/sd/1/2`
        /// </summary>
        /// <param name="sandbox"></param>
        /// <returns></returns>
        public static string GetSyncFolderPubPageUrl(NSSandbox sandbox) {
            return GetSyncFolderPubPageUrl(sandbox.ID, sandbox.Magic);
        }
        /// <summary>
        /// Id and magic are written in lowercase hex, so id 255 and magic 16 give c/sd/ff/10.
        /// Negative values come out as 16-digit two's complement.
        /// </summary>
        public static string GetSyncFolderPubPageUrl(long sandboxId, long sandboxMagic) {
            string path = string.Format("c/sd/{0}/{1}",
                Convert.ToString(sandboxId, 16),
                Convert.ToString(sandboxMagic, 16));
            return GetWebSiteRootURL() + path;
        }

        public static string GetWebConsoleUrl() {
            var path = "d/home";
            return GetWebSiteRootURL() + path;
        }

        /// <summary>
        /// Open the file item in Web Console -- "file browser" tab
        /// </summary>
        /// <param name="parentPath">Directory of the file</param>
        /// <returns>The corresponding URL</returns>
        public static string GetBrowseFileUrl(RenleniaPath parentPath) {
            // Uses the sandbox of the directory's path together with its path string.
            return GetBrowseFileUrl(parentPath.Sandbox.ID, parentPath.Sandbox.Magic, parentPath.ToRenleniaPath());
        }
        /// <summary>
        /// `file browser` tab   example:
        /// 
        ///    '#tab=browse::id=xxx::magic=ddd::path=/path/to/xxx::'
        /// </summary>
        /// <param name="sandboxId"></param>
        /// <param name="sandboxMagic"></param>
        /// <param name="renleniaPath">normal path just like /dir/dir/file</param>
        /// <returns></returns>
        public static string GetBrowseFileUrl(long sandboxId, long sandboxMagic, string renleniaPath) {
            // fragment params usually for open specific `tab` page and allocate a specific folder
            string str = BuildFragmentParam(
                KEY_TAB, TAB_BROWSE,
                KEY_SANDBOX_ID, Convert.ToString(sandboxId, 16),
                KEY_SANDBOX_MAGIC, Convert.ToString(sandboxMagic, 16),
                KEY_PATH, renleniaPath);
            // The fragment is appended to the bare root, and the path goes in unencoded, unlike in
            // OpenFileHistory.
            return GetWebSiteRootURL() + str;
        }

        /// <summary>
        /// Fragment params 格式
        ///     #key=value::key=value::
        /// fragment parameters of url. 
        /// Example: BuildFragmentParam("id", "1", "magic", "2", "tab", "start") will return '#id=1::magic=2::tab=start::'
        /// </summary>
        ///<param name="keyValuePairs">fragment parameters. must be PAIR!!! </param>
        private static string BuildFragmentParam(params string[] keyValuePairs) {
            // A null, empty or odd-length argument is rejected. Keys and values are appended as
            // given, with no escaping of '=' or '::'.
            Preconditions.CheckNotNull(keyValuePairs);
            Preconditions.CheckArgument(keyValuePairs.Length > 0);
            // Tests for an even count: with 5 items, 5 & 1 is 1, so the check fails.
            Preconditions.CheckArgument((keyValuePairs.Length & 1) == 0, "The key values should be in pair");

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("#");
            for (int i = 0; i < keyValuePairs.Length; i += 2) {
                if (i != 0) {
                    stringBuilder.Append("::");
                }
                stringBuilder.Append(keyValuePairs[i]).Append("=").Append(keyValuePairs[i + 1]);
            }

            // Every pair, including the last, ends with '::'.
            stringBuilder.Append("::");
            return stringBuilder.ToString();
        }

        // open file historys (previously version)
        public static bool OpenFileHistory(RenleniaPath nsPath) {
            // Here the path is URL-path-encoded, so a space becomes %20. The fragment follows
            // d/home and the result is wrapped in the signed auto-login URL.
            var tsp = BuildFragmentParam(
                KEY_TAB, TAB_BROWSE,
                KEY_PATH, HttpUtility.UrlPathEncode(nsPath.ToRenleniaPath()), // Encode path
                KEY_SANDBOX_ID, Convert.ToString(nsPath.Sandbox.ID, 16),
                KEY_SANDBOX_MAGIC, Convert.ToString(nsPath.Sandbox.Magic, 16),
                KEY_HISTORY, "true");
            return OpenNSUrlWithAutoLogin(GetWebConsoleUrl() + tsp);
        }

        // open sandbox files list page
        public static bool OpenMngMyPub(long sandboxId, long sandboxMagic) {
            // Opens the public-listing tab at the sandbox root path "/".
            var tsp = BuildFragmentParam(
                KEY_TAB, TAB_BROWSE_PUB,
                KEY_SANDBOX_ID, Convert.ToString(sandboxId, 16),
                KEY_SANDBOX_MAGIC, Convert.ToString(sandboxMagic, 16),
                KEY_PATH, "/");
            return OpenNSUrlWithAutoLogin(GetWebConsoleUrl() + tsp);
        }

        public static bool OpenUpgradeLog() {
            return OpenWebSiteUrl(URL_WHATS_NEW);
        }

        /// <summary>
        /// ServerRoot +  path + 签名数据 + email
        /// 得到以HMAC-SHA1签名的可信赖的auto-login的URL
        /// </summary>
        /// <param name="webSiteURL"></param>
        /// <returns></returns>
        public static bool OpenNSUrlWithAutoLogin(string webSiteURL) {
            return OpenWebSiteUrl(GetNSUrlWithAutoLogin(webSiteURL));
        }

        /// <summary>
        /// The signed auto-login URL that <see cref="OpenNSUrlWithAutoLogin"/> opens, for callers
        /// that hand the link on instead of opening it.
        /// </summary>
        public static string GetNSUrlWithAutoLogin(string webSiteURL) {
            // something like `/d/#tab=xx::id=x::magic=y`
            Uri u = new Uri(webSiteURL, UriKind.RelativeOrAbsolute);
            // Only the path, query and fragment are kept, so the link always points at
            // GetWebSiteRootURL whatever host the input named. The input must be absolute, because
            // PathAndQuery throws InvalidOperationException on a relative Uri.
            string path = u.PathAndQuery + u.Fragment;
            string token = SolsaTec.Context.RuntimeContext.GetContext().SessionToken;
            // Signing needs a non-empty session token, so this throws when no user is signed in.
            Preconditions.CheckState(!string.IsNullOrEmpty(token), "token can't be null");
            // enable_safe_guard defaults to false and becomes the force-login flag sent as sn.
            bool enableSafeGuard = PropertyDAO.GetBool(RenleniaDb.Instance, "config", "enable_safe_guard", false);
            return getAutoLoginUrl(path, token, enableSafeGuard);
        }

        private static string getAutoLoginUrl(string webSiteURL, string token, bool forceLogin) {
            string email = SolsaTec.Context.RuntimeContext.GetContext().UserName;
            var now = DateTime.UtcNow;
            // The link expires two hours after now in UTC. It is sent as seconds since 1970.
            var expiredTime = now.AddHours(2);

            var expireTimeSeconds = BasicUtils.FromUtcTicksToSecondsSince1970(expiredTime.Ticks);
            var flForceLogin = forceLogin ? 1 : 0;
            // The raw email, path, expiry and flag are signed, while the query below carries
            // URL-encoded copies of the same values.
            var hash = calcHash(token, email, webSiteURL, expireTimeSeconds, flForceLogin);

            // un is the user name, du the path, ep the expiry seconds, sg the Base64 signature and
            // sn the flag. sg is URL-encoded because Base64 can contain '+', '/' and '='. For
            // example, forceLogin false gives sn=0.
            var formattedAutoLoginURL = String.Format("{0}{1}?un={2}&du={3}&ep={4}&sg={5}&sn={6}",
                GetWebSiteRootURL(), URL_AUTOLOGIN,
                HttpUtility.UrlEncode(email),
                HttpUtility.UrlEncode(webSiteURL),
                expireTimeSeconds,
                HttpUtility.UrlEncode(hash),
                flForceLogin);

            return formattedAutoLoginURL;
        }

        private static string calcHash(string token, string email, string url, long time, int forceLogin) {
            // The HMAC key is the UTF-8 bytes of the token itself.
            var base64Key = StringUtils.StringToUTF8Bytes(token);
            var hmacSha1 = new HMACSHA1(base64Key);

            var emailBuf = StringUtils.StringToUTF8Bytes(email);
            var urlBuf = StringUtils.StringToUTF8Bytes(url);
            // Expiry and flag are converted to big-endian bytes before joining.
            var timeBuf = BinaryNumberUtils.ToBigEndianBytes(time);
            var forceLoginBuf = BinaryNumberUtils.ToBigEndianBytes(forceLogin);

            // The signed message is the plain concatenation of email, url, time and flag in this
            // order, with no separators or length prefixes.
            var dataToHash = new byte[emailBuf.Length + urlBuf.Length + timeBuf.Length + forceLoginBuf.Length];

            int offset = 0;
            emailBuf.CopyTo(dataToHash, offset);
            offset += emailBuf.Length;
            urlBuf.CopyTo(dataToHash, offset);
            offset += urlBuf.Length;
            timeBuf.CopyTo(dataToHash, offset);
            offset += timeBuf.Length;
            forceLoginBuf.CopyTo(dataToHash, offset);
            offset += forceLoginBuf.Length;
            // Confirms that the four pieces filled the buffer exactly.
            Preconditions.CheckState(offset == dataToHash.Length);

            // HMAC-SHA1 yields a 20-byte digest, which is returned as Base64 text.
            var hash = hmacSha1.ComputeHash(dataToHash);
            return StringUtils.BytesToBase64String(hash);
        }

        /**
         * open site in a browser
         */
        public static bool OpenWebSiteUrl(string webSiteURL) {
            // A relative or malformed URL is rejected before any process is started.
            Preconditions.CheckArgument(Uri.IsWellFormedUriString(webSiteURL, UriKind.Absolute),
                "url must be absolute");

            // A Win32Exception is only logged at debug level and the method still returns true.
            // Any other exception falls back to starting iexplore.exe with the URL, and false is
            // returned only if that fails too.
            try {
                Process.Start(webSiteURL);
            } catch (Win32Exception e) {
                if (log.IsDebugEnabled) {
                    log.Debug("Exception when open the URL in browser", e);
                }
            } catch (Exception e) {
                if (log.IsDebugEnabled) {
                    log.Debug("Exception when open the URL in browser", e);
                }
                try {
                    ProcessStartInfo sInfo = new ProcessStartInfo("iexplore.exe",
                        webSiteURL);
                    Process.Start(sInfo);
                } catch (Exception e2) {
                    log.Warn("Still can not open the url in IE", e2);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// With throwOnFailure, a browser that cannot be started is not swallowed but reaches the
        /// caller as the exception (the caller shows its message); otherwise as OpenWebSiteUrl(url).
        /// </summary>
        public static bool OpenWebSiteUrl(string webSiteURL, bool throwOnFailure) {
            // Without the flag this behaves exactly like the one-argument overload, including its
            // fallback.
            if (!throwOnFailure) {
                return OpenWebSiteUrl(webSiteURL);
            }
            Preconditions.CheckArgument(Uri.IsWellFormedUriString(webSiteURL, UriKind.Absolute),
                "url must be absolute");
            // No fallback here: any exception from Process.Start goes to the caller.
            Process.Start(webSiteURL);
            return true;
        }

        /// <summary>
        /// The signed-in user's gift-task page on the gift-task server the account info names
        /// (the tray icon polls its status under the same path: {server}/task/{uid}/status).
        /// </summary>
        public static string GetGiftTaskUrl() {
            // Fetches the user info on every call and joins the server and uid with '/task/', with
            // no slash handling.
            UserInfoBean user = Downstream.ApiEndpoints.GetUserInfo();
            return user.giftTaskServer + "/task/" + user.uid;
        }

        public static bool OpenHelperCenter() {
            return OpenWebSiteUrl(URL_HELPER_CENTER);
        }

        public static bool OpenMultiSyncFolderTip() {
            return OpenWebSiteUrl(URL_MULTI_SYNC_FOLDER_TIP);
        }

        public static bool OpenServiceTerms() {
            return OpenWebSiteUrl(URL_SERVICE_TERMS);
        }

        public static bool OpenResetPasswordPage() {
            // Opened directly without the auto-login wrapper, so it needs no session token.
            return OpenWebSiteUrl(GetWebSiteRootURL() + "d/forget_pwd");
        }

        public static bool OpenPricingPage() {
            // Goes through the auto-login wrapper, so it needs a session token.
            return OpenNSUrlWithAutoLogin(GetWebSiteRootURL() + "s/pricing");
        }

        /// <summary>
        /// The pricing page for teams. Its own address is not in the source, so this is the
        /// pricing page (signed in) as <see cref="OpenPricingPage"/> opens it.
        /// </summary>
        public static bool OpenTeamPricingPage() {
            return OpenPricingPage();
        }

        /// <summary>The user's workspace on the web site: the web console, signed in.</summary>
        public static bool OpenWorkspace() {
            return OpenNSUrlWithAutoLogin(GetWebConsoleUrl());
        }

        public static bool OpenEnterprisePage() {
            return OpenWebSiteUrl(URL_ENTERPRISE);
        }

        public static bool OpenSSLErrorHelpPage() {
            return OpenWebSiteUrl(URL_SSL_ERROR_HELP);
        }
    }
}
