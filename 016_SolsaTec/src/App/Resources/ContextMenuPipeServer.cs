/*
 * Receives context-menu commands over a local named pipe and forwards each one to the UI thread as
 * an event. The base server passes each incoming frame to ProcessRequest, which checks the frame,
 * decodes its body as a UTF-16 path and picks the event that matches the frame's command code.
 * Events are queued on the owner control with BeginInvoke, so handlers run later on the UI thread
 * while the pipe thread sends back an empty acknowledgement at once. Invalid frames and codes
 * outside 0x20–0x29 raise ArgumentException instead of an acknowledgement.
 */
using log4net;
using System;
using System.Text;
using System.Windows.Forms;

namespace App.Resources
{
    class ContextMenuPipeServer : SyvoNor.NamedPipe.AbstractNamedPipeServer
    {
        private static ILog log = LogManager.GetLogger(typeof(ContextMenuPipeServer));

        /// <summary>
        /// The \\.\pipe\ prefix names a pipe on the local machine, and a client must use this exact
        /// name to reach this server.
        /// </summary>
        public const String PipeName = @"\\.\pipe\ShellExtContextMenuPipe";

        private const byte COPY_PUBLIC_LINK = (byte) 0x20;

        private const byte CLOUD_BROWSE = (byte) 0x21;

        private const byte VIEW_ON_GITHUB = (byte) 0x22;
        
        private const byte REPORT_BUG = (byte) 0x23;

        private const byte LOCAL_DIFF_PLAIN = (byte) 0x24;

        private const byte OPEN_WITH_DEFAULT_APP = (byte) 0x25;

        private const byte OPEN_WITH_OTHER_APP = (byte) 0x26;

        private const byte CONVERT_TO_NORMAL_FILE = (byte) 0x27;

        private const byte REVISIONS = (byte) 0x28;

        private const byte RESTORE = (byte) 0x29;

        /// <summary>
        /// Control whose UI thread runs the event handlers; when it is null every command is still
        /// acknowledged but no event is raised.
        /// </summary>
        private readonly Control owner;

        /// <summary>
        /// absPath receives the frame body decoded as UTF-16, or null when the frame carried no
        /// body.
        /// </summary>
        public delegate void ContextMenuHandler(object sender, string absPath);

        /// <summary>
        /// Each event is numbered by the decimal value of its command code: COPY_PUBLIC_LINK is
        /// 0x20 = 32, so it raises Code32Requested, and RESTORE is 0x29 = 41, so it raises
        /// Code41Requested.
        /// </summary>
        public event ContextMenuHandler Code32Requested;

        public event ContextMenuHandler Code33Requested;

        public event ContextMenuHandler Code34Requested;

        public event ContextMenuHandler Code35Requested;

        public event ContextMenuHandler Code36Requested;

        public event ContextMenuHandler Code37Requested;

        public event ContextMenuHandler Code38Requested;

        public event ContextMenuHandler Code39Requested;

        public event ContextMenuHandler Code40Requested;

        public event ContextMenuHandler Code41Requested;

        public ContextMenuPipeServer(Control owner) : base(PipeName)
        {
            this.owner = owner;
        }

        protected override SyvoNor.NamedPipe.NamedPipeFrame ProcessRequest(SyvoNor.NamedPipe.NamedPipeFrame request)
        {
            if (!request.IsValid())
            {
                throw new ArgumentException("Receive invalid named pipe frame");
            }

            // Encoding.Unicode reads the bytes as UTF-16 little-endian, so the client must send
            // the path in that encoding; a missing body gives null rather than an empty string.
            String data = request.Body == null ? null : Encoding.Unicode.GetString(request.Body);

            // delegate the received event and change UI on the main UI thread
            switch (request.Code)
            {
                case COPY_PUBLIC_LINK:
                    {
                        if (owner != null && Code32Requested != null)
                        {
                            // BeginInvoke queues the delegate on the owner's UI thread and returns
                            // without waiting, so the acknowledgement below can go out before the
                            // handler runs and handler exceptions do not surface here.
                            owner.BeginInvoke(Code32Requested, this, data);
                        }
                        break;
                    }
                case CLOUD_BROWSE:
                    {
                        if (owner != null && Code33Requested != null)
                        {
                            owner.BeginInvoke(Code33Requested, this, data);
                        }
                        break;
                    }
                case VIEW_ON_GITHUB:
                    {
                        if (owner != null && Code34Requested != null)
                        {
                            owner.BeginInvoke(Code34Requested, this, data);
                        }
                        break;
                    }
                case REPORT_BUG:
                    {
                        if (owner != null && Code35Requested != null)
                        {
                            owner.BeginInvoke(Code35Requested, this, data);
                        }
                        break;
                    }
                case LOCAL_DIFF_PLAIN:
                    {
                        if (owner != null && Code36Requested != null)
                        {
                            owner.BeginInvoke(Code36Requested, this, data);
                        }
                        break;
                    }
                case OPEN_WITH_DEFAULT_APP:
                    {
                        if (owner != null && Code37Requested != null)
                        {
                            owner.BeginInvoke(Code37Requested, this, data);
                        }
                        break;
                    }
                case OPEN_WITH_OTHER_APP:
                    {
                        if (owner != null && Code38Requested != null)
                        {
                            owner.BeginInvoke(Code38Requested, this, data);
                        }
                        break;
                    }
                case CONVERT_TO_NORMAL_FILE:
                    {
                        if (owner != null && Code39Requested != null)
                        {
                            owner.BeginInvoke(Code39Requested, this, data);
                        }
                        break;
                    }
                case REVISIONS:
                    {
                        if (owner != null && Code40Requested != null)
                        {
                            owner.BeginInvoke(Code40Requested, this, data);
                        }
                        break;
                    }
                case RESTORE:
                    {
                        if (owner != null && Code41Requested != null)
                        {
                            owner.BeginInvoke(Code41Requested, this, data);
                        }
                        break;
                    }
                // A code outside the ten known values ends the request with an exception, so no
                // acknowledgement frame is built.
                default:
                    {
                        throw new ArgumentException("Received unknow message");
                    }
            }

            // The reply echoes the request's magic number and carries 0xE1 for every recognised
            // command, whether or not a handler was invoked.
            return SyvoNor.NamedPipe.NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 0xE1);
        }
    }
}
