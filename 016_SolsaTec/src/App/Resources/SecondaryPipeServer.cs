/*
 * Serves requests arriving on a local named pipe, where each request frame carries a command code
 * and an optional UTF-8 body, usually JSON describing a path or a sandbox. AnswerClient reads one
 * frame per connection and chooses a route: two codes stream raw file or preview bytes straight
 * back over the pipe, and every other code goes through ProcessRequest, which returns a reply
 * frame that echoes the request's MagicNumber together with a status byte or a body. Most handlers
 * map the body to a sandbox context through SandboxRegistry and then queue work on the GUI or the
 * download managers. The file-stream path also writes the downloaded bytes into a temporary file
 * and moves it over the placeholder.
 */
using Renlenia.Common.Exceptions;
using Renlenia.Common.Models.ShellNamespace;
using Renlenia.Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32.SafeHandles;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;
using SolsaTec.Shared;
using SolsaTec.Extensions;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using Pri.LongPath;
using FileInfo = Pri.LongPath.FileInfo;
using SyvoNor;

namespace App.Resources
{
    internal class SecondaryPipeServer : AbstractNamedPipeServer
    {
        /// <summary>
        /// Local pipe path; the escaped form resolves to \\.\pipe\NamespaceExtPipe.
        /// </summary>
        private const string PipeName = "\\\\.\\pipe\\NamespaceExtPipe";

        /// <summary>
        /// Request codes compared with request.Code. Only CmdGetFileStream and CmdGetPreviewStream
        /// are answered with raw bytes in AnswerClient; every other code receives a frame from
        /// ProcessRequest, and any code not listed makes ProcessRequest throw.
        /// </summary>
        private const byte CmdIsClientRunning = 32;

        private const byte CmdGetSandboxInfo = 33;

        private const byte CmdGetAllSandboxInfos = 34;

        private const byte CmdDownloadPlaceholderFile = 35;

        private const byte CmdGetFileStream = 36;

        private const byte CmdShowFileHistory = 37;

        private const byte CmdShowPubLink = 38;

        private const byte CmdInviteFriends = 39;

        private const byte CmdOpenInWeb = 40;

        private const byte CmdOpenSyncFolderManager = 41;

        private const byte CmdGetUserDataPath = 42;

        private const byte CmdGetPathCaps = 48;

        private const byte CmdAddBookmark = 49;

        private const byte CmdGetPreviewStream = 50;

        private const byte CmdShowFolderRecentUpdates = 53;

        private const byte CmdDownloadFolder = 54;

        private const byte CmdReplaceWithPlaceholder = 55;

        private const byte CmdCleanupFolder = 56;

        private const byte CmdShowSyncToLocal = 57;

        private const byte CmdCancelSyncSandbox = 64;

        private const byte CmdCancelJoinSandbox = 65;

        private const byte CmdCreatePlaceholderSandbox = 66;

        private const byte CmdShowSyncFolderConfig = 68;

        private const byte CmdShowDragDropPrompt = 69;

        private const byte CmdOpenWebsite = 70;

        private const byte CmdCompressFiles = 71;

        private const byte CmdUploadImmediately = 72;

        private const byte CmdNotifyFileOpening = 73;

        /// <summary>
        /// Status bytes written into reply frames; StatusFailure is sent when a handler reports
        /// false or cannot resolve its input.
        /// </summary>
        private const byte StatusSuccess = 225;

        private const byte StatusFailure = 226;

        private static readonly ILog Log = 
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each pipe-serving thread keeps its own copy, so concurrent downloads do not share the
        /// retry budget; SendFileStream resets it on the first, non-retry call.
        /// </summary>
        [ThreadStatic]
        private static int retryCount;

        /// <summary>
        /// With three retries a request makes at most four download attempts, and the 3000 ms delay
        /// adds up to about 9 seconds of sleep.
        /// </summary>
        private const int MaxRetryCount = 3;

        private const int RetryDelayMilliseconds = 3000;

        /// <summary>
        /// 4096*25 = 102400 bytes; a file at or below this size that has no thumbnail id is
        /// previewed by sending the whole file.
        /// </summary>
        private const int MaxPreviewSize = 4096*25;

