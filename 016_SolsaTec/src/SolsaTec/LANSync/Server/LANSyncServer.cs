/*
 * Runs the LAN sync TCP server. A background thread accepts connections on the fixed port on all
 * interfaces and hands each one to an executor chosen by the request header's message code. A
 * lock-guarded counter admits at most 16 concurrent handlers on the thread pool. Connections
 * beyond that get a busy reply directly on the accept thread. Each handler disposes its connection
 * and returns its slot when it finishes.
 */
using App.Resources;
using log4net;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SolsaTec.LANSync.Server
{
    public class LANSyncServer
    {
        public const int TCP_SERVER_PORT = 34642;
        private readonly Thread acceptThread;

        public LANSyncServer()
        {
            this.acceptThread = new Thread(ListenRequest)
            {
                Name = "LANSync Server Listen Thread",
                IsBackground = true
            };
        }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(LANSyncServer));

        private const int MAX_PENDING_CONNECTION = 64;
        private const int RECEIVE_TIMEOUT = 3000;

        public void Start()
        {
            acceptThread.Start();
        }

        /// <summary>
        /// Any exception escaping the accept loop, including from AcceptTcpClient, ends it; the
        /// listener is then stopped and the thread exits without restarting.
        /// </summary>
        public void ListenRequest()
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("Begin Listening LANSync Request On Port " + TCP_SERVER_PORT);
            }
            TcpListener tcpListener = null;
            
            try
            {
                tcpListener = new TcpListener(IPAddress.Any, TCP_SERVER_PORT);
                // ReuseAddress lets the port be bound again while an earlier socket on it is still
                // lingering.
                tcpListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                
                tcpListener.Start(MAX_PENDING_CONNECTION);
                while (true)
                {
                    TcpClient tcpClient = tcpListener.AcceptTcpClient();
                    if (LOG.IsDebugEnabled)
                    {
                        LOG.Debug(string.Format("Accepted tcp client: {0}",
                                tcpClient.Client.RemoteEndPoint));
                    }

                    // HasResource reserves a slot before queueing, and HandleRequest releases it
                    // in its finally block, so each admitted connection gives back one slot.
                    if (HasResource())
                    {
                        ThreadPool.QueueUserWorkItem(new WaitCallback(HandleRequest),
                            tcpClient);
                    }
                    else
                    {
                        LOG.Info("Peer " + tcpClient.Client.RemoteEndPoint + ", " +
                            "server busy. Simple respond server busy( " +
                            pendingConnectionCntUnsafe + " )");
                        // The busy path runs synchronously on the accept thread and takes no slot.
                        // It still reads the request header first, so a silent client can hold up
                        // accepting for up to the 3000 ms receive timeout.
                        HandleRequest(tcpClient, markBusy:true);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Warn("LAN Sync Server failed.", ex);
            }
            finally
            {
                TryStopTcpListenerQuietly(tcpListener);
            }
        }

        private void TryStopTcpListenerQuietly(TcpListener tcpListener)
        {
            try
            {
                if(tcpListener != null) tcpListener.Stop();
            }
            catch (Exception ex)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug("Stop tcp listener failed: ", ex);
                }
            }
        }

        private void HandleRequest(object state)
        {
            HandleRequest((TcpClient)state);
        }

        /// <summary>
        /// Parses and validates the request header before choosing an executor. Unknown codes raise
        /// LANSyncPeerMisbehavingException, which, like IOException, is only logged at debug level.
        /// The using blocks close the stream and client after the executor returns.
        /// </summary>
        private void HandleRequest(TcpClient tcpClient, bool markBusy = false)
        {
            try
            {
                using (tcpClient)
                {
                    tcpClient.ReceiveTimeout = RECEIVE_TIMEOUT;
                    using (NetworkStream tcpStream = tcpClient.GetStream())
                    {
                        LANSyncExecutor executor;
                        LANSyncHeader lanSyncHeader = 
                            LANSyncHeader.ParseAndCheckHeader(tcpStream);
                        // A busy connection still needs a parsed header, because the busy reply
                        // reuses its sandbox context and IV.
                        if (markBusy)
                        {
                            executor = new ServerBusyExecutor(lanSyncHeader, tcpClient);
                        }
                        else
                        {
                            switch (lanSyncHeader.Code)
                            {
                                case LANSyncHeader.MsgCode.GET_FILE:
                                    executor = new GetFileExecutor(lanSyncHeader, tcpClient);
                                    break;
                                case LANSyncHeader.MsgCode.GET_EVENT_ID:
                                    executor = new EventIdExecutor(lanSyncHeader, tcpClient);
                                    break;
                                default:
                                    throw new LANSyncPeerMisbehavingException(
                                        "Unknown message code: " + lanSyncHeader.Code);
                            }
                        }
                        executor.Process();
                    }
                }
            }
            catch (LANSyncPeerMisbehavingException ex)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug("Pper is misbehaving", ex);
                }
            }
            catch (System.IO.IOException ex)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug("IOException", ex);
                }
            }
            finally
            {
                // Busy connections never took a slot, so releasing here would push the counter
                // below the real number of handlers.
                if (!markBusy)
                    ReleaseOneResourceLock();
            }
        }

        private object resLock = new object();
        private int pendingConnection = 0;
        private readonly int MAX_CONCURRENT_LAN_SYNC = 16;

        /// <summary>
        /// The check and the increment happen under one lock, so two accepts cannot both take the
        /// last of the 16 slots.
        /// </summary>
        private bool HasResource()
        {
            lock (resLock)
            {
                if (pendingConnection >= MAX_CONCURRENT_LAN_SYNC)
                {
                    return false;
                }
                pendingConnection++;
                return true;
            }
        }

        private void ReleaseOneResourceLock()
        {
            lock (resLock)
            {
                pendingConnection--;
            }
        }

        /// <summary>
        /// Read under the lock for the busy log message.
        /// </summary>
        private int pendingConnectionCntUnsafe
        {
            get
            {
                lock (resLock)
                {
                    return pendingConnection;
                }
            }
        }
    }
}
