/*
 * Sends desktop-client commands from the shell namespace extension over a local named pipe, with
 * one method per command code. Each method builds a request body and hands it, with a command
 * code, to one of the base class's send helpers. The body is mostly UTF-8 JSON of a
 * DataTransferModel, but some methods send a raw UTF-8 path, a decimal sandbox id or the empty
 * object "{}". Because the base is built with true, each call that goes through SendRequest first
 * makes sure the desktop client process is running. Two methods return the open pipe as a
 * FileStream for the caller to read, and the rest return nothing, a parsed model or a number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LogicNP.EZNamespaceExtensions;
using log4net;
using Renlenia.Common;
using Renlenia.Common.Models.ShellNamespace;
using SolsaTec.Common;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;

namespace Renlenia.NamespaceExt.NamedPipe
{
    public sealed class NsExtPipeClient : PipeClientBase
    {
        private static readonly ILog _LOG = LogManager.GetLogger(typeof(NsExtPipeClient));
        private const string PIPE_NAME = @"\\.\pipe\NamespaceExtPipe";

        /// <summary>
        /// Every request frame carries this tag, and the command byte goes in the frame code.
        /// </summary>
        private const byte FRAME_TAG_MNG_OPERATION = 0xEE;
        /// <summary>
        /// Reply frame code that CheckIfUserLoggedIn and GetUserRootPath treat as success.
        /// </summary>
        private const byte RESPONSE_STATUS_OKAY = 0xE1;
        /// <summary>
        /// Value that GetPathAcl returns when the reply cannot be read as an int or when the
        /// request fails.
        /// </summary>
        private const int DEFAULT_PATH_ACL = 7;

        /// <summary>
        /// Command codes are sent in the frame code, and the MNG and MINT groups share the same tag
        /// and pipe.
        /// </summary>
        private const byte MNG_CMD_CODE_CHECK_LOGIN = 0x20;
        private const byte MNG_CMD_CODE_FETCH_SANDBOX_LIST = 0x22;
        private const byte MNG_CMD_CODE_DOWNLOAD_FILE_AND_OPEN = 0x23;
        private const byte MNG_CMD_CODE_VIEW_SANDBOX_PROPERTY = 0x29;
        private const byte MNG_CMD_CODE_DOWNLOAD_FILE = 0x24;
        private const byte MNG_CMD_CODE_VIEW_FILE_HISTORY = 0x25;
        private const byte MNG_CMD_CODE_SET_PERMISSION = 0x27;
        private const byte MNG_CMD_CODE_GET_SHARE_LINK = 0x26;
        private const byte MNG_CMD_CODE_OPEN_ENTERPRISE_USER_DATA_ACCESS_URL = 0x28;
        private const byte MNG_CMD_CODE_GET_USER_ROOT_PATH = 0x2A;
        private const byte MNG_CMD_CODE_ADD_BOOKMARK = 0x31;
        private const byte MNG_CMD_CODE_VIEW_FOLDER_RECENT_UPDATES = 0x35;
        private const byte MNG_CMD_CODE_PIN_FOLDER_TO_DISK = 0x36;
        private const byte MNG_CMD_CODE_FREE_UP_FOLDER_SPACE = 0x38;
        private const byte MNG_CMD_CODE_UPLOAD_FILE_IMMEDIATELY = 0x48;
        private const byte MNG_CMD_CODE_COMPRESS_FILES = 0x47;
        private const byte MNG_CMD_CODE_SYNC_FOLDER_TO_LOCAL = 0x39;
        private const byte MINT_CMD_CODE_IS_FOLDER_PLACEHOLDER = 0x30;
        private const byte MINT_CMD_CODE_GET_THUMBNAIL = 0x32;
        private const byte MINT_CMD_CODE_CANCEL_JOIN = 0x41;
        private const byte MINT_CMD_CODE_CANCEL_SYNC = 0x40;
        private const byte MINT_CMD_CODE_VIEW_SYNC_FOLDER_BASIC_INFO = 0x44;
        private const byte MINT_CMD_CODE_SHOW_DRAGDROP_PROMPT = 0x45;
        private const byte MINT_CMD_CODE_OPEN_RENLENIA_WEB_FROM_BROWSER = 0x46;
        private const byte MINT_CMD_CODE_NOTIFY_FILE_BEING_OPENED = 0x49;

        private static readonly NsExtPipeClient _INSTANCE;

        static NsExtPipeClient()
        {
            _INSTANCE = new NsExtPipeClient();
        }

        /// <summary>
        /// Passing true makes SendRequest in the base wake the desktop client before every request.
        /// </summary>
        private NsExtPipeClient() : base(PIPE_NAME, true)
        {
        }

        public static NsExtPipeClient Instance => _INSTANCE;

        public bool CheckIfUserLoggedIn()
        {
            // The check is handed to RetryHelper.RetryWithDelay with 5 and a three-second delay. A
            // null reply, or any code other than RESPONSE_STATUS_OKAY, makes the attempt return
            // false.
            return RetryHelper.RetryWithDelay(() =>
            {
                var rqFrame = NamedPipeFrame.NewEmptyFrame(FRAME_TAG_MNG_OPERATION, MNG_CMD_CODE_CHECK_LOGIN);
                var rpFrame = SendRequest(rqFrame, true);
                return rpFrame != null && rpFrame.Code == RESPONSE_STATUS_OKAY;
            }, 5, TimeSpan.FromSeconds(3));
        }

        public UserDataPathModel GetUserRootPath()
        {
            var rqFrame = NamedPipeFrame.NewEmptyFrame(FRAME_TAG_MNG_OPERATION, MNG_CMD_CODE_GET_USER_ROOT_PATH);
            var rpFrame = SendRequest(rqFrame, true);
            // All four conditions are needed. An OK code with an empty body still reaches the
            // IOException below, because there would be no JSON to parse.
            if (rpFrame != null && rpFrame.Code == RESPONSE_STATUS_OKAY && rpFrame.Body != null && rpFrame.Body.Any())
            {
                // The body is UTF-8 JSON of a UserDataPathModel.
                return JsonUtils.DeserializeObject<UserDataPathModel>(StringUtils.UTF8BytesToString(rpFrame.Body));
            }
            throw new IOException("Could not retrieve data path from desktop client");
        }

        public List<SandboxInfo> FetchSandboxInfoList()
        {
            // The empty JSON object is sent as the body, and the reply text is parsed as a JSON
            // array of SandboxInfo.
            var responseJson = SendRequestWithResponse(MNG_CMD_CODE_FETCH_SANDBOX_LIST, StringUtils.StringToUTF8Bytes("{}"));
            var sandboxes = JsonUtils.DeserializeObject<List<SandboxInfo>>(responseJson);
            return sandboxes;
        }

        public void OpenSandboxAccessUrl(long sndId, long sndMagic)
        {
            var data = new DataTransferModel
            {
                SandboxId = sndId,
                SandboxMagic = sndMagic
            };
            var json = JsonUtils.SerializeObject(data);
            // The sandbox id and magic go as JSON through SendRequestNoResponse, and this method
            // returns nothing from the reply.
            SendRequestNoResponse(MNG_CMD_CODE_OPEN_ENTERPRISE_USER_DATA_ACCESS_URL, StringUtils.StringToUTF8Bytes(json));
        }

        public void DownloadFileAndOpen(string fullPath, FileOpenType openType, bool pinToDisk)
        {
            // The non-empty path check comes before any serialization or pipe traffic, as in the
            // other path-taking commands.
            Preconditions.CheckArgument(!string.IsNullOrEmpty(fullPath));
            var data = new DataTransferModel
            {
                FullPath = fullPath,
                OpenType = openType,
                PinToDisk = pinToDisk
            };
            var json = JsonUtils.SerializeObject(data);
            var body = StringUtils.StringToUTF8Bytes(json);
            // Download, pin, upload, free-up and compress go through SendRequestCheckResponse,
            // while the view and link commands use SendRequestNoResponse.
            SendRequestCheckResponse(MNG_CMD_CODE_DOWNLOAD_FILE_AND_OPEN, body);
        }

        /// <summary>
        /// Uses the pin-folder command, and pinToDisk travels in the same model field that
        /// DownloadFileAndOpen uses.
        /// </summary>
        public void DownloadPlaceholderFolder(string folderPath, bool pinToDisk)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(folderPath));
            var data = new DataTransferModel
            {
                FullPath = folderPath,
                PinToDisk = pinToDisk
            };
            var json = JsonUtils.SerializeObject(data);
            var body = StringUtils.StringToUTF8Bytes(json);
            SendRequestCheckResponse(MNG_CMD_CODE_PIN_FOLDER_TO_DISK, body);
        }

        public void UploadFileImmediately(string filePath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(filePath));
            var data = new DataTransferModel
            {
                FullPath = filePath
            };
            var json = JsonUtils.SerializeObject(data);
            var body = StringUtils.StringToUTF8Bytes(json);
            SendRequestCheckResponse(MNG_CMD_CODE_UPLOAD_FILE_IMMEDIATELY, body);
        }

        public void FreeUpFolderSpace(string folderPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(folderPath));
            var data = new DataTransferModel
            {
                FullPath = folderPath
            };
            var json = JsonUtils.SerializeObject(data);
            var body = StringUtils.StringToUTF8Bytes(json);
            SendRequestCheckResponse(MNG_CMD_CODE_FREE_UP_FOLDER_SPACE, body);
        }

        /// <summary>
        /// This path does not go through SendRequest, so the desktop client is not woken here. The
        /// returned FileStream is the live pipe, and the caller reads the reply from it and
        /// disposes it.
        /// </summary>
        public FileStream DownloadFileAsStream(string fullPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(fullPath));

            var json = JsonUtils.SerializeObject(new DataTransferModel
            {
                FullPath = fullPath
            });
            var body = StringUtils.StringToUTF8Bytes(json);
            var rqFrame = NamedPipeFrame.NewFrameWithBody(FRAME_TAG_MNG_OPERATION, MNG_CMD_CODE_DOWNLOAD_FILE, body);
            return SendRequestAndGetResponseStream(rqFrame);
        }

        public void GetShareLink(string fullPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(fullPath));
            var json = JsonUtils.SerializeObject(new DataTransferModel
            {
                FullPath = fullPath
            });
            var body = StringUtils.StringToUTF8Bytes(json);
            SendRequestNoResponse(MNG_CMD_CODE_GET_SHARE_LINK, body);
        }

        public void ViewFileHistory(string fullPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(fullPath));
            var json = JsonUtils.SerializeObject(new DataTransferModel
            {
                FullPath = fullPath
            });
            var body = StringUtils.StringToUTF8Bytes(json);
            SendRequestNoResponse(MNG_CMD_CODE_VIEW_FILE_HISTORY, body);
        }

        public void AddBookmark(string fullPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(fullPath));
            var json = JsonUtils.SerializeObject(new DataTransferModel
            {
                FullPath = fullPath
            });
            var body = StringUtils.StringToUTF8Bytes(json);
            SendRequestNoResponse(MNG_CMD_CODE_ADD_BOOKMARK, body);
        }

        public void SetPermission(string fullPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(fullPath));
            // The body is the raw path in UTF-8 rather than JSON, unlike GetShareLink,
            // ViewFileHistory and AddBookmark. ViewFolderRecentUpdates below uses the same form.
            SendRequestNoResponse(MNG_CMD_CODE_SET_PERMISSION, StringUtils.StringToUTF8Bytes(fullPath));
        }

        public void ViewFolderRecentUpdates(string folderPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(folderPath));
            SendRequestNoResponse(MNG_CMD_CODE_VIEW_FOLDER_RECENT_UPDATES, StringUtils.StringToUTF8Bytes(folderPath));
        }

        /// <summary>
        /// Only the file and folder paths of items are sent, split into two lists.
        /// </summary>
        public void CompressFiles(NSEItem[] items, NsFolderItem parentItem)
        {
            Preconditions.CheckArgument(items != null && items.Length > 0);
            var model = BuildCompressModel(items);
            var json = JsonUtils.SerializeObject(model);
            var body = StringUtils.StringToUTF8Bytes(json);
            SendRequestCheckResponse(MNG_CMD_CODE_COMPRESS_FILES, body);
        }

        private static CompressDataModel BuildCompressModel(NSEItem[] items)
        {
            var files = new List<string>();
            var folders = new List<string>();
            foreach (var item in items)
            {
                // Items that are neither NsFileItem nor NsFolderItem match no case and are left
                // out. For example, [file a, folder b, file c] gives files [a, c] and folders [b].
                switch (item)
                {
                    case NsFileItem fileItem:
                        files.Add(fileItem.FullPath);
                        break;
                    case NsFolderItem folderItem:
                        folders.Add(folderItem.FullPath);
                        break;
                }
            }
            return new CompressDataModel(files, folders);
        }

        public void ViewSandboxProperty()
        {
            SendRequestNoResponse(MNG_CMD_CODE_VIEW_SANDBOX_PROPERTY, StringUtils.StringToUTF8Bytes("{}"));
        }

        /// <summary>
        /// Uses the same streaming path as DownloadFileAsStream, with the thumbnail id, type, size
        /// and version sent in the JSON alongside the path.
        /// </summary>
        public FileStream GetThumbnailStream(string fullPath, string tblId, string tblType, long size, long version)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(fullPath));
            var json = JsonUtils.SerializeObject(new DataTransferModel
            {
                FullPath = fullPath,
                ThumbnailId = tblId,
                ThumbnailType = tblType,
                Size = size,
                Version = version
            });
            var body = StringUtils.StringToUTF8Bytes(json);
            var rqFrame = NamedPipeFrame.NewFrameWithBody(FRAME_TAG_MNG_OPERATION, MINT_CMD_CODE_GET_THUMBNAIL, body);
            return SendRequestAndGetResponseStream(rqFrame);
        }

        /// <summary>
        /// The ACL comes from the MINT_CMD_CODE_IS_FOLDER_PLACEHOLDER command, and the reply text
        /// is read as a decimal int.
        /// </summary>
        public int GetPathAcl(string fullPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(fullPath));
            int acl = DEFAULT_PATH_ACL;
            try
            {
                var json = JsonUtils.SerializeObject(new DataTransferModel
                {
                    FullPath = fullPath
                });
                var result = SendRequestWithResponse(MINT_CMD_CODE_IS_FOLDER_PLACEHOLDER, StringUtils.StringToUTF8Bytes(json));
                // TryParse writes 0 when it fails, so acl is set back to the default. A reply of
                // "5" yields 5, and a reply of "abc" yields 7.
                if (!int.TryParse(result, out acl))
                {
                    acl = DEFAULT_PATH_ACL;
                }
            }
            catch (Exception e)
            {
                // Any send or serialization failure is logged at Info and the default 7 is
                // returned. The argument check stays outside the try, so an empty path still
                // throws.
                _LOG.Info("Cannot query folder permission from desktop client:" + fullPath, e);
            }
            return acl;
        }

        public void SyncToLocal(long sndId)
        {
            // The sandbox id is sent as decimal text, so 42 becomes the UTF-8 bytes of "42".
            // CancelJoin and CancelSync use the same form.
            SendRequestNoResponse(MNG_CMD_CODE_SYNC_FOLDER_TO_LOCAL, StringUtils.StringToUTF8Bytes(sndId.ToString()));
        }

        public void CancelJoin(long sndId)
        {
            SendRequestNoResponse(MINT_CMD_CODE_CANCEL_JOIN, StringUtils.StringToUTF8Bytes(sndId.ToString()));
        }

        public void CancelSync(long sndId)
        {
            SendRequestNoResponse(MINT_CMD_CODE_CANCEL_SYNC, StringUtils.StringToUTF8Bytes(sndId.ToString()));
        }

        public void ViewSyncFolderBasicInfo(string absPath)
        {
            // absPath is sent as raw UTF-8 with no emptiness check in this method.
            SendRequestNoResponse(MINT_CMD_CODE_VIEW_SYNC_FOLDER_BASIC_INFO, StringUtils.StringToUTF8Bytes(absPath));
        }

        public void ShowDragDropPrompt()
        {
            SendRequestNoResponse(MINT_CMD_CODE_SHOW_DRAGDROP_PROMPT, StringUtils.StringToUTF8Bytes("{}"));
        }

        public void OpenRenleniaWebFromBrowser()
        {
            SendRequestNoResponse(MINT_CMD_CODE_OPEN_RENLENIA_WEB_FROM_BROWSER, StringUtils.StringToUTF8Bytes("{}"));
        }

        public void NotifyFileBeingOpened(NsFileItem fileItem)
        {
            // A null item is ignored without any request, while an item with an empty path fails
            // the argument check below.
            if (fileItem == null)
            {
                return;
            }
            var fullPath = fileItem.FullPath;
            Preconditions.CheckArgument(!string.IsNullOrEmpty(fullPath));
            var json = JsonUtils.SerializeObject(new DataTransferModel
            {
                FullPath = fullPath
            });
            SendRequestNoResponse(MINT_CMD_CODE_NOTIFY_FILE_BEING_OPENED, StringUtils.StringToUTF8Bytes(json));
        }
    }
}
