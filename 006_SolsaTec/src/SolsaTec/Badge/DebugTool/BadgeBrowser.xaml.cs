using System.Windows;

namespace SolsaTec.Badge.DebugTool {
    /// <summary>
    /// Interaction logic for BadgeBrowser.xaml
    /// </summary>
#if(Renlenia_Debug)
    public partial class BadgeBrowser : Window
    {
        public BadgeBrowser() {
            InitializeComponent();
            var viewModel = DataContext as BadgeBrowserViewModel;
            if (viewModel != null) {
                viewModel.Dispatcher = Dispatcher;
                viewModel.LogListBox = LogListBox;
            }
        }
    }
#endif
}
