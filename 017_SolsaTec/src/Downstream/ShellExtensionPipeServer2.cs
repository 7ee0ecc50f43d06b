/*
 * Serves a named pipe for a shell extension and answers its requests about synced sandboxes,
 * placeholder files and UI actions. AnswerClient reads one frame per connection, decodes its body
 * as UTF-8 and routes on the frame's code. Opening a file and generating a thumbnail stream raw
 * content bytes straight back down the pipe with no response frame. Every other code goes through
 * ProcessRequest, which runs an action or builds a reply frame that echoes the request's magic
 * number. Request bodies are either JSON for DataTransferModel or CompressDataModel, bare decimal
 * sandbox IDs, or text passed through unchanged.
 */
using static SolsaTec.GUI.RenleniaInteractor;
using System;
using System.Collections.Generic;
using Pri.LongPath;
using log4net;
using SolsaTec;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Text;
using SyvoNor;
using Microsoft.Win32.SafeHandles;
using Renlenia.Common;
using Renlenia.Common.Exceptions;
using Renlenia.Common.Models.ShellNamespace;
using ServerException = SolsaTec.Connection.ServerException;

namespace Downstream
{
    internal class ShellExtensionPipeServer2 : AbstractNamedPipeServer
    {
        /// <summary>
        /// Chunk size, 64 KiB, for every copy loop that streams downloaded content to the pipe, a
        /// temp file or a memory buffer.
        /// </summary>
        private const int BufferSize = 65536;

        private const string PipeName = "\\\\.\\pipe\\NamespaceExtPipe";
        private const byte CodeIsInited = (byte) 0x20;
        private const byte CodeGetSandboxInfo = (byte) 0x21;
        private const byte CodeListSandboxes = (byte) 0x22;
        private const byte CodeShowDownloadingProgress = (byte) 0x23;
        private const byte CodeOpenFile = (byte) 0x24;
        private const byte CodeShowFileHistory = (byte) 0x25;
        private const byte CodeShowShareLink = (byte) 0x26;
        private const byte CodeInviteFriends = (byte) 0x27;
        private const byte CodeBrowseOnWeb = (byte) 0x28;
        private const byte CodeGetUserDataPath = (byte) 0x2A;
        private const byte CodeGetPathCaps = (byte) 0x30;
        private const byte CodeShowFolderFileRecord = (byte) 0x31;
        private const byte CodeGenerateThumbnail = (byte) 0x32;
        private const byte CodeShowFolderRecentUpdates = (byte) 0x35;
        private const byte CodeShowFolderDownloadingProgress = (byte) 0x36;
        private const byte CodeAddFolderToCleanup = (byte) 0x38;
        private const byte CodeShowFolderHomeSetting = (byte) 0x39;
        private const byte CodeCancelSyncSandbox = (byte) 0x40;
        private const byte CodeCancelJoinSandbox = (byte) 0x41;
        private const byte CodeShowBasicInfo = (byte) 0x44;
        private const byte CodeShowDragDropPrompt = (byte) 0x45;
        private const byte CodeOpenWebConsole = (byte) 0x46;
        private const byte CodeShowCompressDialog = (byte) 0x47;
        private const byte CodeUploadImmediately = (byte) 0x48;
        private const byte CodeNotifyFileBeingOpened = (byte) 0x49;

        /// <summary>
        /// Each pipe thread keeps its own count of 503 retries, so concurrent clients opening files
        /// don't share or reset one another's count.
        /// </summary>
        [ThreadStatic]
        private static int retryCount;

        /// <summary>
        /// Passed to the base server, together with the pipe name from the string pool, as the
        /// number of pipe instances.
        /// </summary>
        private const int PipeInstanceCount = 3;
        /// <summary>
        /// Pause before each retried file open; with at most three retries a request can sleep up
        /// to 9 seconds in total.
        /// </summary>
        private const int RetryDelayMs = 3000;
        /// <summary>
        /// Upper bound in bytes, 102400, on a file that may be downloaded whole and used as its own
        /// thumbnail when no thumbnail ID is supplied.
        /// </summary>
        private const int MaxThumbnailSourceSize = 100 * 1024;

