/*
 * Drives the floating badge window from events raised by BadgeManager's plugin controller:
 * active-window changes, bounding-rectangle changes and badge-state changes are copied into
 * bindable properties. Changes to IsActiveDocWindow and CurrentBadgeState, theme changes, and
 * property changes on the current badge state all lead to RefreshUISafely. RefreshUISafely runs on
 * the window's dispatcher and picks one of four looks: the welcome popup, hidden, a message
 * bubble, or the plain logo with navigation content. The constructor also installs the provider
 * that BadgeUiStrings uses to turn badge-state member names into display text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using log4net;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Helpers;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.Plugins;
using SolsaTec.Badge.UICore.Controls;
using SolsaTec.Badge.UICore.UIMessage;
using SolsaTec.Badge.Views;
using SolsaTec.Wpf.Infrastructure.ViewModels;
using Prism.Mvvm;

namespace SolsaTec.Badge.ViewModels
{
    public class BadgeWindowViewModel : BindableBaseEx
    {
        private static readonly ILog _logger =
            LogManager.GetLogger(typeof(BadgeWindowViewModel));

        private BadgeWindow _window;
        private Rect _parentBounds;
        private BadgeState _currentBadgeState;
        private bool _isActiveDocWindow;
        private bool _isPopupOpen;
        private bool _isPopupStaysOpen;
        private ImageBrush _badgeBckgnd;
        private UserControl _popupContent;
        /// <summary>
        /// Created on the first welcome refresh and reused by later ones.
        /// </summary>
        private BadgeWelcomeView _badgeWelcomeView;

        public BadgeWindowViewModel()
        {
            // 绑定插件对象属性变更事件
            BadgeManager.Instance.UsingInstance(
                (_BadgeManager) => InitPluginController(_BadgeManager.PluginController));
            // The keys are the nameof results, such as "Locker". A key of "Locker" returns the
            // locker's user name plus nickname. Unknown keys, and any lookup while no badge state
            // is set, give an empty string.
            BadgeUiStrings.RefStringProvider = (property =>
            {
                if (CurrentBadgeState == null)
                {
                    return string.Empty;
                }
                return property switch
                {
                    nameof(CurrentBadgeState.LatestCEInviter) =>
                        GetBadgeMemberString(CurrentBadgeState.LatestCEInviter),
                    nameof(CurrentBadgeState.LatestViewer) =>
                        GetBadgeMemberString(CurrentBadgeState.LatestViewer),
                    nameof(CurrentBadgeState.Locker) =>
                        GetBadgeMemberString(CurrentBadgeState.Locker),
                    nameof(CurrentBadgeState.RenleniaFile) =>
                        GetRenleniaFileString(CurrentBadgeState.RenleniaFile),
                    _ => string.Empty
                };
            });
        }

        public BadgeWindow Window
        {
            get => _window;
            set => SetProperty(ref _window, value, nameof(Window));
        }

        public System.Windows.Media.ImageBrush BadgeBackground
        {
            get => _badgeBckgnd;
            set => SetProperty(ref _badgeBckgnd, value, nameof(BadgeBackground));
        }

        public bool IsActiveDocWindow
        {
            get => _isActiveDocWindow;
            // RefreshUISafely is passed as the change callback, so switching the active document
            // window re-evaluates the badge look.
            set => SetProperty(ref _isActiveDocWindow, value,
                RefreshUISafely, nameof(IsActiveDocWindow));
        }

        public Rect ParentBounds
        {
            get => _parentBounds;
            set => SetProperty(ref _parentBounds, value, nameof(ParentBounds));
        }

        public BadgeState CurrentBadgeState
        {
            get => _currentBadgeState;
            set => SetProperty(ref _currentBadgeState, value,
                RefreshUISafely, nameof(CurrentBadgeState));
        }

        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set
            {
                var change = value;
                // If the popup is opened while PopupContent is null, the callback sets the
                // property straight back to false. Setting true with no content therefore ends at
                // false, after two change notifications.
                SetProperty(ref _isPopupOpen, change, () =>
                {
                    if (change)
                    {
                        if (PopupContent == null)
                        {
                            IsPopupOpen = false;
                        }
                    }
                }, nameof(IsPopupOpen));
            }
        }

        public bool IsPopupStaysOpen
        {
            get => _isPopupStaysOpen;
            set => SetProperty(ref _isPopupStaysOpen, value, nameof(IsPopupStaysOpen));
        }

        public UserControl PopupContent
        {
            get => _popupContent;
            set => SetProperty(ref _popupContent, value, nameof(PopupContent));
        }

        public void RefreshUISafely()
        {
            // Dispatcher.Invoke runs RefreshUI synchronously on the window's UI thread. When
            // Window is null, no refresh happens.
            Window?.Dispatcher.Invoke(RefreshUI);
            return;

            void RefreshUI()
            {
                // Guard that logs a warning and skips the refresh when the current thread has no
                // dispatcher.
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) == null)
                {
                    _logger.Warn("RefreshUISafely @ Thread is not owned by a Dispatcher.");
                    return;
                }

                // 根据是否是第一次使用 决定是否弹窗提示第一次使用
                if (!BadgeManager.Instance.IsWelcomeViewShown &&
                    IsActiveDocWindow)
                {
                    _badgeWelcomeView ??= new BadgeWelcomeView();
                    PopupContent = _badgeWelcomeView;
                    IsPopupOpen = true;
                    IsPopupStaysOpen = true;
                    BadgeBackground =
                        (System.Windows.Media.ImageBrush)System.Windows.Application.Current
                            .Resources["Badge_Logo"];
                    Window?.Show();
                    return;
                }

                // The badge is hidden, with its popup closed, in any of these cases: NeverShow
                // mode, an inactive document window, a missing state or one outside the Renlenia
                // root, or SolsaTec not yet initialized.
                if (BadgeManager.Instance.ShowMode == BadgeShowMode.NeverShow ||
                    !IsActiveDocWindow ||
                    CurrentBadgeState is not {IsUnderRenleniaRoot: true} ||
                    BadgeManager.Instance.IsSolsaTecInitialized == false)
                {
                    IsPopupOpen = false;
                    IsPopupStaysOpen = false;
                    Window?.Hide();
                    return;
                }

                // 有特殊消息 且BadgeState合法
                if (CurrentBadgeState is {BadgeMessage: not null} &&
                    !CurrentBadgeState.IsSilenced && CurrentBadgeState.IsValid)
                {
                    // A message that is already handled falls through to the regular logo state
                    // below.
                    if (!CurrentBadgeState.IsMessageHandled)
                    {
                        var popupContent = new BubblePopupContent
                        {
                            Width = 382,
                            Message = CurrentBadgeState.BadgeMessage,
                            MutableMessage = CurrentBadgeState.MutableBadgeMessage,
                            ErrorMessage = CurrentBadgeState.ErrorMessage ?? string.Empty
                        };
                        PopupContent = popupContent;
                        // The popup opens, once its content is set, only if the message is marked
                        // visible; otherwise only the icon changes.
                        IsPopupOpen = CurrentBadgeState.IsVisibleMessage;
                        // The resource key is "Badge_" followed by the message icon, so each icon
                        // needs a matching ImageBrush resource.
                        BadgeBackground = (System.Windows.Media.ImageBrush)
                            System.Windows.Application.Current.Resources[
                                "Badge_" + CurrentBadgeState.BadgeMessage.Icon];
                        IsPopupStaysOpen = CurrentBadgeState.BadgeMessage.StaysOpen;
                        Window?.Show();
                        return;
                    }
                }

                // 常规状态
                BadgeBackground =
                    (System.Windows.Media.ImageBrush)System.Windows.Application.Current
                        .Resources["Badge_Logo"];
                IsPopupOpen = false;
                IsPopupStaysOpen = false;
                // A fresh navigation view is assigned on every regular refresh, even when
                // OnlyMessage mode then hides the window.
                PopupContent = new BadgeNavigationView();
                // In OnlyMessage mode the window shows only through the message branch above.
                if (BadgeManager.Instance.ShowMode == BadgeShowMode.OnlyMessage)
                {
                    Window?.Hide();
                    return;
                }

                Window?.Show();
            }
        }

        private void InitPluginController(PluginController pluginController)
        {
            if (pluginController == null) return;

            pluginController.CurrentBadgeStateChanged += OnCurrentBadgeStateChanged;
            pluginController.WindowIsActiveChanged += OnWindowIsActiveChanged;
            pluginController.WindowBoundingRectangleChanged += OnWindowBoundingRectangleChanged;
            // ThemeChanged is a static event, so any theme change refreshes this badge.
            ThemeHelper.ThemeChanged += OnThemeChanged;
        }

        /// <summary>
        /// Also used as the PropertyChanged handler of the current badge state, since its signature
        /// fits both events.
        /// </summary>
        private void OnThemeChanged(object sender, EventArgs e)
        {
            RefreshUISafely();
        }

        private static string GetRenleniaFileString(GrpcBadgeFile file)
        {
            if (file == null)
            {
                return string.Empty;
            }

            // Example: account "a" with nickname "b" gives "a（b）", using full-width parentheses.
            // With no nickname the result is the account alone, or empty when that is null.
            return !string.IsNullOrEmpty(file.EditorNickName)
                ? $"{file.EditorAccount}（{file.EditorNickName}）"
                : file.EditorAccount ?? string.Empty;
        }

        private static string GetBadgeMemberString(BadgeMember image)
        {
            if (image == null)
            {
                return string.Empty;
            }

            // With no nickname the user name is returned as it is, which may itself be null.
            if (string.IsNullOrEmpty(image.NickName))
            {
                return image.UserName;
            }

            return image.UserName + "（" + image.NickName + "）";
        }

        private void OnCurrentBadgeStateChanged(object sender, BadgeState e)
        {
            // Detaches from the previous state so that its later property changes no longer
            // trigger refreshes.
            if (CurrentBadgeState != null)
            {
                CurrentBadgeState.PropertyChanged -= OnThemeChanged;
            }

            // The setter refreshes the UI before the handler is attached to the new state.
            CurrentBadgeState = e;
            if (CurrentBadgeState != null)
            {
                CurrentBadgeState.PropertyChanged += OnThemeChanged;
            }
        }

        private void OnWindowIsActiveChanged(object sender, bool e)
        {
            // Goes through the property setter, so a real change triggers a refresh.
            IsActiveDocWindow = e;
        }

        private void OnWindowBoundingRectangleChanged(object sender,
            Rect e)
        {
            ParentBounds = e;
        }
    }
}
