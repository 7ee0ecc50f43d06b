/*
 * Serves a named pipe that takes requests to upload a local pst file to the network drive and
 * answers with the uploaded version. The constructor first makes sure an object table exists for
 * the cache directory and the manifest directory under the Outlook sandbox. Each request is
 * checked, its UTF-8 body is decoded and it is dispatched by code. An upload request is parsed as
 * JSON, the file is uploaded or synced, and then the server is queried again for the object's
 * version, which is returned as UTF-8 JSON. Exceptions from the upload and version steps are
 * logged and answered with CODE_FAILURE.
 */
namespace App.Resources
{
    using System;
    using System.IO;
    using System.Text;
    using log4net;
    using SolsaTec.Common;
    using SolsaTec.Context;
    using SolsaTec.DAO;
    using SolsaTec.Helpers;
    using SolsaTec.NamedPipeServerImpl;
    using SolsaTec.OutlookAddIn;
    using SolsaTec.Shared;
    using SyvoNor.NamedPipe;
    using SyvoNor.Utils;
    using MileBex.Models;
    using PstBackupTool;

    /// <summary>
    /// 处理来自addin的上传pst文件的请求
    /// 构建UpstreamFileChangeCommand等，再交由上传处理器处理
    /// </summary>
    internal class AttachmentUploadPipeServer : AbstractNamedPipeServer
    {
        //from Outlook

        /// <summary>
        /// 上传pst文件到网盘，请求体为UploadPstFileInfo的JSON（UTF-8），成功时返回版本号
        /// </summary>
        private const byte CODE_UPLOAD_PST_FILE_REQ = 0x27;

        /// <summary>
        /// pst缓存目录
        /// </summary>
        public readonly string CachePath = Config.PST_CACHE_PATH;

        /// <summary>
        /// pstbackup tool所使用的manif存放目录
        /// </summary>
        public readonly string ManifestDirectory = Config.PSTBACKUP_MANIF_DIR;

        /// <summary>
        /// Response code for success; when a body is present, it is the UTF-8 JSON of a VersionNum.
        /// </summary>
        private const byte CODE_SUCCESS_WITH_BODY = 0x30;

        /// <summary>
        /// Response code sent with an empty body when the upload or the version lookup throws.
        /// </summary>
        private const byte CODE_FAILURE = 0x40;

        private static ILog logger = LogManager.GetLogger(typeof(OutlookAddInPipeServer));

        public static string PipeName = "\\\\.\\pipe\\39459e619a2957b0840a5a6b2a105b94";

        /// <summary>
        /// The base constructor receives the pipe name before Init runs, so table setup happens
        /// once per instance, during construction.
        /// </summary>
        public AttachmentUploadPipeServer() : base(PipeName)
        {
            this.Init();
        }

        private void Init()
        {
            this.SanitizeManifDir(CachePath);
            this.SanitizeManifDir(ManifestDirectory);
        }

        /// <summary>
        /// Derives the object table name from the Outlook sandbox id, its magic value and the given
        /// directory, and creates the table only if it does not exist yet; a second call for the
        /// same directory does nothing.
        /// </summary>
        private void SanitizeManifDir(string dir)
        {
            var sId = AttachmentUploadContext.Instance.OutlookSandboxId;

            String objTableName = NSSandboxDAO.GetObjectTableName(
                new NSSandbox(
                    sId.ID,
                    sId.Magic,
                    dir));

            if (RenleniaObjectDAO.IsTableExist(objTableName))
            {

                return;
            }

            CreateNewObjTable(objTableName);
        }

        private void CreateNewObjTable(string objTableName)
        {
            object ret = RenleniaDb.Instance.ExecuteSQLNonQuery<object>(
                RenleniaObjectDAO.CreateObjectTableOp(objTableName), false);
        }
        protected override SyvoNor.NamedPipe.NamedPipeFrame ProcessRequest(
            SyvoNor.NamedPipe.NamedPipeFrame request)
        {
            // Null and invalid frames throw instead of getting a reply frame.
            Preconditions.CheckNotNull(request, "request");

            if (!request.IsValid())
            {
                throw new ArgumentException("invalid request message");
            }

            //解析参数
            String args = request.Body == null ? null : 
                Encoding.UTF8.GetString(request.Body);

            // A null body stays null, and the upload handler treats it like an empty string. Only
            // CODE_UPLOAD_PST_FILE_REQ is handled; any other code throws ArgumentException.
            switch (request.Code)
            {
                case CODE_UPLOAD_PST_FILE_REQ:
                    return processUploadPstFileRequest(request.MagicNumber, args);
                default:
                    throw new ArgumentException("undefined code: " + request.Code);
            }
        }

