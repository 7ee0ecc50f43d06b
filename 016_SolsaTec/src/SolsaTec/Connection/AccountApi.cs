using System.Collections.Generic;
using System.IO;
using System.Net;
using Downstream;
using Renlenia.Common;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;

namespace App.Resources
{
    /// <summary>
    /// The account and server calls of the dialogs and the GUI, under the names they use. Each hands
    /// on to the request helpers: RenleniaRequestHelper (the same generation as these callers) and,
    /// for what it lacks, ApiEndpoints or RenleniaRequest with RenleniaNetManager.
    /// </summary>
    internal static class AccountApi
    {
        /// <summary>Id of the newest event of the sandbox on the server.</summary>
        internal static long GetLatestEventId(NSSandbox sandbox)
        {
            return ApiEndpoints.GetLatestEventId(sandbox);
        }

        /// <summary>The sandbox's events after <paramref name="firstId"/>, as commands.</summary>
        internal static SolsaTec.Exe.Downstream.DownstreamEventsResponse GetEvents(NSSandbox sandbox, long firstId)
        {
            return ApiEndpoints.FetchDownstreamEvents(sandbox, firstId);
        }

        /// <summary>The folder's children on the server.</summary>
        internal static List<SolsaTec.Commands.DownstreamObjectCommand> ListDirectory(RenleniaPath dir, string revisionToken)
        {
            return ApiEndpoints.ListDirectory(dir, revisionToken);
        }

        /// <summary>The Outlook add-in's name for <see cref="ListDirectory"/>.</summary>
        internal static List<SolsaTec.Commands.DownstreamObjectCommand> ListStats(RenleniaPath dir, string revisionToken)
        {
            return ApiEndpoints.ListDirectory(dir, revisionToken);
        }

        #region Sign-in and account

        public static UserLoginResponse Login(string userName, string password, string passcode) =>
            RenleniaRequestHelper.UserLogin(userName, password, passcode);

        public static UserLoginResponse ConsumerLoginWithPassword(string userName, string password, string passcode) =>
            RenleniaRequestHelper.UserLogin(userName, password, passcode);

        public static UserLoginResponse TrySessionLogin(string userName, string password, string passcode) =>
            RenleniaRequestHelper.UserLogin(userName, password, passcode);

        public static UserLoginResponse SignInViaPasscode(string userName, string password, string passcode) =>
            RenleniaRequestHelper.UserLogin(userName, password, passcode);

        public static UserLoginResponse LoginWithWeChatPasscode(string userName, string password, string passcode) =>
            RenleniaRequestHelper.UserLogin(userName, password, passcode);

        public static UserLoginResponse Authenticate(string userName, string password, string passcode) =>
            RenleniaRequestHelper.UserLogin(userName, password, passcode);

        /// <summary>
        /// Checks the password by signing in again; a wrong one throws.
        /// </summary>
        public static UserLoginResponse VerifyCredential(string userName, string password, string passcode) =>
            RenleniaRequestHelper.UserLogin(userName, password, passcode);

        /// <summary>
        /// Asks the server to send the second-factor passcode again.
        /// </summary>
        public static void Retry(string userName, string password) => ApiEndpoints.SendTfSms(userName, password);

        public static void RequestSMSViaAuthForm(string userName, string password) => ApiEndpoints.SendTfSms(userName, password);

        public static void SendExternalAuthEmail(string userName, string password) => ApiEndpoints.SendTfSms(userName, password);

        public static VerifyEmailResponse VerifyEmail(string email) => ApiEndpoints.VerifyEmail(email, new CaptchaInfo());

        public static void RequestPasscode(string phone) => ApiEndpoints.SendVerifyPhoneMessage(phone, new CaptchaInfo());

        public static void VerifyPhoneNum(string phone, string passcode) => ApiEndpoints.VerifyPhone(phone, passcode);

        public static UserInfoBean GetUserInfo() => RenleniaRequestHelper.GetUserInfo();

        public static UserInfoBean GetUserInfoBean() => RenleniaRequestHelper.GetUserInfo();

        public static UserInfoBean GetUInfoFromWeb() => RenleniaRequestHelper.GetUserInfo();

        public static UserInfoBean GetUserInfoAndSandboxInfoList() => RenleniaRequestHelper.GetUserInfo();

        public static UserMeteringBean ObtainUserMetering() => ApiEndpoints.GetUserMetering();

        public static EtpConfBean FetchEtpConf(string host, bool useSsl) =>
            RenleniaRequestHelper.GetEtpCustomizedConf(host, useSsl);

        public static void PingCometServer(EpServerInfo server) => RenleniaRequestHelper.PingCometServer(server);

        #endregion

