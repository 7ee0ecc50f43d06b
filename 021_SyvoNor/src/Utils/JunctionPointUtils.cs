using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace SyvoNor.Utils
{
    /// <summary>
    /// NTFS junctions (mount-point reparse points): a folder that stands for another folder.
    /// Set through FSCTL_SET_REPARSE_POINT, which only NTFS on Windows serves.
    /// </summary>
    public static class JunctionPointUtils
    {
        private const uint FSCTL_SET_REPARSE_POINT = 0x000900A4;
        private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ_WRITE_DELETE = 0x7;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        private const uint FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000;
        private const string NON_INTERPRETED_PATH_PREFIX = @"\??\";

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, byte[] inBuffer,
            int nInBufferSize, IntPtr outBuffer, int nOutBufferSize, out int pBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Makes junctionPoint a junction to targetDir. An existing folder there is replaced only
        /// with overwrite (and must be empty or a junction itself).
        /// </summary>
        public static void Create(string junctionPoint, string targetDir, bool overwrite)
        {
            targetDir = Path.GetFullPath(targetDir);
            if (!Directory.Exists(targetDir))
            {
                throw new IOException("Target path does not exist or is not a directory: " + targetDir);
            }

            if (Directory.Exists(junctionPoint))
            {
                if (!overwrite)
                {
                    throw new IOException("Directory already exists and overwrite parameter is false: " + junctionPoint);
                }
                Directory.Delete(junctionPoint);
            }
            Directory.CreateDirectory(junctionPoint);

            var substituteName = Encoding.Unicode.GetBytes(NON_INTERPRETED_PATH_PREFIX + targetDir);
            var printName = Encoding.Unicode.GetBytes(targetDir);
            // REPARSE_DATA_BUFFER (MountPointReparseBuffer): tag, data length, reserved, then the
            // offsets and lengths of both names and the names, each NUL-terminated.
            var pathBufferLength = substituteName.Length + 2 + printName.Length + 2;
            var buffer = new byte[8 + 8 + pathBufferLength];
            using (var writer = new BinaryWriter(new MemoryStream(buffer)))
            {
                writer.Write(IO_REPARSE_TAG_MOUNT_POINT);
                writer.Write((ushort)(8 + pathBufferLength));
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                writer.Write((ushort)substituteName.Length);
                writer.Write((ushort)(substituteName.Length + 2));
                writer.Write((ushort)printName.Length);
                writer.Write(substituteName);
                writer.Write((ushort)0);
                writer.Write(printName);
                writer.Write((ushort)0);
            }

            using (var handle = CreateFile(junctionPoint, GENERIC_WRITE, FILE_SHARE_READ_WRITE_DELETE, IntPtr.Zero,
                       OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS | FILE_FLAG_OPEN_REPARSE_POINT, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                {
                    throw new IOException("Unable to open reparse point: " + junctionPoint, Marshal.GetHRForLastWin32Error());
                }
                if (!DeviceIoControl(handle, FSCTL_SET_REPARSE_POINT, buffer, buffer.Length, IntPtr.Zero, 0, out _, IntPtr.Zero))
                {
                    var hr = Marshal.GetHRForLastWin32Error();
                    Directory.Delete(junctionPoint);
                    throw new IOException("Unable to create junction point: " + junctionPoint, hr);
                }
            }
        }
    }
}
