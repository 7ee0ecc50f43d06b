/*
 * Runs a background listener thread that accepts LANSync TCP connections on port 34642 and hands
 * each to the thread pool, allowing at most 16 concurrent jobs counted under a lock. Each
 * connection's request header is parsed and dispatched by message code to a file or event-id
 * executor. When every slot is taken, the request is answered with a BUSY reply on the listener
 * thread instead. Start launches the listener, and a Thread can be started only once.
 */
using Renlenia.Common;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;
using System.IO;
using SolsaTec.Commands;
using Downstream;

namespace SolsaTec.LANSync.Server
{
    public class LANSyncServer
    {
        public const int TCP_SERVER_PORT = 34642;
        private static readonly ILog log = LogManager.GetLogger(typeof(LANSyncServer));

        /// <summary>
        /// Number of connections currently being handled on the thread pool; read and written only
        /// under counterLock.
        /// </summary>
        private int CurrentJobs;
        private readonly Thread listenThread;
        private const int SOCKET_BACK_LOG = 64;
        private const int RECV_TIMEOUT = 3000;
        private readonly int MaxJobs = 16;
        private readonly Object counterLock = new Object();

        public LANSyncServer()
        {
            // Background thread, so it does not keep the process alive on exit.
            listenThread = new Thread(ListenRequest)
            {
                Name = "Renlenia LAN Sync request listener",
                IsBackground = true,
            };
        }

        public void Start()
        {
            listenThread.Start();
        }

        public void ListenRequest()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Starting Renlenia LAN Sync request listener on port " + TCP_SERVER_PORT);
            }
            TcpListener tcpListener = null;
            try
            {
                tcpListener = new TcpListener(IPAddress.Any, TCP_SERVER_PORT);
                // ReuseAddress is set before Start, since the listener binds its socket when
                // started.
                tcpListener.Server.SetSocketOption(SocketOptionLevel.Socket,
                                  SocketOptionName.ReuseAddress, true);
                tcpListener.Start(SOCKET_BACK_LOG);
                // The loop ends only through an exception, after which the listener is stopped and
                // the thread returns without accepting again.
                while (true)
                {
                    TcpClient tcpClient = tcpListener.AcceptTcpClient();
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(string.Format("Got a new client from {0}", tcpClient.Client.RemoteEndPoint));
                    }
                    // A slot is reserved before queuing so that the pooled ProcessClient frees it
                    // in its finally block; e.g. with 16 jobs running, the 17th client is refused.
                    if (EnqueueAndCheckRequest())
                    {
                        ThreadPool.QueueUserWorkItem(ProcessClient, tcpClient);
                    }
                    else
                    {
                        //Current jobs exceed the limit, just return a busy response
                        log.Info(string.Format("Got a new client from {0} but we are currently serving {1} other clients. Sending back a busy response.",
                            tcpClient.Client.RemoteEndPoint, CurrentFilledJobSlots));
                        // The busy reply runs synchronously here and skips the counter, so
                        // accepting pauses until the header is read and the reply written, bounded
                        // by RECV_TIMEOUT.
                        ProcessClient(tcpClient, true);
                    }
                }
            }
            catch (Exception e)
            {
                log.Warn("Renlenia LAN Sync quits listening to remote requests.", e);
                return;
            }
            finally
            {
                CloseQuietly(tcpListener);
            }
        }

        private void CloseQuietly(TcpListener tcpListener)
        {
            try
            {
                tcpListener?.Stop();
            }
            catch (Exception e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Failed to close TCPListener quietly", e);
                }
            }
        }

        /// <summary>
        /// Thread-pool entry point; the state is always the accepted TcpClient.
        /// </summary>
        private void ProcessClient(object state)
        {
            ProcessClient((TcpClient)state, false);
        }

        private void ProcessClient(TcpClient tcpClient, bool busy)
        {
            try
            {
                // Disposing the client here closes the connection once the executor finishes or
                // throws.
                using (tcpClient)
                {
                    tcpClient.ReceiveTimeout = RECV_TIMEOUT;
                    using (NetworkStream networkStream = tcpClient.GetStream())
                    {
                        // Even a busy client's header is read first, since the busy reply reuses
                        // its sandbox context and IV.
                        var requestHeader = LANSyncHeader.ParseAndCheckHeader(networkStream);
                        LANSyncExecutor executor;
                        if (busy)
                        {
                            executor = new ServerBusyExecutor(requestHeader, tcpClient);
                        }
                        else
                        {
                            switch (requestHeader.Code)
                            {
                                case LANSyncHeader.MsgCode.GET_FILE:
                                    executor = new GetFileExecutor(requestHeader, tcpClient);
                                    break;
                                case LANSyncHeader.MsgCode.GET_EVENT_ID:
                                    executor = new EventIdExecutor(requestHeader, tcpClient);
                                    break;
                                default:
                                    // An unknown code ends the connection with no reply; the
                                    // exception is caught below and logged only at debug level.
                                    throw new LANSyncPeerMisbehavingException("Unknown LANSync code: " + requestHeader.Code);
                            }
                        }
                        executor.Process();
                    }
                }
            }
            catch (LANSyncPeerMisbehavingException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("LANSync Peer is misbehaving: ", e);
                }
            }
            catch (IOException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Failed to send/receive data: ", e);
                }
            }
            finally
            {
                // Only pooled calls reserved a slot, so only they release one.
                if (!busy)
                {
                    DecreaseRequestCount();
                }
            }
        }

        /// <summary>
        /// The check and the increment happen together under the lock, so two accepts cannot both
        /// take the last slot.
        /// </summary>
        private bool EnqueueAndCheckRequest()
        {
            lock (counterLock)
            {
                if(CurrentJobs >= MaxJobs)
                {
                    return false;
                }

                CurrentJobs += 1;
                return true;
            }
        }

        private void DecreaseRequestCount()
        {
            lock (counterLock)
            {
                CurrentJobs -= 1;
            }
        }

        private int CurrentFilledJobSlots
        {
            get
            {
                lock (counterLock)
                {
                    return CurrentJobs;
                }
            }
        }
    }
}
