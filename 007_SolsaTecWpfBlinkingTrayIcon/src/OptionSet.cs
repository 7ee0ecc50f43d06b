using System;
using System.Collections.Generic;

namespace SyvoNor.Utils
{
    /// <summary>
    /// Command-line options of the tray icon: each named option hands its value to its action.
    /// A value is given as -Name=value, --Name=value, /Name:value or -Name value; names ignore case.
    /// </summary>
    public class OptionSet
    {
        private readonly Dictionary<string, Action<string>> _options = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);

        public OptionSet Add(string name, Action<string> action)
        {
            _options[name] = action;
            return this;
        }

        /// <summary>Runs the actions of the options found; returns the arguments that are not options.</summary>
        public List<string> Parse(IEnumerable<string> args)
        {
            var extra = new List<string>();
            var list = new List<string>(args ?? new string[0]);
            for (var i = 0; i < list.Count; i++)
            {
                var arg = list[i];
                var body = arg.StartsWith("--") ? arg.Substring(2) : arg.StartsWith("-") || arg.StartsWith("/") ? arg.Substring(1) : null;
                if (body == null)
                {
                    extra.Add(arg);
                    continue;
                }
                var separator = body.IndexOfAny(new[] { '=', ':' });
                var name = separator < 0 ? body : body.Substring(0, separator);
                if (!_options.TryGetValue(name, out var action))
                {
                    extra.Add(arg);
                    continue;
                }
                if (separator >= 0) action(body.Substring(separator + 1));
                else if (i + 1 < list.Count) action(list[++i]);
                else action(null);
            }
            return extra;
        }
    }
}
