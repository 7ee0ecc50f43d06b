/*
 * Keeps a live feed of NTFS change-journal events for one volume from a named-pipe service and
 * turns each message into a .NET event. The constructor connects and strips the drive prefix from
 * every watched path. It sends a snapshot of the journal ID, latest USN and those paths, then
 * reads one negotiation reply before returning. Start launches a background thread that decodes
 * length-prefixed frames from the same stream until Stop clears the shared state flag. Change
 * frames are raised through VolumeChanged with their path put back onto this volume. Journal-info
 * frames are raised once per watched path, and decoding failures go to Error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using log4net;
using Microsoft.Win32.SafeHandles;
using Renlenia.Common.Exceptions;
using SolsaTec.Disk;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using Path = Pri.LongPath.Path;

namespace Downstream {
  internal class UsnJournalPipeClient : AbstractNamedPipeClient {
    private static readonly ILog logger =
        LogManager.GetLogger(typeof(UsnJournalPipeClient));

    private const string NamedPipeName = @"\\.\pipe\RenleniaUsnJournal";
    /// <summary>
    /// Command codes read from the second int of each frame header; DecodeObject picks the parser
    /// by matching against them.
    /// </summary>
    private const int RESP_NEGOTIATE = 4097;
    private const int RESP_FAILURE = 4098;
    private const int RESP_CHANGE = 4112;
    private readonly char volume;
    private readonly SafeFileHandle handle;
    private readonly FileStream stream;

    /// <summary>
    /// The bool tells the handler whether the change needs a recursive rescan under the path rather
    /// than a single-entry update.
    /// </summary>
    public delegate void VolumeChangedHandler(char          volume,
                                              string        path,
                                              ImmutableNTFSJournalInfo info,
                                              EventType     type,
                                              bool          needRecursiveScan);

    public delegate void JournalErrorHandler(Exception e);

    private static class ReadState {
      public const int Idle = 0;
      public const int Running = 1;
    }

    public UsnJournalPipeClient(ImmutableNTFSJournalInfo info,
                                List<string>               localPaths)
        : base(NamedPipeName) {
      // An empty list is rejected because the volume letter is taken from the first path.
      Preconditions.CheckArgument(localPaths.Count > 0);
      var volumeMapped = new List<string>(localPaths.Count);
      foreach (var localPath in localPaths) {
        // Each path is sent without its drive prefix, so "C:\Data\Docs" goes out as "\Data\Docs".
        volumeMapped.Add(getVolumePath(localPath));
      }
      volume = DirectoryUtils.GetVolume(localPaths[0]);
      Paths = localPaths.AsReadOnly();
      informerThread = new Thread(internalWorkLoop) {
          IsBackground = true,
          Name = "Usn Informer" };
      var connected = false;
      try {
        handle = Connect(true);
        stream = new FileStream(
            handle, FileAccess.ReadWrite, bufferSize: 4096);
        var request = new JournalSnapshot(
            volume,
            info.JournalID,
            info.LatestUSN,
            volumeMapped);
        request.Serialize(stream);
        stream.Flush();
        if (logger.IsDebugEnabled) {
          logger.Debug(string.Format("Sent request {0}", request));
        }
        // The cast expects a negotiation reply here. A failure frame raises UsnJournalException
        // inside DecodeObject, and the catches below do not handle that type.
        var response = (JournalInfo)DecodeObject(stream);
        if (logger.IsDebugEnabled) {
          logger.Debug(string.Format("Decoded response for volume {0}. ", volume)
                      +string.Format("Journal ID:{0} Latest USN: {1}",
                         response.JournalID, response.LatestUSN));
        }
        connected = true;
      } catch (NamedPipeException e) {
        logger.Info("Failed to connect to usn journal service.", e);
        throw new UsnJournalException(
            UsnJournalException.FailReason.ConnectionError,
            this.volume);
      } catch (IOException e) {
        logger.Info("Failed to connect to usn journal service.", e);
        throw new UsnJournalException(
            UsnJournalException.FailReason.ConnectionError,
            this.volume);
      } finally {
        // On any failed handshake the stream and handle are released here, so a constructor that
        // throws leaves no open pipe behind.
        if (!connected) {
          if (stream != null) {
            stream.Close();
            stream = null;
          }
          if (handle != null && !handle.IsInvalid) {
            handle.Close();
            handle = null;
          }
        }
      }
    }

    private object DecodeObject(Stream stream) {
      // leaveOpen is true so disposing the reader after one frame does not close the pipe stream,
      // which the work loop keeps reading.
      using (var reader = new BinaryReader(
                 stream, System.Text.Encoding.UTF8, true)) {
        var len = reader.ReadInt32();
        var cmd = reader.ReadInt32();
        // The length field counts the command int plus the payload, so a frame with length 20 has
        // a 16-byte payload after the command.
        var realLen = len-4;
        switch (cmd) {
          case RESP_NEGOTIATE:
            return JournalInfo
                .Parse(realLen,reader,volume);
          case RESP_FAILURE:
            // A failure frame carries a single int that is cast straight to a FailReason value.
            throw new UsnJournalException(
                (UsnJournalException.FailReason)reader.ReadInt32(),volume);
          case RESP_CHANGE:
            return JournalChangeResponse
                .Parse(realLen,reader,volume);
          default:
            throw new FatalException(
                $"Unknown response cmd {cmd} for volume {volume}");
        }
      }
    }

    public event VolumeChangedHandler VolumeChanged;
    public event JournalErrorHandler Error;
    private readonly Thread informerThread;
    private int started = ReadState.Idle;

    private string getVolumePath(string path) {
      Preconditions.CheckArgument(
          path.IndexOf(Path.VolumeSeparatorChar) > 0,
          "Path is not a volume path: " + path);
      return path.Substring(
          path.IndexOf(Path.VolumeSeparatorChar) + 1);
    }

    /// <summary>
    /// The path must start with a separator; a trailing separator is dropped unless the path is
    /// just the root. With volume 'C', "\Data\Docs\" becomes "C:\Data\Docs" and "\" becomes "C:\".
    /// </summary>
    private string remapPath(string encoded) {
      if (!encoded.StartsWith(Path.DirectorySeparatorChar.ToString()) ){
        throw new UsnJournalException(
            UsnJournalException.FailReason.MalformedResponse,
            this.volume);
      }
      int length = encoded.Length;
      if(length >1){
        if (encoded.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ){
          length--;
        }
      }
      char[] data= new char[2+length];
      data[0] = this.volume;
      data[1] = Path.VolumeSeparatorChar;
      encoded.CopyTo(0, data, 2, length);
      return new string(data);
    }

    public void Start() {
      // The exchange makes only a call that finds the flag Idle start the thread, so repeated
      // calls while running do nothing.
      if (Interlocked.Exchange(ref started, ReadState.Running) == ReadState.Idle) {
        informerThread.Start();
      }
    }

    /// <summary>
    /// Raises a NOOP event with needRecursiveScan false for every watched path, carrying the
    /// journal info from a journal-info frame.
    /// </summary>
    private void emitResult(ImmutableNTFSJournalInfo info) {
      // The delegate is copied to a local so a handler removed between the null check and the call
      // cannot cause a null invocation.
      var r = VolumeChanged;
      if (r == null) {
        return;
      }
      foreach (var p in Paths) {
        r.Invoke(volume, p, info, EventType.NOOP, false);
      }
    }

    private void internalWorkLoop() {
      try {
        if (logger.IsDebugEnabled) {
          logger.Debug($"Started informer for {volume}");
        }
        while (started == ReadState.Running) {
          var obj = DecodeObject(stream);
          if (obj is JournalInfo r0) {
            if (logger.IsDebugEnabled) {
              logger.Debug($"Decoded Last USN Info {r0}");
            }
            var usnBasicInfo = new ImmutableNTFSJournalInfo(r0);
            // The flag is checked again after the blocking read, so a frame that arrives after
            // Stop is decoded but not raised.
            if (started == ReadState.Running) {
              emitResult(usnBasicInfo);
            }
          } else if (obj is JournalChangeResponse r1) {
            if (logger.IsDebugEnabled) {
              logger.Debug($"Decoded Data Item {r1}");
            }
            var mappedInfoBasic = new ImmutableNTFSJournalInfo(r1);
            var rr = VolumeChanged;
            if (rr != null && started == ReadState.Running) {
              rr(
                  volume,
                  remapPath(r1.VolumeRelativePath),
                  mappedInfoBasic,
                  r1.IsDir ? EventType.DIR_CHANGE : EventType.FILE_CHANGE,
                  r1.NeedRecursiveScan);
            }
          } else {
            throw new FatalException(
                "Unknown decoded object " + obj);
          }
        }
      } catch (Exception e) {
        var f = Error;
        // Errors are reported only while running, so a read that fails after Stop ends the thread
        // silently.
        if (f != null && started == ReadState.Running) {
          f(e);
        }
      } finally {
        // The loop owns the stream and handle once started and closes them on every exit path.
        stream?.Close();
        if (handle != null && !handle.IsInvalid) {
          handle.Close();
        }
      }
    }

    public void Stop() {
      // Stop only clears the flag. The loop sees the change after its current DecodeObject call
      // returns, and then closes the pipe itself.
      if (Interlocked.Exchange(ref started, ReadState.Idle) == ReadState.Running) {
        if (logger.IsDebugEnabled) {
          logger.Debug($"Stopping watcher thread for volume {volume}");
        }
      }
    }

    /// <summary>
    /// The caller's paths, wrapped read-only and kept in the caller's full form; emitResult raises
    /// one event for each entry.
    /// </summary>
    public ReadOnlyCollection<string> Paths { get; }
  }
}
