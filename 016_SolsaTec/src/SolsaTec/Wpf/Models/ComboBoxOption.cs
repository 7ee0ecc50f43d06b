using System.Collections.Generic;
using WpfExtensions.Xaml;

namespace SolsaTec.Wpf.Models
{
    /// <summary>
    /// Option class to present a ComboBox's entry
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ComboBoxOption<T> : System.IEquatable<ComboBoxOption<T>>
    {
        private readonly I18nSource displayValue;
        private readonly T          value;

        /// <summary>
        /// Create a new <see cref="ComboBoxOption{T}"/> instance.
        /// </summary>
        /// <param name="displayValue">Resource key of the localized text to display.</param>
        /// <param name="value">Something may bind to the ComboBox.SelectedValue.</param>
        public ComboBoxOption(System.Windows.ComponentResourceKey displayValue, T value)
        {
            // The resource key is turned into an I18nSource here through the field's type, so the
            // displayed text follows the current language.
            this.displayValue = displayValue;
            this.value        = value;
        }

        public I18nSource DisplayValue => displayValue;

        public T Value => value;


        /// <summary>
        /// Two options are equal when their values are equal; the display text is not compared.
        /// </summary>
        public bool Equals(ComboBoxOption<T> other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            return EqualityComparer<T>.Default.Equals(Value, other.Value);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;

            // The exact runtime type must match, so an instance of a derived option never equals a
            // base option.
            return obj.GetType() == this.GetType() && Equals((ComboBoxOption<T>)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return EqualityComparer<T>.Default.GetHashCode(Value);
            }
        }

        public override string ToString() => DisplayValue.ToString();
    }
}
