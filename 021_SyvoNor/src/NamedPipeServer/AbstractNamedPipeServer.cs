using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.IO.Pipes;
using System.Diagnostics;
using System.Text;
using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;
using log4net;

namespace SyvoNor.NamedPipe
{    
    /// <summary>
    /// Handle the creation and connection of the named pipe. Delegate other responsibilities to the provider
    /// </summary>
    public abstract class AbstractNamedPipeServer
    {
        /// <summary>
        /// duplex open mode
        /// </summary>
        private const uint DUPLEX = (0x00000001 | 0x00000002);

        private const int MAX_PIPE_INSTANCE = 10;

        protected const int MAX_PARAMS_LENGTH = 4096;

        protected const int BUFFER_SIZE = 512;


        private const int ERROR_PIPE_CONNECTED = 535;        

        private static ILog log = LogManager.GetLogger(typeof(AbstractNamedPipeServer));
        
        private readonly string pipeName;        

        private readonly int listenerCount;

        private Thread[] listeningThreads = new Thread[0];

        private const string PIPE_PREFIX = @"\\.\pipe\";

        [DllImport("kernel32.dll", SetLastError = true)]
        protected static extern SafeFileHandle CreateNamedPipe(
            string pipeName,
            uint dwOpenMode,
            uint dwPipeMode,
            uint nMaxInstances,
            uint nOutBufferSize,
            uint nInBufferSize,
            uint nDefaultTimeOut,
            IntPtr lpSecurityAttributes
            );

        /// <summary>
        /// Wait for a client to connect
        /// </summary>
        /// <param name="hNamedPipe"> The handle of the file to wait for a client </param>
        /// <param name="lpOverlapped"> It's set null. For more infomation see the WinApi documentation</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        protected static extern uint ConnectNamedPipe(
            SafeFileHandle hNamedPipe,
            IntPtr lpOverlapped);        
        

        /// <summary>
        /// A per instance constructor. The object is used to wait the client connect asy
        /// </summary>
        /// <param name="pipeName"> The local pipe name with its \\.\pipe\ prefix, as every server passes it (CreateNamedPipe takes it as is)</param>
        public AbstractNamedPipeServer(string pipeName) : this(pipeName, 1)
        {
        }

        /// <summary>
        /// A server answering on listenerCount threads, so that a slow request does not hold up
        /// the others.
        /// </summary>
        public AbstractNamedPipeServer(string pipeName, int listenerCount)
        {
            this.pipeName = pipeName;
            this.listenerCount = Math.Max(1, listenerCount);
        }

        /// <summary>
        /// True while a listening thread runs (a listener ends only when the pipe cannot be
        /// created).
        /// </summary>
        public bool IsRunning
        {
            get
            {
                foreach (Thread listeningThread in listeningThreads)
                {
                    if (listeningThread.IsAlive)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Start to create a thread listening for the client
        /// </summary>
        public virtual void Start()
        {                             
            //Run the task in a separate thread
            var threads = new Thread[listenerCount];
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i] = new Thread(ListenForClients);
                // A background thread does not keep the process alive on shutdown.
                threads[i].IsBackground = true;
            }
            listeningThreads = threads;
            foreach (Thread listeningThread in threads)
            {
                listeningThread.Start();
            }
        }

        /// <summary>
        /// This runs the listening loop on the caller's thread and does not return unless an
        /// exception ends the loop.
        /// </summary>
        public void SyncStart()
        {
            ListenForClients();
        }

        private SafeFileHandle createPipe()
        {
            // Pipe mode 0 gives a byte-mode pipe with blocking waits; null security attributes
            // give the default security descriptor.
            SafeFileHandle res = CreateNamedPipe(
                pipeName,
                DUPLEX ,
                0,
                (uint)Math.Max(MAX_PIPE_INSTANCE, 2 * listenerCount),
                (uint)BUFFER_SIZE,
                (uint)BUFFER_SIZE,
                0,
                (IntPtr)0);
                     
            if (res.IsInvalid)
            {                
                throw new IOException("can't open  the pipe handle. The error code is " + Marshal.GetLastWin32Error());
            }
            return res;
        }

        /// <summary>
        /// Wait for clients to connect the pipe and answer each connected client in turn
        /// </summary>
        private void ListenForClients()
        {
            // kernel32 named pipes exist on Windows only; elsewhere System.IO.Pipes carries the
            // same frames.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                ListenForClientsOnPipeStreams();
                return;
            }

            SafeFileHandle activeHandle = null; SafeFileHandle listeningHandle = null;

            if (log.IsInfoEnabled)
            {
                log.Info("The shell extension server '" + this.GetType() + "' is started!");
            }
            try
            {  
                //Two handles are used: the current one is answered while the next pipe
                //instance is already created
                activeHandle = createPipe();

                while (true)
                {
                    // The next instance is created before blocking, so a client that arrives while
                    // the current one is being answered still finds an instance to connect to.
                    listeningHandle = createPipe();                    
                    //Wait and accept the connection                    
                    if (ConnectNamedPipe(activeHandle, IntPtr.Zero) == 0)
                    {
                        int errCode = Marshal.GetLastWin32Error();

                        if (errCode != ERROR_PIPE_CONNECTED)
                        {
                            if (log.IsInfoEnabled)
                            {
                                log.Info("Error happens on ConnectNamedPipe. The code is " + errCode);
                            }
                            //Release resource
                            activeHandle.Close(); activeHandle=listeningHandle;
                            continue;
                        }
                    }                    
                    AnswerClient(activeHandle);

                    activeHandle = listeningHandle;
                }                               
            }
            finally
            {                
                // The loop only ends through an exception, such as createPipe failing, so both
                // handles are released here; closing a SafeHandle twice is harmless.
                if (activeHandle != null && !activeHandle.IsInvalid)
                    activeHandle.Close();

                if (listeningHandle != null && !listeningHandle.IsInvalid)
                    listeningHandle.Close();
            }
        }

