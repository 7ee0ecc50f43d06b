using System.Windows.Controls;

namespace SolsaTec.Badge.Views
{
    public partial class BadgeNavigationView : UserControl
    {
        public BadgeNavigationView()
        {
            InitializeComponent();
        }
    }
}
