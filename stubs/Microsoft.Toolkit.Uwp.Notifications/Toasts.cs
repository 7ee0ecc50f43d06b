// Stand-in for the toast builder and compat manager of Microsoft.Toolkit.Uwp.Notifications (the package
// needs Microsoft.Windows.SDK.Contracts, not served). Only the members the client calls. The Windows
// notification host is not here: Show builds the toast and keeps it in History (cleared by History.Clear);
// nothing raises OnActivated, since no toast can be clicked. ToastArguments parses "key=value;key=value".
using System;
using System.Collections.Generic;
using Windows.UI.Notifications;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public enum ToastActivationType
    {
        Foreground,
        Background,
        Protocol
    }

    public enum ToastDuration
    {
        Short,
        Long
    }

    public enum ToastScenario
    {
        Default,
        Reminder,
        Alarm,
        IncomingCall
    }

    internal sealed class ToastButton
    {
        internal string Content;
        internal ToastActivationType ActivationType;
        internal string Arguments;
    }

    public class ToastContentBuilder
    {
        private readonly ToastArguments arguments = new ToastArguments();

        private readonly List<string> texts = new List<string>();
        private readonly List<ToastButton> buttons = new List<ToastButton>();
        private Uri appLogoOverride;
        private Uri audioSource;
        private bool? audioLoop;
        private bool? audioSilent;
        private ToastDuration duration;
        private ToastScenario scenario;

        public ToastContentBuilder AddAppLogoOverride(Uri uri)
        {
            appLogoOverride = uri;
            return this;
        }

        public ToastContentBuilder AddAudio(Uri src, bool? loop = null, bool? silent = null)
        {
            audioSource = src;
            audioLoop = loop;
            audioSilent = silent;
            return this;
        }

        public ToastContentBuilder AddText(string text)
        {
            texts.Add(text);
            return this;
        }

        public ToastContentBuilder SetToastDuration(ToastDuration duration)
        {
            this.duration = duration;
            return this;
        }

        public ToastContentBuilder SetToastScenario(ToastScenario scenario)
        {
            this.scenario = scenario;
            return this;
        }

        public ToastContentBuilder AddArgument(string key, string value)
        {
            arguments.Add(key, value);
            return this;
        }

        public ToastContentBuilder AddButton(string content, ToastActivationType activationType, string arguments)
        {
            buttons.Add(new ToastButton { Content = content, ActivationType = activationType, Arguments = arguments });
            return this;
        }

        public void Show(Action<ToastNotification> customize = null)
        {
            var toast = new ToastNotification();
            customize?.Invoke(toast);
            ToastNotificationManagerCompat.History.Add(toast);
        }
    }

    public class ToastArguments
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void Add(string key, string value)
        {
            values[key] = value;
        }

        public bool TryGetValue(string key, out string value)
        {
            return values.TryGetValue(key, out value);
        }

        public static ToastArguments Parse(string toastArgumentsStr)
        {
            var result = new ToastArguments();
            if (string.IsNullOrEmpty(toastArgumentsStr)) return result;
            foreach (var pair in toastArgumentsStr.Split(';'))
            {
                if (pair.Length == 0) continue;
                var eq = pair.IndexOf('=');
                if (eq < 0) result.Add(pair, null);
                else result.Add(pair.Substring(0, eq), pair.Substring(eq + 1));
            }
            return result;
        }
    }

    public class ToastNotificationActivatedEventArgsCompat : EventArgs
    {
        public string Argument { get; set; }
    }

    public class ToastNotificationHistoryCompat
    {
        private readonly List<ToastNotification> shown = new List<ToastNotification>();

        internal void Add(ToastNotification toast)
        {
            lock (shown) shown.Add(toast);
        }

        public void Clear()
        {
            lock (shown) shown.Clear();
        }
    }

    public static class ToastNotificationManagerCompat
    {
        public static event Action<ToastNotificationActivatedEventArgsCompat> OnActivated;

        public static ToastNotificationHistoryCompat History { get; } = new ToastNotificationHistoryCompat();
    }
}
