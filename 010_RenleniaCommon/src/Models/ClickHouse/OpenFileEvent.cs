using Newtonsoft.Json;

namespace Renlenia.Common.Models.ClickHouse
{
    public class OpenFileEvent : ClickHouseEvent
    {
        [JsonProperty("guiWindowTitle", NullValueHandling = NullValueHandling.Ignore)]
        public string WindowTitle { get; set; }

        [JsonIgnore]
        public int ProcessId { get; set; }

        [JsonIgnore]
        public bool IsClickHouseHandled { get; set; }

        /// <summary>
        /// Two events are equal when path and process name match; window title and pid are ignored.
        /// Throws if this event's RenleniaPath or ProcessName is null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is OpenFileEvent e)
                return e.RenleniaPath.Equals(RenleniaPath) && e.ProcessName.Equals(ProcessName);
            else return false;
        }

        /// <summary>
        /// Built from the same two fields as Equals so that hashed collections stay consistent with
        /// it.
        /// </summary>
        public override int GetHashCode()
        {
            return this.RenleniaPath.GetHashCode() * 31 + this.ProcessName.GetHashCode();
        }
    }
}
