// The project's tray control (its source was missing): an icon in the notification area that
// blinks while EnableBlinking is set, runs LeftClickCommand on a left click and ExitCommand from
// its menu. Written from its callers in 007 (NotificationManager, NotificationTrayIcon, the view model).
using System;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

namespace SolsaTec.Wpf.Controls
{
    public class BlinkingTrayIcon : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty EnableBlinkingProperty = DependencyProperty.Register(
            nameof(EnableBlinking), typeof(bool), typeof(BlinkingTrayIcon),
            new PropertyMetadata(false, (d, e) => ((BlinkingTrayIcon)d).OnEnableBlinkingChanged((bool)e.NewValue)));

        public static readonly DependencyProperty LeftClickCommandProperty = DependencyProperty.Register(
            nameof(LeftClickCommand), typeof(ICommand), typeof(BlinkingTrayIcon));

        public static readonly DependencyProperty ExitCommandProperty = DependencyProperty.Register(
            nameof(ExitCommand), typeof(ICommand), typeof(BlinkingTrayIcon));

        private static readonly TimeSpan BlinkInterval = TimeSpan.FromMilliseconds(500);

        private readonly Forms.NotifyIcon _notifyIcon;
        private readonly Icon _icon;
        private readonly DispatcherTimer _timer;

        public BlinkingTrayIcon()
        {
            _icon = LoadIcon();
            _notifyIcon = new Forms.NotifyIcon { Icon = _icon, Visible = true };
            _notifyIcon.MouseClick += (s, e) =>
            {
                if (e.Button == Forms.MouseButtons.Left) Execute(LeftClickCommand);
            };
            var menu = new Forms.ContextMenuStrip();
            menu.Items.Add("Exit", null, (s, e) => Execute(ExitCommand));
            _notifyIcon.ContextMenuStrip = menu;
            _timer = new DispatcherTimer { Interval = BlinkInterval };
            // Blinking shows and hides the icon's image in turn; stopping leaves it shown.
            _timer.Tick += (s, e) => _notifyIcon.Icon = _notifyIcon.Icon == null ? _icon : null;
        }

        public bool EnableBlinking
        {
            get => (bool)GetValue(EnableBlinkingProperty);
            set => SetValue(EnableBlinkingProperty, value);
        }

        public ICommand LeftClickCommand
        {
            get => (ICommand)GetValue(LeftClickCommandProperty);
            set => SetValue(LeftClickCommandProperty, value);
        }

        public ICommand ExitCommand
        {
            get => (ICommand)GetValue(ExitCommandProperty);
            set => SetValue(ExitCommandProperty, value);
        }

        private void OnEnableBlinkingChanged(bool enable)
        {
            if (enable)
            {
                _timer.Start();
            }
            else
            {
                _timer.Stop();
                _notifyIcon.Icon = _icon;
            }
        }

        private static void Execute(ICommand command)
        {
            if (command != null && command.CanExecute(null)) command.Execute(null);
        }

        /// <summary>The program's own icon, or the system's application icon when it has none.</summary>
        private static Icon LoadIcon()
        {
            try
            {
                var entry = Assembly.GetEntryAssembly()?.Location;
                if (!string.IsNullOrEmpty(entry)) return Icon.ExtractAssociatedIcon(entry) ?? SystemIcons.Application;
            }
            catch (Exception)
            {
                // Falls back to the system icon below.
            }
            return SystemIcons.Application;
        }

        public void Dispose()
        {
            _timer.Stop();
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }
    }
}