        public ShellExtensionPipeServer2()
            : base(
                  StringPool.GetString(52805), 
                  PipeInstanceCount)
        {
        }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Handles exactly one request per client connection and always closes the stream and
        /// handle afterwards. I/O failures, connection failures and one RequestException error code
        /// are logged and swallowed. Other exceptions are logged and rethrown to the base class.
        /// </summary>
        protected override void AnswerClient(SafeFileHandle clientHandle)
        {
            FileStream pipeStream = null;
            try
            {
                // Wraps the already connected client handle for both reading the request and
                // writing the answer, with a 512-byte stream buffer.
                pipeStream = new FileStream(clientHandle, FileAccess.ReadWrite, 512);
                NamedPipeFrame request = ReadRequest(pipeStream);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(string.Format(StringPool.GetString(52001), request));
                }

                // A frame that fails validation is rejected before any work; the ArgumentException
                // lands in the general catch and is rethrown.
                if (!request.IsValid())
                    throw new ArgumentException(StringPool.GetString(51429));

                // A missing body becomes null, not an empty string. Despite the name, it holds
                // JSON or ID text for most codes.
                var reqPath = request.Body == null ? null : Encoding.UTF8.GetString(request.Body);

                switch (request.Code)
                {
                    // Both of these cases write raw bytes and never call SendResponse. If they
                    // write nothing, the client only sees the pipe close.
                    case CodeOpenFile:
                        OpenFileAsync(pipeStream, reqPath, false);
                        break;
                    case CodeGenerateThumbnail:
                        GenerateThumbnailAsync(pipeStream, reqPath);
                        break;
                    default:
                        var res = ProcessRequest(request);
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug(string.Format(StringPool.GetString(51496), res));
                        }
                        SendResponse(res, pipeStream);
                        break;
                }
            }
            catch (IOException ex)
            {
                Log.Info(StringPool.GetString(52034), ex);
            }
            catch (ConnectionException ex)
            {
                Log.Warn(StringPool.GetString(51574), ex);
            }
            catch (RequestException ex)
            {
                // Only this one error code is downgraded to a warning; any other RequestException
                // propagates unchanged.
                if (StringPool.GetString(51651).Equals(ex.ErrorCode))
                {
                    Log.Warn(StringPool.GetString(51574), ex);    
                }
                else
                {
                    throw;
                }
                
            }
            catch (Exception ex)
            {
                Log.Info(StringPool.GetString(52131), ex);
                throw;
            }
            finally
            {
                // The handle is closed on its own as well, skipped when invalid, so it is released
                // even if the FileStream was never created.
                if (pipeStream != null)
                {
                    pipeStream.Close();
                }

                if (clientHandle != null)
                {
                    if (!clientHandle.IsInvalid)
                        clientHandle.Close();
                }
            }
        }

        /// <summary>
        /// Downloads a placeholder's content, streams it to the pipe and, in the same pass, into a
        /// temp file that then replaces the placeholder on disk. Runs synchronously on the pipe
        /// thread. A retry calls this method again with isRetry true, which keeps the count and
        /// sleeps first.
        /// </summary>
        private void OpenFileAsync(Stream output, String request, bool isRetry)
        {
            if (!isRetry)
            {
                // A fresh request starts counting from zero, because the thread-static counter may
                // still hold a value left over from an earlier request on this thread.
                retryCount = 0;
            }
            if (isRetry)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(string.Format(StringPool.GetString(52246), retryCount, request));
                }
                // Blocks the pipe thread for the delay; the client waits on the open pipe
                // meanwhile.
                System.Threading.Thread.Sleep(RetryDelayMs);
            }

            try
            {
                
                String tmpPath;
                long size;
                DownstreamObjectCommand command;
                using (Stream source = OpenPlaceholderStream(request, out tmpPath, out size, out command))
                {
                    // Not a placeholder, no matching sandbox, or unrecoverable placeholder data:
                    // nothing is written, and the pipe is closed by AnswerClient.
                    if (source == null)
                        return;

                    // The temp file name is chosen with the expected size from the placeholder
                    // command.
                    String tempFile = UserDataPathHelper.GetNewTempFileName(size);
                    // tmpPath is the placeholder's own full path, which becomes the move target.
                    CopyToPipeAndFile(source, output, tempFile, tmpPath, command);
                }

            }
            catch (ServerException e)
            {
                // Only a 503 from the server is retried, and only while retryCount is under 3; any
                // other ServerException, or a fourth 503, is just logged. retryCount is per
                // thread and reset at each new request.
                if (e.StatusCode == HttpStatusCode.ServiceUnavailable && retryCount < 3)
                {
                    retryCount++;
                    // Example: three 503s in a row give retryCount 1, 2, 3 across the recursive
                    // calls; a fourth 503 sees 3 and is logged.
                    OpenFileAsync(output, request, true);
                }
                else
                {
                    Log.Info(StringPool.GetString(52313) + request);
                }
            }
            catch (ConnectionException e)
            {
                Log.Warn(StringPool.GetString(52392) + request, e);
            }
        }

        /// <summary>
        /// Streams thumbnail bytes to the pipe and stores the same bytes through
        /// WriteThumbnailAdsStream on the file. It uses the server's thumbnail when an ID is given,
        /// otherwise the file's own content if it is small enough. All failures are logged with the
        /// request body and never reach the client as an error.
        /// </summary>
        private static void GenerateThumbnailAsync(Stream output, String requestBody)
        {
            try
            {
                DataTransferModel model = JsonUtils.DeserializeObject<DataTransferModel>(requestBody);
                // A zero or negative size ends the request with no bytes and no thumbnail stored.
                if (model.Size <= 0)
                    return;

                // The path is normalised before the sandbox lookup, so the same full path is used
                // for the lookup and the thumbnail write.
                string fullPath = Pri.LongPath.Path.GetFullPath(model.FullPath);
                NSSandboxContext sandbox = SandboxRegistry.SandboxRegistry.Instance.GetSandboxByPath(fullPath);
                if (sandbox == null)
                    return;

                // Collects a copy of everything sent to the pipe, so the same bytes can be handed
                // to the thumbnail writer after the download ends.
                using (MemoryStream ms = new MemoryStream())
                {
                    if (!string.IsNullOrEmpty(model.ThumbnailId))
                    {
                        using (Stream source = ApiEndpoints.GetThumbnailStream(model.ThumbnailId, model.ThumbnailType))
                        {
                            byte[] buffer = new byte[BufferSize];
                            int count;
                            while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, count);
                                ms.Write(buffer, 0, count);
                            }
                        }
                        // Rewinds the buffer so the writer reads from the first byte rather than
                        // from the end.
                        ms.Position = 0;
                        bool thumbnailWritten = EvroTorPlaceholder.WriteThumbnailAdsStream(fullPath, ms);
                    }
                    else if (model.Size <= MaxThumbnailSourceSize)
                    {
                        // This fallback needs the sandbox to be initialised before it builds a
                        // path or calls the server; the thumbnail-ID branch doesn't check this.
                        if (!sandbox.InitFinished)
                            return;

                        RenleniaPath renleniaPath = RenleniaPath.FromAbsolutePath(sandbox.Name, fullPath);

                        bool rangeIgnored = false;
                        // Fetches the object from offset 0 at the version the client sent, not at
                        // a version read from local placeholder data.
                        using (Stream source = ApiEndpoints.GetObject(renleniaPath, 0, model.Version, ref rangeIgnored, null, true))
                        {
                            byte[] buffer = new byte[BufferSize];
                            int count;
                            while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, count);
                                ms.Write(buffer, 0, count);
                            }
                        }
                        ms.Position = 0;
                        bool contentWritten = EvroTorPlaceholder.WriteThumbnailAdsStream(fullPath, ms);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn(StringPool.GetString(51740) + requestBody, e);
            }
        }

        /// <summary>
        /// Tees the download to the pipe and a temp file. It then moves the temp file over
        /// targetPath, copies the stored record's creation and modified times onto the file, and
        /// keeps its read-only flag. Errors are logged against the command's path. The temp file is
        /// always deleted at the end.
        /// </summary>
        private static void CopyToPipeAndFile(Stream source, Stream output, String tempFile, String targetPath, DownstreamObjectCommand command)
        {
            try
            {
                // OpenOrCreate with FileShare.ReadWrite lets the temp file exist already and be
                // opened by others while it is being written.
                using (FileStream tempStream = Pri.LongPath.File.Open(tempFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                {
                    byte[] buffer = new byte[BufferSize];
                    int count;
                    while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, count);
                        tempStream.Write(buffer, 0, count);
                    }
                }

                // The stored record is read before the move; when it is null the moved file keeps
                // whatever times the move leaves it.
                RenleniaObject storedObject = RenleniaObjectDAO.GetObject(command.RenleniaPath);

                Pri.LongPath.FileInfo targetInfo = new Pri.LongPath.FileInfo(targetPath);
                bool wasReadOnly = targetInfo.IsReadOnly;
                // The read-only flag is cleared for the move, so it can replace the file, and set
                // again afterwards.
                if (wasReadOnly)
                {
                    targetInfo.IsReadOnly = false;
                }

                IOUtils.MoveFile(tempFile, targetPath, true);
                
                if (storedObject != null)
                {
                    // Stored times are taken as tick counts and marked UTC before being applied.
                    Pri.LongPath.File.SetCreationTimeUtc(targetPath, new DateTime(storedObject.CreateTime, DateTimeKind.Utc));
                    Pri.LongPath.File.SetLastWriteTimeUtc(targetPath, new DateTime(storedObject.ModifiedTime, DateTimeKind.Utc));
                }

                if (wasReadOnly)
                {
                    targetInfo.IsReadOnly = true;
                }
            }
            catch (Exception e)
            {
                Log.Warn(string.Format(StringPool.GetString(52433), command.RenleniaPath), e);
            }
            finally
            {
                // Runs on success and failure alike. After a successful move there should be
                // nothing left at the temp name.
                IOUtils.DeleteFileQuietly(tempFile);
            }
        }

        /// <summary>
        /// Handles every code that answers with a frame. Queries return their own frame with a
        /// body, or an empty frame with 0xE2 on failure. Action codes start their work, mostly
        /// queued to the UI or to background operations, and fall through to one shared empty
        /// reply.
        /// </summary>
        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            if (!request.IsValid())
                throw new ArgumentException(StringPool.GetString(51429));

            string reqPath = request.Body == null ? null : Encoding.UTF8.GetString(request.Body);
            // Only the IsInited case changes res. Every other action case, and an unknown code, is
            // answered with 0xE1.
            bool res = true;
            switch (request.Code)
            {
                case CodeIsInited:
                    res = IsInited();
                    break;
                case CodeGetUserDataPath:
                    return GetUserDataPath(request.MagicNumber);
                case CodeGetSandboxInfo:
                    return GetSandboxInfo(request.MagicNumber, reqPath);
                case CodeListSandboxes:
                    return GetAllSandboxInfos(request.MagicNumber);
                case CodeShowDownloadingProgress:
                    ShowDownloadingProgress(reqPath);
                    break;
                case CodeShowFileHistory:
                    bool historyShown = ShowFileHistory(reqPath);
                    break;
                case CodeShowShareLink:
                    bool shareLinkShown = ShowShareLinkDialog(reqPath);
                    break;
                case CodeInviteFriends:
                    InviteFriends(reqPath);
                    break;
                case CodeBrowseOnWeb:
                    BrowseOnWeb(reqPath);
                    break;
                case CodeGetPathCaps:
                    return GetPathCaps(request.MagicNumber, reqPath);
                case CodeShowFolderFileRecord:
                    ShowFolderFileRecord(reqPath);
                    break;
                case CodeShowFolderRecentUpdates:
                    ShowFolderRecentUpdates(reqPath);
                    break;
                case CodeShowFolderDownloadingProgress:
                    ShowFolderDownloadingProgress(reqPath);
                    break;
                case CodeUploadImmediately:
                    UploadImmediately(reqPath);
                    break;
                case CodeAddFolderToCleanup:
                    AddFolderToCleanup(reqPath);
                    break;
                case CodeShowFolderHomeSetting:
                    ShowFolderHomeSetting(reqPath);
                    break;
                case CodeCancelJoinSandbox:
                    CancelJoinSandbox(reqPath);
                    break;
                case CodeCancelSyncSandbox:
                    CancelSyncSandbox(reqPath);
                    break;
                case CodeShowBasicInfo:
                    ShowBasicInfo(reqPath);
                    break;
                case CodeShowDragDropPrompt:
                    ShowDragDropPrompt();
                    break;
                case CodeOpenWebConsole:
                    OpenWebConsole();
                    break;
                case CodeShowCompressDialog:
                    ShowCompressDialog(reqPath);
                    break;
                case CodeNotifyFileBeingOpened:
                    NotifyFileBeingOpened(reqPath);
                    break;
                default:
                    // An unknown code is logged and still answered with a success frame rather
                    // than an exception.
                    Log.Warn(string.Format(StringPool.GetString(49393), request.Code));
                    break;
            }

            // 0xE1 when res is true, 0xE2 when false, always echoing the request's magic number so
            // the client can match the reply.
            return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, res ? (byte)0xE1 : (byte)0xE2);
        }

        private static void ShowCompressDialog(String requestBody)
        {
            CompressDataModel CompressDataModel = JsonUtils.DeserializeObject<CompressDataModel>(requestBody);
            // The body is parsed on the pipe thread, but the dialog is shown asynchronously on the
            // UI thread, so the reply doesn't wait for it.
            Ui.WpfController.BeginInvokeOnUiThread(() => Ui.WpfController.ShowCompressNameDialog(CompressDataModel));
        }

        private static bool IsInited()
        {
            return UserSession.IsInited;
        }

        private static NamedPipeFrame GetUserDataPath(byte magicNumber)
        {
            // The reply body is UTF-8 JSON of the active user's root path, path suffix and the
            // UseNewMirrorName flag, sent with code 0xE1.
            string json = JsonUtils.SerializeObject(new UserDataPathModel()
                                                                    {
                                                                        RootPath = SignedInUsers.Instance.UserRootPath,
                                                                        PathSuffix = SignedInUsers.Instance.GetActiveUserPathSuffix(),
                                                                        UseNewMirrorName = SignedInUsers.Instance.UseNewMirrorName
                                                                    });
            var body = json;
            return NamedPipeFrame.NewFrameWithBody(magicNumber, 0xE1,
                                                   StringUtils.StringToUTF8Bytes(body));
        }


        /// <summary>
        /// Body is a decimal sandbox ID. It is matched by a linear scan of the session's sandbox
        /// infos, and the match's local sandbox data is loaded just before it is serialised.
        /// Example: "abc" fails to parse and "999" with no match both give an empty 0xE2 frame.
        /// </summary>
        private static NamedPipeFrame GetSandboxInfo(byte magicNumber, string sandboxIdText)
        {
            long sandboxId;
            if (long.TryParse(sandboxIdText, out sandboxId))
            {
                foreach (var info in AppState.Session.SandboxInfos)
                {
                    if (info.SandboxId == sandboxId)
                    {
                        info.LoadLocalSandbox();
                        string json = JsonUtils.SerializeObject(info);
                        return NamedPipeFrame.NewFrameWithBody(magicNumber, 0xE1,
                                                               StringUtils.StringToUTF8Bytes(json));
                    }
                }
            }
            return NamedPipeFrame.NewEmptyFrame(magicNumber, (byte) 0xE2);
        }

        private static void InviteFriends(string json)
        {
            Operation.AsyncInviteFriends(json);
        }

        private static void OpenWebConsole()
        {
            WebUrlHelper.OpenNSUrlWithAutoLogin(WebUrlHelper.GetWebConsoleUrl());
        }

        private static void ShowDragDropPrompt()
        {
            Ui.AsyncShowDragDropPrompt();
        }

        /// <summary>
        /// Loads local data into every session sandbox info in place, then serialises the whole
        /// list as the reply body. This reply always uses 0xE1.
        /// </summary>
        private static NamedPipeFrame GetAllSandboxInfos(byte magicNumber)
        {
            List<SandboxInfo> infos = AppState.Session.SandboxInfos;
            foreach (var info in infos)
            {
                info.LoadLocalSandbox();
            }

            string json = JsonUtils.SerializeObject(infos);
            return NamedPipeFrame.NewFrameWithBody(magicNumber, 0xE1,
                                                   StringUtils.StringToUTF8Bytes(json));
        }

        /// <summary>
        /// Only SandboxId, SandboxMagic and a pooled string feed the URL; FullPath in the body
        /// isn't read here.
        /// </summary>
        private static void BrowseOnWeb(String requestBody)
        {
            DataTransferModel model = JsonUtils.DeserializeObject<DataTransferModel>(requestBody);
            bool opened = WebUrlHelper.OpenNSUrlWithAutoLogin(WebUrlHelper.GetBrowseFileUrl(model.SandboxId, model.SandboxMagic, StringPool.GetString(48275)));
        }

        private static void ShowDownloadingProgress(String requestBody)
        {
            DataTransferModel model = JsonUtils.DeserializeObject<DataTransferModel>(requestBody);
            String fullPath = model.FullPath;
            FileOpenType openType = model.OpenType;
            bool pinToDisk = model.PinToDisk;
            // The progress dialog opens only for a path that is still a placeholder; for any other
            // path nothing is shown.
            if (EvroTorPlaceholder.IsPlaceholder(fullPath))
            {
                // Fields are copied into locals first so the UI-thread lambda captures plain
                // values rather than the model.
                Ui.WpfController.BeginInvokeOnUiThread(() => Ui.WpfController.ShowDownloadingProgressDialog(fullPath, openType, pinToDisk));
            }
        }

        private static void ShowFolderDownloadingProgress(String requestBody)
        {
            DataTransferModel model = JsonUtils.DeserializeObject<DataTransferModel>(requestBody);
            String folderPath = model.FullPath;
            bool pinToDisk = model.PinToDisk;
            // Unlike the file case, a folder gets no placeholder check before its progress dialog
            // is queued.
            Ui.WpfController.BeginInvokeOnUiThread(
                () =>
                    Ui.WpfController.ShowDownloadingProgressDialog(
                        folderPath,
                        pinToDisk
                        )
                );
        }

        private static void UploadImmediately(string requestBody)
        {
            DataTransferModel model = JsonUtils.DeserializeObject<DataTransferModel>(requestBody);
            String fullPath = model.FullPath;
            Ui.ProcessUploadImmediatelyRequest(fullPath);
        }

        /// <summary>
        /// Being async void, this returns to ProcessRequest at the first await, so the reply is
        /// sent before the folder is added. Exceptions are caught here because an async void caller
        /// cannot observe them.
        /// </summary>
        private static async void AddFolderToCleanup(string requestBody)
        {
            try
            {
                var path = JsonUtils.DeserializeObject<DataTransferModel>(requestBody).FullPath;
                await PlaceholderCleanupManager.Instance.AddNewFolderToCleanup(path);
            }
            catch (Exception e)
            {
                Log.Warn("Could not add folder to cleanup: " + requestBody, e);
            }
        }

        /// <summary>
        /// Resolves the placeholder named in the body and opens a download stream for its content.
        /// Returns null, with size 0 and command null, when the path isn't a placeholder or has no
        /// sandbox. When the placeholder data is corrupted it is rebuilt from the sandbox path; if
        /// that also yields null, it returns null with command still null.
        /// </summary>
        private static Stream OpenPlaceholderStream(String requestBody, out String fullPath, out long size, out DownstreamObjectCommand command)
        {
            size = 0;
            DataTransferModel model = JsonUtils.DeserializeObject<DataTransferModel>(requestBody);
            fullPath = model.FullPath;

            command = null;

            if (!EvroTorPlaceholder.IsPlaceholder(fullPath)) return null;

            NSSandboxContext sandbox = SandboxRegistry.SandboxRegistry.Instance.GetSandboxByPath(fullPath);
            if (sandbox == null) return null;

            EvroTorPlaceholder placeholder;
            try
            {
                placeholder = EvroTorPlaceholder.Read(fullPath);
            }
            catch (PlaceholderDataCorruptedException)
            {
                Log.Warn(StringPool.GetString(43552) + fullPath + StringPool.GetString(43601));
                // The rebuilt data is used in place of the corrupted read so the open can still go
                // ahead.
                placeholder = RewriteToPlaceholderTask.RestorePlaceholderData(RenleniaPath.FromAbsolutePath(sandbox.Name, fullPath));
            }

            if (placeholder == null)
                return null;

            // The command supplies the object path, version and size. Size goes back to the caller
            // for naming the temp file.
            command = placeholder.ToCommand(sandbox.Name);
            long version = command.Version;
            size = command.Size;

            bool rangeIgnored = false;
            // Downloads from offset 0 at the placeholder's recorded version, wrapped by
            // WrapDownloadStream before it is returned to the caller, which disposes it.
            return ApiEndpoints.WrapDownloadStream(ApiEndpoints.GetObject(command.RenleniaPath, 0, version, ref rangeIgnored, null, true));
        }

        private static bool ShowShareLinkDialog(String requestBody)
        {
            RenleniaPath renleniaPath;
            if (TryGetRenleniaPath(requestBody, out renleniaPath))
            {
                Ui.AsyncShowGetShareLinkDialog(renleniaPath);
                return true;
            }

            return false;
        }

        private static bool ShowFileHistory(String requestBody)
        {
            RenleniaPath renleniaPath;
            if (TryGetRenleniaPath(requestBody, out renleniaPath))
            {
                Ui.AsyncShowFileHistoryForm(renleniaPath);
                return true;
            }

            return false;
        }


        private static NamedPipeFrame GetPathCaps(byte magicNumber, String requestBody)
        {
            RenleniaPath renleniaPath;
            if (TryGetRenleniaPath(requestBody, out renleniaPath))
            {
                // The capability value is cast to int and sent as decimal text, e.g. a value of 5
                // becomes the body "5".
                int caps = (int)SandboxRegistry.SandboxRegistry.Instance.GetSandboxById(renleniaPath.Sandbox.ID).GetPathCaps(renleniaPath);
                return NamedPipeFrame.NewFrameWithBody(magicNumber, 0xE1, StringUtils.StringToUTF8Bytes(caps.ToString()));
            }
            return NamedPipeFrame.NewEmptyFrame(magicNumber, (byte)0xE2);
        }

        private static void ShowFolderFileRecord(String requestBody)
        {
            DataTransferModel model = JsonUtils.DeserializeObject<DataTransferModel>(requestBody);
            Ui.AsyncShowFolderFileRecord(model.FullPath);
        }

        /// <summary>
        /// The body is used directly as the folder path, not parsed as JSON as in most other
        /// handlers.
        /// </summary>
        private static void ShowFolderRecentUpdates(String folderPath)
        {
            Ui.AsyncShowFolderRecentUpdatesDialog(folderPath);
        }

        /// <summary>
        /// Body is bare decimal ID text; text that doesn't parse is ignored without a log entry, as
        /// in the two cancel handlers below.
        /// </summary>
        private static void ShowFolderHomeSetting(String sandboxIdText)
        {
            long sandboxId;
            if (long.TryParse(sandboxIdText, out sandboxId))
            {
                Ui.AsyncShowFolderHomeSettingDialog(sandboxId);
            }
        }

        private static void CancelJoinSandbox(String sandboxIdText)
        {
            long sandboxId;
            if (long.TryParse(sandboxIdText, out sandboxId))
            {
                Operation.AsyncCancelJoinSandbox(sandboxId);
            }
        }

        private static void CancelSyncSandbox(String sandboxIdText)
        {
            long sandboxId;
            if (long.TryParse(sandboxIdText, out sandboxId))
            {
                Operation.AsyncCancelSyncSandbox(sandboxId);
            }
        }

        private static void ShowBasicInfo(String json)
        {
            Ui.AsyncShowBasicInfoDialog(json);
        }

        /// <summary>
        /// Shared by the share-link, history and capability handlers. A SandboxId above zero
        /// selects the sandbox by ID, and zero or negative falls back to a lookup by FullPath. The
        /// result fails when no sandbox is found or its init hasn't finished.
        /// </summary>
        private static bool TryGetRenleniaPath(String requestBody, out RenleniaPath renleniaPath)
        {
            DataTransferModel model = JsonUtils.DeserializeObject<DataTransferModel>(requestBody);
            NSSandboxContext sandbox = model.SandboxId > 0 ? SandboxRegistry.SandboxRegistry.Instance.GetSandboxById(model.SandboxId) :
                                               SandboxRegistry.SandboxRegistry.Instance.GetSandboxByPath(model.FullPath);
            if (sandbox == null || !sandbox.InitFinished)
            {
                Log.Info(StringPool.GetString(52634) + model.FullPath + StringPool.GetString(52655));
                renleniaPath = null;
                return false;
            }
            // Even when the sandbox was found by ID, the path inside it is still built from the
            // body's FullPath.
            renleniaPath = RenleniaPath.FromAbsolutePath(sandbox.Name,
                                                                model.FullPath);
            return true;
        }

        private static void NotifyFileBeingOpened(String requestBody)
        {
            DataTransferModel model = JsonUtils.DeserializeObject<DataTransferModel>(requestBody);
            FileOpenLockHelper.NotifyFileBeingOpened(model.FullPath);
        }
    }
}
