/*
 * Copies byte ranges and reverses arrays in place; copies longer than twelve bytes go through
 * Buffer.BlockCopy, and shorter ones use a plain indexed loop.
 */
using System;

namespace Downstream
{
    internal static class ByteArrayHelpers
    {
        const int CopyThreshold = 12;
        internal static void CopyBytes(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int count)
        {
            if (count > CopyThreshold)
            {
                Buffer.BlockCopy(source, sourceOffset, destination, destinationOffset, count);
                return;
            }
            var end = sourceOffset + count;
            for (int i = sourceOffset; i < end; i++)
            {
                destination[destinationOffset++] = source[i];
            }
        }

        internal static void ReverseBytes(byte[] bytes)
        {
            // The two indices move toward the middle and swap as they go, so an odd-length array
            // keeps its center byte in place and arrays of length zero or one are left unchanged.
            for (int left = 0, right = bytes.Length - 1; left < right; left++, right--)
            {
                // swap the left and right most bytes
                byte temp = bytes[left];
                bytes[left] = bytes[right];
                bytes[right] = temp;
            }
        }
    }
}