        #region Contacts and sharing

        public static ContactList GetContactList() => RenleniaRequestHelper.GetUserContacts();

        public static ContactList GetAllInOne() => RenleniaRequestHelper.GetUserContacts();

        public static TeamGroupsBean GetTeamGroupInfo(int groupId) => RenleniaRequestHelper.BrowseTeamGroups(groupId);

        /// <summary>
        /// The share link of the object as it stands on the server.
        /// </summary>
        public static PublishedObjectInfo Publish(RenleniaPath path) => RenleniaRequestHelper.GetPublishedObjectInfo(path);

        public static PublishedObjectInfo Publish(RenleniaPath path, PublishedObjectInfo info) =>
            ApiEndpoints.PublishObject(path, info);

        public static PublishedObjectInfo SetPubObject(RenleniaPath path, PublishedObjectInfo info) =>
            ApiEndpoints.PublishObject(path, info);

        /// <summary>The Outlook add-in's name for <see cref="Publish(RenleniaPath, PublishedObjectInfo)"/>.</summary>
        public static PublishedObjectInfo PublishDocument(RenleniaPath path, PublishedObjectInfo info) =>
            ApiEndpoints.PublishObject(path, info);

        public static void SendShareEmail(RenleniaPath path, ICollection<string> recipients, bool ccToMyself,
            string body, ICollection<int> groupIds) =>
            RenleniaRequestHelper.PublishObjectByEmail(path, recipients, ccToMyself, body, groupIds);

        #endregion

        #region Files

        public static List<FileVersionObjectInfo> FetchFileHistory(RenleniaPath path) => RenleniaRequestHelper.GetFileHistory(path);

        /// <summary>
        /// Opens a version of the file on the server; smallFile marks a download below the size
        /// kept whole in memory and does not change the request.
        /// </summary>
        public static Stream Download(RenleniaPath path, long oldVersion, long newVersion, ref bool acceptDeltaStream,
            GetRange range, bool smallFile) =>
            RenleniaRequestHelper.DownloadFile(path, oldVersion, newVersion, ref acceptDeltaStream, range);

        /// <summary>
        /// Counts the bytes of a download and holds it to the speed limit.
        /// </summary>
        public static Stream GetDownloadStream(Stream stream) => RenleniaRequestHelper.WrapByMeterAndLimiter(stream, false);

        public static Stream DownloadFilter(Stream stream) => RenleniaRequestHelper.WrapByMeterAndLimiter(stream, false);

        public static Stream CreateCopyStream(Stream stream) => RenleniaRequestHelper.WrapByMeterAndLimiter(stream, stream is FileStream);

        public static DownstreamObjectEntityBean GetServiceEntry(NSSandbox sandbox, RenleniaPath path) =>
            ApiEndpoints.GetMetaData(sandbox, path);

        public static void CreateDirectory(SandboxIdentifier identifier, string path, ExAttribute exAttr) =>
            RenleniaRequestHelper.CreateDirectory(identifier, path, exAttr);

        public static List<string> GetFolderListing(SandboxIdentifier identifier, string dir, string objectType) =>
            RenleniaRequestHelper.ListDir(identifier, dir, objectType);

        public static CreateShortcutBean CreateShortcut(SandboxIdentifier identifier, string path) =>
            ApiEndpoints.CreateShortcut(identifier, path);

        #endregion

        #region Web edit

        /// <summary>The web-edit info of a file (lock and file addresses, whether it is a folder).</summary>
        public static SolsaTec.WebEdit.WebEditInfoBean GetInfo(string url)
        {
            var request = RenleniaRequest.MakeGetWebEditInfoRequest(url);
            using (var response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<SolsaTec.WebEdit.WebEditInfoBean>(response);
            }
        }

        public static Stream DownloadFile(string url) => RenleniaRequestHelper.DownloadWebEditFile(url);

        public static void UploadFileToServerWithProgress(string url, Stream stream, long length) =>
            RenleniaRequestHelper.UploadWebEditFile(url, stream, length);

        #endregion

        #region Sync engine (older handlers)

        public static UpdateMetaDataResult CreateFile(CreateFileParam param) => RenleniaRequestHelper.CreateFile(param);

        public static UpdateMetaDataResult ModifyFile(ModifyFileParam param) => RenleniaRequestHelper.ModifyFile(param);

        public static UpdateMetaDataResult CreateRemoteDirectory(RenleniaPath path) => RenleniaRequestHelper.CreateDirectory(path);

        public static UpdateMetaDataResult RenameObject(RenleniaPath newPath, RenleniaObject original) =>
            ApiEndpoints.RenameObject(newPath, original);

