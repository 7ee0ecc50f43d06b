using System;
using System.Net;
using Newtonsoft.Json;
using SyvoNor.Utils;

namespace SolsaTec.LANSync
{
    /// <summary>
    /// IpAddress converter for json serialization/deserialization.
    /// </summary>
    public class IpAddressConverter : JsonConverter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public IpAddressConverter()
        {
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, object value,
                JsonSerializer serializer)
        {
            // The value is written with IPAddress.ToString, so the output is dotted or colon text.
            IPAddress ip = (IPAddress)value;
            writer.WriteValue(ip.ToString());
        }


        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override object ReadJson(JsonReader reader, Type objectType,
                object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // The string is read as dotted or colon text, as written above; base64 of the raw
            // address bytes is still accepted when the other side sends it.
            string text = (string)reader.Value;
            IPAddress parsed;
            if (IPAddress.TryParse(text, out parsed))
            {
                return parsed;
            }
            return new IPAddress(Convert.FromBase64String(text));
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(Type objectType)
        {
            // IsAssignableFrom makes subclasses of IPAddress use this converter too.
            return typeof(IPAddress).IsAssignableFrom(objectType);
        }
    }
}
