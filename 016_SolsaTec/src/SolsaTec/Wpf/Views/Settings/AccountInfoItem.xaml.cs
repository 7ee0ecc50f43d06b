/*
 * A user control whose title, info and split-line flag are dependency properties, so markup can
 * set, bind or style them, with nested XAML content assigned to Info.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SolsaTec.Wpf.Views.Settings {
    /// <summary>
    /// Interaction logic for AccountInfoItem.xaml
    /// </summary>
    [ContentProperty(nameof(Info))]
    public partial class AccountInfoItem : UserControl {

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(AccountInfoItem), new PropertyMetadata(null));
        /// <summary>
        /// Typed as object so Info can hold a plain string or any element; the ContentProperty
        /// attribute routes nested content here.
        /// </summary>
        public static readonly DependencyProperty InfoProperty = DependencyProperty.Register("Info", typeof(object), typeof(AccountInfoItem), new PropertyMetadata(null));
        /// <summary>
        /// Defaults to true, so the flag stays on unless a caller sets it false.
        /// </summary>
        public static readonly DependencyProperty ShowSplitLineProperty= DependencyProperty.Register("ShowSplitLine", typeof(bool), typeof(AccountInfoItem), new PropertyMetadata(true));

        public string Title {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public object Info {
            get => GetValue(InfoProperty);
            set => SetValue(InfoProperty, value);
        }

        public bool ShowSplitLine {
            get => (bool)GetValue(ShowSplitLineProperty);
            set => SetValue(ShowSplitLineProperty, value);
        }


        /// <summary>
        /// InitializeComponent loads the paired XAML markup.
        /// </summary>
        public AccountInfoItem() {
            InitializeComponent();
        }
    }
}
