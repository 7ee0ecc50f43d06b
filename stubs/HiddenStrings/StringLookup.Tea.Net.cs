// Stand-in for the hidden-string accessor of the telemetry library (Tea.Net.dll). The obfuscator's
// table is not in the source: each string is returned as a placeholder made from its number alone.
// No table is read and nothing is decoded.
namespace Telemetry
{
    internal static class StringLookup
    {
        internal static string Get(int n)
        {
            return "S" + n;
        }
    }
}
