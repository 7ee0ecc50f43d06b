/*
 * Exposes three bindable commands. Each reads the path of the document in the current badge state
 * and passes it to a call on the shared named-pipe client. The path is looked up on every
 * execution, so each command acts on whichever badge state is current then.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Mvvm;
using SolsaTec.Badge.NamedPipe;
using SolsaTec.Wpf.Infrastructure.Commands;


namespace SolsaTec.Badge.ViewModels
{
    public class BadgeNavigationViewModel : BindableBase

    {
        public ICommand DiscussCommand { get; }
        public ICommand GetShareLinkCommand { get; }
        public ICommand ViewHistoryCommand { get; }

        public BadgeNavigationViewModel()
        {
            DiscussCommand = new RelayCommand(DISCUSS);
            // The two handlers that return a Task use the asynchronous relay command.
            GetShareLinkCommand = new RelayCommandAsync(ShareLinkAsync);
            ViewHistoryCommand = new RelayCommandAsync(ViewHistoryAsync);
        }

        /// <summary>
        /// Yields an empty string when the window view model, its current state or the path is
        /// null, so the client calls always get a non-null string.
        /// </summary>
        private string CurrentFilePath() => 
            BadgeManager.Instance.BadgeWindowViewModel?.CurrentBadgeState?.DocumentPath ?? string.Empty;

        private void DISCUSS()
        {
            string file = CurrentFilePath();
             GrpcBadgeNamedPipeClient.Instance.DiscussFileAsync(file);
        }

        private async Task ShareLinkAsync()
        {
            string file = CurrentFilePath();
            await GrpcBadgeNamedPipeClient.Instance.ShareFileByLinkAsync(file);
        }

        private async Task ViewHistoryAsync()
        {
            string file = CurrentFilePath();
            await GrpcBadgeNamedPipeClient.Instance.BrowseFileHistoryAsync(file);
        }

    }
}