        public SecondaryPipeServer()
            : base(PipeName, 3)
        {
        }

        /// <summary>
        /// Handles one connection from start to end: read, dispatch, reply, then close. The
        /// streaming codes write unframed bytes until the source is used up, so the client can only
        /// tell the end of the data by the pipe closing in the finally block.
        /// </summary>
        protected override void AnswerClient(SafeFileHandle clientHandle)
        {
            FileStream clientStream = null;
            try
            {
                // Wraps the raw pipe handle so both reading and writing use the same stream; the
                // 512-byte buffer only affects buffering.
                clientStream = new FileStream(clientHandle, FileAccess.ReadWrite, 512);

                var request = ReadRequest(clientStream);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(string.Format("Procecsing requese: {0}", request));
                }
                if (!request.IsValid())
                {
                    throw new ArgumentException("Received invalid namespace extension named pipe requuest");
                }
                // The body is decoded here because the two streaming handlers take the text
                // directly; ProcessRequest decodes its own copy.
                var content = request.Body == null ? null : Encoding.UTF8.GetString(request.Body);
                switch (request.Code)
                {
                    case CmdGetFileStream:
                        SendFileStream(clientStream, content, false);
                        break;
                    case CmdGetPreviewStream:
                        SendPreviewStream(clientStream, content);
                        break;
                    default:
                        var response = ProcessRequest(request);
                        Log.Debug(string.Format("Sending response: {0}", response));
                        SendResponse(response, clientStream);
                        break;
                }
            }
            catch (IOException ie)
            {
                Log.Info("BrokenPipeException occured", ie);
            }
            catch (ConnectionException ce)
            {
                Log.Warn("Can't contact server while serving name space extension request", ce);
            }
            catch (RequestException re)
            {
                if (ErrorCodes.MALFORMED_CONTENT.Equals(re.ErrorCode))
                {
                    Log.Warn("Can't contact server while serving name space extension request", re);
                }
                else
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                Log.Info("Failed to serve name space extension request", e);
                throw;
            }
            finally
            {
                // The stream is closed before the handle; the handle is closed separately only
                // when it is still valid, which also covers a constructor that failed before the
                // stream existed.
                if (clientStream != null)
                {
                    clientStream.Close();
                }
                if (clientHandle != null && !clientHandle.IsInvalid)
                {
                    clientHandle.Close();
                }
            }
        }

        /// <summary>
        /// Opens the download for a placeholder file, then sends its bytes to the client while
        /// saving a local copy. On a 503 from the server it calls itself with isRetry set. Trace:
        /// retryCount 0 → 503 → 1, retry; 503 → 2; 503 → 3; the fourth 503 fails the check 3 &lt; 3
        /// and is only logged.
        /// </summary>
        private void SendFileStream(Stream clientStream, string content, bool isRetry)
        {
            if (!isRetry)
            {
                retryCount = 0;
            }
            if (isRetry)
            {
                // The delay applies only before a retry, never before the first attempt.
                Log.Debug(string.Format("Retry {0} times to get download stream for {1} ", retryCount, content));
                // Sleep a little time before make another retry to get the stream, otherwise there maybe be a situation 
                // that the Open shell instance can't get the right stream for same file.
                Thread.Sleep(RetryDelayMilliseconds);
            }
            try
            {
                string filePath;
                long size;
                DownstreamObjectCommand command;
                using (Stream stream = OpenDownloadStream(content, out filePath, out size, out command))
                {
                    // A null stream means the path is not a placeholder, its sandbox is not ready,
                    // or its placeholder data could not be restored; nothing is written and the
                    // client sees an empty stream once the pipe closes.
                    if (stream == null)
                    {
                        return;
                    }
                    // The temporary file name is requested with the expected size taken from the
                    // placeholder command.
                    string tempFileName = UserDataPathHelper.GetNewTempFileName(size);
                    CopyToClientAndFile(stream, clientStream, tempFileName, filePath, command);
                }
            }
            catch (ServerException se)
            {
                if ((int)se.StatusCode == 503 && retryCount < MaxRetryCount)
                {
                    retryCount++;
                    SendFileStream(clientStream, content, true);
                }
                else
                {
                    Log.Info("Received fatal server error " +
                              content);
                }
            }
            catch (ConnectionException e)
            {
                Log.Warn("Failed to get download stream for " + content, e);
            }
        }

