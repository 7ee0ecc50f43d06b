/*
 * Classifies paths by file extension against two fixed sets built once in the static constructor:
 * editable extensions, and a smaller set of Office document types that IsLockFile checks. Every
 * lookup lower-cases the extension, including its leading dot, and returns false when the path has
 * none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolsaTec.Common;
using SyvoNor.Utils;

namespace SolsaTec.Disk
{
    class EditableFilesList
    {
        /// <summary>
        /// These dictionaries serve only as sets: lookups match keys, and every value is null.
        /// </summary>
        private static readonly Dictionary<string, Object> entries;
        private static readonly Dictionary<string, Object> lockEntries;

        /// <summary>
        /// The private constructor means the class is used only through its static methods.
        /// </summary>
        private EditableFilesList()
        {
        }

        static EditableFilesList()
        {
            entries = new Dictionary<string, Object>();
            lockEntries = new Dictionary<string, Object>();

            entries.Add(".c", null);
            entries.Add(".cpp", null);
            entries.Add(".cs", null);
            entries.Add(".doc", null);
            entries.Add(".docx", null);
            entries.Add(".java", null);
            entries.Add(".ppt", null);
            entries.Add(".pptx", null);
            entries.Add(".txt", null);
            entries.Add(".vsd", null);
            entries.Add(".xls", null);
            entries.Add(".xlsx", null);

            lockEntries.Add(".doc", null);
            lockEntries.Add(".docx", null);
            lockEntries.Add(".ppt", null);
            lockEntries.Add(".pptx", null);
            lockEntries.Add(".xls", null);
            lockEntries.Add(".xlsx", null);
        }

        public static bool IsEditableFile(RenleniaPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("File name can not be null");
            }
            // Lower-casing lets names such as REPORT.DOCX match the stored lower-case keys.
            var ext = path.GetExtension().ToLower();
            if (ext.Length == 0)
            {
                return false;
            }
            return entries.ContainsKey(ext);
        }

        public static bool IsEditableFile(string path)
        {
            Preconditions.CheckNotNull(path);
            // Path.GetExtension includes the dot, so "notes.TXT" gives ".txt" and is found in the
            // table. A name without an extension gives an empty string.
            var ext = Path.GetExtension(path).ToLower();
            if (ext.Length == 0)
            {
                return false;
            }
            return entries.ContainsKey(ext);
        }

        public static bool IsLockFile(string path)
        {
            Preconditions.CheckNotNull(path);
            var ext = Path.GetExtension(path).ToLower();
            if (ext.Length == 0)
            {
                return false;
            }
            return lockEntries.ContainsKey(ext);
        }
    }
}
