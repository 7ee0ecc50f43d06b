/*
 * Builds a command-line parser step by step: Start creates it, each Define call registers a
 * handler under a key name, and End parses the arguments. Arguments must have the form "--key" or
 * "--key=value". End first checks every argument, then calls the registered handlers in argument
 * order. Keys with no handler are skipped.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Renlenia.RegistryModifier
{
	public class StartArgsParser<TStartArgs>
		where TStartArgs : new()
	{
		public const string KeyPrefix = "--";
		public const string KeyValueJoiner = "=";
		public const string StringTrue = "true";
		private static readonly Regex KvRegex = new Regex(@"^--([^=]+)(?:=(.*))?$", RegexOptions.Compiled);
		private readonly Dictionary<string, Action<TStartArgs, string>> map = new Dictionary<string, Action<TStartArgs, string>>();

		private StartArgsParser()
		{
		}

		public static StartArgsParser<TStartArgs> Start() => new StartArgsParser<TStartArgs>();

		public StartArgsParser<TStartArgs> Define<T>(string name, Action<TStartArgs, T> parser)
		{
			if (parser == null)
			{
				throw new ArgumentNullException(nameof(parser));
			}
			return Define(name, (o, input) =>
			{
				// The conversion runs inside End, so a value that cannot convert to T throws there
				// and not at Define time.
				var converted = (T)Convert.ChangeType(input, typeof(T));
				parser(o, converted);
			});
		}

		public StartArgsParser<TStartArgs> Define(string name, Action<TStartArgs, string> parser)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException(nameof(name));
			}
			if (parser == null)
			{
				throw new ArgumentNullException(nameof(parser));
			}
			// Dictionary.Add throws when the same name is defined twice.
			this.map.Add(name, parser);
			return this;
		}

		public TStartArgs End(string[] args)
		{
			var startArgs = new TStartArgs();
			var kvPairs = new List<(string key, string value)>();
			foreach (var item in args)
			{
				var match = KvRegex.Match(item);
				if (match.Success)
				{
					if (match.Groups.Count == 3)
					{
						// A bare "--flag" or an empty "--flag=" is treated as "true".
						var value = string.IsNullOrEmpty(match.Groups[2].Value) ? StringTrue : match.Groups[2].Value;
						kvPairs.Add((key: match.Groups[1].Value, value: value));
						continue;
					}
				}
				// All arguments are validated before any handler runs, so one malformed argument
				// means no handler is called.
				throw new ArgumentException("Malformed start argument.", item);
			}
			foreach (var item in kvPairs)
			{
				var (key, value) = item;
				// A key given more than once calls its handler each time, in order.
				if (this.map.TryGetValue(key, out var parser))
				{
					parser.Invoke(startArgs, value);
				}
			}
			return startArgs;
		}
	}
}
