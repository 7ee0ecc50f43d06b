/*
 * Runs a single process-wide local HTTP endpoint that waits for a browser page on the service
 * domain to hand over a login payload. ListenWebAssistanceAsync starts the listener on the first
 * free loopback port from a fixed list and handles requests one at a time. ProcessHttpRequest
 * checks the request headers, answers at once, stores the industry and usages values, and passes
 * the payload to ParseLoginTokenWithPayload. That method trades the payload with the backend for a
 * user name, nickname and token, sets IsReadyToLogin and raises ReadyToLoginEventHandler. Setting
 * IsReadyToLogin ends the request loop and closes the listener.
 */
using Downstream;
using log4net;
using SolsaTec.Common;
using SolsaTec.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Web;

namespace SolsaTec.Context
{
    public class LoginByWebAssistanceContext
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LoginByWebAssistanceContext));

        /// <summary>
        /// Loopback address used both in the listen prefix and as the text filter in
        /// GetUsableListeningPort.
        /// </summary>
        private static readonly string ListenBaseAddress = "127.0.0.1";
        /// <summary>
        /// Ports are tried in this order, and the first one with no active loopback TCP listener is
        /// used.
        /// </summary>
        private static readonly int[] ListenPortRange = new int[] { 10060, 10061, 10062, 10063, 10064, 10065, 10066, 10067, 10068, 10069 };

        /// <summary>
        /// Lazy creates the only instance on the first access to Instance, because the constructor
        /// is private.
        /// </summary>
        private static readonly Lazy<LoginByWebAssistanceContext> instance = new Lazy<LoginByWebAssistanceContext>(() => new LoginByWebAssistanceContext());

        public static LoginByWebAssistanceContext Instance => instance.Value;

        private HttpListener httpListener;


        private const string domain = ".cloudstore.example";

        /// <summary>
        /// Set to true by CloseHttpListenerAsync and back to false only after a successful Start;
        /// while it is true, ParseLoginTokenWithPayload ignores payloads.
        /// </summary>
        public bool IsHttpListenerClosed { get; private set; } = false;
        /// <summary>
        /// Becomes true once a token and user name arrive for a user not already signed in; this
        /// ends the request loop.
        /// </summary>
        public bool IsReadyToLogin { get; private set; } = false;
        public EventHandler ReadyToLoginEventHandler { get; set; }
        public string UserName { get; private set; } = string.Empty;
        public string NickName { get; private set; } = string.Empty;
        public string LoginToken { get; private set; } = string.Empty;
        public string Industry { get; set; } = string.Empty;
        public string Usages { get; set; } = string.Empty;

        private LoginByWebAssistanceContext() { }

        /// <summary>
        /// Returns immediately while a pool thread awaits each request before taking the next;
        /// closing the listener makes GetContextAsync throw, and the catches below end the task
        /// quietly.
        /// </summary>
        public void ListenWebAssistanceAsync()
        {
            Task.Run(async () =>
            {
                try
                {
                    if (this.httpListener != null && this.httpListener.IsListening)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("http server is already running, no need to create new one.");
                        }
                        return;
                    }
                    StartHttpListener();
                    // If StartHttpListener failed, the listener exists but is not listening, so
                    // the loop never runs.
                    while (!IsReadyToLogin && this.httpListener != null && this.httpListener.IsListening)
                    {
                        HttpListenerContext context = await this.httpListener.GetContextAsync();
                        ProcessHttpRequest(context);
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("http listener is disposed.", ex);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("IHttpListener error.", ex);
                }
            });
        }


        /// <summary>
        /// The flag is set synchronously so payloads processed after this call are ignored, while
        /// Close runs later on a pool thread that is not awaited.
        /// </summary>
        public void CloseHttpListenerAsync()
        {
            IsHttpListenerClosed = true;
            var task = Task.Run(() =>
            {
                try
                {
                    this.httpListener?.Close();
                    this.httpListener = null;
                }
                catch (Exception ex)
                {
                    log.Warn("IHttpListener close error.", ex);
                }
            });
        }

        private void StartHttpListener()
        {
            try
            {
                if (this.httpListener != null && this.httpListener.IsListening)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("http server is already running, no need to create new one.");
                    }
                    return;
                }
                // A new listener replaces any existing one that is not listening.
                this.httpListener = new HttpListener();
                // If all listed ports are busy, the HttpListenerException reaches the generic
                // catch below, which logs it and leaves the listener unstarted.
                int listeningPort = GetUsableListeningPort(ListenPortRange);
                string listenPrefix = $"http://{ListenBaseAddress}:{listeningPort}/login/";
                log.Info($"http server is listening on {listenPrefix}");
                // Only requests whose path falls under /login/ on the chosen loopback port reach
                // the request loop.
                this.httpListener.Prefixes.Add(listenPrefix);
                this.httpListener.Start();
                IsHttpListenerClosed = false;
            }
            catch (ObjectDisposedException ex)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("http listener is disposed.", ex);
                }
            }
            catch (Exception ex)
            {
                log.Warn("IHttpListener start error.", ex);
            }
        }

        private void ProcessHttpRequest(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest req = context.Request;
                if (log.IsDebugEnabled)
                {
                    log.Debug($"Received {req.HttpMethod} request for {req.Url.AbsolutePath}");
                }

                //Ref and check nonce from Headers
                string nonce = req.Headers["X-ref"];
                string origin = req.Headers["Origin"];
                // The request is rejected when X-ref is missing or not a service URL, or when
                // Origin is present and is not a service URL; rejected requests return before any
                // response header is set.
                if (string.IsNullOrEmpty(nonce) || !IsServiceAddress(nonce)
                    || (!string.IsNullOrEmpty(origin) && !IsServiceAddress(origin)))
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug($"GET request is not form telvenex. URL; {req.Url.AbsolutePath}");
                    }
                    return;
                }

                //Complete request immediately
                HttpListenerResponse resp = context.Response;
                // The allowed origin echoes the validated X-ref value, not the Origin header.
                resp.Headers.Add("Access-Control-Allow-Origin", nonce ?? "");
                resp.Headers.Add("Content-Type", "text/html");
                resp.Headers.Add("Access-Control-Allow-Methods", "GET");

                resp.StatusCode = 200;
                // The response is closed before the backend exchange, so the browser does not wait
                // for the login call.
                resp.Close();

                //send web assistent login launched event
                TeaWithoutUserHelper.SendReceivedWebAssistanceEventAsync();

                var queryParams = HttpUtility.ParseQueryString(req.Url.Query);
                string payload = queryParams["payload"];

                // Every accepted request overwrites these values, using empty strings when the
                // parameters are absent.
                this.Industry = queryParams["industry"] ?? string.Empty;
                this.Usages = queryParams["usages"] ?? string.Empty;

                if (!string.IsNullOrEmpty(payload))
                {
                    ParseLoginTokenWithPayload(payload);
                }
            }
            catch (Exception ex)
            {
                log.Warn($"process http request error", ex);
            }
            finally
            {
                // Also runs after an exception, so a login that became ready still closes the
                // listener.
                if (IsReadyToLogin)
                {
                    CloseHttpListenerAsync();
                }
            }
        }

        /// <summary>
        /// Accepts only absolute http or https URLs whose lowercased host either ends with the
        /// domain constant, dot included, or equals the domain without its leading dot. A relative
        /// value or a different scheme returns false.
        /// </summary>
        private static bool IsServiceAddress(string value)
        {
            Uri uri;
            if (!Uri.TryCreate(value.Trim(), UriKind.Absolute, out uri))
            {
                return false;
            }
            if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp)
            {
                return false;
            }
            string host = uri.Host.ToLowerInvariant();
            return host.EndsWith(domain, StringComparison.Ordinal) || host == domain.TrimStart('.');
        }

        private void ParseLoginTokenWithPayload(string payloadBase64)
        {
            // After a successful login or a close, later payloads are dropped, so the first
            // qualifying payload wins.
            if (IsReadyToLogin || IsHttpListenerClosed)
            {
                return;
            }
            try
            {
                // Any exception from the exchange is logged and closes the listener, which ends
                // the request loop.
                UserLoginResponse loginResponseJObject = ApiEndpoints.LoginByWebAssistance(payloadBase64);
                UserName = loginResponseJObject.userName;
                NickName = loginResponseJObject.nickName;
                LoginToken = loginResponseJObject.token;
                // For a user who is already signed in, the names and token are still stored, but
                // IsReadyToLogin stays false and the loop keeps waiting.
                IsReadyToLogin = !string.IsNullOrEmpty(LoginToken) && !string.IsNullOrEmpty(UserName) && !SignedInUsers.Instance.IsUserExisting(UserName);
                if (IsReadyToLogin)
                {
                    // Raised on the listener's pool thread, before ProcessHttpRequest's finally
                    // block closes the listener.
                    ReadyToLoginEventHandler?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                log.Error("ParseLastToken error: ", ex);
                CloseHttpListenerAsync();
            }
        }

        /// <summary>
        /// 从指定的端口数组中获取一个可用的端口。
        /// </summary>
        /// <param name="portRange">要检查的端口数组。</param>
        /// <returns>第一个可用的端口号。</returns>
        /// <exception cref="HttpListenerException">如果数组中没有可用的端口。</exception>
        private static int GetUsableListeningPort(int[] portRange)
        {
            try
            {
                // Only listeners whose address text starts with the loopback string are counted,
                // so any-address or IPv6 listeners do not block a port. For example, if the first
                // two listed ports are taken, the third is returned.
                IEnumerable<IPEndPoint> activeTcpListeners = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners()
                    .Where(ep => ep.Address.ToString().StartsWith(ListenBaseAddress));
                HashSet<int> activeTcpListeningPortSet = new HashSet<int>(activeTcpListeners.Select(ep => ep.Port));
                foreach (int port in portRange)
                {
                    if (!activeTcpListeningPortSet.Contains(port))
                    {
                        return port;
                    }
                }
                // Rethrown by the catch below, so the first-port fallback applies only when the
                // listener lookup itself fails.
                throw new HttpListenerException(32, "There is no available port.");
            }
            catch (HttpListenerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                log.Warn("failed to get usable port, return default port", ex);
                return portRange[0];
            }
        }
    }
}