        public static UpdateMetaDataResult RenameObject(RenleniaPath newPath, RenleniaPath oldPath, long version) =>
            ApiEndpoints.MoveObject(newPath, oldPath, version);

        /// <summary>
        /// A file whose content is on the server under another path: the server copies it there.
        /// </summary>
        public static UpdateMetaDataResult UpdateMetaData(RenleniaPath destination, RenleniaPath source, long version) =>
            ApiEndpoints.CopyObject(destination, source, version);

        // The placeholder handler (PlaceholderSyncHandler) calls these three where its newer copy,
        // Downstream.UpstreamFileChangeHandler, calls RestoreFile, RenameObject and CopyObject.

        /// <summary>Brings back the server version of a file at its own path.</summary>
        public static UpdateMetaDataResult UpdateMetaDataForNewFile(RenleniaPath destination, RenleniaPath source, long version) =>
            ApiEndpoints.RestoreFile(destination, source, version);

        /// <summary>The server object of a moved placeholder moves with it (a rename on the server).</summary>
        public static UpdateMetaDataResult UpdateMetaDataForNewFile(RenleniaPath destination, RenleniaObject original) =>
            ApiEndpoints.RenameObject(destination, original);

        /// <summary>The server object is copied to the new path; the original stays.</summary>
        public static UpdateMetaDataResult UpdateMetaDataForRenamedFile(RenleniaPath destination, RenleniaPath source, long version) =>
            ApiEndpoints.CopyObject(destination, source, version);

        public static void DeleteObject(RenleniaObject renleniaObject) => RenleniaRequestHelper.DeleteObject(renleniaObject);

        public static void DeleteRemoteObject(RenleniaObject renleniaObject) => RenleniaRequestHelper.DeleteObject(renleniaObject);

        public static DownstreamObjectEntityBean GetDownstreamObject(NSSandbox sandbox, RenleniaPath path) =>
            ApiEndpoints.GetMetaData(sandbox, path);

        public static DownstreamObjectEntityBean GetChildInfo(NSSandbox sandbox, RenleniaPath path) =>
            ApiEndpoints.GetMetaData(sandbox, path);

        public static Stream DownloadObject(RenleniaPath path, long oldVersion, long newVersion, ref bool acceptDeltaStream,
            GetRange range, bool smallFile) =>
            RenleniaRequestHelper.DownloadFile(path, oldVersion, newVersion, ref acceptDeltaStream, range);

        public static Stream GetFileStream(RenleniaPath path, long oldVersion, long newVersion, ref bool acceptDeltaStream,
            GetRange range, bool smallFile) =>
            RenleniaRequestHelper.DownloadFile(path, oldVersion, newVersion, ref acceptDeltaStream, range);

        public static Stream WrapResponseStream(Stream stream, bool localStream) => RenleniaRequestHelper.WrapByMeterAndLimiter(stream, localStream);

        public static Stream WrapTransferStream(Stream stream) => RenleniaRequestHelper.WrapByMeterAndLimiter(stream, true);

        public static Stream GetFileThumbnailStream(string objectKey, string thumbnailSpec) =>
            ApiEndpoints.GetThumbnailStream(objectKey, thumbnailSpec);

        #endregion

        #region The local object index

        public static void AddObject(RenleniaObject renleniaObject) => RenleniaRequestHelper.InsertToLocalDB(renleniaObject);

        public static void SaveObject(RenleniaObject renleniaObject) => RenleniaRequestHelper.InsertToLocalDB(renleniaObject);

        public static void CommitObject(RenleniaObject renleniaObject) => RenleniaRequestHelper.InsertToLocalDB(renleniaObject);

        public static void NSObjectsCommit(RenleniaObject renleniaObject) => RenleniaRequestHelper.InsertToLocalDB(renleniaObject);

        public static void ReplaceObject(RenleniaObject oldObject, RenleniaObject newObject) =>
            RenleniaRequestHelper.ReplaceDBRecord(oldObject, newObject);

        public static void UpdateObject(RenleniaObject oldObject, RenleniaObject newObject) =>
            RenleniaRequestHelper.ReplaceDBRecord(oldObject, newObject);

        /// <summary>
        /// Stores the object, over the local one when there is one.
        /// </summary>
        public static void SaveOrUpdate(RenleniaObject localObject, RenleniaObject newObject)
        {
            if (localObject == null)
            {
                RenleniaRequestHelper.InsertToLocalDB(newObject);
            }
            else
            {
                RenleniaRequestHelper.ReplaceDBRecord(localObject, newObject);
            }
        }

        public static void Delete(RenleniaObject localObject) => RenleniaRequestHelper.DeleteFromLocalDB(localObject);

