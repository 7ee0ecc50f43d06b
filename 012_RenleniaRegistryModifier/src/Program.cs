/*
 * Turns the command line into start arguments, resolves placeholders in the registry file path,
 * and then loads that XML file, converts it into a registry key tree and calls RegistryModify on
 * the tree. The path comes from "--path"; each "--placeholder={name}=value" argument adds an entry
 * to the placeholder map given to the tree conversion. Main catches and logs any exception from
 * parsing or processing instead of rethrowing it. If the resolved path names no existing file,
 * Main logs a warning and returns before Run is called.
 */
#nullable enable
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Renlenia.RegistryModifier
{
	public class Program
	{
		/// <summary>
		/// Group 1 is the text inside the braces and group 2 is everything after "=", so
		/// "{Ver}=1.2" maps Ver to 1.2.
		/// </summary>
		private static readonly Regex KeyRegex = new Regex("^{([^}]+)}=(.+)$", RegexOptions.Compiled);
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(Program));
		private const string PlaceholderPlatform = "{{Platform}}";
		private static readonly string DsStr = Path.DirectorySeparatorChar.ToString();
		private const string PlaceholderMaxVersion = "{{MaxVersion}}";
		public static void Main(string[] args)
		{
			StartArgs startArgs;
			try
			{
				startArgs = StartArgsParser<StartArgs>.Start()
					.Define<string>("path", (c, v) => c.FilePath = v.TrimStart('\"').TrimEnd('\"'))
					.Define<string>("placeholder", (c, v) =>
					{
						var match = KeyRegex.Match(v.TrimStart('\"').TrimEnd('\"'));
						if (match.Success)
						{
							if (match.Groups.Count == 3)
							{
								// A repeated name overwrites the earlier value, and a value that
								// does not match is ignored without any error.
								c.PlaceholderMap[match.Groups[1].Value] = match.Groups[2].Value;
							}
						}
					})
					.End(args);
				startArgs.FilePath = FilePathFixup(startArgs.FilePath);
			}
			catch (Exception e)
			{
				Logger.Error($"Unhandled exception while parsing the start args: {string.Join(" ", args)}", e);
				return;
			}
			if (!File.Exists(startArgs.FilePath))
			{
				Logger.Warn($"File `{startArgs.FilePath}` does not exist, abort.");
				return;
			}
			try
			{
				Run(startArgs);
				Logger.Info($"Registry modification of file `{startArgs.FilePath}` done.");
			}
			catch (Exception e)
			{
				Logger.Error($"Unhandled exception while processing action with registry file: `{startArgs.FilePath}`", e);
			}
		}

		private static void Run(StartArgs startArgs)
		{
			XElement xml = XElement.Load(startArgs.FilePath);
			RegistryKeyNode rknode = xml.ToRegistryKeyNode(startArgs.PlaceholderMap);
			rknode.RegistryModify();
		}

		private static string FilePathFixup(string path)
		{
			var ret = path;

			// Replace {{platform}}
			ret = ret.Replace(PlaceholderPlatform, Environment.Is64BitOperatingSystem ? "x64" : "x86");

			// Replace {{maxversion}}
			while (ret.Contains(PlaceholderMaxVersion))
			{
				var pathFrags = ret.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).ToList();
				// Each pass resolves the first fragment that still holds the placeholder; the
				// fragments before it form the directory that is searched.
				int index = pathFrags.FindIndex(s => s.Contains(PlaceholderMaxVersion));
				var parentDir = string.Join(DsStr, pathFrags.Take(index));
				var oriVersionDir = pathFrags[index];
				// For example, "App-{{MaxVersion}}" becomes the pattern "^App-(\d+\.\d+\.\d+)$",
				// which captures a three-part version.
				var versionRegex = "^" + oriVersionDir.Replace(PlaceholderMaxVersion, @"(\d+\.\d+\.\d+)") + "$";
				var maxVersion = FindMaxVersion(parentDir, new Regex(versionRegex, RegexOptions.Compiled));
				if (maxVersion == null)
				{
					// If no matching directory exists, the loop stops and the remaining
					// placeholders stay in the returned path.
					break;
				}
				pathFrags[index] = oriVersionDir.Replace(PlaceholderMaxVersion, maxVersion);
				ret = string.Join(DsStr, pathFrags);
			}
			return ret;
		}

		private static string FindMaxVersion(string parentDir, Regex regex)
		{
			if (!Directory.Exists(parentDir))
			{
				return null;
			}
			var everything = (
				from dir in Directory.EnumerateDirectories(parentDir)
				let dirname = Path.GetFileName(dir)
				where !string.IsNullOrEmpty(dirname)
				let match = regex.Match(dirname)
				where match.Success && match.Groups.Count == 2
				select (source: dir, version: Version.Parse(match.Groups[1].Value))
			).Where(x => x.version != null).ToArray();
			if (everything.Length == 0)
			{
				return null;
			}
			// Versions are compared numerically, so 1.10.0 wins over 1.9.5. On a tie the earlier
			// entry is kept, and ToString(3) returns only major.minor.build.
			var maxVersion = everything.Aggregate((c, n) => n.version > c.version ? n : c);
			return maxVersion.version.ToString(3);
		}
	}
}
