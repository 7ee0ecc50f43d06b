/*
 * Maps a file extension to one of three diff script names and launches an external program on that
 * script with two files. Callers check IsExtensionSupported, fetch the name from GetScriptName,
 * then hand it with both paths to LaunchDiffTool, which resolves the script in a folder beside the
 * executable.
 */
using System.Collections.Generic;

namespace Downstream
{
    static class DiffToolLauncher
    {
        private const string DiffToolsFolder = "difftools";
        private const string DocScript  = "diff-doc.js";
        private const string XlsScript  = "diff-xls.js";
        private const string PptScript  = "diff-ppt.js";
        /// <summary>
        /// Thirteen extension keys share three script values: the first five keys map to one
        /// script, the next five to a second and the last three to a third. The default comparer
        /// makes lookups case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, string> ScriptsByExtension = new Dictionary<string, string>()
        {
            { StringPool.GetString(201559),             StringPool.GetString(201568)             },
            { StringPool.GetString(201591),              StringPool.GetString(201568)             },
            { StringPool.GetString(53741),               StringPool.GetString(201568)             },
            { StringPool.GetString(53708),               StringPool.GetString(201568)             },
            { StringPool.GetString(161186),              StringPool.GetString(201568)             },

            { StringPool.GetString(53750),           StringPool.GetString(201600) },
            { StringPool.GetString(53719),            StringPool.GetString(201600) },
            { StringPool.GetString(201623),           StringPool.GetString(201600) },
            { StringPool.GetString(201634),              StringPool.GetString(201600) },
            { StringPool.GetString(201645),           StringPool.GetString(201600) },

            { StringPool.GetString(53759),      StringPool.GetString(201656)    },
            { StringPool.GetString(53730),       StringPool.GetString(201656)    },
            { StringPool.GetString(161441),             StringPool.GetString(201656)    }
        };

        public static bool IsExtensionSupported(string extension)
        {
            // A null extension is rejected here, since ContainsKey would throw on a null key.
            var checkedExtension = SyvoNor.Utils.Preconditions.CheckNotNull(extension);
            return ScriptsByExtension.ContainsKey(extension);
        }

        public static string GetScriptName(string extension)
        {
            // An unsupported extension fails this state check, so the indexer below only sees keys
            // that exist.
            SyvoNor.Utils.Preconditions.CheckState(IsExtensionSupported(extension));
            return ScriptsByExtension[extension];
        }

        public static void LaunchDiffTool(
             string scriptName,
             string firstFile,
             string secondFile
            )
        {
            var toolsDirectory = Pri.LongPath.Path.Combine(
                Pri.LongPath.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), 
                StringPool.GetString(201510)
                );
            // Arguments are a pooled prefix, the full script path, a pooled separator, the first
            // file, the separator, the second file and a pooled suffix, with both file paths
            // inserted as given.
            var process = System.Diagnostics.Process.Start(
                StringPool.GetString(201529),
                StringPool.GetString(2173) +
                Pri.LongPath.Path.Combine(toolsDirectory , scriptName) +
                StringPool.GetString(201552) + firstFile +
                StringPool.GetString(201552) + secondFile +
                StringPool.GetString(2173)
                );

        }
    }
}
