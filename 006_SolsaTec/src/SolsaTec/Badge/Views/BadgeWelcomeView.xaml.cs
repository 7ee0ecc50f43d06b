using System.Windows.Controls;

namespace SolsaTec.Badge.Views
{
    public partial class BadgeWelcomeView : UserControl
    {
        public BadgeWelcomeView()
        {
            InitializeComponent();
        }
    }
}
