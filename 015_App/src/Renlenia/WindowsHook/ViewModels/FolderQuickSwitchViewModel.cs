using App.Screenshots;
using SolsaTec.Wpf.Infrastructure.ViewModels;
using Renlenia.WindowsHook.Views;
using System.Windows;
using Unity;

namespace Renlenia.WindowsHook.ViewModels
{
    /// <summary>
    /// View model for the floating button window; its only state is the localised window title.
    /// </summary>
    public class FolderQuickSwitchViewModel : ViewModelBase
    {
        private string title = string.Empty;

        public FolderQuickSwitchViewModel(IUnityContainer container) : base(container)
        {
            Title = ResourceStrings.Window_RenleniaTitle;
        }


        public string Title
        {
            get => title;
            set => _ = SetProperty(ref title, value);
        }
    }
}
