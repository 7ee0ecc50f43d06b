/*
 * Holds a read-only record of lock state, owner names and an order stamp, which Newtonsoft.Json
 * reads and writes under fixed property names. Deserialization goes through the private
 * constructor, which fills the readonly fields. Callers build an unlocked record that carries only
 * an order stamp.
 */
using Newtonsoft.Json;

namespace Renlenia.Common {
    [JsonObject(MemberSerialization.OptIn)]
    public class AuxInfoBean {
        [JsonProperty("isLocked")]
        public readonly bool isLocked;
        [JsonProperty("lockedTime")]
        public readonly long lockedTime;
        [JsonProperty("machineName")]
        public readonly string machineName;
        [JsonProperty("userName")]
        public readonly string userName;
        [JsonProperty("nickName")]
        public readonly string nickName;
        [JsonProperty("opOrderStamp")]
        public readonly long opOrderStamp;

        /// <summary>
        /// Json.NET matches each JSON property to the constructor parameter with the same name, so
        /// renaming a parameter would leave that field at its default when read.
        /// </summary>
        [JsonConstructor]
        private AuxInfoBean([System.Reflection.ObfuscationAttribute(Exclude = true)]
            bool isLocked, [System.Reflection.ObfuscationAttribute(Exclude = true)]
            long lockedTime, [System.Reflection.ObfuscationAttribute(Exclude = true)]
            string machineName, [System.Reflection.ObfuscationAttribute(Exclude = true)]
            string userName, [System.Reflection.ObfuscationAttribute(Exclude = true)]
            string nickName,
            [System.Reflection.ObfuscationAttribute(Exclude = true)]
            long opOrderStamp) {
            this.isLocked = isLocked;
            this.lockedTime = lockedTime;
            this.machineName = machineName;
            this.userName = userName;
            this.nickName = nickName;
            this.opOrderStamp = opOrderStamp;
        }
        /// <summary>
        /// Produces an unlocked record with lockedTime 0 and null machine, user and nick names.
        /// </summary>
        public AuxInfoBean(long opOrderStamp) : this(false, 0, null, null, null, opOrderStamp) {

        }
        /// <summary>
        /// string.Format prints null names as empty text, so an unlocked record shows blanks for
        /// them.
        /// </summary>
        public override string ToString() {
            return string.Format("[isLocked={0}, lockedTime={1}, machineName={2}, ", isLocked, lockedTime, machineName)
                + string.Format("userName={0}, nickName={1}, opOrderStamp={2}"
                        , userName, nickName, opOrderStamp);
        }
    }
}
