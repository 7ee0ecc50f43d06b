/*
 * Keeps a process-wide set of ignore rules read from a user rules file, split into blacklisted
 * patterns, whitelisted patterns and absolute paths to ignore. The single instance is built lazily
 * on first access, and its constructor runs Init. Init first migrates an old-format rules file if
 * one exists, then parses the current file into the three sets. ExportSelectiveSyncPaths appends
 * rules to the file and reruns Init; the sets are never cleared, so entries only accumulate for
 * the life of the process.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.IO;
using Downstream;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using log4net;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;


namespace SolsaTec.Common
{
    public sealed class CustomExtRulesManager
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(CustomExtRulesManager));
        private readonly HashSet<string> ignoredPaths;
        private readonly HashSet<string> whiteList;
        private readonly HashSet<string> blackList;
        /// <summary>
        /// Lazy with its default mode builds the instance once even under concurrent first access.
        /// </summary>
        private static readonly Lazy<CustomExtRulesManager> instance 
            = new Lazy<CustomExtRulesManager>(() => new CustomExtRulesManager());

        private CustomExtRulesManager()
        {
            this.ignoredPaths = new HashSet<string>();
            this.whiteList = new HashSet<string>();
            this.blackList = new HashSet<string>();
            Init();
        }

        public HashSet<string> IgnoredPaths
        {
            get { return this.ignoredPaths; }
        }

        public HashSet<string> WhiteList
        {
            get { return this.whiteList; }
        }

        public HashSet<string> BlackList
        {
            get { return this.blackList; }
        }

        public static CustomExtRulesManager Instance 
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Each line is trimmed, blank lines and lines starting with a pooled prefix are dropped,
        /// and the rest are lowercased, so later checks see lowercase, non-empty text. A missing
        /// file or a read error gives an empty list, and the error is logged.
        /// </summary>
        private static List<string> LoadRulesFromFile(string path)
        {
            List<string> result = new List<string>();
                
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    result = System.IO.File.ReadAllLines(path, Encoding.UTF8)
                    .Select(l => l.Trim())
                    .Where(l => !string.IsNullOrEmpty(l) && !l.StartsWith(StringPool.GetString(103206)))
                    .Select(l => l.ToLowerInvariant()).ToList();
                }
            }
            catch (Exception e)
            {
                logger.Error(StringPool.GetString(212510) + path, e);
            }
            
            return result;
        }

        /// <summary>
        /// Accepts only rooted paths; if Path.IsPathRooted throws on malformed input, the path
        /// counts as invalid.
        /// </summary>
        private static bool IsValidPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            try 
            {
                return Path.IsPathRooted(path);
            }
            catch 
            {
                return false;
            }
        }

        private static void CreateDefaultIgnoreRulesFile()
        {
            string filename = UserDataPathHelper.CUSTOM_IGNORE_EXT_RULES_FILE;
            // Writes the built-in default rule bytes as the whole content of the current rules
            // file.
            new Atomic().Write(filename, (stream) => {
                stream.Write(StringResources.customExtRules, 0, 
                    StringResources.customExtRules.Length);
            }, true);
        }

        private static void SaveRulesToFile(List<string> rules)
        {
            string filename = UserDataPathHelper.CUSTOM_IGNORE_EXT_RULES_FILE;

            // Creating the defaults first means that in a new file the appended rules always
            // follow the default content.
            if(!File.Exists(filename))
            {
                CreateDefaultIgnoreRulesFile();
            }

            // Opening in append mode keeps the existing rules, and each rule is written on its own
            // line.
            using (StreamWriter sw = new StreamWriter(filename, true))
            {
                foreach (string line in rules)
                {
                    sw.Write(line + Environment.NewLine);
                }
            }
        }

        public void ExportSelectiveSyncPaths(List<string> ignorePathList) 
        {
            SaveRulesToFile(ignorePathList);
            Init();
        }

        /// <summary>
        /// The loop starts at index 1 because the first line is the format marker read by
        /// ResolveOldVersionSelectiveSyncPaths. The lines come from LoadRulesFromFile with empty
        /// ones removed, so line[0] always exists.
        /// </summary>
        private static List<string> ConvertToSaveFormat(List<string> ignorePathList, bool isIgnorePath)
        {
            List<string> ruleList = new List<string>();
            for (int i = 1; i < ignorePathList.Count; i++)
            {
                string line = ignorePathList[i];
                string pattern = "";
                // Lines beginning with '.' get one pooled prefix, lines without a second pooled
                // prefix get another, and lines that do have it are logged and dropped.
                if (line[0] == '.')
                {
                    pattern = StringPool.GetString(40168) + line;
                }
                else if (!line.StartsWith(StringPool.GetString(45308)))
                {
                    pattern = StringPool.GetString(212585) + line;
                }
                else
                {
                    logger.Info(StringPool.GetString(212590) + line);
                }

                // An empty pattern means the line was dropped above; ignore-path mode adds one
                // more prefix in front of what is kept.
                if (!string.IsNullOrEmpty(pattern)) 
                {
                    if (isIgnorePath) 
                    {
                        pattern = StringPool.GetString(212675) + pattern; 
                    }
                    ruleList.Add(pattern);
                }
            }

            return ruleList;
        }

        private static void ResolveOldVersionSelectiveSyncPaths()
        {
            List<string> lines = LoadRulesFromFile(UserDataPathHelper.OLD_CUSTOM_IGNORE_EXT_RULES_FILE);
            if (lines.Count <= 0)
            {
                return;
            }

            string metaFirstLine = lines[0];
            // The first line is a format marker: one value means there is nothing to convert, two
            // others select ignore-path or plain conversion, and any other value leaves ruleList
            // empty, so nothing is written.
            if (metaFirstLine.Equals(StringPool.GetString(212678)))
            {
                logger.Info(StringPool.GetString(212705));
                return;
            }

            List<string> ruleList = new List<string>();
            if (metaFirstLine.Equals(StringPool.GetString(212782)))
            {
                logger.Info(StringPool.GetString(212811) + metaFirstLine);
                ruleList = ConvertToSaveFormat(lines, true);
            }
            else if (metaFirstLine.Equals(StringPool.GetString(212854)))
            {
                logger.Info(StringPool.GetString(212883) + metaFirstLine);
                ruleList = ConvertToSaveFormat(lines, false);
            }

            if (ruleList.Count > 0)
            {
                // Appends the converted rules to the current file, creating it with the defaults
                // first if needed.
                SaveRulesToFile(ruleList);
            }
        }

        /// <summary>
        /// Runs from the constructor and again after each export; the old file is deleted after
        /// migration, so migration happens at most once.
        /// </summary>
        private void Init()
        {
            // Reinitialize ignored paths and rules
            if (File.Exists(UserDataPathHelper.OLD_CUSTOM_IGNORE_EXT_RULES_FILE))
            {
                // Resolve old selective sync paths
                ResolveOldVersionSelectiveSyncPaths();

                // Remove old custom ignore file
                IOUtils.DeleteFileQuietly(UserDataPathHelper.OLD_CUSTOM_IGNORE_EXT_RULES_FILE);

                // Create new custom ignore file if missing
                if (!File.Exists(UserDataPathHelper.CUSTOM_IGNORE_EXT_RULES_FILE))
                {
                    // Migration can write nothing, so this check still makes sure the current file
                    // exists.
                    CreateDefaultIgnoreRulesFile();
                }

                logger.Info(StringPool.GetString(212926) + 
                    UserDataPathHelper.OLD_CUSTOM_IGNORE_EXT_RULES_FILE + StringPool.GetString(73777) + 
                    UserDataPathHelper.CUSTOM_IGNORE_EXT_RULES_FILE);
            }

            List<string> rules = LoadRulesFromFile(UserDataPathHelper.CUSTOM_IGNORE_EXT_RULES_FILE);
            if (rules.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < rules.Count; i++)
            {
                string rule = rules[i];
                // rule[0] always exists because LoadRulesFromFile drops empty lines. For example,
                // "*.tmp" puts ".tmp" in BlackList.
                if (rule[0] == '*')
                {
                    BlackList.Add(rule.Substring(1));
                }
                else if (rule[0] == '!' || rule[0] == 65281) // 65281 = ！，全角惊叹号
                {
                    // Needs "!*" or the full-width mark followed by "*": "!*.log" puts ".log" in
                    // WhiteList, while a bare "!name" is only logged.
                    if (rule.Length > 1 && rule[1] == '*')
                    {
                        WhiteList.Add(rule.Substring(2));
                    }
                    else
                    {
                        logger.Info(StringPool.GetString(212947) + rule);
                    }
                }
                else if (IsValidPath(rule))
                {
                    // Rooted paths go into IgnoredPaths as written, already lowercased by
                    // LoadRulesFromFile.
                    IgnoredPaths.Add(rule);
                }
                else
                {
                    logger.Info(StringPool.GetString(213004) + rule);
                }
            }
        }     
    }
}
