/*
 * Declares kernel32 entry points and Win32 constants for both ends of a named pipe. A server
 * creates an instance with CreateNamedPipe and waits in ConnectNamedPipe. A client waits with
 * WaitNamedPipe and opens the pipe with CreateFile. Both sides exchange bytes through ReadFile and
 * WriteFile, and the server flushes, disconnects and closes the handle.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace SyvoNor.NamedPipe
{
    /// <summary>
    /// Native library for read and write data to named pipe
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public class PipeNative
    {
        /// <summary>
        /// 255 is the Win32 value for an unlimited number of instances when passed as
        /// nMaxInstances.
        /// </summary>
        public const uint MAX_PIPE_INSTANCES = 255;
        public const int BUFFER_SIZE = 512;

        // Return value
        public const int ERROR_SUCCESS = 0x00;
        /// <summary>
        /// Win32 code 2, which CreateFile reports when no pipe of that name exists.
        /// </summary>
        public const int ERROR_CANNOT_CONNECT_TO_PIPE = 0x02;
        public const int ERROR_PIPE_BUSY = 0xE7;
        public const int ERROR_NO_DATA = 0xE8;
        public const int ERROR_PIPE_NOT_CONNECTED = 0xE9;
        /// <summary>
        /// In message mode, ReadFile returns false with this code when the buffer fills while bytes
        /// of the message remain.
        /// </summary>
        public const int ERROR_MORE_DATA = 0xEA;
        /// <summary>
        /// ConnectNamedPipe returns this when a client connected before the call. The connection is
        /// still usable.
        /// </summary>
        public const int ERROR_PIPE_CONNECTED = 0x217;
        public const int ERROR_PIPE_LISTENING = 0x218;

        // Infinity
        public const uint NMPWAIT_WAIT_FOREVER = 0xFFFFFFFF;
        public const uint NMPWAIT_NOWAIT = 0x00000001;
        public const uint NMPWAIT_USE_DEFAULT_WAIT = 0x00000000;
        /// <summary>
        /// CreateNamedPipe and CreateFile return a handle with this value when they fail.
        /// </summary>
        public const int INVALID_HANDLE_VALUE = -1;

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint GetLastError();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern System.IntPtr CreateNamedPipe(
            string lpName,
            PipeOpenMode dwOpenMode,
            PipeMode dwPipeMode,
            uint nMaxInstances,
            uint nOutBufferSize,
            uint nInBufferSize,
            uint nDefaultTimeOut,
            System.IntPtr pipeSecurityAttributes);

        /// <summary>
        /// With IntPtr.Zero for lpOverlapped on a non-overlapped handle, the call blocks until a
        /// client opens the pipe.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ConnectNamedPipe(System.IntPtr hHandle, System.IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WaitNamedPipe(string name, int timeout);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetNamedPipeHandleState(
            System.IntPtr hHandle,
            ref PipeMode lpMode,
            System.IntPtr lpMaxCollectionCount,
            System.IntPtr lpCollectDataTimeout
        );

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern System.IntPtr CreateFile(
            string lpFileName,
            FileDesiredAccess dwDesiredAccess,
            FileShareMode dwShareMode,
            System.IntPtr fileSecurityAttributes,
            FileCreationDisposition dwCreationDisposition,
            uint dwFlagsAndAttributes,
            uint hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReadFile(
            System.IntPtr hHandle,
            byte[] lpBuffer,
            uint nNumberOfBytesToRead,
            out uint lpNumberOfBytesRead,
            System.IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(
            System.IntPtr hHandle,
            byte[] lpBuffer,
            uint nNumberOfBytesToWrite,
            out uint lpNumberOfBytesWritten,
            System.IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(System.IntPtr hHandle);

        /// <summary>
        /// The server calls this before DisconnectNamedPipe so the client can read the last bytes
        /// written. Disconnecting first discards unread data.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FlushFileBuffers(System.IntPtr hHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DisconnectNamedPipe(System.IntPtr hHandle);
    }
}
