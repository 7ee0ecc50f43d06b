/*
 * Hosts a badge's popup content as a WPF control that exposes an error text, a BadgeMessage and a
 * MutableBadgeMessage as dependency properties, so styles and bindings can supply and watch them.
 * The static constructor registers all three and ties the control to a style keyed by its own
 * type.
 */
using SolsaTec.Badge.UICore.UIMessage;
using System.Windows;
using System.Windows.Controls;

namespace SolsaTec.Badge.UICore.Controls
{
    public class BubblePopupContent : UserControl
    {
        public static readonly DependencyProperty ErrorMessageProperty;

        public static readonly DependencyProperty MessageProperty;

        public static readonly DependencyProperty MutableMessageProperty;

        /// <summary>
        /// Runs once before the type is first used, so the property fields are filled before any
        /// instance reads them.
        /// </summary>
        static BubblePopupContent()
        {
            // default(string) is null, so ErrorMessage starts as null rather than an empty string.
            ErrorMessageProperty =
                DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(BubblePopupContent),
                    new PropertyMetadata(default(string)));
            MessageProperty =
                DependencyProperty.Register(nameof(Message), typeof(BadgeMessage), typeof(BubblePopupContent),
                    new PropertyMetadata((object)null));
            MutableMessageProperty =
                DependencyProperty.Register(nameof(MutableMessage), typeof(MutableBadgeMessage),
                    typeof(BubblePopupContent), new PropertyMetadata((object)null));
            // Without this override the control would keep UserControl's default style key, and a
            // style defined for BubblePopupContent would not be applied automatically.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BubblePopupContent),
                new FrameworkPropertyMetadata(typeof(BubblePopupContent)));
        }

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public BadgeMessage Message
        {
            get { return (BadgeMessage)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public MutableBadgeMessage MutableMessage
        {
            get { return (MutableBadgeMessage)GetValue(MutableMessageProperty); }
            set { SetValue(MutableMessageProperty, value); }
        }
    }
}
