namespace SolsaTec.Badge.Network.EventSource
{
    /// <summary>One server-sent event of the badge stream: its name and its JSON data.</summary>
    public class BadgeEventData
    {
        public BadgeEventData(string eventName, string data)
        {
            Event = eventName;
            Data = data;
        }

        public string Event { get; }

        public string Data { get; }
    }
}
