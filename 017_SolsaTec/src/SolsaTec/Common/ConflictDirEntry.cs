/*
 * Collects the sibling entries that look like conflict copies of a given directory or file. Each
 * entry type builds one wildcard pattern per suffix in ConflictsProcessor.ConflictSymbols and
 * searches only the immediate parent folder. Every match is appended to a public list in suffix
 * order. Matches are not deduplicated, so a path that fits the patterns for two suffixes appears
 * twice.
 */
using SyvoNor.Utils;
using SolsaTec.Connection;
using SolsaTec.Context;
using System.Collections.Generic;
using Pri.LongPath;
using Renlenia.Common.Models;

namespace SolsaTec.Common
{
    /// <summary>
    /// 将一个文件或目录加入到冲突项以备日后操作.
    /// </summary>
    public class ConflictDirEntry
    {
        //冲突文件夹条目，冲突文件夹条目是指一个冲突文件的集合。原始冲突文件夹不加入集合。即冲突文件夹的首项。
        private List<string> conflictDirs;

        public ConflictDirEntry(string originalDir)
        {
            ConflictDirs = new List<string>();
            AddConflictItemAtFirst(originalDir);
        }

        public List<string> ConflictDirs
        {
            get { return conflictDirs; }
            set { conflictDirs = value; }
        }

        private void AddConflictItemAtFirst(string fileName)
        {
            // The full last name, extension included, is the pattern's stem. For directory
            // "C:\d\photos" and suffix S, the pattern is "photos" + S + "*", searched in "C:\d".
            string filenameWithoutExt = Path.GetFileName(fileName);
            string parent = Path.GetDirectoryName(fileName);
            foreach (string suffix in ConflictsProcessor.ConflictSymbols)
            {
                string pattern = filenameWithoutExt + suffix + "*";
                IEnumerable<string> files = Directory.EnumerateDirectories(parent, pattern, System.IO.SearchOption.TopDirectoryOnly);
                ConflictDirs.AddRange(files);
            }
        }

    }

    /// <summary>
    /// 将一个文件或目录加入到冲突项以备日后操作.
    /// </summary>
    public class ConflictFileEntry
    {
        private readonly string filename;

        //冲突文件条目，冲突文件条目是指一个冲突文件的集合。
        private List<string> conflictFiles;

        public ConflictFileEntry(string originalFile)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(originalFile));
            ConflictFiles = new List<string>();
            this.filename = originalFile;
            AddConflictItemAtFirst();
        }

        public List<string> ConflictFiles
        {
            get { return conflictFiles; }
            set { conflictFiles = value; }
        }

        private void AddConflictItemAtFirst()
        {
            // For "C:\d\report.docx" and suffix S, the pattern is "report" + S + "*.docx" in
            // "C:\d", so the suffix sits between the stem and the extension.
            string filenameWithoutExt = Path.GetFileNameWithoutExtension(this.filename);
            string extension = Path.GetExtension(this.filename);
            string parent = Path.GetDirectoryName(this.filename);

            foreach (string suffix in ConflictsProcessor.ConflictSymbols)
            {
                string pattern = filenameWithoutExt + suffix + "*" + extension;
                IEnumerable<string> fileList = Directory.EnumerateFiles(parent, pattern, System.IO.SearchOption.TopDirectoryOnly);
                ConflictFiles.AddRange(fileList);
            }

            // The original file goes last, after all conflict copies, and only if it still exists
            // on disk.
            if (File.Exists(this.filename))
            {
                ConflictFiles.Add(this.filename);
            }
        }
    }
}
