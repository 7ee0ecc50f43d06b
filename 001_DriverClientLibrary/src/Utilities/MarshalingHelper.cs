namespace DriverClientLibrary.Utilities
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Writes values one after another into an unmanaged buffer.
    /// </summary>
    internal static class MarshalingHelper
    {
        /// <summary>
        /// Copies each object into the buffer at <paramref name="pointer"/>, in order: byte arrays as
        /// their bytes, null as nothing, other values (int, structures) as their marshaled form.
        /// </summary>
        /// <exception cref="ArgumentException">The objects do not fit in <paramref name="size"/> bytes.</exception>
        public static void MarshalObjectsToPointer(IntPtr pointer, int size, params object[] objects)
        {
            var offset = 0;
            foreach (var obj in objects)
            {
                if (obj == null)
                {
                    continue;
                }

                if (obj is byte[] bytes)
                {
                    CheckFits(offset, bytes.Length, size);
                    Marshal.Copy(bytes, 0, pointer + offset, bytes.Length);
                    offset += bytes.Length;
                    continue;
                }

                if (obj is int value)
                {
                    CheckFits(offset, sizeof(int), size);
                    Marshal.WriteInt32(pointer, offset, value);
                    offset += sizeof(int);
                    continue;
                }

                var objSize = Marshal.SizeOf(obj);
                CheckFits(offset, objSize, size);
                Marshal.StructureToPtr(obj, pointer + offset, false);
                offset += objSize;
            }
        }

        private static void CheckFits(int offset, int length, int size)
        {
            if (offset + length > size)
            {
                throw new ArgumentException(string.Format("The objects need more than the {0} bytes of the buffer.", size));
            }
        }
    }
}