        /// <summary>
        /// Sends preview bytes for a file described by a DataTransferModel. When ThumbnailId is
        /// empty and Size is between 1 and MaxPreviewSize, the whole file is downloaded and sent,
        /// e.g. Size 50000. A Size of 0 or less, or a sandbox that is missing or not initialized,
        /// ends the call without writing anything. In all other cases the thumbnail stream for
        /// ThumbnailId and ThumbnailType is copied instead. Any exception is logged and swallowed,
        /// so the client only sees the pipe close.
        /// </summary>
        private static void SendPreviewStream(Stream clientStream, string content)
        {
            try
            {
                var model =
                    JsonUtils.DeserializeObject<DataTransferModel>(content);
                if (string.IsNullOrEmpty(model.ThumbnailId))
                {
                    if (model.Size <= MaxPreviewSize)
                    {
                        if (model.Size <= 0)
                        {
                            return;
                        }
                        var sandBoxContext = 
                            SandboxRegistry.
                            Instance.FindContextByPath(model.FullPath);
                        if (sandBoxContext == null || !sandBoxContext.InitFinished)
                        {
                            return;
                        }
                        // The absolute local path is converted into a path relative to the sandbox
                        // name before it is passed to the download API.
                        var path =
                            RenleniaPath.
                            FromAbsolutePath(
                                sandBoxContext.Name, 
                                model.FullPath
                                );

                        var streamFlag = false;
                        // The download starts at offset 0 of the requested Version; the stream is
                        // disposed after the loop by the using block.
                        using (var partialStream =
                               AccountApi.
                               Download(
                                   path, 0, 
                                   model.Version, 
                                   ref streamFlag, null, true)
                            )
                        {
                            var buffer = new byte[4096];
                            int bytesRead;

                            while ((bytesRead = partialStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                clientStream.Write(buffer, 0, bytesRead);
                            }
                            return;
                        }
                    }
                }
                using (var thumbnailStream =
                           AccountApi.GetFileThumbnailStream(model.ThumbnailId, model.ThumbnailType)
                    )
                {
                    var thumbnailBuffer = new byte[4096];
                    int thumbnailBytesRead;

                    while ((thumbnailBytesRead = thumbnailStream.Read(thumbnailBuffer, 0, thumbnailBuffer.Length)) > 0)
                    {
                        clientStream.Write(thumbnailBuffer, 0, thumbnailBytesRead);
                    }
                }
            }
            catch (Exception ie)
            {
                Log.Warn("Failed to get stream for named pipe command 50", ie);
            }
        }

        /// <summary>
        /// Tees each 4096-byte chunk to the pipe client and to a temporary file, then replaces
        /// filePath with that file and stamps it with the server object's times. Any failure,
        /// including one partway through the copy, is logged and swallowed, and the finally block
        /// deletes the temporary file, so filePath is left untouched unless the Move succeeded.
        /// </summary>
        private static void
            CopyToClientAndFile(Stream source, Stream clientStream, string tempFileName,
                 string filePath, DownstreamObjectCommand command)
        {
            try
            {
                // The temporary file is opened with FileShare.ReadWrite so other readers are not
                // blocked while it is filled.
                var tempFile = Pri.LongPath.File.Open(tempFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                try
                {
                    var buffer = new byte[4096];
                    int bytesRead;
                    while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        clientStream.Write(buffer, 0, bytesRead);
                        tempFile.Write(buffer, 0, bytesRead);
                    }
                }
                finally
                {
                    // The temporary file is disposed before the Move below, since an open handle
                    // would stop it from being moved.
                    if (tempFile != null)
                    {
                        tempFile.Dispose();
                    }
                }

                // The object record is fetched before the replacement so its times can be applied
                // afterwards; a null record leaves the times set by the Move in place.
                var renleniaObject = RenleniaObjectDAO.GetObject(command.RenleniaPath);
                var fileInfo = new FileInfo(filePath);
                var wasReadOnly = fileInfo.IsReadOnly;
                if (wasReadOnly)
                {
                    // We need to remove readonly attributes, otherwise there may be an access denied error when calling File.Move.
                    fileInfo.IsReadOnly = false;
                }
                // The existing placeholder is deleted first because File.Move does not overwrite
                // an existing target.
                if (Pri.LongPath.File.Exists(filePath))
                {
                    Pri.LongPath.File.Delete(filePath);
                }
                Pri.LongPath.File.Move(tempFileName, filePath);
                // Fake creation/modified date, which will be used as Last Write Time/Last Access Time in shell
                if (renleniaObject != null)
                {
                    // CreateTime and ModifiedTime are used as tick counts in the DateTime(long,
                    // DateTimeKind) constructor and treated as UTC.
                    Pri.LongPath.File.SetCreationTimeUtc(filePath,
                                                         new DateTime(renleniaObject.CreateTime,
                                                                      DateTimeKind.Utc));
                    Pri.LongPath.File.SetLastWriteTimeUtc(filePath,
                                                          new DateTime(renleniaObject.ModifiedTime,
                                                                       DateTimeKind.Utc));
                }
                if (wasReadOnly)
                {
                    // Set ReadOnly attribute back
                    fileInfo.IsReadOnly = true;
                }
            }
            catch (Exception e)
            {
                Log.Warn(
                    string.Format("Failed to copy stream of file {0}", 
                        command.RenleniaPath), 
                        e);
            }
            finally
            {
                // After a successful Move the temporary name no longer exists; the quiet delete
                // then only cleans up after failed attempts.
                IOUtils.DeleteFileQuietly(tempFileName);
            }
        }

        /// <summary>
        /// Handles every framed command. Handlers that return data build their own frame; all
        /// others fall through to an empty frame whose status is StatusSuccess unless succeeded was
        /// set to false. Only IsClientRunning, OpenSyncFolderManager and ReplaceWithPlaceholder can
        /// set it to false; the rest report success even when they ignore their input, and
        /// exceptions from JSON parsing or handlers propagate to the caller.
        /// </summary>
        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            // Validity is checked again here because this override can be reached apart from
            // AnswerClient.
            if (!request.IsValid())
            {
                throw new ArgumentException("Received invalid namespace extension named pipe requuest");
            }
            string content = request.Body == null ? null : Encoding.UTF8.GetString(request.Body);
            bool succeeded = true;
            switch (request.Code)
            {
                case CmdIsClientRunning:
                    succeeded = IsClientRunning();
                    break;

                case CmdGetUserDataPath:
                    return GetUserDataPath(request.MagicNumber);

                case CmdGetSandboxInfo:
                    return GetSandboxInfo(request.MagicNumber, content);

                case CmdGetAllSandboxInfos:
                    return GetAllSandboxInfos(request.MagicNumber);

                case CmdDownloadPlaceholderFile:
                    DownloadPlaceholderFile(content);
                    break;

                // The value returned by ShowFileHistory does not affect the status sent back.
                case CmdShowFileHistory:
                    bool historyShown = ShowFileHistory(content);
                    break;

                case CmdShowPubLink:
                    ShowPubLink(content);
                    break;

                case CmdInviteFriends:
                    InviteFriends(content);
                    break;

                case CmdOpenInWeb:
                    OpenInWeb(content);
                    break;

                case CmdOpenSyncFolderManager:
                    succeeded = OpenSyncFolderManager(content);
                    break;

                case CmdGetPathCaps:
                    return GetPathCaps(request.MagicNumber, content);

                case CmdAddBookmark:
                    AddBookmark(content);
                    break;

                case CmdShowFolderRecentUpdates:
                    ShowFolderRecentUpdates(content);
                    break;

                case CmdDownloadFolder:
                    DownloadFolder(content);
                    break;

                case CmdReplaceWithPlaceholder:
                    succeeded = ReplaceWithPlaceholder(content);
                    break;

                case CmdCleanupFolder:
                    CleanupFolder(content);
                    break;

                case CmdShowSyncToLocal:
                    ShowSyncToLocal(content);
                    break;

                case CmdCancelJoinSandbox:
                    CancelJoinSandbox(content);
                    break;

                case CmdCancelSyncSandbox:
                    CancelSyncSandbox(content);
                    break;

                case CmdCreatePlaceholderSandbox:
                    CreatePlaceholderSandbox();
                    break;

                case CmdShowSyncFolderConfig:
                    ShowSyncFolderConfig(content);
                    break;

                case CmdShowDragDropPrompt:
                    ShowDragDropPrompt();
                    break;

                case CmdOpenWebsite:
                    OpenWebsite();
                    break;

                case CmdCompressFiles:
                    CompressFiles(content);
                    break;

                case CmdUploadImmediately:
                    UploadImmediately(content);
                    break;

                case CmdNotifyFileOpening:
                    NotifyFileOpening(content);
                    break;

                // CmdGetFileStream and CmdGetPreviewStream also end up here if they reach this
                // method, since they are handled only in AnswerClient.
                default:
                    throw new ArgumentException(
                        string.Format("Received unknown  namespace extension named pipe requuest code {0}",
                                      request.Code));
            }
            // The request's MagicNumber is copied into the reply unchanged.
            return NamedPipeFrame.NewEmptyFrame(
                request.MagicNumber,
                succeeded ? StatusSuccess : StatusFailure
                );
        }

