// Stand-in for the hidden-string accessor of Renlenia.StorageProvider. The obfuscator's table is not in the source:
// each string is returned as a placeholder made from its number alone. No table is read and nothing
// is decoded.
internal static class StringTable
{
    internal static string GetString(int n)
    {
        return "S" + n;
    }
}
