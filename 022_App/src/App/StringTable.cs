/*
 * Loads a packed table of strings from an embedded resource once, when the class is first used,
 * and looks strings up by their byte offset in that table. Each entry starts with a length prefix
 * of one, two or four bytes, followed by that many bytes of UTF-16 text.
 */
using System.Reflection;


#nullable disable
namespace App;

internal class StringTable
{
    internal static readonly byte[] stringData;

    static StringTable()
    {
        System.IO.Stream manifestResourceStream;
        if (StringTable.stringData != null)
            return;
        string str = "TnV0c3RvcmVXYXRjaERvZyQ=";
        byte[] bytes = global::System.Convert.FromBase64String(str);
        string @string = global::System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        // The resource name comes from the Base64 text, decoded as UTF-8.
        manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(@string);
        StringTable.stringData = StreamDecryptor.ReadResource(97L, manifestResourceStream);
    }

    internal static string GetString(int offset)
    {
        int length;
        // High bit clear: a single byte holds lengths 0 to 127, so a byte of 6 followed by six
        // bytes gives three characters.
        if (((int) StringTable.stringData[offset] & 128) == 0)
        {
            length = (int) StringTable.stringData[offset];
            ++offset;
        }
        else if (((int) StringTable.stringData[offset] & 64) == 0)
        {
            // Bits 10 at the top give a two-byte length: 0x81 0x02 becomes (0x01 << 8) | 0x02 =
            // 258 bytes.
            length = ((int) StringTable.stringData[offset] & -129) << 8;
            length |= (int) StringTable.stringData[offset + 1];
            offset += 2;
        }
        else
        {
            // Bits 11 at the top give a four-byte big-endian length with both top bits masked off.
            length = ((int) StringTable.stringData[offset] & -193) << 24;
            length |= (int) StringTable.stringData[offset + 1] << 16;
            length |= (int) StringTable.stringData[offset + 2] << 8;
            length |= (int) StringTable.stringData[offset + 3];
            offset += 4;
        }
        if (length < 1)
            return string.Empty;
        // The length counts bytes, not characters, and the result is interned so that repeated
        // lookups share one instance.
        string str = global::System.Text.Encoding.Unicode.GetString(StringTable.stringData, offset, length);
        return string.Intern(str);
    }
}
