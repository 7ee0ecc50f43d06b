/*
 * Serves localized badge texts for Title, Message, Button1 and Button2 from a table of string
 * tables keyed first by culture name and then by property name. Each property getter looks up its
 * own name in the table for the current UI culture, then replaces any {DynamicResource.Key}
 * placeholders using the static RefStringProvider. The constructor subscribes to culture changes
 * and loads the table at once. Each later culture change swaps the table and raises change
 * notifications for all four properties.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using WpfExtensions.Xaml;

namespace SolsaTec.Badge.UICore.UIMessage
{
    public class BadgeUiStrings : BindableBase
    {
        private readonly Dictionary<string, Dictionary<string, string>> _resources;
        /// <summary>
        /// Starts empty, so every property reads as an empty string until a table for the current
        /// culture is found.
        /// </summary>
        private Dictionary<string, string> _currentResource = new Dictionary<string, string>();

        /// <summary>
        /// Group 1 captures the key after "DynamicResource.", e.g. "{DynamicResource.Name1}" yields
        /// "Name1".
        /// </summary>
        private static readonly Regex _replacementRegex = new Regex(@"\{DynamicResource\.([a-zA-Z0-9_]+)\}", RegexOptions.Compiled);

        public BadgeUiStrings(Dictionary<string, Dictionary<string, string>> resources)
        {
            _resources = resources;
            I18nManager.Instance.CurrentUICultureChanged += OnCurrentUICultureChanged;
            UpdateUiStrings();
        }

        /// <summary>
        /// Static, so one provider serves every instance; when it is null, placeholders are
        /// returned unchanged.
        /// </summary>
        public static Func<string, string> RefStringProvider { get; set; }

        public string Title => GetDictValue();
        public string Message => GetDictValue();
        public string Button1 => GetDictValue();
        public string Button2 => GetDictValue();

        /// <summary>
        /// CallerMemberName makes the calling property's name the lookup key, so renaming a
        /// property changes which entry it reads.
        /// </summary>
        private string GetDictValue([CallerMemberName] string key = null)
        {
            if (key == null || !_currentResource.TryGetValue(key, out var value))
            {
                return string.Empty;
            }

            return ResolveDynamicResource(value);
        }

        private static string ResolveDynamicResource(string original)
        {
            if (RefStringProvider == null)
            {
                return original;
            }

            var matches = _replacementRegex.Matches(original);

            // For "{DynamicResource.A} {DynamicResource.A}", Distinct leaves one key "A". Replace
            // then swaps both occurrences in one pass. A key for which the provider returns null
            // keeps its placeholder text.
            return matches.Cast<Match>()
                .Select(match => match.Groups[1].Value)
                .Distinct()
                .Select(key => ($"{{DynamicResource.{key}}}", RefStringProvider(key)))
                .Where(pair => pair.Item2 != null)
                .Aggregate(original, ((result, tuple) => result.Replace(tuple.Item1, tuple.Item2)));
        }

        private void OnCurrentUICultureChanged(object sender, CurrentUICultureChangedEventArgs e)
        {
            UpdateUiStrings();
        }

        public void UpdateUiStrings()
        {
            var resources = _resources;
            if (resources == null)
            {
                return;
            }

            // If the culture has no table, the previous table stays and no notification is raised.
            if (resources.TryGetValue(I18nManager.Instance.CurrentUICulture.Name, out var ret))
            {
                _currentResource = ret;
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(Message));
                RaisePropertyChanged(nameof(Button1));
                RaisePropertyChanged(nameof(Button2));
            }
        }
    }
}
