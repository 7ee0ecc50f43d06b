/*
 * Reads all values of one named header and returns them as a single string, joined with
 * comma-space when there are several.
 */
using System.Net.Http.Headers;
using System.Linq;

namespace Renlenia.LibCurl.Common
{
    internal static class HttpHeaderExtensions
    {
        internal const string Separator = ", ";

        internal static string JoinHeaderValues(this HttpHeaders @this, string name)
        {
            System.Collections.Generic.IEnumerable<string> values;
            if (@this.TryGetValues(name, out values))
            {
                if (values == null) return string.Empty;
                // A lone value returns as is; values "gzip" and "br" become "gzip, br". A missing
                // header yields an empty string.
                return values.Count() == 1 ?
                    values.First() :
                    string.Join(Separator, values);
            }

            return string.Empty;
        }
    }
}
