using System.ComponentModel;
using Downstream;

namespace SolsaTec.Attributes {
    /// <summary>
    /// Specify a localized description.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute {
        /// <summary>
        /// The parameterized constructor of LocalizedDescriptionAttribute.
        /// </summary>
        /// <param name="key">The key of the resource file string</param>
        public LocalizedDescriptionAttribute(string key) : base(StringResources.ResourceManager.GetString(key)){ }
    }
}
