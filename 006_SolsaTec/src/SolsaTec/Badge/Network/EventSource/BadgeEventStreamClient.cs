using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace SolsaTec.Badge.Network.EventSource
{
    /// <summary>
    /// Reads the badge server's event stream (server-sent events: "event:" and "data:" lines, a
    /// blank line ends an event) on a background task, raising DataReceivedEvent per event and
    /// DisconnectedEvent when the stream ends or fails.
    /// </summary>
    public sealed class BadgeEventStreamClient : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BadgeEventStreamClient));
        private readonly Uri _uri;
        private CancellationTokenSource _cts;

        public BadgeEventStreamClient(Uri uri)
        {
            _uri = uri;
        }

        public event EventHandler<BadgeEventData> DataReceivedEvent;

        public event EventHandler<Exception> DisconnectedEvent;

        public void Start(string token)
        {
            Stop();
            var cts = new CancellationTokenSource();
            _cts = cts;
            Task.Run(() => ReadAsync(token, cts.Token));
        }

        public void Restart(string token) => Start(token);

        public void Stop()
        {
            _cts?.Cancel();
            _cts = null;
        }

        private async Task ReadAsync(string token, CancellationToken cancel)
        {
            Exception error = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(_uri);
                request.Accept = "text/event-stream";
                request.Headers["badge_token"] = token;
                request.Timeout = Timeout.Infinite;
                request.ReadWriteTimeout = Timeout.Infinite;
                using (cancel.Register(request.Abort))
                using (var response = await request.GetResponseAsync().ConfigureAwait(false))
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string eventName = null;
                    var data = new StringBuilder();
                    string line;
                    while (!cancel.IsCancellationRequested && (line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                    {
                        if (line.Length == 0)
                        {
                            if (data.Length > 0 || eventName != null)
                            {
                                DataReceivedEvent?.Invoke(this, new BadgeEventData(eventName ?? "message", data.ToString()));
                            }
                            eventName = null;
                            data.Clear();
                        }
                        else if (line.StartsWith("event:", StringComparison.Ordinal))
                        {
                            eventName = line.Substring(6).Trim();
                        }
                        else if (line.StartsWith("data:", StringComparison.Ordinal))
                        {
                            if (data.Length > 0) data.Append('\n');
                            data.Append(line.Substring(5).TrimStart());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            if (cancel.IsCancellationRequested) return;
            Log.Warn("Badge event stream disconnected.", error);
            DisconnectedEvent?.Invoke(this, error);
        }

        public void Dispose() => Stop();
    }
}
