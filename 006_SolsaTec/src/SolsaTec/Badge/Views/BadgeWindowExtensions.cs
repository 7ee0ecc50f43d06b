using SolsaTec.Badge.ViewModels;

namespace SolsaTec.Badge.Views
{
    public static class BadgeWindowExtensions
    {
        /// <summary>The window's view model (its DataContext, made by the window's XAML).</summary>
        public static BadgeWindowViewModel GetViewModel(this BadgeWindow window)
        {
            return (BadgeWindowViewModel)window.DataContext;
        }
    }
}
