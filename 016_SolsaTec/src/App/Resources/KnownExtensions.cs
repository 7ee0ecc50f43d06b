/*
 * Builds one fixed set of file extensions in the static constructor and answers whether a given
 * path ends in one of them. Both HasKnownExtension overloads reject null, take the extension from
 * the path, lower it with the invariant culture and look it up in the shared dictionary, which is
 * only read after construction. The set mixes five numbered families, each generated from a format
 * template for indices 0 through 98, with single literal entries.
 */
using System.Collections.Generic;
using SolsaTec.Common;
using Pri.LongPath;

namespace App.Resources{
    /// <summary>
    /// 已知扩展名的静态集合
    /// </summary>
    class KnownExtensions {
        // 扩展名
        private static readonly Dictionary<string, object> extensions;

        /// <summary>
        /// Throws on any attempt to create an instance, so the class is usable only through its
        /// static members.
        /// </summary>
        private KnownExtensions() {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Runs once, before first use. Dictionary.Add throws on a duplicate key, so every
        /// generated and literal entry must be distinct; a single collision makes this constructor
        /// fail, and every later call on the class then throws TypeInitializationException. The set
        /// ends with 560 entries: 495 from the five loops and 65 single additions.
        /// </summary>
        static KnownExtensions() {
            extensions = new Dictionary<string, object>();
            // i runs from 0 to 98, giving 99 keys per loop; for i = 7, string.Format replaces each
            // {0} in the template with "7". A template without a placeholder would produce the
            // same key on every pass and fail on the second Add.
            for (int i = 0; i < 99; i++) {
                extensions.Add(string.Format(StringTable.DecodeString(155702), i), null);
            }
            extensions.Add(StringTable.DecodeString(155719), null);
            extensions.Add(StringTable.DecodeString(155728), null);
            extensions.Add(StringTable.DecodeString(155737), null);
            extensions.Add(StringTable.DecodeString(155746), null);
            extensions.Add(StringTable.DecodeString(155753), null);
            extensions.Add(StringTable.DecodeString(155764), null);
            for (int i = 0; i < 99; i++) {
                extensions.Add(string.Format(StringTable.DecodeString(155773), i), null);
            }
            extensions.Add(StringTable.DecodeString(155790), null);
            extensions.Add(StringTable.DecodeString(155799), null);
            extensions.Add(StringTable.DecodeString(155808), null);
            extensions.Add(StringTable.DecodeString(155815), null);
            extensions.Add(StringTable.DecodeString(155824), null);
            extensions.Add(StringTable.DecodeString(155833), null);
            extensions.Add(StringTable.DecodeString(155842), null);
            extensions.Add(StringTable.DecodeString(155851), null);
            extensions.Add(StringTable.DecodeString(155860), null);
            extensions.Add(StringTable.DecodeString(155869), null);
            extensions.Add(StringTable.DecodeString(155878), null);
            extensions.Add(StringTable.DecodeString(155887), null);
            extensions.Add(StringTable.DecodeString(155896), null);
            for (int i = 0; i < 99; i++) {
                extensions.Add(string.Format(StringTable.DecodeString(155905), i), null);
            }
            extensions.Add(StringTable.DecodeString(155922), null);
            extensions.Add(StringTable.DecodeString(155931), null);
            extensions.Add(StringTable.DecodeString(155940), null);
            extensions.Add(StringTable.DecodeString(155949), null);
            extensions.Add(StringTable.DecodeString(155958), null);
            extensions.Add(StringTable.DecodeString(155967), null);
            extensions.Add(StringTable.DecodeString(155978), null);
            extensions.Add(StringTable.DecodeString(155989), null);
            extensions.Add(StringTable.DecodeString(156000), null);
            extensions.Add(StringTable.DecodeString(156011), null);
            extensions.Add(StringTable.DecodeString(156020), null);
            extensions.Add(StringTable.DecodeString(156029), null);
            extensions.Add(StringTable.DecodeString(55351), null);
            extensions.Add(StringTable.DecodeString(156038), null);
            extensions.Add(StringTable.DecodeString(156045), null);
            extensions.Add(StringTable.DecodeString(156054), null);
            extensions.Add(StringTable.DecodeString(156063), null);
            extensions.Add(StringTable.DecodeString(156074), null);
            extensions.Add(StringTable.DecodeString(156083), null);
            extensions.Add(StringTable.DecodeString(55331), null);
            extensions.Add(StringTable.DecodeString(55340), null);
            extensions.Add(StringTable.DecodeString(156092), null);
            extensions.Add(StringTable.DecodeString(156103), null);
            extensions.Add(StringTable.DecodeString(156112), null);
            extensions.Add(StringTable.DecodeString(156121), null);
            extensions.Add(StringTable.DecodeString(156130), null);
            extensions.Add(StringTable.DecodeString(156139), null);
            extensions.Add(StringTable.DecodeString(156148), null);
            extensions.Add(StringTable.DecodeString(156157), null);
            extensions.Add(StringTable.DecodeString(156166), null);
            extensions.Add(StringTable.DecodeString(156175), null);
            extensions.Add(StringTable.DecodeString(156184), null);
            extensions.Add(StringTable.DecodeString(156193), null);
            extensions.Add(StringTable.DecodeString(156202), null);
            extensions.Add(StringTable.DecodeString(55360), null);
            extensions.Add(StringTable.DecodeString(156211), null);
            extensions.Add(StringTable.DecodeString(156222), null);
            extensions.Add(StringTable.DecodeString(156233), null);
            extensions.Add(StringTable.DecodeString(156244), null);
            for (int i = 0; i < 99; i++) {
                extensions.Add(string.Format(StringTable.DecodeString(156255), i), null);
            }
            extensions.Add(StringTable.DecodeString(156272), null);
            extensions.Add(StringTable.DecodeString(156281), null);
            extensions.Add(StringTable.DecodeString(156290), null);
            extensions.Add(StringTable.DecodeString(156299), null);
            extensions.Add(StringTable.DecodeString(156308), null);
            for (int i = 0; i < 99; i++) {
                extensions.Add(string.Format(StringTable.DecodeString(156319), i), null);
            }
            extensions.Add(StringTable.DecodeString(80266), null);
            extensions.Add(StringTable.DecodeString(156336), null);
        }

        public static bool HasKnownExtension(RenleniaPath path) {
            if (path == null) {
                // The parameter name passed to the exception comes from the string table, like
                // every other literal in this class.
                throw new System.ArgumentNullException(StringTable.DecodeString(155651));
            }
            // Lowercasing here lets a mixed-case extension on disk match a lowercase entry.
            string extension = path.GetExtension().ToLowerInvariant();
            // A path without an extension yields an empty string, which returns false without
            // consulting the dictionary.
            if (extension.Length == 0) {
                return false;
            }
            return extensions.ContainsKey(extension);
        }

        /// <summary>
        /// Mirrors the RenleniaPath overload step for step, taking the extension from the raw
        /// string through Path.GetExtension instead.
        /// </summary>
        public static bool HasKnownExtension(string path) {
            if (path == null) {
                throw new System.ArgumentNullException(StringTable.DecodeString(155651));
            }
            string extension = Path.GetExtension(path).ToLowerInvariant();
            // Same empty-extension rule as the other overload, so both return false rather than
            // looking up an empty key.
            if (extension.Length == 0) {
                return false;
            }
            return extensions.ContainsKey(extension);
        }
    }
}
