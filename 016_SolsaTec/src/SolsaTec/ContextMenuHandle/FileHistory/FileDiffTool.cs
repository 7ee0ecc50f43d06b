/*
 * Chooses a diff script for an Office or text document by its file extension and launches it.
 * Callers check CanDiff, fetch the script name with GetDiffToolName, then pass that name with two
 * file paths to OpenDiff, which runs the script from a difftools folder beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using SyvoNor.Utils;


namespace SolsaTec.ContextMenuHandle.FileHistory
{
    static class FileDiffTool
    {
        /// <summary>
        /// Keys are lowercase and include the dot; the default comparer is case-sensitive, so
        /// ".DOCX" or "docx" is not found.
        /// </summary>
        private static readonly Dictionary<string, string> dict = new Dictionary<string, string>(){
            {".txt",   DIFF_TOOLS_WORD},
            {".rtf",   DIFF_TOOLS_WORD},
            {".doc",   DIFF_TOOLS_WORD},
            {".docx",  DIFF_TOOLS_WORD},
            {".docm",  DIFF_TOOLS_WORD},

            {".xls",   DIFF_TOOLS_EXCEL},
            {".xlsx",  DIFF_TOOLS_EXCEL},
            {".xlsm",  DIFF_TOOLS_EXCEL},
            {".xlsb",  DIFF_TOOLS_EXCEL},
            {".xlam",  DIFF_TOOLS_EXCEL},

            {".ppt",    DIFF_TOOLS_POWERPOINT},
            {".pptx",   DIFF_TOOLS_POWERPOINT},
            {".pptm",   DIFF_TOOLS_POWERPOINT},
        };

        private const string DIFF_TOOLS_DIR = "difftools";
        private const string DIFF_TOOLS_WORD = "diff-doc.js";
        private const string DIFF_TOOLS_EXCEL = "diff-xls.js";
        private const string DIFF_TOOLS_POWERPOINT = "diff-ppt.js";

        public static bool CanDiff(string extName)
        {
            Preconditions.CheckNotNull(extName);
            return dict.ContainsKey(extName);
        }

        public static string GetDiffToolName(string extName)
        {
            // The CanDiff guard keeps unmapped extensions away from the lookup below.
            Preconditions.CheckState(CanDiff(extName));
            return dict[extName];
        }

        public static void OpenDiff(string diffToolName, string baseFile, string newFile)
        {
            string currentDir = Path.GetDirectoryName(Application.ExecutablePath);
            string diffToolPath = Path.Combine(currentDir, DIFF_TOOLS_DIR);
            String diffTool = Path.Combine(diffToolPath, diffToolName);
            // Each path is wrapped in quotes so paths with spaces stay single arguments; the
            // script receives the base file first, then the new file.
            Process.Start("WScript.exe", string.Format("\"{0}\" \"{1}\" \"{2}\"", diffTool, baseFile, newFile));
        }

    }
}