        /// <summary>
        /// Reports whether the downstream user session has finished initializing; the answer is
        /// sent back as the status byte.
        /// </summary>
        private static bool IsClientRunning()
        {
            return Downstream.UserSession.IsInited;
        }

        /// <summary>
        /// Returns the user root path and the active user's path suffix as a JSON body with
        /// StatusSuccess; there is no failure branch.
        /// </summary>
        private static NamedPipeFrame GetUserDataPath(byte magicNumber)
        {
            var json =
                JsonUtils.SerializeObject(
                    new UserDataPathModel()
                        {
                            RootPath = SignedInUsers.
                                Instance.UserRootPath,
                            PathSuffix = SignedInUsers.
                                Instance.GetActiveUserPathSuffix()
                        }
                    );
            return NamedPipeFrame.
                        NewFrameWithBody(
                            magicNumber,
                            StatusSuccess,
                            StringUtils.
                                 StringToUTF8Bytes(json)
                            );
        }

        /// <summary>
        /// The body must be a decimal sandbox id, e.g. "42". The cached sandboxes are searched one
        /// by one, and the match has its local data loaded before it is serialized. A non-numeric
        /// body or an unknown id gives an empty StatusFailure frame.
        /// </summary>
        private static NamedPipeFrame GetSandboxInfo(byte magicNumber, string content)
        {
            long sandboxId;
            if (long.TryParse(content, out sandboxId))
            {
                foreach (var sandbox in SandboxCache.Instance.Sandboxes)
                {
                    if (sandbox.SandboxId == sandboxId)
                    {
                        sandbox.LoadLocalSandbox();
                        var json =
                            JsonUtils.SerializeObject(sandbox);
                        return NamedPipeFrame.
                            NewFrameWithBody(
                                magicNumber,
                                StatusSuccess,
                                StringUtils.
                                    StringToUTF8Bytes(json)
                                );
                    }
                }
            }

            return NamedPipeFrame.NewEmptyFrame(magicNumber,
                                                StatusFailure);
        }

