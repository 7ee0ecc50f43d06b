using System;
using System.ComponentModel;

namespace SolsaTec.Wpf.Infrastructure.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Converts text to T (enums by name, nullable types through their underlying type);
        /// the badge messages read their XML attributes this way.
        /// </summary>
        public static T CastTo<T>(this string value)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum) return (T)Enum.Parse(type, value, true);
            return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }
    }
}
