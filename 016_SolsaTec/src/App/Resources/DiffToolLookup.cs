/*
 * Maps a file extension to one of three diff scripts and runs that script through cscript on two
 * files. The extension table is built once in the static constructor and read by IsSupported and
 * GetScriptName. Callers check support, fetch the script name, then pass it to LaunchDiffTool with
 * the local and remote paths.
 */
using System;
using System.Collections.Generic;
using Pri.LongPath;
using System.Diagnostics;
using SyvoNor.Utils;
using System.Windows.Forms;

namespace App.Resources
{
    static class DiffToolLookup
    {
        private const string DIFFTOOLS_FOLDER = "difftools";

        private const string DIFF_DOC = "diff-doc.js";
        private const string DIFF_XLS = "diff-xls.js";
        private const string DIFF_PPT = "diff-ppt.js";

        /// <summary>
        /// Keys include the leading dot and use the default case-sensitive comparison, so ".DOCX"
        /// finds no entry.
        /// </summary>
        private static readonly Dictionary<string, string> DIFF_SCRIPT_FROM_EXT_NAME;

        static DiffToolLookup()
        {
            var dict = new Dictionary<string, string>();
            
            dict.Add(".doc", DIFF_DOC);
            dict.Add(".docm", DIFF_DOC);
            dict.Add(".dot", DIFF_DOC);
            dict.Add(".dotm", DIFF_DOC);

            dict.Add(".docx", DIFF_DOC);

            dict.Add(".wps", DIFF_DOC);

            dict.Add(".xls", DIFF_XLS);
            dict.Add(".xlsm", DIFF_XLS);
            dict.Add(".xlt", DIFF_XLS);
            dict.Add(".xltm", DIFF_XLS);

            dict.Add(".xlsx", DIFF_XLS);

            dict.Add(".ppt", DIFF_PPT);
            dict.Add(".pptx", DIFF_PPT); 

            dict.Add(".pps", DIFF_PPT); 

            DIFF_SCRIPT_FROM_EXT_NAME = dict; 

        }

        public static bool IsSupported(string fileExtName)
        {
            fileExtName = Preconditions.CheckNotNull(fileExtName);
            return DIFF_SCRIPT_FROM_EXT_NAME.ContainsKey(fileExtName);

        }

        public static string GetScriptName(string fileExtName)
        {
            // Callers should test IsSupported first; this check repeats that test before indexing.
            Preconditions.CheckState(IsSupported(fileExtName));
            return DIFF_SCRIPT_FROM_EXT_NAME[fileExtName]; 

        }

        public static void LaunchDiffTool(string scriptName, string localPath, string remotePath)
        {
            // Scripts are resolved from the difftools folder beside the running executable, not
            // the working directory.
            var exeDir = Path.GetDirectoryName(Application.ExecutablePath);
            var difftoolsDir = Path.Combine(exeDir, DIFFTOOLS_FOLDER);
            // Each argument is quoted so paths with spaces stay single arguments; the call returns
            // without waiting for the script.
            Process.Start("cscript",
                String.Format("\"{0}\" \"{1}\" \"{2}\"",
                Path.Combine(difftoolsDir, scriptName),
                localPath,
                remotePath
                )
                );
        }
        
    }
}