        private static void InviteFriends(string content)
        {
            RenleniaGUI.Instance.AsyncInviteFriends(content);
        }

        /// <summary>
        /// Opens the signed default page URL; the result of the call is not passed back to the
        /// client.
        /// </summary>
        private static void OpenWebsite()
        {
            bool opened =
                WebLinks.
                    OpenSignedUrl(
                        WebLinks.
                            GetDefaultPageUrl());
        }

        private static void ShowDragDropPrompt()
        {
            RenleniaGUI.Instance.AsyncShowDragDropPrompt();
        }

        /// <summary>
        /// Loads local data into every cached sandbox, then serializes the whole list as one JSON
        /// body, always with StatusSuccess.
        /// </summary>
        private static NamedPipeFrame GetAllSandboxInfos(byte magicNumber)
        {
            List<SandboxInfo> sandboxes =
                SandboxCache.
                    Instance.Sandboxes;

            foreach (SandboxInfo sandbox in sandboxes)
            {
                sandbox.LoadLocalSandbox();
            }

            string json = JsonUtils.SerializeObject(sandboxes);

            return NamedPipeFrame.
                        NewFrameWithBody(
                            magicNumber,
                            StatusSuccess,
                            StringUtils.
                                StringToUTF8Bytes(json)
                            );
        }

