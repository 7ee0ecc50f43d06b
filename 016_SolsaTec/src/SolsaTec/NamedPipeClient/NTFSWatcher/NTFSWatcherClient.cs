/*
 * Talks to a change-journal watcher server over a named pipe to learn about changes under a set of
 * directories on one volume. The constructor connects and sends a watch request with the journal
 * ID, the latest USN and the drive-less paths, then waits for a success reply, closing the pipe if
 * anything fails. StartListenEvents then runs a background thread that reads size-prefixed
 * responses, turning file events into OnNTFSAction calls with absolute paths. Progress-only
 * replies become NOOP calls, one per root. Stop sets the shared listenState flag that the thread
 * checks between reads and before each callback, and read failures go to OnWatcherFailed.
 */
using Renlenia.Common.Exceptions;
using SolsaTec.Disk;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using log4net;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using SolsaTec.Common;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;
using SolsaTec.NamedPipeClient;
using SyvoNor.NamedPipe;
using System.Collections.ObjectModel;

namespace SolsaTec.NamedPipeClient.NTFSWatcher
{
    class NTFSWatcherClient : SyvoNor.NamedPipe.AbstractNamedPipeClient
    {
        /// <summary>
        /// The handler receives the volume letter, an absolute path, the journal position reached
        /// and the kind of event; NOOP events carry only a new position.
        /// </summary>
        public delegate void NTFSActionHandler(char volume, String path, ImmutableNTFSJournalInfo info, EventType type);
        public delegate void NTFSWatcherClientFailedHandle(Exception e);

        public event NTFSActionHandler OnNTFSAction;
        public event NTFSWatcherClientFailedHandle OnWatcherFailed;

        public NTFSWatcherClient(ImmutableNTFSJournalInfo journalInfo, List<String> absolutePaths)
            : base(WATCHER_PIPE_NAME)
        {
          // An empty list is rejected because the volume is read from the first path.
          Preconditions.CheckArgument(absolutePaths.Count > 0);

          List<String> volumeRelativePaths = new List<String>(absolutePaths.Count);
          foreach (String absolutePath in absolutePaths)
          {
            // For example "C:\Data\Sync" becomes "\Data\Sync"; the server receives paths without
            // the drive part.
            volumeRelativePaths.Add(ToVolumeRelativeDirPath(absolutePath));
          }
         
          // volume means like 'C', 'D', 'E:' disks
          // all absolutePaths' should have the same volume
          volume = DirectoryUtils.GetVolume(absolutePaths[0]);
          this.absoluteRoots = absolutePaths.AsReadOnly();
          // The thread is only created here; StartListenEvents starts it, and as a background
          // thread it does not keep the process alive.
          listenThread = new Thread(InnerListenEvents);
          listenThread.IsBackground = true;

          bool success = false;
          try
          {
            NTFSWatchRequest request;
            NTFSWatchSuccessResponse response;

            // shake hands with watcher server
            pipeHandle = Connect();
            pipeStream = new FileStream(pipeHandle, FileAccess.ReadWrite, BUFFER_SIZE, false);
            // The request names the journal and USN to start from, along with the volume-relative
            // directories to watch.
            request = new NTFSWatchRequest(volume, journalInfo.JournalID, journalInfo.LatestUSN, volumeRelativePaths);
            request.writeToStream(pipeStream);
            pipeStream.Flush();
            log.DebugFormat("Send NTFS watch request: {0}", request);

            // The first reply is expected to be a watch-success response; an error message from
            // the server surfaces here as an NTFSWatcherException thrown by ReadResponse.
            response = (NTFSWatchSuccessResponse) ReadResponse(pipeStream);
            log.DebugFormat(
                "Finish shaking hands on volume {0}: JournalID = {1}, NextUSN = {2}",
                volume, response.JournalID, response.LatestUSN);

            success = true;
          }
          catch (NamedPipeException e)
          {
            log.Info("can not connect the named pipe server", e);
            // Pipe failures and I/O failures both map to ConnectionError, so callers deal with a
            // single reason.
            throw new NTFSWatcherException(NTFSWatcherException.FailReason.ConnectionError);
          }
          catch (IOException e)
          {
            log.Info("Exception when talk with the named pipe server", e);
            throw new NTFSWatcherException(NTFSWatcherException.FailReason.ConnectionError);
          }
          finally
          {
            // On any failure, including exceptions not caught above, the partly opened stream and
            // handle are closed before the exception leaves the constructor.
            if (!success)
            {
              // must close something connected
              if (pipeStream != null)
              {
                pipeStream.Close();
                pipeStream = null;
              }

              if (pipeHandle != null && !pipeHandle.IsInvalid)
              {
                pipeHandle.Close();
                pipeHandle = null;
              }
            }
          }
        }

