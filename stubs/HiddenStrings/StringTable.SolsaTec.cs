// Stand-in for the hidden-string accessor of the 016 client code (SolsaTec.exe). The obfuscator's
// table is not in the source: each string is returned as a placeholder made from its number alone.
// No table is read and nothing is decoded.
internal static class StringTable
{
    internal static string DecodeString(int n)
    {
        return "S" + n;
    }
}