        /// <summary>
        /// Only SandboxId and SandboxMagic from the model are used; the URL always points at the
        /// sandbox root, ND_ROOT_PATH, whatever FullPath holds.
        /// </summary>
        private static void OpenInWeb(string content)
        {
            var model =
                JsonUtils.
                    DeserializeObject<DataTransferModel>(content);
            bool opened =
                WebLinks.
                    OpenSignedUrl(
                        WebLinks.
                            GetPathUrl(
                                model.SandboxId,
                                model.SandboxMagic,
                                Renlenia.Common.Constants.ND_ROOT_PATH));
        }

        /// <summary>
        /// Queues a placeholder download with the model's open type and pin flag. Files that are
        /// not placeholders are ignored. BeginInvoke runs the queueing on the GUI thread and does
        /// not wait, so the reply is sent before the file is queued.
        /// </summary>
        private static void DownloadPlaceholderFile(string content)
        {
            var model = JsonUtils.DeserializeObject<DataTransferModel>(content);

            var filePath = model.FullPath;
            var openType = model.OpenType;
            var pinToDisk = model.PinToDisk;
            if (EvroTorPlaceholder.IsPlaceholder(filePath))
            {
                var asyncResult = RenleniaGUI.Instance.BeginInvoke(new EventHandler((sender, args) =>
                {
                    PlaceholderDownloadManager.Instance.AddNewPlaceholderFileToDownload(filePath, openType, pinToDisk);
                }));
            }
        }

        /// <summary>
        /// The result of the replacement becomes the reply's status byte.
        /// </summary>
        private static bool ReplaceWithPlaceholder(string content)
        {
            var model = JsonUtils.DeserializeObject<DataTransferModel>(content);
            return RewriteToPlaceholderTask.TryReplaceWithPlaceholder(model.FullPath);
        }

        /// <summary>
        /// Hands the folder path to the cleanup manager, which runs outside this request; the reply
        /// is success whatever the outcome.
        /// </summary>
        private static void CleanupFolder(string content)
        {
            var model = JsonUtils.DeserializeObject<DataTransferModel>(content);
            var folderPath = model.FullPath;
            PlaceholderCleanupManager.Instance.AddNewFolderToCleanup(folderPath);
        }

        /// <summary>
        /// Like DownloadPlaceholderFile, but for a whole folder and with no placeholder check; the
        /// queueing is posted to the GUI thread without waiting.
        /// </summary>
        private static void DownloadFolder(string content)
        {
            var model = JsonUtils.DeserializeObject<DataTransferModel>(content);
            var folderPath = model.FullPath;
            var pinToDisk = model.PinToDisk;

            var asyncResult = RenleniaGUI.Instance.BeginInvoke(new EventHandler((sender, args) =>
            {
                PlaceholderDownloadManager.Instance.
                    AddNewFolderToDownload(folderPath, pinToDisk);
            }));
        }

        /// <summary>
        /// Resolves a placeholder file to an open server download stream. The out values are
        /// assigned before any early return, so callers may read them even when null comes back;
        /// command stays null in those cases. A placeholder whose data is corrupted is rebuilt from
        /// the sandbox-relative path rather than failing the request.
        /// </summary>
        private static System.IO.Stream OpenDownloadStream(string content,
                                      out string filePath,
                                      out long size,
                                      out DownstreamObjectCommand command)
        {
            size = 0;

            var model = JsonUtils.DeserializeObject<DataTransferModel>(content);
            filePath = model.FullPath;
            command = null;

            if (!EvroTorPlaceholder.IsPlaceholder(filePath))
            {
                //This request is destined for online only files, ignore
                return null;
            }

            var sandboxContext =
                SandboxRegistry
                    .Instance.FindContextByPath(
                        filePath);
            if (sandboxContext == null || !sandboxContext.InitFinished)
            {
                return null;
            }

            EvroTorPlaceholder placeholder;
            try
            {
                placeholder =
                    EvroTorPlaceholder.Read(filePath);
            }
            catch (PlaceholderDataCorruptedException)
            {
                Log.Warn("Corrupted placeholder data for file " + filePath +
                               ", will try restoring instead");
                placeholder = RewriteToPlaceholderTask.RestorePlaceholderData(RenleniaPath.FromAbsolutePath(sandboxContext.Name, filePath));
            }

            if (placeholder == null)
            {
                return null;
            }

            command = placeholder.ToCommand(sandboxContext.Name);

            // Version and Size come from the placeholder command, not from the request body.
            long version = command.Version;
            size = command.Size;
            var streamFlag = false;

            // The cache flag is set only below 4 GiB (4294967296 bytes): a 3 GiB file uses the
            // cache, a 5 GiB file does not.
            bool useCache = size < 4L * 1024 * 1024 * 1024;

            return
                AccountApi.
                    GetDownloadStream(
                        AccountApi.
                            Download(
                                command.
                                    RenleniaPath, 0, version, 
                                    ref streamFlag, null, useCache));
        }

