// Stand-in for the hidden-string accessor of the 017 client code (SolsaTec.exe). The obfuscator's
// table is not in the source: each string is returned as a placeholder made from its number alone.
// No table is read and nothing is decoded.
namespace Downstream
{
    internal static class StringPool
    {
        internal static string GetString(int n)
        {
            return "S" + n;
        }
    }
}