        /// <summary>
        /// 解析上传请求并上传pst文件，成功时返回PstBackupTool.VersionNum
        /// </summary>
        /// <param name="magicNumber"></param>
        /// <param name="cmdArgs"></param>
        /// <returns></returns>
        private NamedPipeFrame processUploadPstFileRequest(byte magicNumber, String cmdArgs)
        {
            // A missing or empty body uploads nothing and gets an empty frame with the success
            // code. Every reply reuses the request's magic number.
            if (!String.IsNullOrEmpty(cmdArgs))
            {
                // Deserialization runs outside the try block, so malformed JSON throws out of this
                // method instead of producing a CODE_FAILURE frame.
                UploadPstFileInfo info = JsonUtils.DeserializeObject<UploadPstFileInfo>(cmdArgs);
                try
                {
                    string pstPathAbs = info.FilePath;
                    string uploadDestPath = info.UploadDestPath;
                    UploadFile(pstPathAbs, uploadDestPath);
                    // The version is read only after UploadFile returns. When UploadFile skips an
                    // ignored path or a matching hash, the version the server already holds is
                    // returned.
                    VersionNum ver = GetVersion(pstPathAbs, uploadDestPath);
                    string retMessage = JsonUtils.SerializeObject(ver);
                    byte[] retMessageInUTF8 = Encoding.UTF8.GetBytes(retMessage);
                    return NamedPipeFrame.NewFrameWithBody(
                        magicNumber, CODE_SUCCESS_WITH_BODY, retMessageInUTF8);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    return NamedPipeFrame.NewEmptyFrame(magicNumber, CODE_FAILURE);
                }
            }
            else
            {
                return NamedPipeFrame.NewEmptyFrame(magicNumber, CODE_SUCCESS_WITH_BODY);
            }
        }

        /// <summary>
        /// 获取已上传pst文件的版本号
        /// </summary>
        /// <param name="pstPathAbs">本地pst文件的绝对路径</param>
        /// <param name="uploadDestPath">上传目标路径</param>
        /// <returns>版本号</returns>
        public VersionNum GetVersion(string pstPathAbs, string uploadDestPath)
        {
            // Builds the same remote path that UploadFile uses and reads the downstream object; an
            // exception here goes to the caller, which answers CODE_FAILURE.
            RenleniaPath pstVer = RenleniaPath.FromObjectNotSynced(
                AttachmentUploadContext.Instance.OutlookSandboxId, pstPathAbs, uploadDestPath);
            DownstreamObjectEntityBean ver = AccountApi.GetDownstreamObject(
                pstVer.Sandbox, pstVer);
            return new VersionNum()
            {
                Version = ver.version,
            };
        }

        protected void UploadFile(string pstPathAbs, string uploadDestPath)
        {
            RenleniaPath pstFile = RenleniaPath.FromObjectNotSynced(
                AttachmentUploadContext.Instance.OutlookSandboxId, pstPathAbs, uploadDestPath);
            // Ignored paths are logged and return without error, so the caller still goes on to
            // look up and return a version.
            if (RenleniaPathHelper.IsIgnoredFSObject(pstFile))
            {
                logger.WarnFormat("忽略的路径, pstPath:{0}", pstFile);
                return;
            }

            DownstreamObjectEntityBean pstUploadedBean = null;
            try
            {
                // Any lookup error is swallowed and handled like an object that is not on the
                // server yet, so the upload goes ahead.
                pstUploadedBean = AccountApi.GetDownstreamObject(pstFile.Sandbox, pstFile);
            }
            catch (Exception)
            {
            }

            //版本文件存在, 则直接判断hash是否匹配, 匹配则跳出提交
            if (pstUploadedBean != null &&
                (pstUploadedBean.hash != null))
            {
                // If the remote object has a hash equal to the local content hash, nothing is
                // uploaded. This check reads the whole local file before the upload reads it
                // again.
                if (HashMatches(pstFile, pstUploadedBean.hash))
                {
                    return;
                }
            }

            // The fingerprint is taken before the stream is opened, and both are handed to
            // whichever uploader runs.
            FileFingerprint pstFingerPrint = new FileFingerprint(pstPathAbs);

            try
            {
                // The local object record picks the path. With no record, the whole file is queued
                // as a new change at the tail of the execution queue; with a record,
                // FileUploadSyncer syncs against it. The stream is closed when either one returns.
                RenleniaObject pstObj = RenleniaObjectDAO.GetObject(pstFile);
                using (FileStream fs = File.OpenRead(pstPathAbs))
                {
                    /* 生成upstream command, 由于pst文件可能尚未上传，此时应当上传pst整个文件 */
                    if (pstObj == null)
                    {
                        UpstreamCommandDestination dest =
                            UpstreamCommandDestination.ExecutionQueueTail;
                        UpstreamCommand uploadBackupedPSTCommand =
                            new UpstreamFileChangeCommand(pstFile, dest);
                        UploadHandler uploadHandler =
                            new UploadHandler();
                        uploadHandler.Execute(
                            uploadBackupedPSTCommand, fs, pstPathAbs, pstFingerPrint);
                    }
                    else
                    {
                        FileUploadSyncer uploadSyncer =
                            new FileUploadSyncer();
                        uploadSyncer.SyncFile(
                            fs, pstPathAbs, pstFingerPrint, pstObj);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the local and target paths, then rethrows so that the request handler
                // answers CODE_FAILURE.
                logger.Warn("upload pst failed, pst: " + pstPathAbs + ", target: " + pstFile.ToRenleniaPath() + "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// 判断本地路径的PST 与远端的PST是否匹配
        /// </summary>
        /// <param name="filePath">本地pst文件路径</param>
        /// <param name="remoteHash">远端hash</param>
        /// <returns></returns>
        protected bool HashMatches(RenleniaPath filePath, String remoteHash)
        {
            // Hashes the entire file at the path's absolute form and compares the Base64 digest
            // with remoteHash using exact, case-sensitive string equality.
            using (var fs = File.OpenRead(filePath.ToAbsolutePath()))
            {
                ContentHasher hasher = ContentHasher.Create(fs);
                hasher.ProcessStream();

                return remoteHash.Equals(hasher.Digest.HashBase64);
            }
        }
    }
}
