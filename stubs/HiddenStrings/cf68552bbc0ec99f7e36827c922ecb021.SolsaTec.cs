// Stand-in for the hidden-string accessor that 016's UiStringResource (SolsaTec.exe) calls for some of
// its resource keys. The obfuscator's table is not in the source: each string is returned as a
// placeholder made from its number alone. No table is read and nothing is decoded.
namespace A
{
    internal static class cf68552bbc0ec99f7e36827c922ecb021
    {
        internal static string c6d4d1f299ca90f68fbf7c78f9e4928c8(int n)
        {
            return "S" + n;
        }
    }
}
