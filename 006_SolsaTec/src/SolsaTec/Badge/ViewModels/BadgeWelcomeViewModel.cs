/*
 * Backs the first-use welcome screen for the badge. It starts its two display-mode flags from
 * BadgeManager's current ShowMode, and ContinueCommand only sets IsContinued. CompleteCommand
 * turns the flags into a numeric mode and saves it through BadgeManager.SaveBadgeSettings.
 */
using System.Windows.Input;
using SolsaTec.Badge.Common;
using SolsaTec.Wpf.Infrastructure.Commands;
using Prism.Mvvm;

namespace SolsaTec.Badge.ViewModels
{
    public class BadgeWelcomeViewModel : BindableBase
    {
        private bool _isContinued;
        private bool _isOnlyMessage;
        private bool _isNeverShow;

        public BadgeWelcomeViewModel()
        {
            // At most one of the two flags starts true, because ShowMode cannot equal both modes
            // at once.
            IsOnlyMessage = BadgeManager.Instance.ShowMode == BadgeShowMode.OnlyMessage;
            IsNeverShow = BadgeManager.Instance.ShowMode == BadgeShowMode.NeverShow;
            ContinueCommand = new RelayCommand(() =>
            {
                IsContinued = true;
            });

            CompleteCommand = new RelayCommand(() =>
            {
                // Mode mapping: 0 when IsNeverShow is set, else 1 when IsOnlyMessage is set, else
                // 2. IsNeverShow wins when both flags are true.
                int mode = 2;
                if (IsNeverShow)
                {
                    mode = 0;
                }
                else if (IsOnlyMessage)
                {
                    mode = 1;
                }
                // The mode is read from the flags at the moment the command runs, so later toggles
                // by the view are picked up.
                BadgeManager.Instance.SaveBadgeSettings(mode, true);
            });
        }

        public bool IsContinued
        {
            get => _isContinued;
            set => SetProperty(ref _isContinued, value,
                nameof(IsContinued));
        }

        public bool IsOnlyMessage
        {
            get => _isOnlyMessage;
            set => SetProperty(ref _isOnlyMessage, value,
                nameof(IsOnlyMessage));
        }

        public bool IsNeverShow
        {
            get => _isNeverShow;
            set => SetProperty(ref _isNeverShow, value, nameof(IsNeverShow));
        }
        public ICommand ContinueCommand { get; }

        public ICommand CompleteCommand { get; }
    }
}
