/*
 * Builds a resources folder name from a host file's name.
 */
using Pri.LongPath;

namespace Renlenia.Common.Helpers
{
    public static class LightAppParasiticMedia
    {
        public static string GetDirectoryName(string hostFilePath)
        {
            // Example: "a.b.doc" gives "a_b_doc.lrz.resources".
            return $"{Path.GetFileName(hostFilePath)?.Replace('.', '_')}.lrz.resources";
        }
    }
}
