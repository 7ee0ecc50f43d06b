using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Stand-in for the GrowthBook feature-flag SDK (not served), with the members the client calls.
// A feature's value is its default value; targeting rules and experiments are kept as read from
// the features JSON but not evaluated, so every user gets the default.
namespace GrowthBook
{
    /// <summary>Settings of a GrowthBook instance (none are read here).</summary>
    public class Context
    {
        public JObject Attributes { get; set; } = new JObject();
        public IDictionary<string, Feature> Features { get; set; } = new Dictionary<string, Feature>();
    }

    /// <summary>One feature of the features JSON.</summary>
    public class Feature
    {
        [JsonProperty("defaultValue")]
        public JToken DefaultValue { get; set; }

        [JsonProperty("rules")]
        public JArray Rules { get; set; }
    }

    /// <summary>The features endpoint's reply: {"features": {name: feature}}.</summary>
    public class FeaturesResponse
    {
        [JsonProperty("features")]
        public IDictionary<string, Feature> Features { get; set; }
    }

    public class GrowthBook
    {
        private readonly Context context;

        public GrowthBook(Context context)
        {
            this.context = context ?? new Context();
        }

        public IDictionary<string, Feature> Features
        {
            get { return context.Features; }
            set { context.Features = value ?? new Dictionary<string, Feature>(); }
        }

        public JObject Attributes
        {
            get { return context.Attributes; }
            set { context.Attributes = value ?? new JObject(); }
        }

        /// <summary>True when the feature's value is truthy (not null, false, 0 or "").</summary>
        public bool IsOn(string key)
        {
            JToken value = Value(key);
            if (value == null)
            {
                return false;
            }
            switch (value.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return false;
                case JTokenType.Boolean:
                    return value.Value<bool>();
                case JTokenType.Integer:
                case JTokenType.Float:
                    return value.Value<double>() != 0;
                case JTokenType.String:
                    return value.Value<string>().Length != 0;
                default:
                    return true;
            }
        }

        public bool IsOff(string key)
        {
            return !IsOn(key);
        }

        /// <summary>The feature's value as <typeparamref name="T"/>, or the fallback when absent.</summary>
        public T GetFeatureValue<T>(string key, T fallback)
        {
            JToken value = Value(key);
            if (value == null || value.Type == JTokenType.Null)
            {
                return fallback;
            }
            return value.ToObject<T>();
        }

        private JToken Value(string key)
        {
            Feature feature;
            if (key == null || Features == null || !Features.TryGetValue(key, out feature) || feature == null)
            {
                return null;
            }
            return feature.DefaultValue;
        }
    }
}
