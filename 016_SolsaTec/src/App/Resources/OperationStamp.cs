/*
 * Holds one long order stamp, which Json.NET fills through the private constructor from the
 * "opOrderStamp" property; after that the value is read-only through OpOrderStamp.
 */
namespace App.Resources
{
    using System.Reflection;
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptOut)]
    internal class OperationStamp
    {
        [JsonProperty(PropertyName = "opOrderStamp")]
        private readonly long opOrderStamp;

        [JsonConstructor]
        private OperationStamp([Obfuscation(Exclude = true)] long opOrderStamp)
        {
            this.opOrderStamp = opOrderStamp;
        }

        public long OpOrderStamp
        {
            get
            {
                return this.opOrderStamp;
            }
        }
    }
}
