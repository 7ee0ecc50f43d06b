// Stand-in for the hidden-string accessor EncodedStrings of 013 (Renlenia.ShellNamespace). The
// obfuscator's table is not in the source: each string is returned as a placeholder made from its
// number alone. No table is read and nothing is decoded.
namespace App.Logging
{
    internal static class EncodedStrings
    {
        internal static string Get(int n)
        {
            return "S" + n;
        }
    }
}
