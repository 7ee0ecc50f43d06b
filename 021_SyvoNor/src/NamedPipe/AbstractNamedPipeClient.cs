using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using log4net;
using Microsoft.Win32.SafeHandles;

namespace SyvoNor.NamedPipe
{
    /// <summary>
    /// Client side of the frame protocol of AbstractNamedPipeServer: each request opens the pipe,
    /// writes one frame, optionally reads one frame back, and closes. On Windows the pipe is
    /// opened through kernel32; elsewhere System.IO.Pipes carries the same bytes.
    /// </summary>
    public abstract class AbstractNamedPipeClient
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AbstractNamedPipeClient));

        private const string PIPE_PREFIX = @"\\.\pipe\";

        protected const int MAX_PARAMS_LENGTH = 4096;

        protected const int BUFFER_SIZE = PipeNative.BUFFER_SIZE;

        // How long a connect waits for a busy or not yet listening server.
        private const int CONNECT_TIMEOUT_MS = 3000;

        private const int TRY_SEND_ATTEMPTS = 3;

        private const int TRY_SEND_DELAY_MS = 200;

        private readonly string pipeName;

        protected AbstractNamedPipeClient(string pipeName)
        {
            this.pipeName = pipeName;
        }

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        protected SafeFileHandle Connect()
        {
            return Connect(true);
        }

        /// <summary>
        /// Opens the pipe through kernel32. With throwOnFailure a failure raises
        /// NamedPipeException; without it the returned handle is invalid.
        /// </summary>
        protected SafeFileHandle Connect(bool throwOnFailure)
        {
            string fullName = pipeName.StartsWith(PIPE_PREFIX, StringComparison.OrdinalIgnoreCase) ? pipeName : PIPE_PREFIX + pipeName;
            // Waits for a free instance first; a missing server fails here.
            PipeNative.WaitNamedPipe(fullName, CONNECT_TIMEOUT_MS);
            IntPtr handle = PipeNative.CreateFile(
                fullName,
                FileDesiredAccess.GENERIC_READ | FileDesiredAccess.GENERIC_WRITE,
                FileShareMode.Zero,
                IntPtr.Zero,
                FileCreationDisposition.OPEN_EXISTING,
                0,
                0);
            var safeHandle = new SafeFileHandle(handle, true);
            if (safeHandle.IsInvalid && throwOnFailure)
            {
                throw new NamedPipeException("Cannot connect to pipe " + fullName + ", error " + Marshal.GetLastWin32Error());
            }
            return safeHandle;
        }

        private Stream OpenStream()
        {
            if (IsWindows)
            {
                return new FileStream(Connect(true), FileAccess.ReadWrite, BUFFER_SIZE, false);
            }
            string name = pipeName.StartsWith(PIPE_PREFIX, StringComparison.OrdinalIgnoreCase) ? pipeName.Substring(PIPE_PREFIX.Length) : pipeName;
            var client = new NamedPipeClientStream(".", name, PipeDirection.InOut);
            try
            {
                client.Connect(CONNECT_TIMEOUT_MS);
            }
            catch (Exception e)
            {
                client.Dispose();
                throw new NamedPipeException("Cannot connect to pipe " + name, e);
            }
            return client;
        }

        /// <summary>
        /// Writes the frame: magic, code, 16-bit little-endian length, body.
        /// </summary>
        protected void WriteRequest(NamedPipeFrame request, Stream stream)
        {
            stream.WriteByte(request.MagicNumber);
            stream.WriteByte(request.Code);
            stream.Write(BitConverter.GetBytes(request.ContentLength), 0, 2);
            if (request.ContentLength > 0)
            {
                stream.Write(request.Body, 0, request.ContentLength);
            }
            stream.Flush();
        }

        /// <summary>
        /// Reads one frame; a stream that ends early raises EndOfStreamException.
        /// </summary>
        protected NamedPipeFrame ReadResponse(Stream stream)
        {
            var reader = new BinaryReader(stream);
            byte magic = reader.ReadByte();
            byte code = reader.ReadByte();
            ushort length = reader.ReadUInt16();
            byte[] body = null;
            if (length > 0)
            {
                body = reader.ReadBytes(length);
                if (body.Length != length)
                {
                    throw new EndOfStreamException("The response body is shorter than its length " + length);
                }
            }
            return new NamedPipeFrame(magic, code, length, body);
        }

        /// <summary>
        /// Sends one request on a new connection and, when asked, reads the response (null
        /// otherwise).
        /// </summary>
        protected virtual NamedPipeFrame SendRequest(NamedPipeFrame request, bool readResponse)
        {
            using (Stream stream = OpenStream())
            {
                WriteRequest(request, stream);
                if (!readResponse)
                {
                    return null;
                }
                NamedPipeFrame response = ReadResponse(stream);
                if (log.IsDebugEnabled)
                {
                    log.Debug("get response: " + response);
                }
                return response;
            }
        }

        /// <summary>
        /// SendRequest with a few attempts for a busy server; the last failure is raised as
        /// NamedPipeException.
        /// </summary>
        protected NamedPipeFrame TrySendRequest(NamedPipeFrame request, bool readResponse)
        {
            Exception last = null;
            for (int attempt = 0; attempt < TRY_SEND_ATTEMPTS; attempt++)
            {
                try
                {
                    return SendRequest(request, readResponse);
                }
                catch (NamedPipeException e)
                {
                    last = e;
                }
                catch (IOException e)
                {
                    last = e;
                }
                Thread.Sleep(TRY_SEND_DELAY_MS);
            }
            throw last as NamedPipeException ?? new NamedPipeException("Failed to send request to " + pipeName, last);
        }

        protected void SendRequestNoResponse(byte code, byte[] body)
        {
            SendRequest(NewRequest(code, body), false);
        }

        /// <summary>
        /// Sends the request and fails with NamedPipeException when the response is malformed or
        /// carries one of the PipeReturnCode error codes.
        /// </summary>
        protected NamedPipeFrame SendRequestCheckResponse(byte code, byte[] body)
        {
            NamedPipeFrame response = SendRequest(NewRequest(code, body), true);
            CheckResponse(response);
            return response;
        }

        /// <summary>
        /// Sends the request and returns the response body as UTF-8 text (empty for no body).
        /// </summary>
        protected string SendRequestWithResponse(byte code, byte[] body)
        {
            NamedPipeFrame response = SendRequestCheckResponse(code, body);
            return response.Body == null ? string.Empty : Encoding.UTF8.GetString(response.Body);
        }

        private static NamedPipeFrame NewRequest(byte code, byte[] body)
        {
            if (body != null && body.Length > MAX_PARAMS_LENGTH)
            {
                throw new NamedPipeException(PipeReturnCode.InvalidRequest, "The request body is too long: " + body.Length);
            }
            return body == null || body.Length == 0
                ? NamedPipeFrame.NewEmptyFrame(NamedPipeFrame.REQUEST, code)
                : NamedPipeFrame.NewFrameWithBody(NamedPipeFrame.REQUEST, code, body);
        }

        private static void CheckResponse(NamedPipeFrame response)
        {
            if (response == null || !response.IsValid())
            {
                throw new NamedPipeException(PipeReturnCode.InvalidRequest, "Malformed response: " + response);
            }
            switch (response.Code)
            {
                case PipeReturnCode.GenericError:
                case PipeReturnCode.InvalidRequest:
                case PipeReturnCode.UnknownRequestType:
                case PipeReturnCode.NetworkError:
                    throw new NamedPipeException(response.Code, "The server answered with error code " + response.Code);
            }
        }
    }
}