        /// <summary>
        /// The listening loop over System.IO.Pipes: one server stream per connection, answered
        /// like a kernel32 pipe handle (one request and one response, then closed).
        /// </summary>
        private void ListenForClientsOnPipeStreams()
        {
            string name = pipeName.StartsWith(PIPE_PREFIX, StringComparison.OrdinalIgnoreCase)
                ? pipeName.Substring(PIPE_PREFIX.Length)
                : pipeName;
            if (log.IsInfoEnabled)
            {
                log.Info("The shell extension server '" + this.GetType() + "' is started on pipe stream " + name);
            }
            while (true)
            {
                using (var server = new NamedPipeServerStream(name, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte))
                {
                    server.WaitForConnection();
                    AnswerClient(server);
                }
            }
        }

        /// <summary>
        /// Function to answer the request arrived on the pipe
        /// </summary>
        /// <param name="clientHandle"></param>
        protected virtual void AnswerClient(SafeFileHandle clientHandle)
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(clientHandle, FileAccess.ReadWrite, BUFFER_SIZE);
                AnswerClient(fs);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                if (clientHandle != null && !clientHandle.IsInvalid)
                {
                    clientHandle.Close();
                }
            }
        }

        private void AnswerClient(Stream fs)
        {            
            try
             {
                // Read client requests from the pipe. The request body may be
                // up to MAX_PARAMS_LENGTH bytes in length.                 
                // Each connection carries exactly one request and one response; the handle is
                // closed afterwards.
                NamedPipeFrame request = ReadRequest(fs);  
                
                if (log.IsDebugEnabled)
                {
                    log.Debug("get request: " + request);
                }

                NamedPipeFrame response = ProcessRequest(request);

                if (log.IsDebugEnabled)
                {
                    log.Debug("send response: " + response);
                }
                SendResponse(response, fs);
                fs.Flush();
             }
             catch (IOException e)
             {
                if (log.IsDebugEnabled)
                {
                    log.Debug("IO exception occurs ", e);
                }
             }
            catch (Exception e)
             {
                 // The catch-all keeps a throwing handler from ending the listening thread.
                 log.Info("Unexpected exception occurs ",e);
             }
        }

        /// <summary>
        /// This method should be overrided by the sub class
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected virtual NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            // Without an override every request throws, gets logged by AnswerClient, and the
            // client receives no response.
            throw new NotImplementedException("This method should be overrided by the sub class");
        }

        protected virtual NamedPipeFrame ReadRequest(Stream fs)
        {
                                    
            BinaryReader reader = new BinaryReader(fs);
            byte magic = reader.ReadByte();
            byte code = reader.ReadByte();
            // The header is 4 bytes: magic, code, then a little-endian 16-bit body length, so it
            // can declare up to 65535 bytes before the cap below.
            ushort length = reader.ReadUInt16();
            
            byte[] body =null;
            
            // The cap is checked before any body bytes are read; the IOException ends this
            // connection without a response.
            if (length > MAX_PARAMS_LENGTH)
            {
                throw new IOException("The content length is too big " + length);
            }            

            // With a zero length the body stays null, so ProcessRequest must accept a null body.
            if (length > 0)
            {
                body = reader.ReadBytes(length);                
            }
            NamedPipeFrame res = new NamedPipeFrame(magic, code, length, body);
            return res;
            
        }
        
        protected virtual void SendResponse(NamedPipeFrame response, Stream fs)
        {
            fs.WriteByte(response.MagicNumber);            
            fs.WriteByte(response.Code);
            // Only two bytes of the converted length are written, matching the 16-bit length field
            // that ReadRequest reads.
            fs.Write(BitConverter.GetBytes(response.ContentLength), 0, 2);

            // Body must hold at least ContentLength bytes; it may be null only when the length is
            // zero.
            if (response.ContentLength > 0)
            {
                fs.Write(response.Body, 0,(int) response.ContentLength);
            }
        }        
    }
}
