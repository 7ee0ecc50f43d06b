using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using Newtonsoft.Json;
using Telemetry;

namespace Tea.Net
{
    /// <summary>
    /// One batch of events with the header of this client, as EventReporter posts it.
    /// </summary>
    public interface ITeaMessage
    {
        IList<TeaEvent> Events { get; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public sealed class TeaEvent
    {
        internal TeaEvent(string name, long timestamp, Dictionary<string, string> parameters)
        {
            Name = name;
            Timestamp = timestamp;
            Params = parameters;
        }

        [JsonProperty("event")]
        public string Name { get; }

        [JsonProperty("local_time")]
        public long Timestamp { get; }

        [JsonProperty("params")]
        public Dictionary<string, string> Params { get; }
    }

    public sealed class TeaEventBuilder
    {
        private readonly string name;
        private readonly long timestamp;
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        private TeaEventBuilder(string name, long timestamp)
        {
            this.name = name;
            this.timestamp = timestamp;
        }

        public static TeaEventBuilder Create(string name, long timestamp)
        {
            return new TeaEventBuilder(name, timestamp);
        }

        /// <summary>
        /// A key given twice keeps the later value.
        /// </summary>
        public TeaEventBuilder AddStringParam(string key, string value)
        {
            parameters[key] = value;
            return this;
        }

        public TeaEvent Build()
        {
            return new TeaEvent(name, timestamp, new Dictionary<string, string>(parameters));
        }
    }

    public sealed class TeaHeaderBuilder
    {
        internal readonly Dictionary<string, object> Custom = new Dictionary<string, object>();

        public TeaHeaderBuilder AddCustomHeader(string key, object value)
        {
            Custom[key] = value;
            return this;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TeaMessage : ITeaMessage
    {
        [JsonProperty("header")]
        public Dictionary<string, object> Header { get; set; }

        [JsonProperty("events")]
        public IList<TeaEvent> Events { get; set; }
    }

    /// <summary>
    /// Queues events and posts them in batches from one background thread. Events go only to
    /// the address in ServiceUrl (app setting "Tea.ServiceUrl"); without it nothing is sent.
    /// </summary>
    public static class TeaAgent
    {
        public const string ServiceUrlSettingKey = "Tea.ServiceUrl";
        private const int MaxBatch = 50;
        private static readonly TimeSpan ThrottleDelay = TimeSpan.FromMinutes(1);
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TeaAgent));

        private static readonly BlockingCollection<TeaEvent> Queue = new BlockingCollection<TeaEvent>();
        private static readonly object SyncRoot = new object();
        private static Dictionary<string, object> header;
        private static Thread sender;

        /// <summary>
        /// The collector address; read from the app setting unless set in code.
        /// </summary>
        public static string ServiceUrl { get; set; } = ConfigurationManager.AppSettings[ServiceUrlSettingKey];

        public static void Initialize(string deviceId, string appVersion, Action<TeaHeaderBuilder> configureHeader)
        {
            var builder = new TeaHeaderBuilder();
            configureHeader?.Invoke(builder);
            lock (SyncRoot)
            {
                header = new Dictionary<string, object>
                {
                    { "device_id", deviceId },
                    { "app_version", appVersion },
                    { "custom", builder.Custom },
                };
                if (sender == null)
                {
                    sender = new Thread(SendLoop) { IsBackground = true, Name = "TeaAgent" };
                    sender.Start();
                }
            }
        }

        public static void UpdateUserId(string userId)
        {
            lock (SyncRoot)
            {
                if (header != null)
                {
                    header["user_id"] = userId;
                }
            }
        }

        public static void SendEvent(TeaEvent teaEvent)
        {
            Queue.Add(teaEvent);
        }

        private static void SendLoop()
        {
            foreach (var first in Queue.GetConsumingEnumerable())
            {
                var events = new List<TeaEvent> { first };
                TeaEvent next;
                while (events.Count < MaxBatch && Queue.TryTake(out next))
                {
                    events.Add(next);
                }
                if (string.IsNullOrEmpty(ServiceUrl))
                {
                    Log.Debug("No telemetry address set; events dropped: " + events.Count);
                    continue;
                }
                TeaMessage message;
                lock (SyncRoot)
                {
                    message = new TeaMessage { Header = new Dictionary<string, object>(header), Events = events };
                }
                try
                {
                    bool throttled;
                    if (!EventReporter.Send(message, out throttled) && throttled)
                    {
                        // The collector asked to slow down: the batch goes back and waits.
                        events.ForEach(Queue.Add);
                        Thread.Sleep(ThrottleDelay);
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("Failed to send telemetry events", e);
                }
            }
        }
    }
}