        public void StartListenEvents()
        {
          // Exchange makes the start race-free: only a caller that sees Stopped starts the thread,
          // and a call made while already listening does nothing.
          if (Interlocked.Exchange(ref listenState, ListenState.Listening) == ListenState.Stopped)
          {
            listenThread.Start();
          }
        }

        private void Broadcast(ImmutableNTFSJournalInfo journalInfo)
        {
          // Copying the event to a local keeps a concurrent unsubscribe from making it null
          // between the check and the call.
          NTFSActionHandler watcher = this.OnNTFSAction;
          if (watcher == null) return;

          // invoke handler for each root we monitor
          foreach (String absoluteRoot in absoluteRoots)
          {
            // Each root gets one NOOP, so a subscriber for any root learns the new journal
            // position even when no file changed.
            watcher(volume, absoluteRoot, journalInfo, EventType.NOOP);
          }
        }

        private void InnerListenEvents()
        {
          try
          {
            if (log.IsDebugEnabled)
            {
              log.Debug(String.Format("Start listen change journal on volume {0}", volume));
            }

            // Stop only flips this flag. The loop notices it after the blocking read returns, and
            // the listenState checks before each callback keep events from being raised after
            // Stop.
            while (listenState == ListenState.Listening)
            {
              object rsp = ReadResponse(pipeStream);

              if (rsp is NTFSWatchSuccessResponse)
              {
                NTFSWatchSuccessResponse success = (NTFSWatchSuccessResponse) rsp;
                log.DebugFormat("Get NTFS feed back {0}", success);

                ImmutableNTFSJournalInfo journalInfo = new ImmutableNTFSJournalInfo(success.JournalID, success.LatestUSN);
                if (listenState == ListenState.Listening)
                {
                  Broadcast(journalInfo);
                }
              }
              else if (rsp is NTFSFileEventResponse)
              {
                // get a file event in volume relative path
                NTFSFileEventResponse fileEvent = (NTFSFileEventResponse) rsp;
                log.DebugFormat("Get NTFS file event {0}", fileEvent);

                ImmutableNTFSJournalInfo info = new ImmutableNTFSJournalInfo(fileEvent.JournalId, fileEvent.CurrentUSN);
                NTFSActionHandler watcher = this.OnNTFSAction;
                if (watcher != null && listenState == ListenState.Listening)
                {
                  // Directory and file events differ only in the EventType passed, and the path is
                  // turned back into drive-letter form.
                  watcher(volume, ToAbsolutePath(fileEvent.VolumeRelativePath), info,
                      fileEvent.IsDir ? EventType.DIR_CHANGE : EventType.FILE_CHANGE);
                }
              }
              else
              {
                throw new FatalException("Unknown response: " + rsp);
              }
            }
          }
          catch (Exception e)
          {
            NTFSWatcherClientFailedHandle failedHandler = this.OnWatcherFailed;
            // Failures are reported only while still listening, so an exception after Stop is
            // swallowed.
            if (failedHandler != null && listenState == ListenState.Listening)
            {
              failedHandler(e);
            }
          }
          finally
          {
            // Once listening starts, this thread owns the pipe and closes it on every exit path,
            // whether the loop ended normally or by exception.
            if (pipeStream != null)
            {
              pipeStream.Close();
            }

            if (pipeHandle != null && !pipeHandle.IsInvalid)
            {
              pipeHandle.Close();
            }
          }
        }

