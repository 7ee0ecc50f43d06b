/*
 * Keeps extra attributes of an object: an original size, a Base64 SHA-256 hash and a modification
 * time in seconds. It also keeps a virus flag that is read from JSON but never written back. The
 * public constructors check the time range, while Json.NET fills the private fields through the
 * empty constructor. Callers see the values only through read-only properties.
 */
using Newtonsoft.Json;
using SyvoNor.Utils;

namespace Renlenia.Common {
    [JsonObject(MemberSerialization.OptIn)]
    public class ExAttribute {
        private const long MAX_EPOCH_SECONDS = 20000000000L;
        [JsonProperty]
        private long origSize;
        [JsonProperty]
        private string origHash;
        [JsonProperty("mtime")]
        private long mtimeInSeconds;
        [JsonProperty]
        private bool infectedByVirus;

        /// <summary>
        /// Lets Json.NET create the object and then set the private fields directly, so the mtime
        /// checks below do not run on deserialized data.
        /// </summary>
        [JsonConstructor]
        private ExAttribute() {
        }
        /// <summary>
        /// Sets size 0 and a null hash, so IsOrigObjectSet is false for such an instance.
        /// </summary>
        public ExAttribute(long mtime) : this(0, null, mtime) {
        }

        public ExAttribute(long origSize, string origSHA256HashBase64, long mtimeInSeconds) {
            Preconditions.CheckArgument(mtimeInSeconds >= 0);
            // A millisecond stamp such as 1700000000000 is above 20000000000 and fails this check,
            // while a seconds value such as 1700000000 passes.
            Preconditions.CheckArgument(mtimeInSeconds < MAX_EPOCH_SECONDS, string.Format("invalid mtimeInSeconds: {0}. The param must be timestamp in seconds, not in milliseconds!", mtimeInSeconds));
            this.origSize = origSize;
            this.origHash = origSHA256HashBase64;
            this.mtimeInSeconds = mtimeInSeconds;
        }

        public long OrigSize {
            get { return origSize; }
        }

        public string OrigSHA256HashBase64 {
            get { return origHash; }
        }

        public long ModifiedTimeInSeconds {
            get { return mtimeInSeconds; }
        }

        /// <summary>
        /// Both parts are required, so a hash with size 0 still reports false.
        /// </summary>
        public bool IsOrigObjectSet {
            get { return origHash != null && origSize > 0; }
        }

        public bool InfectedByVirus {
            get { return infectedByVirus; }
        }

        /// <summary>
        /// Json.NET calls ShouldSerialize followed by the member name, so infectedByVirus is never
        /// written, though it is still read.
        /// </summary>
        public bool ShouldSerializeinfectedByVirus() {
            return false;
        }
        public override string ToString() {
            return string.Format("ExAttribute [origSize={0}, origHash={1}, mtimeInSeconds={2}, InfectedByVirus={3}]",
                    new object[] {OrigSize, this.origHash, mtimeInSeconds, InfectedByVirus});
        }
    }
}