        public static void NSObjectsDelete(RenleniaObject localObject) => RenleniaRequestHelper.DeleteFromLocalDB(localObject);

        #endregion

        #region Account (registration, state)

        public static void SendPin(string phone) => ApiEndpoints.SendVerifyRegPhoneMessage(phone, new CaptchaInfo());

        /// <summary>
        /// Registers a new account (phone and its code may be null) and returns the session token
        /// the server hands the new account.
        /// </summary>
        public static string Signup(string userName, string password, string nickName, string phone, string phoneCode) =>
            ApiEndpoints.Signup(userName, password, nickName, phone, phoneCode).Token;

        public static UserInfoBean GetAccountInfo() => RenleniaRequestHelper.GetUserInfo();

        public static UserInfoBean GetServerData() => RenleniaRequestHelper.GetUserInfo();

        /// <summary>
        /// The driver's question (pipe code 0x22): this client runs from the install folder, the folder
        /// IntegrityDetectionHelper also compares the running version with.
        /// </summary>
        internal static bool IsInstallInstance() =>
            string.Equals(Path.GetFullPath(System.Windows.Forms.Application.StartupPath).TrimEnd('\\', '/'),
                Path.GetFullPath(SyvoNor.Utils.DirectoryUtils.RENLENIA_INSTALL_DIR).TrimEnd('\\', '/'),
                System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A user is signed in on this client: the session's identity could be read.
        /// </summary>
        public static bool IsLoggedIn()
        {
            try
            {
                return !string.IsNullOrEmpty(SolsaTec.Context.RuntimeContext.GetContext().UserName);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        #endregion

        #region Sync folders

        public static SandboxInfo AddSandbox(string name, string desc, SandboxACL acl) =>
            RenleniaRequestHelper.CreateSyncFolder(name, desc, acl);

        public static SandboxInfo CreateSandbox(string name, string desc, SandboxACL acl, bool option) =>
            ApiEndpoints.CreateSyncFolder(name, desc, acl, option);

        /// <summary>
        /// Makes a new sync folder in place of the given one, which is gone from the server.
        /// </summary>
        public static SandboxInfo CreateSyncFolder(SandboxIdentifier replaced, string name, string desc, SandboxACL acl) =>
            RenleniaRequestHelper.CreateSyncFolder(name, desc, acl);

        public static SandboxInfo UpdateSandbox(SandboxIdentifier sandbox, string name, string desc, SandboxACL acl) =>
            RenleniaRequestHelper.UpdateSyncFolder(sandbox.ID, sandbox.Magic, name, desc, acl);

        public static SandboxInfo UpdateSyncFolder(SandboxIdentifier sandbox, string name, string desc, SandboxACL acl, bool doNotSync) =>
            ApiEndpoints.UpdateSyncFolder(sandbox, name, desc, acl, doNotSync);

        public static SyncFolderDetailBean Get(SandboxIdentifier sandbox) =>
            RenleniaRequestHelper.GetSyncFolderDetail(sandbox.ID, sandbox.Magic);

        public static SyncFolderDetailBean GetSyncFolderDetailBean(SandboxIdentifier sandbox) =>
            RenleniaRequestHelper.GetSyncFolderDetail(sandbox.ID, sandbox.Magic);

        /// <summary>
        /// Throws if the sync folder is not on the server any more.
        /// </summary>
        public static void CheckSandbox(SandboxIdentifier sandbox) =>
            RenleniaRequestHelper.GetSyncFolderDetail(sandbox.ID, sandbox.Magic);

        public static bool QuitSandbox(SandboxIdentifier sandbox) => RenleniaRequestHelper.DeleteSyncFolder(sandbox.ID, sandbox.Magic);

        public static bool DeleteOnServer(SandboxIdentifier sandbox) => RenleniaRequestHelper.DeleteSyncFolder(sandbox.ID, sandbox.Magic);

        /// <summary>
        /// The access list of a path below a sync folder's root.
        /// </summary>
        public static SubPathAcl GetSubPathAcl(RenleniaPath path)
        {
            var request = RenleniaRequest.MakeGetPathAclRequest(path.Sandbox.Identifier, path.ToRenleniaPath(),
                RenleniaRequestHelper.GetAuthorizationHeader());
            using (var response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<SubPathAcl>(response);
            }
        }

        /// <summary>
        /// Sets the access list of a path below a sync folder's root; name and description stay.
        /// </summary>
        public static void AddToSandbox(RenleniaPath path, SandboxACL acl) =>
            RenleniaRequestHelper.UpdateSyncFolder(path.Sandbox.ID, path.Sandbox.Magic, null, null, acl, path.ToRenleniaPath());

        #endregion
    }
}
