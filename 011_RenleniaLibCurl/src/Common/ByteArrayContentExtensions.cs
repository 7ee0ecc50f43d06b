/*
 * Copies a ByteArrayContent body into a memory stream synchronously and exposes that stream's
 * array as a segment; null content yields false and an empty segment.
 */
using System;
using System.IO;
using System.Net.Http;

namespace Renlenia.LibCurl.Common
{
    internal static class ByteArrayContentExtensions
    {
        internal static bool TryGetBytes(this ByteArrayContent content, out ArraySegment<byte> buffer)
        {
            if (content == null)
            {
                buffer = default(ArraySegment<byte>);
                return false;
            }
            using (var ms = new MemoryStream())
            {
                content.CopyToAsync(ms).GetAwaiter().GetResult();
                // The segment covers only the bytes written, though its backing array may be
                // longer.
                return ms.TryGetBuffer(out buffer);
            }
        }
    }
}
