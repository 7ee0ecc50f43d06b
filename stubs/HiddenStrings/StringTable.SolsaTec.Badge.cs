// Stand-in for the hidden-string accessor of the badge helper (SolsaTec.Badge.exe, 006). The
// obfuscator's table is not in the source: each string is returned as a placeholder made from its
// number alone. No table is read and nothing is decoded.
internal static class StringTable
{
    internal static string ReadString(int n)
    {
        return "S" + n;
    }
}
