/*
 * Code-behind for the tray icon view; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolsaTec.Wpf.BlinkingTrayIcon.Views
{
    /// <summary>
    /// Interaction logic for NotificationTrayIcon.xaml
    /// </summary>
    public partial class NotificationTrayIcon
    {
        public NotificationTrayIcon()
        {
            InitializeComponent();
        }
    }
}
