/*
 * Finds the conflict copies of a file in its own directory and lists them in ConflictFiles,
 * together with the file itself if it still exists. The search runs once, in the constructor, as
 * one top-level glob per conflict symbol from Context.ConflictsProcessor.
 */
namespace SolsaTec.Common
{
    using System.Collections.Generic;
    using SearchOption = System.IO.SearchOption;
    using Pri.LongPath;
    using SyvoNor.Utils;

    public class ConflictFileEntry
    {
        private readonly string _originalFile;

        public ConflictFileEntry(string originalFile)
        {
            // A null or empty path is rejected before any directory lookup.
            Preconditions.CheckArgument(!string.IsNullOrEmpty(originalFile));
            this.ConflictFiles = new List<string>();
            this._originalFile = originalFile;
            this.__FindConflictsOfTheOriginalFile();
        }

        public List<string> ConflictFiles
        {
            get
            {
                return this._conflictFiles;
            }
            set
            {
                this._conflictFiles = value;
            }
        }

        private List<string> _conflictFiles;

        private void __FindConflictsOfTheOriginalFile()
        {
            string originalFilename = Path.GetFileNameWithoutExtension(this._originalFile);
            string extension = Path.GetExtension(this._originalFile);
            string dir = Path.GetDirectoryName(this._originalFile);
            foreach (string conflictSymbol in Context.ConflictsProcessor.ConflictSymbols)
            {
                // For "report.txt" and symbol S the pattern is "reportS*.txt", so only copies that
                // keep the original extension are found.
                string pattern = originalFilename + conflictSymbol + "*" + extension;
                string[] files = Directory.GetFiles(dir, pattern, SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    ConflictFiles.Add(file);
                }
            }
            // The original comes after all conflict copies and is added only if it exists on disk,
            // so the list can hold copies alone.
            if (File.Exists(_originalFile))
            {
                ConflictFiles.Add(_originalFile);
            }
        }

    }
}
