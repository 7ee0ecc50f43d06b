/*
 * Shows desktop notifications: on Windows 10 or later (OS major version 10 or higher) it builds a
 * toast with the community toolkit, and otherwise it falls back to a taskbar balloon tip. Each
 * clickable action is stored under a fresh GUID in a shared dictionary, and that GUID travels in
 * the toast's activation argument as id=<guid>. When the user clicks, the static activation
 * handler parses the argument, looks up the callback, runs it on the WPF UI thread and drops the
 * entry. All dictionary access goes through one lock because activation can arrive on a different
 * thread from the callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Windows.UI.Notifications;
using log4net;
using Microsoft.Toolkit.Uwp.Notifications;
using Downstream;
using SolsaTec.GUI;
using SyvoNor.Utils;
using ToastNotification = Windows.UI.Notifications.ToastNotification;

namespace SolsaTec.Notification;

public static class SystemNotification
{
    /// <summary>
    /// Key used in both the whole-toast argument and the button arguments; the activation handler
    /// reacts only to arguments that carry this key.
    /// </summary>
    private const string Argument = "id";

    private static readonly ILog _logger;

    private static readonly bool _canShowToast;
    private static readonly string _imageRoot;

    /// <summary>
    /// Maps GUID strings to pending click callbacks; an entry is removed when its id is activated
    /// or when Clear runs.
    /// </summary>
    private static readonly Dictionary<string, Action> _toastClickCallbacks;
    private static readonly object _toastLock;

    private static readonly int _messageLimitToast;
    private static readonly int _messageLimitNotificationIcon;

    static SystemNotification()
    {
        _logger = LogManager.GetLogger(typeof(SystemNotification));

        _canShowToast = Environment.OSVersion.Version.Major >= 10;
        _imageRoot = Path.Combine(DirectoryUtils.USER_APP_DATA_DIR, @"res", @"image", @"icon");

        _toastClickCallbacks = new Dictionary<string, Action>();
        _toastLock = new object();

        // Toast messages are cut to 128 characters and balloon tips to 63; for example, a
        // 200-character message keeps only its first 128 characters in a toast.
        _messageLimitToast = 128;
        _messageLimitNotificationIcon = 63;

        // The handler is registered only when toasts are possible, and only once per process
        // because this is a static constructor.
        if (_canShowToast)
            ToastNotificationManagerCompat.OnActivated += args =>
            {
                Action primaryAction;
                var inputData = ToastArguments.Parse(args.Argument);

                if (!inputData.TryGetValue(Argument, out var id)) return;

                lock (_toastLock)
                {
                    if (!_toastClickCallbacks.TryGetValue(id, out primaryAction))
                    {
                        return;
                    }
                }

                // The callback runs outside the lock, so a callback that shows another toast from
                // the UI thread never waits on a lock held during the dispatch.
                try
                {
                    InvokeOnUiThread(() => primaryAction?.Invoke());
                }
                finally
                {
                    // Removal happens in finally, so the entry is dropped even if the callback
                    // throws.
                    lock (_toastLock)
                    {
                        _toastClickCallbacks.Remove(id);
                    }
                }
            };
    }

    /// <exception cref="ArgumentNullException"><paramref name="notificationData"/> is <see langword="null"/>.</exception>
    public static void ShowToastNotification(NotificationData notificationData)
    {
        var nonNullNotificationData = Preconditions.CheckNotNull(notificationData);
        try
        {
            // Older systems get a balloon tip instead, where the 63-character limit applies rather
            // than the toast limit.
            if (!_canShowToast)
            {
                ShowNotification(nonNullNotificationData.Title, nonNullNotificationData.Message,
                    nonNullNotificationData.Icon, nonNullNotificationData.PrimaryAction);
                return;
            }

            // Truncation writes back into the caller's NotificationData object.
            if (nonNullNotificationData.Message.Length > _messageLimitToast)
                nonNullNotificationData.Message = nonNullNotificationData.Message.Substring(0, _messageLimitToast);

            var toastBuilder = new ToastContentBuilder()
                .AddAppLogoOverride(GetImageUri(nonNullNotificationData.Icon))
                .AddAudio(new Uri("ms-winsoundevent:Notification.Default"), false, nonNullNotificationData.Silent)
                .AddText(nonNullNotificationData.Title)
                .AddText(nonNullNotificationData.Message)
                .SetToastDuration(nonNullNotificationData.LongDuration ? ToastDuration.Long : ToastDuration.Short)
                .SetToastScenario(nonNullNotificationData.LongDuration ? ToastScenario.Reminder : ToastScenario.Default);

            // The same id goes on the toast body and on the optional button, so clicking either
            // one runs the primary action. With no button text, a long-duration toast still gets a
            // generic view-details button.
            if (nonNullNotificationData.PrimaryAction != null)
            {
                var id = Guid.NewGuid().ToString();

                toastBuilder.AddArgument(Argument, id);
                lock (_toastLock)
                {
                    _toastClickCallbacks.Add(id, nonNullNotificationData.PrimaryAction);
                }

                if (!string.IsNullOrEmpty(nonNullNotificationData.PrimaryActionText))
                    toastBuilder.AddButton(
                        content: nonNullNotificationData.PrimaryActionText,
                        ToastActivationType.Foreground,
                        arguments: Argument + '=' + id);
                else if (nonNullNotificationData.LongDuration)
                    toastBuilder.AddButton(
                        content: StringResources.VIEW_DETAILS,
                        ToastActivationType.Foreground,
                        arguments: Argument + '=' + id);
            }

            // The secondary id is placed only on a button, and that button is added only when
            // button text is present.
            if (nonNullNotificationData.SecondaryAction != null)
            {
                var id = Guid.NewGuid().ToString();
                lock (_toastLock)
                {
                    _toastClickCallbacks.Add(id, nonNullNotificationData.SecondaryAction);
                }

                if (!string.IsNullOrEmpty(nonNullNotificationData.SecondaryActionText))
                    toastBuilder.AddButton(
                        nonNullNotificationData.SecondaryActionText,
                        ToastActivationType.Foreground,
                        Argument + '=' + id);
            }

            // Tag and Group are set before the toast is shown; the group is the icon's name, so
            // toasts are grouped by icon.
            toastBuilder.Show(toast =>
            {
                toast.Tag = nonNullNotificationData.Tag;
                toast.Group = nonNullNotificationData.Icon.ToString();
            });
        }
        catch (Exception e)
        {
            // Failures are logged and swallowed, so past the null check callers see no exceptions
            // from here.
            _logger.Warn($@"Error showing notification: {nonNullNotificationData.Title}~{nonNullNotificationData.Message}...", e);
        }
    }

    private static void ShowNotification(
        string title,
        string message,
        NotificationIcon icon,
        Action action)
    {
        if (message.Length > _messageLimitNotificationIcon)
            message = message.Substring(0, _messageLimitNotificationIcon);
        // The cast maps the icon enum to ToolTipIcon by numeric value.
        RenleniaInteractor.Ui.TaskbarIconController.ShowBalloonTip((System.Windows.Forms.ToolTipIcon) icon, title, message, action);
    }

    public static void Clear()
    {
        // Without toast support there is no toast history or callback to clear; any error during
        // clearing is ignored.
        if (!_canShowToast) return;
        try
        {
            lock (_toastLock)
            {
                // Dropping callbacks first means a click on a stale toast finds no id and does
                // nothing.
                _toastClickCallbacks.Clear();
            }

            ToastNotificationManagerCompat.History.Clear();
        }
        catch
        {
            // ignored
        }
    }

    private static Uri GetImageUri(NotificationIcon icon)
    {
        // For example, an icon named Warning gives notification-warning.png under the image root.
        return new Uri(Path.Combine(_imageRoot, @"notification-" + icon.ToString().ToLower() + @".png"));
    }

    private static void InvokeOnUiThread(Action action)
    {
        var dispatcher = System.Windows.Application.Current.Dispatcher;
        // Runs inline when there is no dispatcher or the caller is already on the UI thread;
        // otherwise it blocks until the UI thread has run the action.
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            action();
            return;
        }

        dispatcher.Invoke(action);
    }
}