        /// <summary>
        /// Opens the public link window for the resolved path when the sandbox is ready; otherwise
        /// nothing happens. ProcessRequest ignores the returned value.
        /// </summary>
        private static bool ShowPubLink(string content)
        {
            RenleniaPath path;
            if (TryGetRenleniaPath(content, out path))
            {
                RenleniaGUI.Instance.AsyncShowPubLinkWindow(path);
            }
            return false;
        }

        private static bool ShowFileHistory(string content)
        {
            RenleniaPath path;
            if (TryGetRenleniaPath(content, out path))
            {
                RenleniaGUI.Instance.
                    AsyncShowFileHistoryForm(path);
            }
            return false;
        }

        /// <summary>
        /// The body is a decimal sandbox id; a non-numeric body returns false, which ProcessRequest
        /// sends back as StatusFailure.
        /// </summary>
        private static bool OpenSyncFolderManager(string content)
        {
            long sandboxId;
            if (long.TryParse(content, out sandboxId))
            {
                RenleniaGUI.Instance.
                    AsyncOpenSyncFolderMngForm(sandboxId);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replies with the path's capability flags cast to int and written as decimal UTF-8 text,
        /// e.g. 5 becomes the bytes of "5". An unresolved path gives an empty StatusFailure frame.
        /// </summary>
        private static NamedPipeFrame GetPathCaps(byte magicNumber, string content)
        {
            RenleniaPath path;
            if (TryGetRenleniaPath(content, out path))
            {
                // The context is looked up again by the sandbox ID stored in the resolved path.
                int caps = (int)
                            SandboxRegistry.
                                Instance.FindContextById(
                                    path.
                                        Sandbox.
                                        ID).
                                GetPathCaps(path);
                return NamedPipeFrame.
                            NewFrameWithBody(
                                magicNumber,
                                StatusSuccess,
                                StringUtils.
                                    StringToUTF8Bytes(caps.
                                         ToString()));
            }
            return NamedPipeFrame.NewEmptyFrame(magicNumber,
                                                StatusFailure);
        }

        /// <summary>
        /// Creates a server shortcut for the path and shows a balloon with its name, or an empty
        /// name when the API returns null. When the sandbox cannot be resolved or any step throws,
        /// an error box is shown instead. MessageBox.Show blocks this pipe thread until the user
        /// closes it, so the reply is sent only after that.
        /// </summary>
        private static void AddBookmark(string content)
        {
            string errorMessage = null;
            try
            {
                RenleniaPath path;
                if (TryGetRenleniaPath(content, out path))
                {
                    CreateShortcutBean shortcut =
                        AccountApi.
                            CreateShortcut(
                                path.
                                    Sandbox.
                                    Identifier, 
                                path.
                                    ToRenleniaPath());
                    RenleniaGUI.
                        Instance.
                        AsyncShowBalloonMsg(
                            ToolTipIcon.Info, 
                                LocalizedResources.TIPS_TITLE, 
                                        string.
                                            Format(
                                                LocalizedResources.BOOKMARK_ADDED, 
                                                        shortcut == null ? 
                                                            string.
                                                                Empty : shortcut.
                                                            ShortcutName),
                                null);
                }
                else
                {
                    errorMessage = 
                        LocalizedResources.FAILED_TO_ADD_BOOKMARK;
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed to add bookmark: " + content, e);
                // The exception message is added on a new line after the localized failure text.
                errorMessage = LocalizedResources.FAILED_TO_ADD_BOOKMARK + Environment.NewLine +
                        e.Message;
            }
            if (!string.IsNullOrEmpty(errorMessage))
            {
                var result = 
                    MessageBox.Show(errorMessage, 
                        LocalizedResources.TIPS_TITLE, 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void CreatePlaceholderSandbox()
        {
            RenleniaGUI.Instance.AsyncCreateNewPlaceholderSandbox();
        }

        /// <summary>
        /// The body is passed on as it is, as a folder path, not parsed as JSON like most other
        /// commands.
        /// </summary>
        private static void ShowFolderRecentUpdates(string folderPath)
        {
            RenleniaGUI.Instance.AsyncShowFolderRecentUpdatesForm(folderPath);
        }

        /// <summary>
        /// This handler and the three after it share one pattern: the body is a decimal sandbox id,
        /// a non-numeric body is ignored without error, and the GUI action runs asynchronously, so
        /// the reply is success in every case.
        /// </summary>
        private static void ShowSyncToLocal(string content)
        {
            long sandboxId;
            if (long.TryParse(content, out sandboxId))
            {
                RenleniaGUI.Instance.AsyncShowSyncToLocalDialog(sandboxId);
            }
        }

        private static void CancelJoinSandbox(string content)
        {
            long sandboxId;
            if (long.TryParse(content, out sandboxId))
            {
                RenleniaGUI.Instance.AsyncCancelJoinSandbox(sandboxId);
            }
        }

        private static void CancelSyncSandbox(string content)
        {
            long sandboxId;
            if (long.TryParse(content, out sandboxId))
            {
                RenleniaGUI.Instance.AsyncCancelSyncSandbox(sandboxId);
            }
        }

        private static void ShowSyncFolderConfig(string content)
        {
            long sandboxId;
            if (long.TryParse(content, out sandboxId))
            {
                RenleniaGUI.Instance.AsyncSyncFolderConfigDialog(sandboxId);
            }
        }

        /// <summary>
        /// An empty or null body is ignored; otherwise the body is parsed as a CompressDataModel,
        /// not a DataTransferModel.
        /// </summary>
        private static void CompressFiles(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            CompressDataModel model =
                    JsonUtils.DeserializeObject<CompressDataModel>(content);
            RenleniaGUI.Instance.AsyncCompressFiles(model);
        }

        /// <summary>
        /// Only FullPath from the model is used; the GUI handles the upload request.
        /// </summary>
        private static void UploadImmediately(string content)
        {
            var filePath = JsonUtils.DeserializeObject<DataTransferModel>(content).FullPath;
            RenleniaGUI.Instance.ProcessUploadImmediatelyRequest(filePath);
        }

        /// <summary>
        /// Passes only FullPath to the helper that tracks files being opened.
        /// </summary>
        private static void NotifyFileOpening(string content)
        {
            FileOpenLockHelper.NotifyFileBeingOpened(JsonUtils.DeserializeObject<DataTransferModel>(content).FullPath);
        }

        /// <summary>
        /// Resolves a DataTransferModel body to a sandbox-relative path. A positive SandboxId takes
        /// precedence; with SandboxId 0 or less the context is found from FullPath. A missing or
        /// uninitialized context is logged and yields false with path set to null, which the
        /// callers treat as "do nothing" or as a failure reply.
        /// </summary>
        private static bool TryGetRenleniaPath(string content, out RenleniaPath path)
        {
            var model = JsonUtils.DeserializeObject<DataTransferModel>(content);
            var sandboxContext = model.SandboxId > 0 ?
                SandboxRegistry.Instance.FindContextById(model.SandboxId) :
                SandboxRegistry.Instance.FindContextByPath(model.FullPath);

            if (sandboxContext == null || !sandboxContext.InitFinished)
            {
                Log.Info("Can't get sandbox context for path: " + model.FullPath + ", ignore the opration");
                path = null;
                return false;
            }

            path = RenleniaPath.FromAbsolutePath(
                sandboxContext.Name,
                model.FullPath);
            return true;
        }
    }
}
