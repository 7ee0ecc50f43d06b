// Stand-in for the decoder behind 015's hidden-string reader (EmbeddedStringReader, Renlenia.WindowsHook.exe).
// The obfuscator's string blob is not in the source and nothing is decoded: this
// hands back no table, so every hidden string of 015 (resource base name, pipe name, log texts) is missing.
namespace App.Screenshots
{
    internal static class ResourceDecoder
    {
        internal static byte[] DecodeSafe(int key, System.IO.Stream stream)
        {
            return new byte[0];
        }
    }
}
