/*
 * Connects this client to a badge server: it obtains a token, domain and SSL flag over a named
 * pipe, keeps an event stream open, and sends subscribe, unsubscribe, notify and member requests
 * over HTTP. The manual reset event gates every request until the event stream reports a machine
 * id, and it is reset whenever the stream drops or the token is being replaced. Token freshness is
 * tracked from the JWT payload. Expired tokens are refreshed on demand, on disconnect, or when a
 * 4xx reply carries the expired-JWT error code. Repeated refresh failure shuts the application
 * down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using App.Wiring;
using log4net;
using SolsaTec.Connection;
using SolsaTec.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyvoNor.Utils;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.NamedPipe;
using SolsaTec.Badge.Network.EventSource;
using Polly;
using System.Reactive.Linq;

namespace SolsaTec.Badge.Network {
/// <summary>
/// Badge Client 端网络模块
/// </summary>
public sealed class BadgeNetworkClient : IDisposable
{
    private static readonly ILog LOG = LogManager.GetLogger(typeof(BadgeNetworkClient));
    /// <summary>
    /// Error codes compared against the ErrorCode of 4xx response bodies and of RequestException
    /// raised by the event stream.
    /// </summary>
    private const string KEY_ERROR_CODE_JWT_EXPIRED = "JWT_EXPIRED";
    private const string KEY_ERROR_CODE_TOO_MANY_OPEN_FILES = "TOO_MANY_OPEN_FILES";
    private const string KEY_ERROR_CODE_NOT_JOINED = "NOT_JOINED";
    private const string JWT_PAYLOAD_KEY_IAT = "iat";
    private const string JWT_PAYLOAD_KEY_EXPIRES = "exp";

    /// <summary>
    /// Paths appended to the scheme and domain in CreateBaseHttpWebRequest.
    /// </summary>
    private const string URL_REDIRECT = "/badge/sse";
    private const string URL_SUBSCRIBE = "/badge/file/subscribe";
    private const string URL_BATCH_SUBSCRIBE = "/badge/file/batchSubscribe";
    private const string URL_UNSUBSCRIBE = "/badge/file/unsubscribe";
    private const string URL_MEMBERS = "/badge/file/members";
    private const string URL_NOTIFY = "/badge/file/notify";

    /// <summary>
    /// Set only from a token response, together with the domain, so a URL is only built after a
    /// successful token response.
    /// </summary>
    private bool _useSSL = false;
    private bool _disposed = false;

    private BadgeEventStreamClient? _eventStreamClient = null;
    private string? _domainName = string.Empty;
    private string _token = string.Empty;
    /// <summary>
    /// Local UTC time after which GetBadgeToken and OnDisconnected treat the token as expired.
    /// </summary>
    private DateTime _expiresTs = DateTime.UtcNow;
    /// <summary>
    /// Request gate: starts unset, so every request method blocks its calling thread on WaitOne
    /// until a machine id arrives or a token update sets it.
    /// </summary>
    private readonly ManualResetEvent _mre = new ManualResetEvent(false);
    /// <summary>
    /// Shared across disconnects, so OnDisconnected delays keep progressing between reconnect
    /// attempts.
    /// </summary>
    private readonly ConnectionRetryTimer _connectionRetryTimer = new ConnectionRetryTimer();
    private string _machineId = string.Empty;

    public string MachineId {
        get => _machineId;
        private set => _machineId = value;
    }

    /// <summary>
    /// The token must come first, because the event stream URL is built from the domain and SSL
    /// flag that the token response sets.
    /// </summary>
    public async Task Initialize()
    {
        await GetBadgeToken();
        CreateEventStreamClient();
    }

    /// <summary>
    /// The URL path is read from the string table and only the resulting RequestUri is passed to
    /// the stream client, which is started with the current token.
    /// </summary>
    public void CreateEventStreamClient()
    {
        var req = CreateBaseHttpWebRequest(StringTable.ReadString(20634));
        if (LOG.IsDebugEnabled) {
            LOG.Debug(string.Format(StringTable.ReadString(20655), req.RequestUri));
        }

        LOG.Info(StringTable.ReadString(20744));

        _eventStreamClient = new BadgeEventStreamClient(req.RequestUri);
        _eventStreamClient.Start(_token);
        _eventStreamClient.DataReceivedEvent += OnDataReceived;
        _eventStreamClient.DisconnectedEvent += OnDisconnected;
    }

    /// <summary>
    /// Called once the event stream reports this machine's id: it records the id, opens the request
    /// gate, then resubscribes the open badge files.
    /// </summary>
    public async void OnEventStreamServerConnected(string machineId)
    {
        MachineId = machineId;
        _mre.Set();
        await SubscribeAllBadges();
    }

    /// <summary>
    /// Refreshes when there is no token yet or the local expiry time has passed, otherwise returns
    /// the cached token.
    /// </summary>
    public async Task<string> GetBadgeToken()
    {
        if (string.IsNullOrEmpty(_token) || DateTime.UtcNow > _expiresTs) {
            _token = await RefreshTokenWithRetry();
        }
        return _token;
    }

    /// <summary>
    /// Applies a pushed token response. Does nothing before the event stream exists.
    /// </summary>
    public async Task UpdateBadgeToken(GrpcBadgeServerTokenResponse response)
    {
        if (_eventStreamClient == null) {
            return;
        }

        try {
            // The gate stays closed while token, domain and SSL flag change together, so no
            // request is built from a mix of old and new values.
            _mre.Reset();
            _token = response.Token;
            _domainName = response.DomainName;
            _useSSL = response.UseSSL;
            this.UpdateJWTExpiresAt(_token);
            _mre.Set();
            _eventStreamClient.Restart(_token);
        }
        catch (Exception ex) {
            LOG.Warn("Handle period token refresh response met exception", ex);
            _mre.Reset();
            // If the pushed response cannot be applied, a token is fetched over the named pipe
            // instead and the stream is restarted with it.
            await RefreshTokenWithRetry();
            _mre.Set();
            _eventStreamClient.Restart(_token);
        }
    }

    /// <summary>
    /// One attempt for the retry policy: returns false rather than throwing when the response, its
    /// domain or its token is missing, and the policy then retries.
    /// </summary>
    private async Task<bool> TryRefreshToken()
    {
        var response = await GrpcBadgeNamedPipeClient.Instance.GetBadgeServerTokenAsync();
        if (LOG.IsDebugEnabled) {
            LOG.Debug($"Got exchange response: {response?.DomainName} {response?.UseSSL}");
        }

        if (response == null || string.IsNullOrEmpty(response.DomainName) || string.IsNullOrEmpty(response.Token)) {
            return false;
        }

        _token = response.Token;
        _domainName = response.DomainName;
        _useSSL = response.UseSSL;
        this.UpdateJWTExpiresAt(_token);
        return true;
    }

    /// <summary>
    /// Decodes the JWT payload and takes only the lifetime, exp minus iat, so a skew between server
    /// and local clocks does not matter. If either claim is missing or not an integer, the previous
    /// expiry is kept.
    /// </summary>
    private void UpdateJWTExpiresAt(string jwt)
    {
        if (string.IsNullOrEmpty(jwt)) {
            return;
        }

        try {
            var obj = JObject.Parse(JWT.JwtDecoderExtensions.Decode(new JWT.JwtDecoder(new JWT.Serializers.JsonNetSerializer(), new JWT.JwtBase64UrlEncoder()), jwt));

            if (obj.TryGetValue(JWT_PAYLOAD_KEY_IAT, out var iat)) {
                if (long.TryParse(iat?.ToString(), out var iatTs)) {
                    if (obj.TryGetValue(JWT_PAYLOAD_KEY_EXPIRES, out var exp)) {
                        if (long.TryParse(exp?.ToString(), out var expTs)) {
                            // Example: iat 1000 and exp 4600 give a 3600 second lifetime, so the
                            // token counts as expired 58 minutes from now, two minutes early.
                            var localNow = DateTimeOffset.FromUnixTimeSeconds(iatTs).UtcDateTime;
                            var delta = DateTimeOffset.FromUnixTimeSeconds(expTs).UtcDateTime - localNow;

                            _expiresTs = DateTime.UtcNow.Add(delta).AddMinutes(-2);
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            LOG.Warn("Failed to parse JWT expires at", e);
        }
    }

    /// <summary>
    /// Returns false without contacting the server when the local file does not exist. Otherwise
    /// blocks on the gate.
    /// </summary>
    public async Task<bool> PostSubscribe(GrpcBadgeFile badgeFile)
    {
        if (!File.Exists(badgeFile.AbsolutePath)) {
            return false;
        }

        _mre.WaitOne();
        Preconditions.CheckNotNull(MachineId);
        var data = new SubscribeData() {
            SandboxId = badgeFile.SandboxId.ToString(),
            Path = badgeFile.RenleniaPath,
            MachineId = MachineId,
            UserName = BadgeManager.Instance.CurrentUser?.UserName,
            NickName = string.IsNullOrEmpty(BadgeManager.Instance.CurrentUser?.NickName)
                ? StringTable.ReadString(22518)
                : BadgeManager.Instance.CurrentUser?.NickName
        };
        data.BadgeToken = await GetBadgeToken();
        var jsonStr = JsonConvert.SerializeObject(data);

        var httpWebRequest = CreateBaseHttpWebRequest(URL_SUBSCRIBE);
        httpWebRequest.Method = "POST";

        using HttpWebResponse? httpWebResponse = await SendRequest(httpWebRequest, jsonStr);

        // Any non-OK status, an error response from ReadErrorResponse, or null gives false. The
        // using statement disposes the response either way.
        return httpWebResponse is { StatusCode: HttpStatusCode.OK };
    }

    /// <summary>
    /// Returns false for a null list or when every file has SandboxId 0. Paths are grouped by
    /// sandbox and sent in one request.
    /// </summary>
    public async Task<bool> PostBatchSubscribe(IEnumerable<GrpcBadgeFile> badgeFiles)
    {
        if (badgeFiles == null) {
            return false;
        }
        _mre.WaitOne();
        Preconditions.CheckNotNull(MachineId);
        var filteredBadgeFiles = badgeFiles.Where(it => it.SandboxId != 0);
        if (!filteredBadgeFiles.Any()) {
            return false;            
        }
        var paths = new List<BatchFileData>();
        foreach (var group in filteredBadgeFiles.GroupBy(it => it.SandboxId)) {
            var key = group.Key;
            var strKey = key.ToString();
            var pathsInGroup = group.Select(it => it.RenleniaPath).ToList();
            // Splits each sandbox's paths into chunks of at most 10. For example, 25 paths give
            // groupIdx 0, 1 and 2, with chunks of 10, 10 and 5, each chunk its own entry.
            for (var groupIdx = 0; groupIdx * 10 < pathsInGroup.Count; groupIdx++) {
                var batchFileData = new BatchFileData {
                    SandboxId = strKey,
                    Paths = pathsInGroup.Skip(10 * groupIdx).Take(10).ToList()
                };
                paths.Add(batchFileData);
            }
        }

        var data = new BatchSubscribeData {
            MachineId = MachineId,
            UserName = BadgeManager.Instance.CurrentUser?.UserName,
            NickName = string.IsNullOrEmpty(BadgeManager.Instance.CurrentUser?.NickName)
                ? StringTable.ReadString(22518)
                : BadgeManager.Instance.CurrentUser?.NickName
        };
        data.BadgeToken = await GetBadgeToken();
        data.Files = paths;
        var jsonStr = JsonConvert.SerializeObject(data);

        var httpWebRequest = CreateBaseHttpWebRequest(URL_BATCH_SUBSCRIBE);
        httpWebRequest.Method = "POST";

        using HttpWebResponse? httpWebResponse = await SendRequest(httpWebRequest, jsonStr);

        return httpWebResponse is { StatusCode: HttpStatusCode.OK };
    }

    /// <summary>
    /// Mirrors PostSubscribe but sends no user or nickname fields.
    /// </summary>
    public async Task<bool> PostUnsubscribe(GrpcBadgeFile badgeFile)
    {
        if (!File.Exists(badgeFile.AbsolutePath)) {
            return false;
        }

        _mre.WaitOne();
        Preconditions.CheckNotNull(MachineId);
        var data = new UnsubscribeData {
            SandboxId = badgeFile.SandboxId.ToString(),
            Path = badgeFile.RenleniaPath,
            MachineId = MachineId
        };
        data.BadgeToken = await GetBadgeToken();
        var jsonStr = JsonConvert.SerializeObject(data);

        var httpWebRequest = CreateBaseHttpWebRequest(URL_UNSUBSCRIBE);
        httpWebRequest.Method = "POST";

        using HttpWebResponse? httpWebResponse = await SendRequest(httpWebRequest, jsonStr);

        return httpWebResponse is { StatusCode: HttpStatusCode.OK };
    }

    /// <summary>
    /// Throws through CheckNotNull for null data. The caller's object is changed in place: Sender
    /// and BadgeToken are overwritten before serialization.
    /// </summary>
    public async Task<bool> PostNotify(NotifyData notifyData)
    {
        var data = Preconditions.CheckNotNull(notifyData);
        
        _mre.WaitOne();
        Preconditions.CheckNotNull(MachineId);
        
        data.Sender = MachineId;
        data.BadgeToken = await GetBadgeToken();
        var jsonStr = JsonConvert.SerializeObject(data);

        var httpWebRequest = CreateBaseHttpWebRequest(URL_NOTIFY);
        httpWebRequest.Method = "POST";

        using var httpWebResponse = await SendRequest(httpWebRequest, jsonStr);

        return httpWebResponse is { StatusCode: HttpStatusCode.OK };
    }

    /// <summary>
    /// Returns null when the file is missing, the status is not OK, or anything throws. Exceptions
    /// are logged, not rethrown.
    /// </summary>
    public async Task<MembersData?> GetMembers(GrpcBadgeFile badgeFile)
    {
        if (!File.Exists(badgeFile.AbsolutePath)) {
            return null;
        }

        _mre.WaitOne();
        Preconditions.CheckNotNull(MachineId);

        try {
            var urlParams = new Dictionary<string, string> {
                { "sandboxId", badgeFile.SandboxId.ToString() },
                { "path", badgeFile.RenleniaPath }
            };
            var httpWebRequest = CreateBaseHttpWebRequest(URL_MEMBERS, urlParams);
            httpWebRequest.Method = "GET";

            var headers = httpWebRequest.Headers;
            // A GET has no body, so the token goes in a header: a string table prefix followed by
            // the current token.
            headers["badge_token"] = StringTable.ReadString(21253) + await GetBadgeToken();

            using var httpWebResponse = await SendRequest(httpWebRequest);

            if (httpWebResponse is {StatusCode: HttpStatusCode.OK}) {
                using var stream = httpWebResponse.GetResponseStream();
                using var streamReader = new StreamReader(stream);
                var responseMessage = await streamReader.ReadToEndAsync();

                if (LOG.IsDebugEnabled) {
                    LOG.Debug($"Get members response: {responseMessage}");
                }
                return JsonConvert.DeserializeObject<MembersData>(responseMessage);
            }
        }
        catch (Exception e) {
            LOG.Warn("Failed to execute get members request", e);
        }

        return null;
    }

    /// <summary>
    /// Each event from the stream is handed to the static event handler as it arrives.
    /// </summary>
    private void OnDataReceived(object? sender, BadgeEventData e)
    {
        BadgeEventHandler.HandleEvent(e);
    }

    /// <summary>
    /// Runs on every stream drop. The machine id is cleared and the gate closed, so requests block
    /// until the server assigns an id again.
    /// </summary>
    private async void OnDisconnected(object? sender, Exception error)
    {
        MachineId = string.Empty;
        _mre.Reset();
        // Refreshes the token when it has expired locally or the server reported an expired JWT.
        // Any other error waits for the next delay from the shared retry timer instead.
        if (DateTime.UtcNow > _expiresTs || error is RequestException {ErrorCode: KEY_ERROR_CODE_JWT_EXPIRED}) {
            if (LOG.IsDebugEnabled) {
                LOG.Debug("Event stream throw expiration exception, refreshing");
            }
            await RefreshTokenWithRetry();
        }
        else {
            var delay = _connectionRetryTimer.GetNextTimer();
            LOG.Warn($"Refresh token failed, retrying after {delay}");
            await Task.Delay(delay);
        }

        // Reconnects with whatever token is current, whether newly refreshed or unchanged.
        _eventStreamClient?.Restart(_token);
    }

    private async Task SubscribeAllBadges()
    {
        _mre.WaitOne();
        // Takes at most 128 valid plugin states. None, or a missing controller, means nothing to
        // resubscribe.
        var states = BadgeManager.Instance.PluginController?.States?.Where(it => it.IsValid).Take(128);
        if (states == null || !states.Any()) {
            return;
        }

        // Member lists are fetched one file at a time, and only after the batch subscribe returned
        // OK.
        if (await PostBatchSubscribe(states.Select(it => it.RenleniaFile))) {
            LOG.Info(StringTable.ReadString(22718));
            foreach (var state in states) {
                var members = await GetMembers(state.RenleniaFile);
                state.RefreshViewers(members);
            }
        }
    }

    /// <summary>
    /// A fresh retry timer per call, so backoff starts over each time.
    /// </summary>
    private async Task<string> RefreshTokenWithRetry()
    {
        var connectionRetryTimer = new ConnectionRetryTimer();
        // Retries only on a false result: 5 retries after the first try, so up to 6 attempts with
        // backoff between them.
        var retryPolicy = Policy.HandleResult<bool>(res => !res)
            .WaitAndRetryAsync(5, _ => connectionRetryTimer.GetNextBackoffDuration());
        var context = await retryPolicy.ExecuteAndCaptureAsync(TryRefreshToken);

        // Failure covers both a final false result and an exception thrown by TryRefreshToken. In
        // either case the application is shut down on the UI dispatcher.
        if (context.Outcome == OutcomeType.Failure) {
            LOG.Error("Retrieving badge server token met exception", context.FinalException);
            await Application.Current.Dispatcher.InvokeAsync(Application.Current.Shutdown);
        }

        // Returns the field, which TryRefreshToken updates on success. After a failure it still
        // holds the previous token.
        return _token;
    }

    /// <summary>
    /// Builds scheme, domain, path and an optional query string.
    /// </summary>
    private HttpWebRequest CreateBaseHttpWebRequest(string path, Dictionary<string, string>? queryParameters = null)
    {
        Preconditions.CheckNotNull(_domainName);
        var url = (_useSSL ? Uri.UriSchemeHttps : Uri.UriSchemeHttp) + Uri.SchemeDelimiter + _domainName;
        if (!string.IsNullOrEmpty(path)) {
            url += path;
        }

        if (queryParameters != null) {
            if (queryParameters.Keys.Any()) {
                var sb = new StringBuilder("?");
                foreach (var key in queryParameters.Keys) {
                    var utf8Key = HttpUtility.UrlEncode(key, Encoding.UTF8);
                    var utf8Val = HttpUtility.UrlEncode(queryParameters[key], Encoding.UTF8);

                    // Keys and values are UTF-8 URL encoded. For sandboxId 5 and path "a b" the
                    // result is ?sandboxId=5&path=a+b.
                    sb.Append(utf8Key).Append("=").Append(utf8Val).Append("&");
                }

                // Drops the trailing '&' left by the loop.
                sb.Remove(sb.Length - 1, 1);
                url += sb.ToString();
            }
        }

        return (HttpWebRequest) WebRequest.Create(url);

    }

    /// <summary>
    /// Returns the success response, the error response carried by a WebException, or null for
    /// other failures and after disposal. Callers own and dispose what is returned.
    /// </summary>
    private async Task<HttpWebResponse?> SendRequest(HttpWebRequest request, string body = "")
    {
        HttpWebResponse? response = null;

        try {
            if (LOG.IsDebugEnabled) {
                LOG.Debug($"Sending http web request to {request.RequestUri} with content length {body?.Length ?? 0}");
            }

            // The configured proxy is applied per request when enabled.
            var proxyInfo = NsConfig.Instance.Proxy;
            if (proxyInfo.IsEnabled) {
                request.Proxy = proxyInfo.CreateWebProxy();
            }

            // The body is written only when non-empty, so GET requests never open a request
            // stream.
            if (!string.IsNullOrEmpty(body)) {
                using var streamWriter = await request.GetRequestStreamAsync();
                var bytes = StringUtils.StringToUTF8Bytes(body);
                await streamWriter.WriteAsync(bytes, 0, bytes.Length);
            }

            // Checked after the body is sent, so a disposed client does not wait for the server's
            // response.
            if (_disposed) {
                return null;
            }

            var webResponse = await request.GetResponseAsync();
            response = (HttpWebResponse?) webResponse;
            if (LOG.IsDebugEnabled) {
                LOG.Debug($"Http web request to {request.RequestUri} completed with status code {response?.StatusCode}");
            }
        }
        catch (WebException e) {
            // Server errors still return their response, letting callers see the non-OK status.
            return await ReadErrorResponse(e);
        }
        catch (Exception e) {
            LOG.Error("Error occurs when create http web request", e);
        }

        return response;
    }

    /// <summary>
    /// 处理 WebException，根据错误响应刷新令牌或记录日志
    /// </summary>
    /// <param name="exception">WebException，由 <see cref="WebRequest.GetResponseAsync"/> 方法抛出</param>
    /// <returns><see cref="WebException"/> 异常中的 Response</returns>
    private async Task<HttpWebResponse?> ReadErrorResponse(WebException exception)
    {
        // Keeps a 4xx or 5xx response so the caller can inspect its status and dispose it.
        HttpWebResponse? httpWebResponse = null;

        try {
            if (exception.Response == null) {
                return null;
            }

            WebResponse webResponse = exception.Response;
            httpWebResponse = (HttpWebResponse) webResponse;

            using var stream = httpWebResponse.GetResponseStream();
            using var streamReader = new StreamReader(stream);
            string errorResponseMessage = await streamReader.ReadToEndAsync();

            // Only 4xx bodies are parsed for an error code. 5xx and other codes are logged as the
            // service being unavailable.
            if (httpWebResponse.StatusCode >= HttpStatusCode.BadRequest &&
                httpWebResponse.StatusCode < HttpStatusCode.InternalServerError) {
                BadgeServerResponse? response = JsonConvert.DeserializeObject<BadgeServerResponse>(errorResponseMessage);
                switch (response?.ErrorCode)
                {
                    case KEY_ERROR_CODE_JWT_EXPIRED:
                        // Only the token is refreshed here: the failed request itself is not
                        // resent, and the caller still receives the error response.
                        await RefreshTokenWithRetry();
                        break;
                    case KEY_ERROR_CODE_NOT_JOINED:
                        LOG.Error($"Event stream is not joined with error: {errorResponseMessage}", exception);
                        break;
                    case KEY_ERROR_CODE_TOO_MANY_OPEN_FILES:
                        LOG.Warn($"too many open files error: {errorResponseMessage}");
                        break;
                    default:
                        LOG.Error($"Get http response error: {errorResponseMessage}", exception);
                        break;
                }
            }
            else {
                LOG.Warn(
                    $"Http response code is {httpWebResponse.StatusCode}, IM service is not available,  response message is {errorResponseMessage}",
                    exception);
            }
        }
        catch (Exception e) {
            LOG.Error($"Http web request exception {exception}", e);
        }

        return httpWebResponse;
    }

    /// <summary>
    /// Sets the flag that makes pending SendRequest calls return null, then disposes the event
    /// stream client and drops the reference.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        LOG.Info("Disposing BadgeNetworkClient");
        _eventStreamClient?.Dispose();
        _eventStreamClient = null;
    }
}
}
