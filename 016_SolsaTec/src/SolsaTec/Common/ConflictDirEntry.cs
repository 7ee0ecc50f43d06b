/*
 * Collects the sibling directories of a given directory whose names start with that directory's
 * name followed by one of the conflict symbols from Context.ConflictsProcessor. The search runs
 * once, in the constructor. It covers only the top level of the parent directory, and the matches
 * go into ConflictDirs.
 */
namespace SolsaTec.Common
{
    using System.Collections.Generic;
    using SearchOption = System.IO.SearchOption;
    using Pri.LongPath;
    using SyvoNor.Utils;
    using Theraot.Core;

    public class ConflictDirEntry
	{
        public ConflictDirEntry(string originalDir)
        {
            ConflictDirs = new List<string>();
            this.__InitConflictList(originalDir);
        }

        public List<string> ConflictDirs
        {
            get
            {
                return this._conflictDirs;
            }
            set{
                this._conflictDirs = value;
            }
        }

        private List<string> _conflictDirs;

        private void __InitConflictList(string originalDir)
        {
            string originalDirName = Path.GetFileName(originalDir);
            string parentDir = Path.GetDirectoryName(originalDir);
            foreach (string conflictSymbol in Context.ConflictsProcessor.ConflictSymbols)
            {
                // For a directory "docs" and a symbol S, the pattern is "docsS*", so any name that
                // continues after the symbol matches. The original directory itself is not added.
                string pattern = originalDirName + conflictSymbol + "*";
                string[] dirs = Directory.GetDirectories(parentDir, pattern, SearchOption.TopDirectoryOnly);
                foreach (string item in dirs)
                {
                    ConflictDirs.Add(item);
                }
            }

        }
	}
}
