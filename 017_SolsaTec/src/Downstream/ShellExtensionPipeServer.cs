/*
 * Runs a named-pipe server that answers shell-extension requests, one client handle at a time,
 * through AnswerClient. Each request frame is read and checked. A thumbnail request streams raw
 * file bytes straight back through HandleCachingFile. Every other code goes to ProcessRequest,
 * which returns one reply frame: a path's sync status, the list of sandbox and mirror roots,
 * cloud-file availability or a feature bitmask. Status resolution tests conditions in a fixed
 * priority order, and the first match decides the frame code. Separately, a timestamp field
 * throttles NTFS partition checks, and the reporting methods chain a notification, a confirmation
 * dialog and a background ACL reset with a rescan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32.SafeHandles;
using Renlenia.Common;
using Renlenia.Common.Helpers;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;

namespace Downstream
{
    /// <summary>
    ///     通过命名管道接收外壳扩展的请求并发送响应的服务器
    /// </summary>
    internal class ShellExtensionPipeServer : AbstractNamedPipeServer
    {
        /// <summary>
        /// Chunk size of 65,536 bytes, used when copying thumbnail source data to the pipe and to
        /// the in-memory copy.
        /// </summary>
        private const int BUFFER_SIZE = 1 << 16;
        /// <summary>
        /// Files with no cached thumbnail id are streamed from the original object only when their
        /// original size is at most 102,400 bytes. Larger ones produce no thumbnail bytes at all.
        /// </summary>
        private const int THUMBNAIL_SOURCE_SIZE_LIMIT = 102400;

        /// <summary>
        /// Request codes dispatched by AnswerClient and ProcessRequest. QUERY_THUMBNAIL is handled
        /// before ProcessRequest, so its switch never sees that code.
        /// </summary>
        private const byte QUERY_RENLENIA_PATH = 2;
        public const byte CodeStatus = 3;
        private const byte QUERY_CLOUD_FILE_AVAILABILITY = 4;
        private const byte QUERY_THUMBNAIL = 5;
        private const byte QUERY_SUPPORTED_FEATURES = 6;

        /// <summary>
        /// Reply codes that ResolvePathStatusFrame places in the frame's code byte. StatusNone is
        /// also used as the code of the path-list reply when a path cannot be resolved.
        /// </summary>
        public const byte StatusNone = 16;
        public const byte StatusSynced = 17;
        public const byte StatusPending = 18;
        public const byte StatusLocked = 19;
        public const byte StatusIgnored = 20;
        public const byte StatusPlaceholder = 21;
        public const byte StatusShortcut = 22;
        public const byte StatusNoWriteAccess = 23;
        public const byte StatusMirrored = 24;

        /// <summary>
        /// Frame code for the reply to QUERY_RENLENIA_PATH. Its body has the same layout as other
        /// path-list replies.
        /// </summary>
        private const byte RENLENIA_PATH_RESPONSE = 160;
        private const string REAL_FILE = "REALFILE";
        public const string IconOverlayPipeName = @"\\.\pipe\ShellExtIconOverlayPipe";

        /// <summary>
        /// Time of the last NTFS check that got past the throttle. It starts at 0, so the first
        /// call normally goes through.
        /// </summary>
        private long lastKeepActiveTimestampInTicks;

        public ShellExtensionPipeServer()
            : base(AppConstants.SHELL_EXT_NAMED_PIPE_NAME, 5)
        {
        }

        /// <summary>
        /// Ten seconds, which is 100,000,000 TimeSpan ticks. CheckNtfsRepealFileSystemACL compares
        /// it with the difference between BasicUtils.GetNowTicks values.
        /// </summary>
        private static readonly long KEEP_ACTIVE_TICKS_THRESHOLD = TimeSpan.FromSeconds(10).Ticks;
        private static readonly ILog Log = LogManager.GetLogger(typeof (ShellExtensionPipeServer));

        public override void Start()
        {
            // The base server is started before the shell is asked to refresh.
            base.Start();
            ShellHelper.NotifyShellServiceRefresh();
        }

        /// <summary>
        /// Serves one connected client: it reads a single request, writes a single reply and then
        /// always closes both the stream and the handle. Most failures are logged and swallowed, so
        /// one bad client does not stop the server. A RequestException with a code other than
        /// NO_NSSANDBOX propagates to the caller after the finally block runs.
        /// </summary>
        protected override void AnswerClient(SafeFileHandle clientHandle)
        {
            FileStream stream = null;
            try
            {
                // The FileStream wraps the pipe handle with a 512-byte buffer. ReadRequest and the
                // writers work on this stream.
                stream = new FileStream(clientHandle, FileAccess.ReadWrite, 512);
                var request = ReadRequest(stream);

                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Received : " + request);
                }

                if (!request.IsValid())
                {
                    throw new ArgumentException("Received a malformed request");
                }

                // Thumbnail replies are raw bytes, not a NamedPipeFrame, so they skip
                // ProcessRequest and SendResponse. The body path is decoded as UTF-8 here, while
                // status requests decode theirs as UTF-16.
                if(request.Code == QUERY_THUMBNAIL)
                {
                    var osPath = (null != request.Body) ? Encoding.UTF8.GetString(request.Body) : null;
                    HandleCachingFile(stream, osPath);
                }
                else
                {
                    var response = ProcessRequest(request);
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(string.Format(StringPool.GetString(51496), response));
                    }

                    SendResponse(response, stream);
                    
                }
            }
            catch (IOException e)
            {
                // server exits before client finished writing
                Log.Info("CLIENT_EXIT_BEFORE_FINISH", e);
            }
            catch (ConnectionException e)
            {
                Log.Warn("CONNECTION_EXCEPTION", e);
            }
            catch (RequestException e)
            {
                // A missing sandbox is treated like a connection problem and only logged. Any
                // other RequestException code is rethrown.
                if ("NO_NSSANDBOX".Equals(e.ErrorCode))
                {
                    Log.Warn("CONNECTION_EXCEPTION", e);
                } else
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                // This also catches the ArgumentException thrown for a malformed request, so
                // invalid frames end with an Info log and no reply.
                Log.Info("UNEXPECTED_OR_BAD_FORMAT_REQUEST", e);
            }
            finally
            {
                // The stream is closed first, then the handle, if it is still valid. Both steps
                // run even when a RequestException is being rethrown.
                if (null != stream)
                {
                    stream.Close();
                }

                if (clientHandle != null && !clientHandle.IsInvalid)
                {
                    clientHandle.Close();
                }
            }
        }

        /// <summary>
        /// Reads the placeholder metadata at osPath and picks a byte source. A cached thumbnail id
        /// (tblId) wins. Otherwise a small original file is fetched at the placeholder's version.
        /// Each chunk is written both to the pipe and to a MemoryStream, and the buffered copy is
        /// then passed to WriteThumbnailAdsStream. Every exception is logged, so the client just
        /// sees the stream end.
        /// </summary>
        private static void HandleCachingFile(Stream stream, string osPath)
        {
            try
            {
                // A null or empty path sends nothing; the client gets an empty reply when the
                // stream is closed.
                if (null == osPath || osPath.Length <= 0)
                {
                    return;
                }

                var placeholder = EvroTorPlaceholder.Read(osPath);
                var nstPath = placeholder.CmdBean.tblId;
                var originalFileSize = placeholder.OriginalFileSize;
                var originalVersion = placeholder.CmdBean.version;
                // A recorded original size of zero or less means there is no content to show, so
                // nothing is written.
                if (originalFileSize <= 0)
                {
                    return;
                }

                using (var ms = new MemoryStream())
                {
                    // A non-empty tblId means a thumbnail is available from ApiEndpoints. In that
                    // case the size limit is not checked.
                    if (!string.IsNullOrEmpty(nstPath))
                    {
                        // read from the cached file
                        using (var origin = ApiEndpoints.GetThumbnailStream(nstPath, "ShellExt.HandleCachingFile"))
                        {
                            var buffer = new byte[BUFFER_SIZE];
                            int count;
                            while ((count = origin.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                stream.Write(buffer, 0, count);
                                ms.Write(buffer, 0, count);
                            }
                        }

                        // The copy must be rewound to position 0 before it is handed over.
                        // Otherwise the writer would start reading at the end and get no bytes.
                        ms.Position = 0;
                        var reuslt = EvroTorPlaceholder.WriteThumbnailAdsStream(osPath, ms);
                    }
                    else if (originalFileSize <= THUMBNAIL_SOURCE_SIZE_LIMIT)
                    {
                        // read from the original file
                        var context = SandboxRegistry.SandboxRegistry.Instance.GetSandboxContextOf(osPath);
                        // Without an initialised sandbox context the path cannot be turned into a
                        // RenleniaPath, so no bytes are sent.
                        if (null == context || !context.InitFinished)
                        {
                            return;
                        }

                        var nstPathRfd = RenleniaPath.FromAbsolutePath(context.Name, osPath);
                        var pinState = false;
                        // The object is fetched at the placeholder's recorded version, so the
                        // thumbnail matches the content the placeholder stands for.
                        using (var origin = ApiEndpoints.GetObject(nstPathRfd, 0, originalVersion, ref pinState, null, true))
                        {
                            var buffer = new byte[BUFFER_SIZE];
                            int count;
                            while ((count = origin.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                stream.Write(buffer, 0, count);
                                ms.Write(buffer, 0, count);
                            }
                        }

                        ms.Position = 0;
                        var reuslt = EvroTorPlaceholder.WriteThumbnailAdsStream(osPath, ms);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("HandleCachingFile ERROR, osPath=" + osPath, e);
            }
        }

        /// <summary>
        /// Maps each request code to its reply builder. Unknown codes throw an ArgumentException,
        /// which AnswerClient logs without replying.
        /// </summary>
        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(StringPool.GetString(51821) + request);
            }

            if (!request.IsValid())
            {
                throw new ArgumentException("Legacy state");
            }

            switch (request.Code)
            {
                case CodeStatus:
                    return ResolvePathStatusFrame(request);
                case QUERY_RENLENIA_PATH:
                    return QueryRenleniaPaths(request.MagicNumber, RENLENIA_PATH_RESPONSE);
                case QUERY_CLOUD_FILE_AVAILABILITY:
                    return QueryCloudFileAvailability(request.MagicNumber);
                case QUERY_SUPPORTED_FEATURES:
                    return QuerySupportedFeatures(request.MagicNumber);
                default:
                    throw new ArgumentException("Unrecognized code");
            }
        }

        /// <summary>
        /// No body is sent; the answer is carried only in the frame code: 225 when cloud files are
        /// enabled and 226 when they are not.
        /// </summary>
        private NamedPipeFrame QueryCloudFileAvailability(byte magicNum)
        {
            if (!CloudFileUtils.IsCloudFileEnabled)
            {
                return NamedPipeFrame.NewEmptyFrame(magicNum, 226);
            }

            return NamedPipeFrame.NewEmptyFrame(magicNum, 225);
        }

        private static NamedPipeFrame QuerySupportedFeatures(byte magicNum)
        {
            // Bit 1 means cloud files are enabled. Bit 2 means the cloud-files context menu is
            // supported and the MSIX package is installed. For example, both conditions true gives
            // 1 | 2 = 3, and only the first gives 1.
            byte bitwiseOr = 0x0;
            if (CloudFileUtils.IsCloudFileEnabled) bitwiseOr |= 1;
            if (CloudFileUtils.IsCloudFilesContextMenuSupported && MsixPackageHelper.IsCurrentPackageInstalled())
            {
                bitwiseOr |= 2;
            }
            
            return NamedPipeFrame.NewEmptyFrame(magicNum, bitwiseOr);
        }

        /// <summary>
        /// Returns one status frame for a path, checking conditions in priority order: sync error,
        /// then shortcut, ignored, current command, lock, locked children, lock file, colleague
        /// lock, missing read/write capability, mirror placeholder, and finally pending. Paths
        /// outside an initialised sandbox may be redirected through a mirror link. Otherwise they
        /// get the path list with StatusNone.
        /// </summary>
        internal static NamedPipeFrame ResolvePathStatusFrame(NamedPipeFrame req)
        {
            // Status request bodies are UTF-16 (Encoding.Unicode) text.
            string request = Encoding.Unicode.GetString(req.Body);
            if (string.IsNullOrWhiteSpace(request))
            {
                return QueryRenleniaPaths(req.MagicNumber, StatusNone);
            }

            // When the path starts with the pooled prefix string, its first four characters are
            // removed before the lookups.
            if (request.StartsWith(StringPool.GetString(48917)))
            {
                request = request.Substring(4);
            }

            var absolutePath = request;
            if (CloudFileUtils.IsCloudFileEnabled)
            {
                // Sync errors take priority over every other state. The error type text is
                // returned as the frame body.
                if (SyncErrorManager.Instance.IsSyncError(absolutePath, out string errorType))
                {
                    return NamedPipeFrame.NewFrameWithBody(req.MagicNumber, StatusMirrored,
                        Encoding.Unicode.GetBytes(errorType));
                }
            }

            var context = SandboxRegistry.SandboxRegistry.Instance.GetSandboxContextOf(absolutePath);
            if (null != context)
            {
                if (context.InitFinished)
                {
                    var renleniaPath = RenleniaPath.FromAbsolutePath(context.Name, absolutePath);
                    // A shortcut always reports StatusSynced, before the ignore and lock checks
                    // are made.
                    if (EvroTorShortcut.IsShortcut(absolutePath))
                    {
                        return NamedPipeFrame.NewEmptyFrame(req.MagicNumber, StatusSynced);
                    }

                    if (RenleniaPathHelper.IsIgnoredFSObject(context, renleniaPath, out SyncErrorReason _)) return NamedPipeFrame.NewEmptyFrame(req.MagicNumber, StatusIgnored);

                    // The path the session is working on right now is reported as StatusSynced.
                    var task = UserSession.GetInstance().CurrentCommand;
                    if (null != task && task.RenleniaPath.Equals(renleniaPath))
                    {
                        return ReadyTheFrameWithStatePbyOrStatePar(req.MagicNumber, StatusSynced, absolutePath);
                    }

                    // if it is locked...
                    var lockInfo = context.GetLockInfo(renleniaPath);
                    // The lock holder's display name goes in the body. It is the MYSELF resource
                    // when the lock belongs to this machine, otherwise the friendly account name
                    // built from the user and nick names.
                    if (lockInfo != null)
                    {
                        var lockedBy = lockInfo.IsLockedByThisMachine()
                            ? StringResources.MYSELF
                            : StringUtils.GetFriendlyAccoutName(lockInfo.UserName, lockInfo.NickName);
                        return NamedPipeFrame.NewFrameWithBody(req.MagicNumber, StatusPlaceholder,
                            Encoding.Unicode.GetBytes(lockedBy));
                    }

                    if (context.HasSubLockedFiles(renleniaPath))
                    {
                        return ReadyTheFrameWithStatePbyOrStatePar(req.MagicNumber, StatusLocked, absolutePath);
                    }

                    if (UserSession.GetInstance().HasLockFile(renleniaPath))
                    {
                        return ReadyTheFrameWithStatePbyOrStatePar(req.MagicNumber, StatusLocked, absolutePath);
                    }

                    if (UserSession.GetInstance().HasLockedSelfColleague(renleniaPath))
                    {
                        return ReadyTheFrameWithStatePbyOrStatePar(req.MagicNumber, StatusSynced, absolutePath);
                    }

                    // Paths without read/write capability report StatusShortcut, with the pooled
                    // body added when ReadyTheFrameWithStatePbyOrStatePar applies it.
                    if (!SandboxACL.HasReadWriteCap(context.GetPathCaps(renleniaPath)))
                    {
                        return ReadyTheFrameWithStatePbyOrStatePar(req.MagicNumber, StatusShortcut, absolutePath);
                    }

                    // Mirror checks run only when cloud files are disabled. A mirrored directory
                    // reports StatusNoWriteAccess until it is data-pinned, and a mirrored
                    // placeholder file always does.
                    if (!CloudFileUtils.IsCloudFileEnabled)
                    {
                        if(MirrorHelper.IsPathInMirror(absolutePath))
                        {
                            // during data pinning process, the mirror file of directory is not reliable
                            if(Directory.Exists(absolutePath))
                            {
                                if(!ItemPinHelper.IsDataPinnedLegacy(renleniaPath))
                                {
                                    return NamedPipeFrame.NewEmptyFrame(req.MagicNumber, StatusNoWriteAccess);
                                }
                            }
                            else if (EvroTorPlaceholder.IsPlaceholder(absolutePath))
                            {
                                return NamedPipeFrame.NewEmptyFrame(req.MagicNumber, StatusNoWriteAccess);
                            }
                        }
                    }

                    return ReadyTheFrameWithStatePbyOrStatePar(req.MagicNumber, StatusPending, absolutePath);
                }
            }

            if(CloudFileUtils.IsCloudFileEnabled)
            {
                var sbox = MirrorLinkManager.Instance.FindSandboxByLinkPath(absolutePath);
                if (null != sbox)
                {
                    // A link path is resolved again as the linked sandbox's own local root path,
                    // with the same magic number and code, so it gets the same status checks.
                    return ResolvePathStatusFrame(NamedPipeFrame.NewFrameWithBody(req.MagicNumber, req.Code, Encoding.Unicode.GetBytes(sbox.LocalAbsPath)));
                }
            }

            // Unresolved paths get the sandbox and mirror path list, with StatusNone as the frame
            // code.
            return QueryRenleniaPaths(req.MagicNumber, StatusNone);
        }

        /// <summary>
        /// Returns validState with no body, unless IsRenleniaPriParentFolder holds for the path. In
        /// that case the body is the pooled UTF-16 string.
        /// </summary>
        private static NamedPipeFrame ReadyTheFrameWithStatePbyOrStatePar(byte magicNumber, byte validState, string absoluteOsPath)
        {
            if(!IsRenleniaPriParentFolder(absoluteOsPath))
            {
                return NamedPipeFrame.NewEmptyFrame(magicNumber, validState);
            }
            else
            {
                return NamedPipeFrame.NewFrameWithBody(magicNumber, validState,
                        Encoding.Unicode.GetBytes(StringPool.GetString(51860)));
            }
        }

        /// <summary>
        /// True only when cloud files are disabled and the path is an existing file inside the
        /// mirror that is neither a placeholder nor a shortcut.
        /// </summary>
        private static bool IsRenleniaPriParentFolder(string path)
        {
            if (!CloudFileUtils.IsCloudFileEnabled)
            {
                if (File.Exists(path))
                {
                    if (MirrorHelper.IsPathInMirror(path) && !EvroTorPlaceholder.IsPlaceholder(path))
                    {
                        return !EvroTorShortcut.IsShortcut(path);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a body of every sandbox's local root followed by the mirror directory. Each entry
        /// is encoded as UTF-16 and ends with two zero bytes. The mirror entry is always added, so
        /// even with no sandboxes the body has one entry.
        /// </summary>
        private static NamedPipeFrame QueryRenleniaPaths(byte magicNum, byte code)
        {
            var sandboxes = SandboxRegistry.SandboxRegistry.Instance.Sandboxes;
            var lines = new List<byte[]>(sandboxes.Count);
            int sz = 0;
            foreach (var renleniaSandbox in sandboxes)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Intended path to install icon overlay " + renleniaSandbox);
                }
                var bytes = Encoding.Unicode.GetBytes(renleniaSandbox.LocalAbsPath);
                lines.Add(bytes);
                sz += bytes.Length;
            }

            var mirrorPath = UserDataPathHelper.RENLENIA_MIRROR_DIR;
            var mirrorPathBytes = Encoding.Unicode.GetBytes(mirrorPath);
            lines.Add(mirrorPathBytes);
            sz += mirrorPathBytes.Length;

            // Each entry adds 2 bytes for its terminator. For example, one 4-character root (8
            // bytes) plus a 10-character mirror path (20 bytes) gives 28 + 2 × 2 = 32 bytes.
            sz += 2 * lines.Count;
            var mips = new byte[sz];
            var p = 0;
            var nl = new byte[2];
            foreach (var line in lines)
            {
                line.CopyTo(mips, p);
                p += line.Length;
                nl.CopyTo(mips, p);
                p += nl.Length;
            }

            return NamedPipeFrame.NewFrameWithBody(magicNum, code, mips);
        }

        /// <summary>
        /// Throttled NTFS check. Within 10 seconds of the last check that got through, it returns
        /// false without touching the disk. Otherwise it records the current time and returns the
        /// result of IsOnNTFSPartition for the folder.
        /// </summary>
        private bool CheckNtfsRepealFileSystemACL(string folder)
        {
            long nowTicks = BasicUtils.GetNowTicks();
            if (nowTicks - lastKeepActiveTimestampInTicks <= KEEP_ACTIVE_TICKS_THRESHOLD)
            {
                return false;
            }

            lastKeepActiveTimestampInTicks = nowTicks;

            return DirectoryUtils.IsOnNTFSPartition(folder, true, false);
        }

        private void reportNTFSRepealed(string folder, NSSandboxContext sandboxContext)
        {
            // The resource text's "<br />" tags are turned into newlines for the notification. Its
            // callback opens the confirmation dialog.
            SolsaTec.GUI.RenleniaInteractor.Ui.AsyncShowNotification(ToolTipIcon.Warning,
                StringResources.NTFS_ACCESS_DENIED,
                string.Format(StringResources.PLEASE_RESET_SYNC_FOLDER_PERM_FOR_NTFS.Replace("<br />", "\n")), () =>
                {
                    reportNTFSRepealedToPromptUser(folder, sandboxContext);
                }, false);
        }

        /// <summary>
        /// Only a Yes answer starts the repair. The ACL reset and rescan run on a thread-pool
        /// thread, so the caller does not wait for them.
        /// </summary>
        private void reportNTFSRepealedToPromptUser(string folder, NSSandboxContext sandboxContext)
        {
            if (SolsaTec.GUI.RenleniaInteractor.Ui.WpfController.ShowMessageBox(string.Format(StringResources.YOUR_DISK_HAS_A_FOLDER_THAT_ACL_MISTAKE_SYSTEM, folder),
                    StringResources.TIPS_TITLE,
                    MessageBoxButton.YesNo, MessageLevel.Warning, false) ==
                MessageBoxResult.Yes)
            {
                var onlyOneTime = ThreadPool.QueueUserWorkItem(ignored =>
                {
                    var resetAclSuccess = NTFSUtils.TryAddSystemToAclAndResetSubDir(folder);
                    // A root scan is queued at the tail of the execution queue after the reset
                    // attempt, whatever the reset returned.
                    sandboxContext.UpstreamQ.Enqueue(new UpstreamScanCommand(RenleniaPath.GetRoot(sandboxContext.Name),
                        UpstreamCommandDestination.ExecutionQueueTail));
                });
            }
        }
    }
}
