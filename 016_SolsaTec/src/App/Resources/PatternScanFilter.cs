/*
 * Decides whether an entry name passes by checking it against pipe-separated suffixes, where a
 * null filter string lets every name through.
 */
using ICSharpCode.SharpZipLib.Core;
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Forms;

namespace App.Resources
{
    class PatternScanFilter : IScanFilter {
        private string[] names;

        public PatternScanFilter(string filters) {
            if (filters == null) {
                this.names = null;
                return;
            }
            this.names = filters.Split('|');
        }

        public bool IsMatch(string name) {
            if (names == null)
                return true;
            // Matching is a case-sensitive suffix test, so "*.txt|.log" splits into two parts and
            // "a.log" matches through the second.
            foreach (string n in names)
                if (name.EndsWith(n))
                    return true;
            return false;
        }
    }
}
