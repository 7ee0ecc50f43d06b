namespace App.Screenshots {
    using System;
    
    
    internal class EmbeddedStringReader {
        
        /// <summary>
        /// Filled once by the static constructor. Every ReadString call indexes into it.
        /// </summary>
        internal static readonly byte[] data;
        
        static EmbeddedStringReader() {
            if ((data == null)) {
                string resourceName = "TnV0c3RvcmUuV2luZG93c0hvb2sk";
                byte[] nameBytes = System.Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                global::System.IO.Stream stream = global::System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                data = ResourceDecoder.DecodeSafe(97, stream);
            }
        }
        
        internal static string ReadString(int index) {
            int length = 0;
            // The high bits of the first byte select a 1-, 2- or 4-byte big-endian length prefix.
            // The remaining bits are part of the length.
            if (((data[index] & 128) 
                        == 0)) {
                length = data[index];
                index = (index + 1);
            }
            else {
                if (((data[index] & 64) 
                            == 0)) {
                    // Example: the bytes 0x81 0x10 give the length (0x01 << 8) | 0x10 = 272.
                    length = (((data[index] & -129) 
                                << 8) 
                                | data[(index + 1)]);
                    index = (index + 2);
                }
                else {
                    length = ((((((data[index] & -193) 
                                    << 24) 
                                    | (data[index + 1] 
                                    << 16)) 
                                    | (data[index + 2] 
                                    << 8)) 
                                    | data[index + 3]));
                    index = (index + 4);
                }
            }
            if ((length < 1)) {
                return string.Empty;
            }
            // Length counts bytes of UTF-16 text, so one character takes two bytes.
            string result = global::System.Text.Encoding.Unicode.GetString(data, index, length);
            // Interned, so repeated reads of one index return the same instance.
            return string.Intern(result);
        }
    }
}