        public void Stop()
        {
          if (Interlocked.Exchange(ref listenState, ListenState.Stopped) == ListenState.Listening)
          {
            log.DebugFormat("NTFS watcher on volume {0} stopped", volume);
          }
        }

        private object ReadResponse(Stream stream)
        {
          BinaryReader reader = new BinaryReader(stream);

          // Each message is a 4-byte size followed by a 4-byte opcode. The size counts the opcode,
          // so a size of 20 leaves 16 body bytes.
          int msgSize = reader.ReadInt32();
          int opcode = reader.ReadInt32();

          int bodySize = msgSize - 4;
          switch (opcode)
          {
            case ResponseCode.WatchSuccess:
              return NTFSWatchSuccessResponse.FromStream(bodySize, reader);

            case ResponseCode.FileEvent:
              return NTFSFileEventResponse.FromStream(bodySize, reader);

            case ResponseCode.Error:
              // An error message carries the failure reason as an int, and it is thrown as an
              // exception instead of being returned.
              throw new NTFSWatcherException((NTFSWatcherException.FailReason) reader.ReadInt32());

            default:
              throw new FatalException("Unknown response code: " + opcode);
          }
        }


        private String ToVolumeRelativeDirPath(String absolutePath)
        {
          // Only the first volume separator counts; a path with no separator, or one that starts
          // with it, fails the precondition.
          int sepPos = absolutePath.IndexOf(System.IO.Path.VolumeSeparatorChar);
          Preconditions.CheckArgument(sepPos > 0, String.Format("invalid path {0}", absolutePath));
          return absolutePath.Substring(absolutePath.IndexOf(System.IO.Path.VolumeSeparatorChar) + 1);
        }

        private String ToAbsolutePath(String volumeRelativePath)
        {
          if (!volumeRelativePath.StartsWith("\\"))
          {
            throw new NTFSWatcherException(NTFSWatcherException.FailReason.MalformedResponse);
          }

          int absLength = volumeRelativePath.Length;
          // A trailing separator is dropped except for the bare root: "\Data\Sync\" gives
          // "C:\Data\Sync", while "\" gives "C:\".
          if (absLength > 1 && volumeRelativePath.EndsWith("\\"))
          {
            --absLength;
          }

          // The two extra slots hold the volume letter and the separator in front of the copied
          // path.
          char[] absPath = new char[2 + absLength];
          absPath[0] = volume;
          absPath[1] = System.IO.Path.VolumeSeparatorChar;
          volumeRelativePath.CopyTo(0, absPath, 2, absLength);

          return new String(absPath);
        }


        /// <summary>
        /// These are int constants rather than an enum so that Interlocked.Exchange can operate on
        /// the field.
        /// </summary>
        private static class ListenState
        {
          public const int Stopped = 0;
          public const int Listening = 1;
        }

        private static class ResponseCode
        {
          public const int WatchSuccess = 4097;
          public const int Error = 4098;
          public const int FileEvent = 4112;
        }

        private const String WATCHER_PIPE_NAME = @"\\.\pipe\RenleNiaChangeJournal";

        private readonly char volume;
        private readonly SafeFileHandle pipeHandle;
        private readonly FileStream pipeStream;

        /// <summary>
        /// StartListenEvents and Stop write this from caller threads, and the listen thread reads
        /// it.
        /// </summary>
        private int listenState = ListenState.Stopped;

        private static readonly ILog log = LogManager.GetLogger(typeof(NTFSWatcherClient));
        private readonly Thread listenThread;
        private readonly ReadOnlyCollection<String> absoluteRoots;
    }
}
