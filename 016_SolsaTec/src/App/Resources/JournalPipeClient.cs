/*
 * Subscribes to a change-journal service over a named pipe for the directories of one volume and
 * passes its replies on as events. The constructor strips the drive from each path, sends a
 * request with the volume, journal id, latest USN and relative paths, and reads one status reply
 * before returning; if this fails, it closes the pipe. Start runs a background thread that reads
 * length-prefixed, type-tagged messages: a status becomes a NOOP event for each watched path, and
 * a USN record becomes one file or directory event with its full path rebuilt. Stop clears a
 * shared state flag that the thread checks before raising events, and the thread closes the pipe
 * when it exits.
 */
using Renlenia.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using log4net;
using Microsoft.Win32.SafeHandles;
using System.IO;
using SolsaTec.Disk;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using System.Text;
using Path = Pri.LongPath.Path;

namespace App.Resources
{

    /// <summary>
    /// 通过NamedPipe与变更日志服务通信。
    /// 
    /// 一个JournalPipeClient只监控一个volume下的目录。
    /// </summary>
    class JournalPipeClient : AbstractNamedPipeClient
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(JournalPipeClient));
        /// <summary>
        /// Name of the server pipe; every instance connects to this same pipe.
        /// </summary>
        private const string PipeName = @"\\.\pipe\RenleNiaChangeJournal";

        //来自外部的数据        
        private readonly char volume;
        
        // 内部数据
        private readonly SafeFileHandle pipeHandle;
        /// <summary>
        /// Created over pipeHandle in the constructor, then shared by the handshake and the
        /// listener thread, which closes it when it finishes.
        /// </summary>
        private readonly FileStream pipeStream;
        /// <summary>
        /// Holds a WatchState value and is changed only with Interlocked.Exchange, so Start and
        /// Stop each act on the value they replaced.
        /// </summary>
        private int state = 0;

        private static class WatchState
        {
            public const int Stopped = 0;
            public const int Started = 1;
        }

        /// <summary>
        /// 向外部通知变更
        /// char volume, string path, ImmutableNTFSJournalInfo journalInfo, EventType type
        /// </summary>
        public delegate void ChangeHandler(char volume, string path, SolsaTec.Disk.ImmutableNTFSJournalInfo info, SolsaTec.Disk.EventType type);
        /// <summary>
        /// Backing delegate for Changed. The listener copies it to a local before invoking, so a
        /// handler removed meanwhile cannot leave a null reference at call time.
        /// </summary>
        private ChangeHandler changed;
        /// <summary>
        /// Custom add and remove use a compare-and-swap loop instead of a lock; if another thread
        /// changes the field between the read and the swap, the loop reads the new value and
        /// combines again.
        /// </summary>
        public event ChangeHandler Changed
        {
            add
            {
                ChangeHandler current, previous;
                current = changed;
                do
                {
                    previous = current;
                    ChangeHandler combined = (ChangeHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref changed, combined, previous);
                } while (current != previous);
            }
            remove
            {
                ChangeHandler current, previous;
                current = changed;
                do
                {
                    previous = current;
                    ChangeHandler combined = (ChangeHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref changed, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// 向外部通知出现错误
        /// </summary>
        public delegate void ErrorHandler(Exception e);
        private ErrorHandler error;
        /// <summary>
        /// Same lock-free subscription pattern as Changed, applied to the error delegate.
        /// </summary>
        public event ErrorHandler Error
        {
            add
            {
                ErrorHandler current, previous;
                current = error;
                do
                {
                    previous = current;
                    ErrorHandler combined = (ErrorHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref error, combined, previous);
                } while (current != previous);
            }
            remove
            {
                ErrorHandler current, previous;
                current = error;
                do
                {
                    previous = current;
                    ErrorHandler combined = (ErrorHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref error, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Background thread, so a running listener does not keep the process alive.
        /// </summary>
        private readonly Thread listenerThread;

        /// <summary>
        /// Holds the paths as passed in, drive letter included, and these are the paths NotifyAll
        /// reports; the request sent to the server carries the stripped forms instead.
        /// </summary>
        private readonly ReadOnlyCollection<string> watchedPaths;

        /// <summary>
        /// Requires at least one path. The volume is taken from the first path only, so all paths
        /// are expected to be on that drive.
        /// </summary>
        public JournalPipeClient(ImmutableNTFSJournalInfo journalInfo, List<string> paths)
            : base(PipeName)
        {
            Preconditions.CheckArgument(paths.Count > 0);
          
            //将带volume的目录转换为无volume的，如 C:\\AA\\BB -> \\AA\\BB
            List<string> relativePaths = new List<string>(paths.Count);
            // Each path must contain a drive separator after its first character, or StripVolume
            // rejects it.
            foreach (string path in paths)
            {
                relativePaths.Add(StripVolume(path));
            }

            // 所有目录的路径前缀都必须一样，都在同一个volume下
            volume = DirectoryUtils.GetVolume(paths[0]);

            // 只监控这些目录中的文件
            watchedPaths = paths.AsReadOnly();

            // Only created here; it does not run until Start is called.
            listenerThread = new Thread(Listen)
            {
                IsBackground = true
            };

            // Stays false until the whole handshake succeeds, so the finally block can tell
            // failure from success for any exception, including ones the catches below do not
            // handle.
            bool success = false;

            try
            {
                // 连接到服务端,Windows环境下first = True，后续参数无用
                // 服务端的响应在线程中进行
                pipeHandle = Connect(true);
                // Buffer of 4096 bytes, synchronous I/O over the connected pipe handle.
                pipeStream = new FileStream(pipeHandle, FileAccess.ReadWrite, 4096, false);

                // 发送监听请求
                JournalRequest req = new JournalRequest(volume, journalInfo.JournalID, journalInfo.LatestUSN, relativePaths);
                // Flush pushes the buffered request onto the pipe before the blocking read of the
                // reply.
                req.WriteTo(pipeStream);
                pipeStream.Flush();

                if(log.IsDebugEnabled)
                {
                    log.Debug(string.Format("Monitor Request:{0}", req));
                }

                // 服务端响应
                JournalStatus status = (JournalStatus)ReadResponse(pipeStream);

                if (log.IsDebugEnabled)
                {
                    log.Debug(string.Format("Monitor Response:{0}\t{1}\t{2}", volume, status.JournalID, status.LatestUSN));
                }

                // Reached only after a status reply; if the server replies with a USN record, the
                // cast above throws and the pipe is cleaned up.
                success = true;
            }
            catch (NamedPipeException namedPipeException)
            {
                log.Info("Open monitor fail:NamedPipeException", namedPipeException);
                // Pipe and I/O failures both become ConnectionFailed. A JournalException raised by
                // ReadResponse for a server error message is not caught here and reaches the
                // caller with the server's reason.
                throw new JournalException(JournalException.JournalErrorReason.ConnectionFailed);
            }
            catch (IOException ioe)
            {
                log.Info("Open monitor fail:IOException", ioe);
                throw new JournalException(JournalException.JournalErrorReason.ConnectionFailed);
            }
            finally
            {
                // Cleanup on a failed handshake: the stream is closed first, then the handle,
                // unless it is already invalid.
                if (!success)
                {
                    if (pipeStream != null)
                    {
                        pipeStream.Close();
                        pipeStream = null;
                    }

                    if (pipeHandle != null)
                    {
                        if (!pipeHandle.IsInvalid)
                        {
                            pipeHandle.Close();
                            pipeHandle = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the listener only if the state was Stopped before the exchange; a second Start
        /// while running sees Started and does nothing.
        /// </summary>
        public void Start()
        {
            if (Interlocked.Exchange(ref state, WatchState.Started) == WatchState.Stopped)
            {
                listenerThread.Start();
            }
        }

        /// <summary>
        /// Reports a journal status change as one NOOP event per watched path. For paths C:\A and
        /// C:\B, the handler is called twice with the same journal info.
        /// </summary>
        private void NotifyAll(ImmutableNTFSJournalInfo journalInfo)
        {
            // 循环通知所有变化
            ChangeHandler handler = changed;
            if (handler == null)
            {
                return;
            }
            foreach (String path in watchedPaths)
            {
                handler(volume, path, journalInfo, EventType.NOOP);
            }
        }

        /// <summary>
        /// 阻塞线程
        /// </summary>
        private void Listen()
        {
            try
            {
                if(log.IsDebugEnabled)
                {
                    log.Debug(string.Format("Start listener thread:{0}", volume));
                }

                // The state is checked only between messages; after Stop, the loop ends once the
                // blocking read returns or fails.
                while (WatchState.Started == state)
                {
                    // Blocks until the server sends the next message; a server error message comes
                    // out of this call as a JournalException.
                    object response = ReadResponse(pipeStream);
                    
                    JournalStatus status = response as JournalStatus;
                    if( status != null )
                    {
                        if(log.IsDebugEnabled)
                        {
                            log.DebugFormat("状态改变:{0}", status);
                        }

                        // 拿到了JournalID,可能有状态变化
                        ImmutableNTFSJournalInfo journalInfo = new ImmutableNTFSJournalInfo(status.JournalID, status.LatestUSN);
                        // Checked again because Stop may have run while the read was blocked, and
                        // no events are raised once stopped.
                        if(WatchState.Started == state)
                        {
                            NotifyAll(journalInfo);
                        }
                    }
                    else
                    {
                        UsnRecord record = response as UsnRecord;
                        if(record != null)
                        {
                            // 拿到了变化信息

                            if(log.IsDebugEnabled)
                            {
                                log.DebugFormat("VolumeChange:{0}", record);
                            }

                            // Each record carries its own journal id and USN, so subscribers get
                            // the position just after this change.
                            ImmutableNTFSJournalInfo journalInfo = new ImmutableNTFSJournalInfo(record.JournalId, record.CurrentUSN);
                            ChangeHandler handler = this.changed;
                            if(handler != null && WatchState.Started == state  )
                            {                                  
                                // The server's volume-relative path is joined with this client's
                                // drive letter; a path not starting with a separator throws
                                // InvalidFormat and ends the loop.
                                handler(volume, ToFullPath(record.VolumeRelativePath), journalInfo, record.IsDir ? EventType.DIR_CHANGE : EventType.FILE_CHANGE);
                            }
                        }
                        else
                        {
                            // Ends the listener through the catch below, like any other unexpected
                            // message.
                            throw new FatalException("Unknown Type:" + response);
                        }
                    }

                }//End of while

            }
            catch (Exception exception)
            {
                // Failures after Stop are dropped. A read that fails because of shutdown is
                // therefore not reported as an error.
                if (WatchState.Started == state)
                {
                    error?.Invoke(exception);
                }
            }
            finally
            {
                // Runs however the loop ends, so the pipe is released by the thread that last used
                // it.
                if(pipeStream != null)
                {
                    pipeStream.Close();
                }

                // 关闭连接
                if (pipeHandle != null)
                {
                    if (!pipeHandle.IsInvalid)
                    {
                        pipeHandle.Close();
                    }
                }
            }

        }

        /// <summary>
        /// Only changes the state and logs; it does not close the pipe or wait for the thread.
        /// </summary>
        public void Stop()
        {
            if (Interlocked.Exchange(ref state, WatchState.Stopped) == WatchState.Started)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Shuttdown on voluem {0}",volume);
                }
            }
        }

        /// <summary>
        /// Each message is a 4-byte size, then a 4-byte type, then the payload; the size counts the
        /// type field, so 4 is subtracted to get the payload length.
        /// </summary>
        private static object ReadResponse(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            // The BinaryReader is not disposed, so the stream stays open for later reads.
            int size = reader.ReadInt32();
            int type = reader.ReadInt32();

            int payloadSize = size - 4;
            switch(type)
            {
                case(JournalStatus.JournalInfoType):
                    {
                        return JournalStatus.Read(payloadSize, reader);
                    }
                case(UsnRecord.RecordType):
                    {
                        return UsnRecord.Read(payloadSize, reader);
                    }
                // The payload is a 4-byte code cast to JournalErrorReason and thrown, not
                // returned.
                case(JournalException.ErrorMessageType):   
                    {
                        // 服务端返回的错误码
                        throw new JournalException((JournalException.JournalErrorReason)reader.ReadInt32());
                    }
                default:
                    {
                        // 不应发生：未知非法协议类型
                        throw new FatalException("Illegal Command:" + type);
                    }
            }

        }

        /// <summary>
        /// C:\\AA\\BB -> \\AA\\BB
        /// </summary>
        private static string StripVolume(string path)
        {        
            // Requires a drive separator after at least one character. For C:\AA\BB the separator
            // is at index 1 and the result is \AA\BB.
            Preconditions.CheckArgument(path.IndexOf(Path.VolumeSeparatorChar) > 0,"Could only process path with drive +" + path );
      
            return path.Substring(path.IndexOf(Path.VolumeSeparatorChar)+1);
        }

        /// <summary>
        /// \\AA\\BB -> C的全部量目录
        /// </summary>
        private string ToFullPath(string relativePath)
        {
            // The server path must start with a directory separator, since only the drive letter
            // and colon are added in front.
            if(!relativePath.StartsWith(Path.DirectorySeparatorChar.ToString()))
            {                
                throw new JournalException(JournalException.JournalErrorReason.InvalidFormat);                
            }

            int length = relativePath.Length;

            // A lone separator is kept, so \ becomes C:\ rather than C:.
            if (length > 1)
            {
                // 末端是否有slash
                if (relativePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    // A trailing separator is dropped: with drive C, \AA\BB\ (7 characters) copies
                    // 6 and gives C:\AA\BB.
                    length--;
                }
            }


            // Two extra slots hold the drive letter and the colon before the copied path.
            char[] fullPath = new char[2 + length];
            fullPath[0] = volume;
            fullPath[1] = Path.VolumeSeparatorChar;

            relativePath.CopyTo(0, fullPath, 2, length);
         
            return new string(fullPath);
        }
    }

    /// <summary>
    /// Carries a reason code that is either sent by the server in an error message or set locally
    /// for connection and format failures.
    /// </summary>
    class JournalException : Exception
    {
        /// <summary>
        /// Values 3 to 11 come from the int read in ReadResponse; 99 and 100 are set only by this
        /// client.
        /// </summary>
        public enum JournalErrorReason
        {
            Code3 = 3,
            Code4 = 4,
            Code5 = 5,
            Code6 = 6,
            Code7 = 7,
            Code8 = 8,
            Code9 = 9,
            Code10 = 10,
            Code11 = 11,
            ConnectionFailed = 99,
            InvalidFormat = 100,
        }

        /// <summary>
        /// Type tag of a server error message, checked in ReadResponse.
        /// </summary>
        public const int ErrorMessageType = 4098;
        private readonly JournalErrorReason reason;

        public JournalException(JournalErrorReason reason)
            : base("Npn return code:" + reason)
        {
            this.reason = reason;
        }

        public JournalErrorReason Reason
        {
            get
            {
                return reason;
            }
        }
    }

    /// <summary>
    /// Builds and writes the subscription request that opens a watch on the server.
    /// </summary>
    class JournalRequest
    {
        private const int RequestType = 1;

        private readonly char volume;
        private readonly long journalId;
        private readonly long usn;
        private readonly List<string> paths;

        public JournalRequest(char volume, long journalId, long usn, List<string> paths)
        {
            this.volume = volume;
            this.journalId = journalId;
            this.usn = usn;
            this.paths = paths;
        }

        //  cmdSize  4bytes
        //  cmdType 4bytes = 1
        //  --------------
        //  volume 1 bytes 
        //  jid 8bytes
        //  usn 8bytes
        //  path num 4bytes
        //  path
        //  path
        //  ....
        public void WriteTo(Stream stream)
        {
            // 计算cmd size
            int size = 25;
            // The starting size of 25 counts the type field (4), volume (1), journal id (8), USN
            // (8) and path count (4), not the size field itself. One path \AA of 3 characters adds
            // 4 + 6, giving 35.
            foreach (string path in paths)
            {
                // 每个path 的byte长度 
                size += 4;

                // path
                size += 2 * path.Length;
            }
            

            // 写入数据
            BinaryWriter writer = new BinaryWriter(stream);
            // Writes the size as a 4-byte little-endian int, followed by the type tag 1.
            writer.Write(size);   
            writer.Write(RequestType);  

            // The drive letter is cut to one byte, which keeps its value for ASCII letters.
            writer.Write((byte)volume);
            writer.Write(journalId);
            writer.Write(usn);

            writer.Write(paths.Count);
                             
            // Each path is a 4-byte byte count followed by raw UTF-16LE bytes; Write(byte[]) adds
            // no length of its own, so the count written before it is the only prefix.
            foreach (string path in paths)
            {
                //2*字符数， 1 char = 2bytes
                writer.Write(2 * path.Length);
                writer.Write(Encoding.Unicode.GetBytes(path));
            }

        }

        /// <summary>
        /// Used only for debug logging of the request, with the path list serialized as JSON.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Volume:{0} JID:{1} USN:{2} PathSubscribed:", volume, journalId, usn) + System.Environment.NewLine + JsonUtils.SerializeObject(paths) + System.Environment.NewLine;
        }
    }

    /// <summary>
    /// 服务端的响应1 
    /// </summary>
    class JournalStatus
    {
        /// <summary>
        /// Type tag of a status message; the server sends it as the handshake reply and later when
        /// the journal state changes.
        /// </summary>
        public const int JournalInfoType = 4097;
        private readonly long journalId;
        private readonly long latestUsn;

        public JournalStatus(long journalId, long latestUsn)
        {
            this.journalId = journalId;
            this.latestUsn = latestUsn;
        }

        public long JournalID
        {
            get
            {
                return journalId;
            }
        }

        public long LatestUSN
        {
            get
            {
                return latestUsn;
            }
        }

        /// <summary>
        /// The payload must be exactly 16 bytes; any other size throws InvalidFormat without
        /// reading the payload.
        /// </summary>
        public static JournalStatus Read(int size, BinaryReader reader)
        {
            // 8+8=16bytes 
            if(size != sizeof(long)+sizeof(long))
            {
                throw new JournalException(JournalException.JournalErrorReason.InvalidFormat);
            }

            // Journal id is read before the latest USN, the same order the request writes them.
            long journalId = reader.ReadInt64();

            long latestUsn = reader.ReadInt64();

            return new JournalStatus(journalId,latestUsn);
        }

        public override string ToString()
        {
            return string.Format("Server repsonse initial JID:{0}, n USN:{1}", this.JournalID, this.LatestUSN);
        }
    }
}
