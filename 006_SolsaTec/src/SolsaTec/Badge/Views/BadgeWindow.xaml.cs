using System.Windows;

namespace SolsaTec.Badge.Views
{
    /// <summary>
    /// The badge window; its view model places it over the active document window.
    /// </summary>
    public partial class BadgeWindow : Window
    {
        public BadgeWindow()
        {
            InitializeComponent();
        }
    }
}
