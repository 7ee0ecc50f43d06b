/*
 * Builds descriptions of HTTP requests for the server's command endpoints, which the networking
 * layer then sends. Each public static factory starts from MakePostRequestWithEpServer, which
 * picks the host from EndPointManager and appends a URL-encoded query string, usually carrying the
 * sandbox id and magic in hex. The factory then fills in the body, either as JSON through
 * EmbedString, as a UTF-8 text body, or as a stream through BuildRequestWithCompression. Last, it
 * sets the session header, encoding headers and timeouts. Login, signup and some verification
 * requests also get an HMAC signature header, computed over the body once that body is final.
 * Callers read the result through getters, and the nested entity classes fix the JSON field names.
 */
using App.Resources;
using log4net;
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.LongPolling;
using SolsaTec.Shared;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.Net;

namespace SolsaTec.Connection
{
    /**
     * HTTP request object.
     * Only support GET or POST now
     */
    public class RenleniaRequest
    {
        // HTTP Request URL
        private String mRequestURL;
        // Content type
        private String mContentType;
        // Accept-Encoding
        private String mAcceptEncodingHeader;
        // Method
        private String mMethod;
        // Entity
        private byte[] mEntity;
        // Authorization header
        private String mAuthorizationHeader;
        // Content-Encoding header
        private String mContentEncoding;
        // Entity published as stream
        private Stream mStream;
        // Read-write timeout limits in milliseconds
        private int mReadWriteTimeOut = TIMEOUT;
        // Timeout limits in milliseconds
        private int mTimeout = READ_WRITE_TIMEOUT;

        /// <summary>
        /// Byte count of the upload stream, set only by BuildRequestWithCompression. ContentLength
        /// reports it only when there is no byte entity and a stream is set, so it should match
        /// what the stream will actually yield.
        /// </summary>
        private long mBytesInStream;
        /// <summary>
        /// Extra headers beyond the dedicated ones. The getter hands out this live dictionary, so
        /// the signing factories add the client signature here after the body is final, and callers
        /// can still add more before sending.
        /// </summary>
        private readonly Dictionary<string, string> mCustomHeaders = new Dictionary<string, string>();

        /// <summary>
        /// Logger for this request type; nothing in the shown code writes to it.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(RenleniaNetManager));
        /// <summary>
        /// ASCII bytes of a fixed string, used as the key for every client signature header built
        /// in this class.
        /// </summary>
        private static readonly byte[] HMAC_KEY = Encoding.ASCII.GetBytes("CLIENT_SIGNATURE_KEY_PLACEHOLDER");

        /// <summary>
        /// Set by EmbedString on every request whose body is a serialized JSON object.
        /// </summary>
        public const String CONTENT_TYPE_JSON = "application/json; charset=UTF-8";
        /// <summary>
        /// Used when the body is raw UTF-8 text: a single path, a newline-separated path list, a
        /// block list, or an empty body.
        /// </summary>
        public const String CONTENT_TYPE_UTF8_PLAIN_TEXT = "text/plain; charset=UTF-8";
        /// <summary>
        /// Content type that BuildRequestWithCompression gives every streamed upload, whether or
        /// not the stream is compressed.
        /// </summary>
        public const String CONTENT_TYPE_OCTET_STREAM = "application/octet-stream";
        public const String CONTENT_TYPE_DELTA_STREAM = "application/delta-data";

        /// <summary>
        /// The only method value any factory here assigns; METHOD_GET is declared but never set by
        /// a factory.
        /// </summary>
        public const String METHOD_POST = "POST";
        public const String METHOD_GET = "GET";

        // WriteMetaData request entity
        public const String OPERATION_ADD = "add";
        /// <summary>
        /// Operation names checked by MakeWriteObjectMetaRequest. Add and edit on a file need
        /// content identifiers, while rename, move and copy need a source path.
        /// </summary>
        public const String OPERATION_EDIT = "edit";
        public const String OPERATION_DELETE = "delete";
        public const String OPERATION_RENAME = "rename";
        public const String OPERATION_MOVE = "move";
        public const String OPERATION_COPY = "copy";
        public const String OPERATION_OVERWRITE = "overwrite";
        /// <summary>
        /// Object type values. Only OBJECT_TYPE_FILE changes validation in
        /// MakeWriteObjectMetaRequest.
        /// </summary>
        public const String OBJECT_TYPE_FILE = "file";
        public const String OBJECT_TYPE_DIRECTORY = "directory";

        /// <summary>
        /// Query parameter names that CreateSandboxParam fills with the sandbox id and magic, both
        /// as hex strings.
        /// </summary>
        public const String SANDBOX_ID = "sndId";
        public const String SANDBOX_MAGIC = "sndMagic";

        /// <summary>
        /// Values used both for the Content-Encoding of bodies sent and for the Accept-Encoding of
        /// responses wanted.
        /// </summary>
        public const String GZIP_COMPRESSION = "gzip";
        public const String DEFLATE_COMPRESSION = "deflate";

        /// <summary>
        /// Response header names exposed for code that reads replies; no factory here sends them.
        /// </summary>
        public const String MORE_DATA_HEADER = "x-more-data";
        public const String LATEST_EVENTID_HEADER = "x-latest-event";

        /// <summary>
        /// Header that carries the HMAC of the body. It is added only after EmbedString, so it
        /// covers the exact bytes that will be sent.
        /// </summary>
        public const string CLIENT_SIGNATURE_HEADER = "X-Client-Signature";

        /// <summary>
        /// Path suffixes appended after the scheme and host, before any query string. Each factory
        /// uses one of them, and some are shared; for example, URI_WRITE_META serves metadata
        /// writes, directory creation and file upload.
        /// </summary>
        private const String URI_LOGIN = "/cmd/desktopLoginV1";
        private const String URI_SIGNUP = "/cmd/signupV3";
        private const String URI_VERIFY_EMAIL = "/cmd/verifyEmailV2";
        private const String URI_ATTACH_MACHINE = "/cmd/attachMachineV1";
        private const String URI_DETTACH_MACHINE = "/cmd/dettachMachineV1";
        private const String URI_WRITE_META = "/cmd/writeObjectMetaV1";
        private const String URI_CHECK_BLOCKLIST = "/cmd/checkBlockListV1";
        private const String URI_CHECK_BLOCK = "/cmd/checkBlockV1";
        private const String URI_STORE_BLOCKLIST = "/cmd/storeBlockListV1";
        private const String URI_STORE_BLOCK = "/cmd/storeBlockV1";
        private const String URI_STORE_FULLOBJ = "/cmd/storeFullObjectV1";
        private const String URI_STORE_MMEDIA = "/cmd/storeMMediaV1";
        private const String URI_STORE_DELTAOBJ = "/cmd/storeDeltaObjectV1";
        private const String URI_GET_OBJECT = "/cmd/getObjectV1";
        private const String URI_LIST_DIR = "/cmd/listDirV1";
        private const String URI_GET_METADATA = "/cmd/getMetaDataV1";
        private const String URI_BATCH_GET_METADATA = "/cmd/batchGetMetaDataV2";
        private const String URI_GET_EVENTS = "/cmd/getEventsV4";
        private const String URI_GET_LATEST_EVENTID = "/cmd/getLatestEventIdV1";
        private const String URI_PUB_OBJECT = "/cmd/pubObjectV1";
        private const String URI_PUB_OBJECT_BY_EMAIL = "/cmd/pubObjectByEmailV1";
        private const String URI_GET_COLDIR_INFO = "/cmd/getColDirInfoV1";
        private const String URI_UPDATE_COLDIR = "/cmd/updateColDirV1";
        private const String URI_GET_PUB_OBJECT = "/cmd/getPubObjectV2";
        private const String URI_GET_USERINFO = "/cmd/getUserInfoV2";
        private const String URI_GET_METERING = "/cmd/getMetering";
        private const String URI_CREATE_SANDBOX = "/cmd/createSandboxV1";
        private const String URI_UPDATE_SANDBOX = "/cmd/updateSandboxV1";
        private const String URI_GET_SANDBOX_DETAIL = "/cmd/getSandboxDetailV1";
        private const String URI_GET_PATH_ACL = "/cmd/getPathAclBySubAdmin";
        private const String URI_UPDATE_PATH_ACL = "/cmd/updatePathAclBySubAdmin";
        private const String URI_BROWSE_VERSIONS = "/cmd/browseVersionsV1";
        private const String URI_GET_CONTACTS = "/cmd/getContactsV1";
        private const string URI_GET_TEAM_GROUPS = "/cmd/browseTeamGroupsV1";
        private const String URI_DELETE_SANDBOX = "/cmd/deleteSandboxV1";
        private const String URI_GET_ETP_CONF = "/cmd/getEtpConfV1";
        private const String URI_UPDATE_FILE_LOCK = "/cmd/updateFileLockV1";
        private const String URI_GET_PUB_OBJECT_BY_KEY = "/cmd/getPubObjectByKey";
        private const string URI_IDENIAL_VERSION = "/cmd/getIdenticialObjectVersionV1";
        private const string URI_SEND_TF_SMS = "/cmd/sendTfSms";
        private const string URI_SUBMIT_UNIVERSE_COPY = "/cmd/submitUniversalCopyV1";
        private const String URI_CREATE_SHORTCUT = "/cmd/createShortcutV1";

        //mcmd
        private const string URI_GET_THUMBNAIL = "/mcmd/getThumbnail";

        // misc
        private const String URI_SEND_VERIFY_PHONE_MSG = "/cmd/sendVerifyRegPhoneMsgV2";
        private const String URI_VERIFY_PHONE = "/cmd/verifyPhoneV1";

        // move whole dir
        private const string URI_MOVE_OBJECTS_UNDER_DIR = "/cmd/moveObjectsUnderDirV1";

        // restore file
        private const string URI_RESTORE_FILE = "/cmd/restoreFilesV1";

        // copy progress
        private const string URI_COPY_PROGRESS = "/cmd/copyProgressV1";

        // check latest renlenia version
        private const string URI_GET_LATEST_RENLENIA_VERSION = "/static/exe/latestVersion";

        /// <summary>
        /// Sent to EndPointManager's comet server instead of the app server; see
        /// MakePollingRequest.
        /// </summary>
        private const string URI_SUBSCRIBE_V2 = "/subscribeV2";

        /// <summary>
        /// Sent to whichever server the caller passes to MakeHttpPingRequest.
        /// </summary>
        private const string URI_HTTP_PING = "/httpPingV1";

        /// <summary>
        /// Floor in milliseconds for the upload timeout formulas; uploads never get less than this.
        /// </summary>
        private const int READ_WRITE_TIMEOUT = 120000;
        private const int TIMEOUT = 300000;
        /// <summary>
        /// Read-write timeout for the long-polling subscribe request, set in MakePollingRequest.
        /// </summary>
        private const int READ_WRITE_TIMEOUT_POLLING = 150000;

        /// <summary>
        /// Private, so every instance comes from a factory below, and fields are written only
        /// inside this class.
        /// </summary>
        private RenleniaRequest() { }

        public static RenleniaRequest MakeLoginRequest(String userName, String password, String tfPasscode)
        {
            // The body carries username and password as UTF-8 byte arrays, not strings. The
            // optional two-factor passcode stays a plain string and is left out when it is null or
            // empty.
            RenleniaRequest request = MakePostRequestWithEpServer(URI_LOGIN, null);
            Dictionary<String, Object> entityMap = new Dictionary<string, object>(3);
            entityMap.Add("username", StringUtils.StringToUTF8Bytes(userName));
            entityMap.Add("passwd", StringUtils.StringToUTF8Bytes(password));
            if (!String.IsNullOrEmpty(tfPasscode))
            {
                entityMap.Add("tfPasscode", tfPasscode);
            }

            // Signing must come after EmbedString: the HMAC is computed from request.Entity, so
            // changing the body after this line would make the header not match what is sent.
            EmbedString(request, entityMap);
            request.CustomHeaders.Add(CLIENT_SIGNATURE_HEADER, StringUtils.ToHMACSHA256(request.Entity, HMAC_KEY));
            return request;
        }

        public static RenleniaRequest MakeSendTfSmsRequest(String userName, String password)
        {
            // Same byte-array username and password body as login, but with no signature header
            // and no session header.
            RenleniaRequest request = MakePostRequestWithEpServer(URI_SEND_TF_SMS, null);
            Dictionary<String, Object> entityMap = new Dictionary<string, object>(2);
            entityMap.Add("username", StringUtils.StringToUTF8Bytes(userName));
            entityMap.Add("passwd", StringUtils.StringToUTF8Bytes(password));

            EmbedString(request, entityMap);
            return request;
        }

        public static RenleniaRequest MakeVerifyEmailRequest(String email)
        {
            // No query string and no session; the body is only the email address, and it is signed
            // like login.
            RenleniaRequest request = MakePostRequestWithEpServer(URI_VERIFY_EMAIL, null);
            Dictionary<String, String> entityMap = new Dictionary<string, string>() {
                {"email", email},
            };
            EmbedString(request, entityMap);
            request.CustomHeaders.Add(CLIENT_SIGNATURE_HEADER, StringUtils.ToHMACSHA256(request.Entity, HMAC_KEY));
            return request;
        }

        public static RenleniaRequest MakeSignupRequest(String userName, String password,
        String nickName, String phoneNumber, String passcode)
        {
            // Unlike login, all fields here are plain strings. nickName is added only when it is
            // non-empty, and the other four are always sent even if null.
            RenleniaRequest request = MakePostRequestWithEpServer(URI_SIGNUP, null);
            Dictionary<String, String> entityMap = new Dictionary<string, string>(3);
            entityMap.Add("username", userName);
            entityMap.Add("passwd", password);
            entityMap.Add("phoneNumber", phoneNumber);
            entityMap.Add("passcode", passcode);
            if (!String.IsNullOrEmpty(nickName))
            {
                entityMap.Add("nickName", nickName);
            }

            EmbedString(request, entityMap);
            request.CustomHeaders.Add(CLIENT_SIGNATURE_HEADER, StringUtils.ToHMACSHA256(request.Entity, HMAC_KEY));
            return request;
        }

        /// <summary>
        /// Machine names and user name go as UTF-8 byte arrays in an AttachMachineEntity body. The
        /// session header is set last; EmbedString does not touch it.
        /// </summary>
        public static RenleniaRequest MakeAttachMachineRequest(String userName, String machineName, String xSessionHeader)
        {
            var request = MakePostRequestWithEpServer(URI_ATTACH_MACHINE, null);
            AttachMachineEntity reqEntity = new AttachMachineEntity();
            reqEntity.userName = StringUtils.StringToUTF8Bytes(userName);
            reqEntity.machineName = StringUtils.StringToUTF8Bytes(machineName);
            EmbedString(request, reqEntity);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Same shape as the attach request, using the detach endpoint and DettachMachineEntity.
        /// </summary>
        public static RenleniaRequest MakeDettachMachineRequest(String userName, String machineName, String xSessionHeader)
        {
            var request = MakePostRequestWithEpServer(URI_DETTACH_MACHINE, null);
            DettachMachineEntity reqEntity = new DettachMachineEntity();
            reqEntity.userName = StringUtils.StringToUTF8Bytes(userName);
            reqEntity.machineName = StringUtils.StringToUTF8Bytes(machineName);
            EmbedString(request, reqEntity);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Validates the parameters before any URL is built. A missing path, operation, object type
        /// or session header throws ArgumentNullException, and so do the operation-specific rules
        /// below. A bad call therefore never yields a half-built request.
        /// </summary>
        public static RenleniaRequest MakeWriteObjectMetaRequest(WriteMetaDataParams param, String xSessionHeader)
        {
            if (param.renleniaPath == null ||
                param.operation == null ||
                param.objectType == null ||
                xSessionHeader == null)
            {
                throw new ArgumentNullException("path " + param.renleniaPath +
                        " operation " + param.operation + " object type " +
                        param.objectType + " sesscion header " + xSessionHeader);
            }
            // operation is declared together with objectType and assigned on the next line.
            String objectType = param.objectType, operation;
            operation = param.operation;
            // For file add or edit, && binds tighter than ||. The check therefore throws when the
            // hash is null, or when the block list, full object and delta object names are all
            // null. One of the three is enough; for example, a hash plus only fullObjectNameBase64
            // passes.
            if (objectType.Equals(OBJECT_TYPE_FILE))
            {
                if (operation.Equals(OPERATION_ADD) ||
                         operation.Equals(OPERATION_EDIT))
                {
                    // Object type == file which operation is add or edit must have
                    // hash, blocklist, and size fields
                    if (param.sha256HashBase64 == null ||
                        param.blockListNameBase64 == null &&
                        param.fullObjectNameBase64 == null &&
                        param.deltaObjectNameBase64 == null)
                    {
                        throw new ArgumentNullException("Present file object should contain "
                            + "valid hash, block list, size, fullobject and deltaobject");
                    }
                }
            }
            // This check runs for any object type, so a directory rename, move or copy also needs
            // origRenleniaPath.
            if (operation.Equals(OPERATION_RENAME) ||
                operation.Equals(OPERATION_MOVE) ||
                operation.Equals(OPERATION_COPY))
            {
                // The same with rename operation, it must have source path field
                if (param.origRenleniaPath == null)
                {
                    throw new ArgumentNullException("Rename, move or copy operation must have " +
                        "source path");
                }
            }

            // The sandbox query parameters come from the target path's sandbox. The entity copies
            // every field of param, including nulls such as origPath for plain adds.
            var request = MakePostRequestWithEpServer(URI_WRITE_META, CreateSandboxParam(param.renleniaPath.Sandbox));
            WriteObjectMetaRequestEntity entity = new WriteObjectMetaRequestEntity(param);
            EmbedString(request, entity);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Same endpoint as metadata writes, but the caller supplies a ready-made entity; null
        /// entity or identifier, or an empty session header, fail the preconditions before the URL
        /// is built.
        /// </summary>
        public static RenleniaRequest MakeCreateDirectoryRequest(CreateDirectoryRequestEntity entity,
                SandboxIdentifier identifier, String xSessionHeader)
        {
            Preconditions.CheckNotNull(entity);
            Preconditions.CheckNotNull(identifier);
            Preconditions.CheckArgument(!String.IsNullOrEmpty(xSessionHeader));
            var request = MakePostRequestWithEpServer(URI_WRITE_META, CreateSandboxParam(identifier));
            EmbedString(request, entity);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Moves are only allowed within one sandbox, and at least one metadata update is needed.
        /// Each update becomes a WriteObjectMetaRequestEntity inside one JSON body, and the sandbox
        /// query uses the source path.
        /// </summary>
        public static RenleniaRequest MakeMoveDirRequest(RenleniaPath srcPath,
                RenleniaPath destPath,
                IEnumerable<WriteMetaDataParams> metaDataUpdateRequests,
                String xSessionHeader)
        {
            Preconditions.CheckNotNull(srcPath);
            Preconditions.CheckNotNull(destPath);
            Preconditions.CheckArgument(srcPath.Sandbox.Equals(destPath.Sandbox),
                                "moving across sandbox is not supported");
            Preconditions.CheckNotNull(metaDataUpdateRequests);
            Preconditions.CheckArgument(metaDataUpdateRequests.Any());

            var request = MakePostRequestWithEpServer(URI_MOVE_OBJECTS_UNDER_DIR,
                    CreateSandboxParam(srcPath.Sandbox));

            var entity = new MoveDirRequestEntity
            {
                srcPath = srcPath.ToRenleniaPath(),
                destPath = destPath.ToRenleniaPath(),
                metaDataRequests = metaDataUpdateRequests.Select(
                        param => new WriteObjectMetaRequestEntity(param)).ToList()
            };

            EmbedString(request, entity);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Uses the same endpoint and checks as MakeCreateDirectoryRequest, differing only in the
        /// entity type the caller fills.
        /// </summary>
        public static RenleniaRequest MakeUploadFileRequest(CreateFileRequestEntity entity,
                SandboxIdentifier identifier, String xSessionHeader)
        {
            Preconditions.CheckNotNull(entity);
            Preconditions.CheckNotNull(identifier);
            Preconditions.CheckArgument(!String.IsNullOrEmpty(xSessionHeader));
            var request = MakePostRequestWithEpServer(URI_WRITE_META, CreateSandboxParam(identifier));
            EmbedString(request, entity);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// The body is the path alone as UTF-8 text rather than JSON, and the reply may come
        /// gzip-compressed. Setting the method here matters because MakePostRequestWithEpServer
        /// leaves it unset.
        /// </summary>
        public static RenleniaRequest MakeGetMetaDataRequest(NSSandbox sandbox, RenleniaPath renleniaPath,
            String xSessionHeader)
        {
            var request = MakePostRequestWithEpServer(URI_GET_METADATA, CreateSandboxParam(sandbox));
            request.mMethod = METHOD_POST;
            request.mContentType = CONTENT_TYPE_UTF8_PLAIN_TEXT;
            byte[] entity = StringUtils.StringToUTF8Bytes(renleniaPath.ToRenleniaPath());
            request.mEntity = entity;
            request.mAuthorizationHeader = xSessionHeader;
            request.mAcceptEncodingHeader = GZIP_COMPRESSION;
            return request;
        }

        /// <summary>
        /// Body is every path followed by a newline. For example, paths /a and /b give "/a\n/b\n",
        /// and an empty list gives an empty body.
        /// </summary>
        public static RenleniaRequest MakeBatchGetMetaDataRequest(NSSandbox sandbox,
                List<RenleniaPath> paths, String xSessionHeader)
        {
            var request = MakePostRequestWithEpServer(URI_BATCH_GET_METADATA, CreateSandboxParam(sandbox));
            request.mMethod = METHOD_POST;
            request.mContentType = CONTENT_TYPE_UTF8_PLAIN_TEXT;
            var builder = new StringBuilder();

            foreach (var path in paths)
            {
                builder.Append(path.ToRenleniaPath());
                builder.Append("\n");

            }

            var entityBytes = StringUtils.StringToUTF8Bytes(builder.ToString());
            // if the entity is larger than 2K, we deflate it.
            if (entityBytes.Length > 2048)
            {
                entityBytes = IOUtils.DeflateBytes(entityBytes);
                request.mContentEncoding = DEFLATE_COMPRESSION;
            }

            request.mEntity = entityBytes;
            request.mAuthorizationHeader = xSessionHeader;
            request.mAcceptEncodingHeader = GZIP_COMPRESSION;
            return request;
        }

        /// <summary>
        /// Converts the path and the optional marker to strings. A null marker stays null, so the
        /// string overload leaves the marker parameter out.
        /// </summary>
        public static RenleniaRequest MakeListDirRequest(RenleniaPath dir, RenleniaPath marker,
        String type, String xSessionHeader)
        {
            var identifier = dir.Sandbox.Identifier;
            var dirString = dir.ToRenleniaPath();
            var markerString = marker != null ? marker.ToRenleniaPath() : null;
            return MakeListDirRequest(identifier, dirString, markerString, type, xSessionHeader);
        }

        /// <summary>
        /// All inputs go in the query string and no body is set, so ContentLength is 0. type and
        /// marker are added only when non-null, while path is always added.
        /// </summary>
        public static RenleniaRequest MakeListDirRequest(SandboxIdentifier identifier,
        String dir, String marker, String type, String xSessionHeader)
        {
            Dictionary<String, String> queryMap = CreateSandboxParam(identifier);

            queryMap.Add("path", dir);
            if (type != null)
            {
                queryMap.Add("type", type);
            }
            if (marker != null)
            {
                queryMap.Add("marker", marker);
            }

            RenleniaRequest request = MakePostRequestWithEpServer(URI_LIST_DIR, queryMap);
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            request.mAcceptEncodingHeader = GZIP_COMPRESSION;
            return request;
        }

        /// <summary>
        /// Only the sandbox id and magic in the query; no body.
        /// </summary>
        public static RenleniaRequest MakeGetLatestEventIdRequest(NSSandbox sandbox, String xSessionHeader)
        {
            RenleniaRequest request = MakePostRequestWithEpServer(URI_GET_LATEST_EVENTID, CreateSandboxParam(sandbox));
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// The event id goes in decimal through ToString, while the sandbox parameters beside it
        /// are hex. For example, event 255 in sandbox 255 gives fromEventId=255 and sndId=ff.
        /// </summary>
        public static RenleniaRequest MakeGetEventsRequest(NSSandbox sandbox, long eventID, String xSessionHeader)
        {
            Dictionary<String, String> queryMap = CreateSandboxParam(sandbox);

            queryMap.Add("fromEventId", eventID.ToString());

            RenleniaRequest request = MakePostRequestWithEpServer(URI_GET_EVENTS, queryMap);
            request.mMethod = METHOD_POST;
            request.mAcceptEncodingHeader = GZIP_COMPRESSION;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Sandbox in the query, with the path and both flags as a JSON body; EmbedString also sets
        /// the method.
        /// </summary>
        public static RenleniaRequest MakeUpdateFileLockRequest(RenleniaPath nsPath,
        Boolean toLock, Boolean forceUnlock, String xSessionHeader)
        {
            Dictionary<String, String> queryMap = CreateSandboxParam(nsPath.Sandbox);
            RenleniaRequest request = MakePostRequestWithEpServer(URI_UPDATE_FILE_LOCK, queryMap);
            request.mAuthorizationHeader = xSessionHeader;
            Dictionary<String, Object> entityMap = new Dictionary<string, object>() { 
                {"path", nsPath.ToRenleniaPath()},
                {"toLock", toLock},
                {"forceUnlock", forceUnlock}
            };
            EmbedString(request, entityMap);
            return request;
        }

        /// <summary>
        /// Path and sandbox both go in the query string; the request has no body.
        /// </summary>
        public static RenleniaRequest MakeGetPublishedObjectInfoRequest(RenleniaPath renleniaPath,
        String xSessionHeader)
        {
            Dictionary<String, String> queryMap = CreateSandboxParam(renleniaPath.Sandbox);
            queryMap.Add("path", renleniaPath.ToRenleniaPath());

            RenleniaRequest request = MakePostRequestWithEpServer(URI_GET_PUB_OBJECT, queryMap);
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Signed over the phone-number body like signup, and also sent with the session header.
        /// </summary>
        public static RenleniaRequest MakeSendVerifyPhoneMsgRequest(String phoneNum, String xSessionHeader)
        {
            var request = MakePostRequestWithEpServer(URI_SEND_VERIFY_PHONE_MSG, null);
            Dictionary<String, String> entityMap = new Dictionary<string, string>(3) {
                {"phoneNumber" ,phoneNum}
            };
            EmbedString(request, entityMap);
            request.CustomHeaders.Add(CLIENT_SIGNATURE_HEADER, StringUtils.ToHMACSHA256(request.Entity, HMAC_KEY));
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Sends phone number and passcode as JSON with the session header, and no signature
        /// header.
        /// </summary>
        public static RenleniaRequest MakeVerifyPhoneRequest(String phoneNum, String passcode,
        String xSessionHeader)
        {
            var request = MakePostRequestWithEpServer(URI_VERIFY_PHONE, null);
            Dictionary<String, String> entityMap = new Dictionary<string, string>() {
                {"phoneNumber", phoneNum},
                {"passcode", passcode},
            };
            EmbedString(request, entityMap);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// pubPath is sent as UTF-8 bytes and acl as the enum's integer value.
        /// </summary>
        public static RenleniaRequest MakePublishObjectRequest(RenleniaPath renleniaPath,
        PublishedObjectInfo pubObjInfo, String xSessionHeader)
        {

            var request = MakePostRequestWithEpServer(URI_PUB_OBJECT, CreateSandboxParam(renleniaPath.Sandbox));

            Dictionary<String, Object> entityMap = new Dictionary<string, object>() {
                {"pubPath", renleniaPath.ToRenleniaPathUTF8Bytes()},
                {"acl", (int)pubObjInfo.ACL},
            };

            // Access list and group ids are sent only when non-empty. The download, upload and
            // expiry fields are always sent, and the password only when non-empty.
            if ((pubObjInfo.Aclist != null) && (pubObjInfo.Aclist.Count > 0))
            {
                entityMap.Add("aclist", pubObjInfo.Aclist);
            }

            if ((pubObjInfo.GroupIds != null) && (pubObjInfo.GroupIds.Count > 0))
            {
                entityMap.Add("groupIds", pubObjInfo.GroupIds);
            }

            entityMap.Add("downloadDisabled", pubObjInfo.DownloadDisabled);
            entityMap.Add("enableUpload", pubObjInfo.EnableUpload);
            entityMap.Add("expirationMillsSinceEpoch", pubObjInfo.ExpireMillsSinceEpoch);

            if (!String.IsNullOrEmpty(pubObjInfo.Password))
            {
                entityMap.Add("passwd", pubObjInfo.Password);
            }

            EmbedString(request, entityMap);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Unlike MakePublishObjectRequest, pubPath here is the plain path string. recipients is
        /// serialized as given, and groupIds only when non-empty.
        /// </summary>
        public static RenleniaRequest MakePublishObjectByEmailRequest(RenleniaPath renleniaPath,
        ICollection<String> recipients, Boolean ccToMyself, String body, int aclID,
        ICollection<int> groupIds, String xSessionHeader)
        {

            var request = MakePostRequestWithEpServer(URI_PUB_OBJECT_BY_EMAIL, CreateSandboxParam(renleniaPath.Sandbox));
            Dictionary<String, Object> entityMap = new Dictionary<string, object>() {
                {"pubPath", renleniaPath.ToRenleniaPath()},
                {"recipients", recipients},
                {"ccToMyself", ccToMyself}
            };
            if (!String.IsNullOrEmpty(body))
            {
                entityMap.Add("body", body);
            }

            entityMap.Add("acl", aclID);
            if (groupIds != null && groupIds.Count > 0)
            {
                entityMap.Add("groupIds", groupIds);
            }

            EmbedString(request, entityMap);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Always asks for versions in descending order; path and sandbox go in the query.
        /// </summary>
        public static RenleniaRequest MakeGetFileHistoryRequest(RenleniaPath renleniaPath,
        String xSessionHeader)
        {
            Dictionary<String, String> queryMap = CreateSandboxParam(renleniaPath.Sandbox);
            queryMap.Add("path", renleniaPath.ToRenleniaPath());
            queryMap.Add("order", "desc");

            RenleniaRequest request = MakePostRequestWithEpServer(URI_BROWSE_VERSIONS, queryMap);
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// No query and no body; only the session identifies whose contacts are fetched.
        /// </summary>
        public static RenleniaRequest MakeGetContactsRequest(String xSessionHeader)
        {
            RenleniaRequest request = MakePostRequestWithEpServer(URI_GET_CONTACTS, null);
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// The group id goes in decimal, and no sandbox parameters are sent.
        /// </summary>
        public static RenleniaRequest MakeGetTeamGroupsRequest(int gid, string xSessionHeader)
        {
            Dictionary<string, string> queryMap = new Dictionary<string, string>();
            queryMap.Add("gid", gid.ToString());

            RenleniaRequest request = MakePostRequestWithEpServer(URI_GET_TEAM_GROUPS, queryMap);
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// The name goes inside a one-field JSON body.
        /// </summary>
        public static RenleniaRequest MakeCheckBlockListRequest(String name, String xSessionHeader)
        {
            var request = MakePostRequestWithEpServer(URI_CHECK_BLOCKLIST, null);
            CheckBlockOrBlockListRequestEntity reqEntity = new CheckBlockOrBlockListRequestEntity();
            reqEntity.name = name;
            EmbedString(request, reqEntity);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Same entity type as the block-list check, sent to the single-block endpoint.
        /// </summary>
        public static RenleniaRequest MakeCheckBlockRequest(String name, String xSessionHeader)
        {
            var request = MakePostRequestWithEpServer(URI_CHECK_BLOCK, null);
            CheckBlockOrBlockListRequestEntity reqEntity = new CheckBlockOrBlockListRequestEntity();
            reqEntity.name = name;
            EmbedString(request, reqEntity);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// The block list is sent as raw UTF-8 text, with its name in the query, not in JSON.
        /// </summary>
        public static RenleniaRequest MakeStoreBlockListRequest(String name, String blockListEntity, String xSessionHeader)
        {
            Dictionary<String, String> queryMap = new Dictionary<string, string>();
            queryMap.Add("name", name);

            var request = MakePostRequestWithEpServer(URI_STORE_BLOCKLIST, queryMap);
            request.mMethod = METHOD_POST;
            request.mContentType = CONTENT_TYPE_UTF8_PLAIN_TEXT;
            request.mEntity = StringUtils.StringToUTF8Bytes(blockListEntity);
            request.mAuthorizationHeader = xSessionHeader;
            // 2048 stands for block size, 1000 stands for 1s information.
            request.mTimeout = Math.Max(READ_WRITE_TIMEOUT, (request.mEntity.Length * 1000 / 2048));
            return request;
        }

        /// <summary>
        /// Turns an already URL-built request into a streamed upload: octet-stream content,
        /// optional Content-Encoding, stream, session header and a size-based timeout. An unknown
        /// CompressionMethod throws NotSupportedException. NONE leaves Content-Encoding unset.
        /// </summary>
        private static RenleniaRequest BuildRequestWithCompression(RenleniaRequest request, Stream opendStream,
                CompressionMethod method, long bytesInStream,
                String xSessionHeader)
        {
            request.mMethod = METHOD_POST;
            request.mContentType = CONTENT_TYPE_OCTET_STREAM;
            request.mBytesInStream = bytesInStream;
            // set compression method to HTTP Content-Encoding header
            switch (method)
            {
                case CompressionMethod.GZIP:
                    request.mContentEncoding = GZIP_COMPRESSION;
                    break;
                case CompressionMethod.DEFLATE:
                    request.mContentEncoding = DEFLATE_COMPRESSION;
                    break;
                case CompressionMethod.NONE:
                    break;
                default:
                    throw new NotSupportedException("Unrecongonized compression methods");
            }
            // mStream and mBytesInStream must be set before ContentLength is read below. That
            // property returns the stream byte count only when a stream is present, and would give
            // 0 otherwise, leaving just the floor timeout.
            request.mStream = opendStream;
            request.mAuthorizationHeader = xSessionHeader;
            long length = request.ContentLength;
            // The length is multiplied as a long, then the result is cast to int. For example,
            // 104857600 bytes gives 51200000 ms, and anything up to 245760 bytes keeps the 120000
            // ms floor.
            request.mTimeout = Math.Max(READ_WRITE_TIMEOUT, (int)(length * 1000 / 2048));
            return request;
        }

        /// <summary>
        /// The whole size is passed as the stream byte count and no compression is applied; only
        /// the block list name and sandbox go in the query.
        /// </summary>
        public static RenleniaRequest MakeStoreMMediaObjectRequest(SandboxIdentifier identifier,
        Stream opendStream,
        long size, String urlSafeBase64BlockListName, String xSessionHeader)
        {

            Dictionary<String, String> queryMap = CreateSandboxParam(identifier);
            queryMap.Add("blockList", urlSafeBase64BlockListName);

            RenleniaRequest request = MakePostRequestWithEpServer(URI_STORE_MMEDIA, queryMap);

            BuildRequestWithCompression(request, opendStream, CompressionMethod.NONE, size,
                    xSessionHeader);
            return request;
        }

        /// <summary>
        /// size is the object's own size, sent in the query, while bytesInStream is what the
        /// possibly compressed stream holds. It drives ContentLength and the timeout.
        /// </summary>
        public static RenleniaRequest MakeStoreFullObjectRequest(SandboxIdentifier identifier,
        Stream opendStream,
        CompressionMethod method, long size,
        long bytesInStream,
        String urlSafeBase64Md5Sum,
        String xSessionHeader)
        {
            Dictionary<String, String> queryMap = CreateSandboxParam(identifier);
            queryMap.Add("size", size.ToString());
            queryMap.Add("hash", urlSafeBase64Md5Sum);
            RenleniaRequest request = MakePostRequestWithEpServer(URI_STORE_FULLOBJ, queryMap);
            BuildRequestWithCompression(request, opendStream, method, bytesInStream, xSessionHeader);
            return request;
        }

        /// <summary>
        /// Mirrors MakeStoreFullObjectRequest but targets the delta endpoint.
        /// </summary>
        public static RenleniaRequest MakeStoreDeltaObjectRequest(SandboxIdentifier identifier,
        Stream opendStream,
        CompressionMethod method, long size,
        long bytesInStream,
        String urlSafeBase64Md5Sum,
        String xSessionHeader)
        {
            Dictionary<String, String> queryMap = CreateSandboxParam(identifier);
            queryMap.Add("size", size.ToString());
            queryMap.Add("hash", urlSafeBase64Md5Sum);
            RenleniaRequest request = MakePostRequestWithEpServer(URI_STORE_DELTAOBJ, queryMap);
            BuildRequestWithCompression(request, opendStream, method, bytesInStream, xSessionHeader);
            return request;
        }

        /// <summary>
        /// A single block is named only in the query, with no sandbox parameters.
        /// </summary>
        public static RenleniaRequest MakeStoreBlockRequest(String name, Stream openedStream,
                CompressionMethod method,
                long bytesInStream,
                String xSessionHeader)
        {
            Dictionary<String, String> queryMap = new Dictionary<string, string>();
            queryMap.Add("name", name);
            RenleniaRequest request = MakePostRequestWithEpServer(URI_STORE_BLOCK, queryMap);
            BuildRequestWithCompression(request, openedStream, method, bytesInStream, xSessionHeader);
            return request;
        }

        public static RenleniaRequest MakeGetObjectRequest(RenleniaPath path,
            long version, long localVersion, Boolean acceptDeltaStream,
            GetRange range, Boolean isCompress, String xSessionHeader)
        {
            // Asking for a byte range and a delta response together throws ArgumentException
            // before any URL is built.
            if (range != null && acceptDeltaStream)
            {
                throw new ArgumentException("We do not support partial delta now");
            }

            var request = MakePostRequestWithEpServer(URI_GET_OBJECT, CreateSandboxParam(path.Sandbox));
            var reqEntity = new GetObjectRequestEntity();
            reqEntity.path = path.ToRenleniaPathUTF8Bytes();
            reqEntity.version = version;
            reqEntity.localVersion = localVersion;
            reqEntity.acceptDelta = acceptDeltaStream;
            // Without a range, start and end keep their default 0 in the JSON body.
            if (range != null)
            {
                reqEntity.start = range.Start;
                reqEntity.end = range.End;
            }

            EmbedString(request, reqEntity);
            request.mAuthorizationHeader = xSessionHeader;

            // Gzip is requested for the response only when isCompress is true; otherwise no
            // Accept-Encoding is set.
            if (isCompress)
            {
                request.mAcceptEncodingHeader = GZIP_COMPRESSION;
            }
            return request;
        }

        /// <summary>
        /// Subscribes to notification channels on the comet server with a longer read-write
        /// timeout, and sends no session header. Each dictionary entry becomes one channel request
        /// holding the channel id and that context's notify ETag and peer timestamp, and everything
        /// goes in one JSON body.
        /// </summary>
        public static RenleniaRequest MakePollingRequest(IPAddress localIp,
        Dictionary<String, PollingContext> channedlIdToCxt, String machineName)
        {

            var request = MakePostRequestWithEpServer(EndPointManager.Instance.CometServer, URI_SUBSCRIBE_V2, null);

            request.mReadWriteTimeOut = READ_WRITE_TIMEOUT_POLLING;

            Dictionary<String, Object> entityMap = new Dictionary<string, object>(3);
            entityMap.Add("machineName", machineName);
            entityMap.Add("peerIp", localIp.ToString());
            List<Dictionary<String, Object>> channelRequests =
                new List<Dictionary<string, object>>(channedlIdToCxt.Count);
            foreach (var entry in channedlIdToCxt)
            {
                var channelRequest = new Dictionary<String, Object>(3);
                channelRequest.Add("channelId", entry.Key);
                var cxt = entry.Value;
                channelRequest.Add("notifyETag", cxt.NotifyEtag);
                channelRequest.Add("peerTs", cxt.PeerTs);
                channelRequests.Add(channelRequest);
            }

            entityMap.Add("channelRequests", channelRequests);

            EmbedString(request, entityMap);
            return request;
        }

        /// <summary>
        /// Uses the selected app server, with no query, body or session header.
        /// </summary>
        public static RenleniaRequest MakeGetLatestRenleniaVersionRequest()
        {
            RenleniaRequest request = MakePostRequestWithEpServer(URI_GET_LATEST_RENLENIA_VERSION, null);
            request.mMethod = METHOD_POST;
            return request;
        }

        /// <summary>
        /// space=false is always sent. allocation=false is added only when firstAccess is false, so
        /// the first call leaves allocation to the server's default.
        /// </summary>
        public static RenleniaRequest MakeGetUserInfoRequest(Boolean firstAccess, String xSessionHeader)
        {
            var queryMap = new Dictionary<string, string>();
            if (!firstAccess)
            {
                queryMap.Add("allocation", "false");
            }
            queryMap.Add("space", "false");

            RenleniaRequest request = MakePostRequestWithEpServer(URI_GET_USERINFO, queryMap);
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        public static RenleniaRequest MakeGetUserMeteringRequest(String xSessionHeader)
        {
            RenleniaRequest request = MakePostRequestWithEpServer(URI_GET_METERING, null);
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// No sandbox query, as the sandbox does not exist yet. The ACL object is serialized as
        /// given in the JSON body.
        /// </summary>
        public static RenleniaRequest MakeCreateSyncFolderRequest(String name, String desc,
        SandboxACL acl, Boolean doNotSync, String xSessionHeader)
        {
            var request = MakePostRequestWithEpServer(URI_CREATE_SANDBOX, null);
            Dictionary<String, Object> entityMap = new Dictionary<string, object>();
            entityMap.Add("name", name);
            entityMap.Add("desc", desc);
            entityMap.Add("acl", acl);
            entityMap.Add("doNotSync", doNotSync);
            EmbedString(request, entityMap);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// This overload leaves doNotSync out of the body entirely, while the one below always
        /// sends it.
        /// </summary>
        public static RenleniaRequest MakeUpdateSyncFolderRequest(SandboxIdentifier identifier,
        String name, String desc, SandboxACL acl, String xSessionHeader)
        {
            var request = MakePostRequestWithEpServer(URI_UPDATE_SANDBOX, CreateSandboxParam(identifier.ID, identifier.Magic));
            Dictionary<String, Object> entityMap = new Dictionary<string, object>();
            entityMap.Add("name", name);
            entityMap.Add("desc", desc);
            entityMap.Add("acl", acl);
            EmbedString(request, entityMap);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        public static RenleniaRequest MakeUpdateSyncFolderRequest(SandboxIdentifier identifier,
        String name, String desc, SandboxACL acl, String xSessionHeader, Boolean doNotSync)
        {
            var request = MakePostRequestWithEpServer(URI_UPDATE_SANDBOX, CreateSandboxParam(identifier.ID, identifier.Magic));
            Dictionary<String, Object> entityMap = new Dictionary<string, object>();
            entityMap.Add("name", name);
            entityMap.Add("desc", desc);
            entityMap.Add("acl", acl);
            entityMap.Add("doNotSync", doNotSync);
            EmbedString(request, entityMap);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Only the sandbox id and magic are sent, in the query.
        /// </summary>
        public static RenleniaRequest MakeGetSyncFolderDetailRequest(SandboxIdentifier identifier,
        String xSessionHeader)
        {
            Dictionary<String, String> queryMap = CreateSandboxParam(identifier.ID, identifier.Magic);
            RenleniaRequest request = MakePostRequestWithEpServer(URI_GET_SANDBOX_DETAIL, queryMap);
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        public static RenleniaRequest MakeDeleteSandboxRequest(SandboxIdentifier identifier,
        String xSessionHeader)
        {
            // The body is set from an empty string as UTF-8 text, so the request has an entity
            // rather than none.
            var request = MakePostRequestWithEpServer(URI_DELETE_SANDBOX, CreateSandboxParam(identifier.ID, identifier.Magic));

            request.mMethod = METHOD_POST;
            request.mContentType = CONTENT_TYPE_UTF8_PLAIN_TEXT;
            request.mEntity = StringUtils.StringToUTF8Bytes("");
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }


        /// <summary>
        /// The path goes in the query, not in a body.
        /// </summary>
        public static RenleniaRequest MakeGetPathAclRequest(SandboxIdentifier identifier,
        String path, String xSessionHeader)
        {
            Dictionary<String, String> queryMap = CreateSandboxParam(identifier.ID, identifier.Magic);
            queryMap.Add("path", path);

            RenleniaRequest request = MakePostRequestWithEpServer(URI_GET_PATH_ACL, queryMap);
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Looks an object up by its public key alone, with no sandbox parameters.
        /// </summary>
        public static RenleniaRequest MakeGetWebObjectInfoRequest(String pubKey, String xSessionHeader)
        {
            Dictionary<String, String> queryMap = new Dictionary<string, string>() { { "pubKey", pubKey } };
            RenleniaRequest request = MakePostRequestWithEpServer(URI_GET_PUB_OBJECT_BY_KEY, queryMap);
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Sandbox in the query; path and ACL as JSON.
        /// </summary>
        public static RenleniaRequest MakeUpdatePathAclRequest(SandboxIdentifier identifier,
        String path, SandboxACL acl, String xSessionHeader)
        {
            var request = MakePostRequestWithEpServer(URI_UPDATE_PATH_ACL, CreateSandboxParam(identifier.ID, identifier.Magic));
            Dictionary<String, Object> entityMap = new Dictionary<string, object>() {
                {"path", path},
                {"acl", acl},
            };
            EmbedString(request, entityMap);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        // Etp configuration request do not send sanbox param
        public static RenleniaRequest MakeGetEtpConfRequest(String host, Boolean useSsl)
        {
            Preconditions.CheckState(!String.IsNullOrEmpty(host) ||
                EndPointManager.Instance.IsForeignHost);
            RenleniaRequest request = null;
            if (String.IsNullOrEmpty(host))
            {
                request = MakePostRequestWithEpServer(URI_GET_ETP_CONF, null);
            }
            else
            {
                request = new RenleniaRequest();
                UriBuilder uriBuilder = new UriBuilder(useSsl ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
                        host);
                uriBuilder.Path = URI_GET_ETP_CONF;
                request.mRequestURL = uriBuilder.Uri.AbsoluteUri;
            }

            request.mMethod = METHOD_POST;
            return request;
        }

        // Url is full web edit url, not request uri
        private static RenleniaRequest MakeWebEditRequest(String url)
        {
            return new RenleniaRequest()
            {
                mRequestURL = url,
                mMethod = METHOD_POST
            };
        }

        public static RenleniaRequest MakeGetWebEditInfoRequest(String url)
        {
            return MakeWebEditRequest(url);
        }

        public static RenleniaRequest MakeWebEditDownloadRequest(String url)
        {
            return MakeWebEditRequest(url);
        }

        public static RenleniaRequest MakeWebEditUnlockRequest(String url)
        {
            return MakeWebEditRequest(url);
        }

        /// <summary>
        /// Streams the upload to the given URL uncompressed, with a null session header, so no
        /// authorization value is set. The timeout follows the same length formula as other
        /// uploads.
        /// </summary>
        public static RenleniaRequest MakeWebEditUploadRequest(String url, Stream inStream, long length)
        {
            var request = new RenleniaRequest()
            {
                mRequestURL = url,
            };
            BuildRequestWithCompression(request, inStream, CompressionMethod.NONE, length, null);
            return request;
        }

        /// <summary>
        /// The source sandbox id and magic travel as numbers in the JSON body, while the
        /// destination sandbox goes in the query as hex.
        /// </summary>
        public static RenleniaRequest MakeSubmitCopyRequest(RenleniaPath destPath, RenleniaPath srcPath, long version, String xSessionHeader)
        {
            var entity = new UniverseCopyRequest();
            entity.srcSandboxId = srcPath.Sandbox.ID;
            entity.srcSandboxMagic = srcPath.Sandbox.Magic;
            entity.srcPath = srcPath.ToRenleniaPath();
            entity.srcVersion = version;
            entity.destPath = destPath.ToRenleniaPath();

            var request = MakePostRequestWithEpServer(URI_SUBMIT_UNIVERSE_COPY,
                    CreateSandboxParam(destPath.Sandbox.ID, destPath.Sandbox.Magic));
            EmbedString(request, entity);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Only the uuid is sent, with no session header or sandbox parameters.
        /// </summary>
        public static RenleniaRequest MakePollCopyProgress(String uuid)
        {
            var queryMap = new Dictionary<String, String>();
            queryMap.Add("uuid", uuid);

            var request = MakePostRequestWithEpServer(URI_COPY_PROGRESS, queryMap);
            request.mMethod = METHOD_POST;
            return request;
        }

        /// <summary>
        /// Both timeouts drop to 10 seconds, and the server is passed in rather than taken from
        /// EndPointManager.
        /// </summary>
        public static RenleniaRequest MakeHttpPingRequest(EpServerInfo server)
        {
            var request = MakePostRequestWithEpServer(server, URI_HTTP_PING, null);
            request.mMethod = METHOD_POST;
            request.mReadWriteTimeOut = 10 * 1000;
            request.mTimeout = 10 * 1000;
            return request;
        }

        /// <summary>
        /// The destination path is sent as a one-field JSON body despite the variable's name. The
        /// sandbox goes in the query, and all three inputs are checked first.
        /// </summary>
        public static RenleniaRequest MakeCreateNslinkFileRequest(SandboxIdentifier identifier,
        String destPath, String xSessionHeader)
        {
            Preconditions.CheckNotNull(identifier);
            Preconditions.CheckArgument(!String.IsNullOrEmpty(destPath));
            Preconditions.CheckArgument(!String.IsNullOrEmpty(xSessionHeader));

            var queryMap = new Dictionary<string, string>() {
                {"destPath", destPath}
            };
            var request = MakePostRequestWithEpServer(URI_CREATE_SHORTCUT, CreateSandboxParam(identifier));
            EmbedString(request, queryMap);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Thumbnail id and type go in the query, and all three arguments must be non-empty.
        /// </summary>
        public static RenleniaRequest MakeGetThumbnailRequest(String tblId, String type,
        String xSessionHeader)
        {
            Preconditions.CheckArgument(!String.IsNullOrEmpty(tblId));
            Preconditions.CheckArgument(!String.IsNullOrEmpty(type));
            Preconditions.CheckArgument(!String.IsNullOrEmpty(xSessionHeader));

            var queryMap = new Dictionary<string, string>() {
                {"tblId", tblId},
                {"type", type}
            };

            var request = MakePostRequestWithEpServer(URI_GET_THUMBNAIL, queryMap);
            request.mMethod = METHOD_POST;
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// The second path's sandbox is sent separately, as hex id and magic. The first version is
        /// also hex, while the sandbox query uses the first path. For example, version 16 is sent
        /// as "10".
        /// </summary>
        public static RenleniaRequest MakeGetIdenticalVersionRequest(RenleniaPath firstPath,
        long firstVersion, RenleniaPath secondPath, String xSessionHeader)
        {

            var queryMap = CreateSandboxParam(firstPath.Sandbox.Identifier);
            queryMap.Add("firstPath", firstPath.ToRenleniaPath());
            queryMap.Add("secondPath", secondPath.ToRenleniaPath());
            queryMap.Add("firstVersion", Convert.ToString(firstVersion, 16));
            queryMap.Add("secondSandboxid", Convert.ToString(secondPath.Sandbox.ID, 16));
            queryMap.Add("secondSandboxMagic", Convert.ToString(secondPath.Sandbox.Magic, 16));

            var request = MakePostRequestWithEpServer(URI_IDENIAL_VERSION, queryMap);
            request.mAuthorizationHeader = xSessionHeader;
            request.mMethod = METHOD_POST;
            return request;
        }

        /// <summary>
        /// Both paths must share a sandbox. The dictionary is sent as a JSON body, not a query,
        /// with version as a decimal string and hidden as the string "true".
        /// </summary>
        public static RenleniaRequest MakeRestoreFileRequest(RenleniaPath toPath,
            RenleniaPath fromPath, long version, String xSessionHeader)
        {

            Preconditions.CheckArgument(toPath.Sandbox.Equals(fromPath.Sandbox),
                    "from and to should two files under same sandbox");

            var queryMap = new Dictionary<string, string>();
            queryMap.Add("path", toPath.ToRenleniaPath());
            queryMap.Add("versionedPath", fromPath.ToRenleniaPath());
            queryMap.Add("version", version.ToString());
            queryMap.Add("hidden", "true");

            var request = MakePostRequestWithEpServer(URI_RESTORE_FILE, CreateSandboxParam(toPath.Sandbox.Identifier));
            EmbedString(request, queryMap);
            request.mAuthorizationHeader = xSessionHeader;
            return request;
        }

        /// <summary>
        /// Always sets POST and the JSON content type, overwriting anything set earlier. It
        /// replaces any previous entity, so signature headers must be added after this call.
        /// </summary>
        private static void EmbedString(RenleniaRequest request, object entityObject)
        {
            request.mMethod = METHOD_POST;
            request.mContentType = CONTENT_TYPE_JSON;
            String entityStr = JsonUtils.SerializeObject(entityObject);
            request.mEntity = StringUtils.StringToUTF8Bytes(entityStr);
        }

        /**
         * Create sandbox param.
         * 
         * @param identifier
         * identify which sandbox the request target.
         * 
         * @return a map contains SANDBOX_ID and SANDBOX_MAGIC param
         */
        private static Dictionary<String, String> CreateSandboxParam(NSSandbox sandbox)
        {
            // Delegates to the long overload with the sandbox's ID and Magic.
            return CreateSandboxParam(sandbox.ID, sandbox.Magic);
        }

        private static Dictionary<String, String> CreateSandboxParam(SandboxIdentifier identifer)
        {
            return CreateSandboxParam(identifer.ID, identifer.Magic);
        }

        /// <summary>
        /// Each call returns a new dictionary, so callers may add their own keys. Values are
        /// lowercase hex with no prefix, for example id 255 becomes "ff". Negative values come out
        /// as their 16-digit two's-complement form.
        /// </summary>
        private static Dictionary<String, String> CreateSandboxParam(long id, long magic)
        {
            Dictionary<String, String> param = new Dictionary<string, string>();
            param.Add(SANDBOX_ID, Convert.ToString(id, 16));
            param.Add(SANDBOX_MAGIC, Convert.ToString(magic, 16));
            return param;
        }

        /**
         * Concatenate url and queryParam to build the full url.
         * Uri/URl class does not deal with '+' right, so we just build
         * query parameter manually.
         */
        private static RenleniaRequest MakePostRequestWithEpServer(EpServerInfo epServer, String uri,
        Dictionary<String, String> queryParam)
        {
            // Concatenates scheme, host, path and query with no separators added. It does not set
            // the method despite its name, so each factory sets mMethod itself or through
            // EmbedString or BuildRequestWithCompression.
            var request = new RenleniaRequest();
            String queryString = "";
            if (queryParam != null)
            {
                // A null or empty map leaves queryString as "", so the URL ends at the path.
                // ConstructQueryString's null result for an empty map is never reached here.
                if (queryParam.Keys.Count > 0)
                {
                    queryString = ConstructQueryString(queryParam);
                }
            }
            request.mRequestURL = epServer.ProtoScheme + epServer.HostName + uri + queryString;
            return request;
        }

        private static RenleniaRequest MakePostRequestWithEpServer(String uri, Dictionary<String, String> queryParam)
        {
            // Most factories use this overload, which resolves the app server of EndPointManager's
            // currently selected pair when the request is built.
            return MakePostRequestWithEpServer(EndPointManager.Instance.SelectedPair.AppServer,
                    uri, queryParam);
        }

        /// <summary>
        /// Keys and values are UTF-8 URL-encoded, so a literal '+' becomes %2b and a space becomes
        /// '+'. Pairs are joined with '&amp;' and the trailing '&amp;' is removed. For example,
        /// {path: "/a b"} gives "?path=%2fa+b". It returns null for a null or empty map.
        /// </summary>
        private static String ConstructQueryString(Dictionary<String, String> queryParam)
        {
            String queryString = null;
            if (queryParam != null && queryParam.Count != 0)
            {
                StringBuilder queryBuilder = new StringBuilder();
                queryBuilder.Append("?");
                foreach (String k in queryParam.Keys)
                {
                    String key = HttpUtility.UrlEncode(k, Encoding.UTF8);
                    String value = HttpUtility.UrlEncode(queryParam[k], Encoding.UTF8);
                    queryBuilder.Append(key).Append("=").Append(value).Append("&");
                }
                queryBuilder.Remove(queryBuilder.Length - 1, 1);
                queryString = queryBuilder.ToString();
            }
            return queryString;
        }

        /// <summary>
        /// Meant for logging. The body is decoded as text only when it is present and at most 1024
        /// bytes; larger bodies and stream-only requests show "sendfile".
        /// </summary>
        public override String ToString()
        {
            String format = "Url: {0} Method: {1} Content-Type: {2} Content-Length: {3} Entity: {4}";
            return String.Format(format, mRequestURL, mMethod, mContentType, ContentLength,
                Entity != null && Entity.Length <= 1024 ? StringUtils.UTF8BytesToString(Entity) : "sendfile");
        }

        public String URL
        {
            get { return mRequestURL; }
        }

        public String ContentType
        {
            get { return mContentType; }
        }

        /// <summary>
        /// Byte entity first, then the stream count, then 0. A request with both would report only
        /// the entity length.
        /// </summary>
        public long ContentLength
        {
            get
            {
                if (mEntity != null)
                {
                    return mEntity.Length;
                }
                else if (mStream != null)
                {
                    return mBytesInStream;
                }
                else
                {
                    return 0;
                }
            }
        }

        public String Method
        {
            get { return mMethod; }
        }

        public byte[] Entity
        {
            get { return mEntity; }
        }

        public String AuthorizationHeader
        {
            get { return mAuthorizationHeader; }
        }

        /// <summary>
        /// The stream as passed to the factory; this class never reads, positions or disposes it.
        /// </summary>
        public Stream OpenedStream
        {
            get { return mStream; }
        }

        public long BytesInStream
        {
            get { return mBytesInStream; }
        }

        public String ContentEncoding
        {
            get { return mContentEncoding; }
        }

        public String AcceptEncoding
        {
            get { return mAcceptEncodingHeader; }
        }

        /// <summary>
        /// Defaults to the TIMEOUT constant, 300000 ms. Only the polling and ping factories change
        /// it.
        /// </summary>
        public int ReadWriteTimeOut
        {
            get { return mReadWriteTimeOut; }
        }

        /// <summary>
        /// Defaults to the READ_WRITE_TIMEOUT constant, 120000 ms. Upload factories raise it with
        /// body size and the ping factory lowers it.
        /// </summary>
        public int Timeout
        {
            get { return mTimeout; }
        }

        public Dictionary<string, string> CustomHeaders
        {
            get { return mCustomHeaders; }
        }

        /**
         * Used by REST API attachMachine
         */
        [JsonObject(MemberSerialization.OptIn)]
        internal class AttachMachineEntity
        {
            /// <summary>
            /// With opt-in serialization, only members marked JsonProperty reach the body; both
            /// fields here are UTF-8 byte arrays filled by MakeAttachMachineRequest.
            /// </summary>
            [JsonProperty]
            public Byte[] userName;

            [JsonProperty]
            public Byte[] machineName;
        }

        /**
         * Used by REST API dettachMachine
         */
        [JsonObject(MemberSerialization.OptIn)]
        internal class DettachMachineEntity
        {
            /// <summary>
            /// Same two byte-array fields as AttachMachineEntity, filled by
            /// MakeDettachMachineRequest.
            /// </summary>
            [JsonProperty]
            public Byte[] userName;

            [JsonProperty]
            public Byte[] machineName;
        }

        /// <summary>
        /// JSON body for metadata writes, used alone by MakeWriteObjectMetaRequest and as a list
        /// element by MakeMoveDirRequest.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        internal class WriteObjectMetaRequestEntity
        {

            /*
             * We have to make constructor to be private, otherwise class deserializiation
             * cannot get invoked.
             */
            [JsonConstructor]
            private WriteObjectMetaRequestEntity() { }

            /// <summary>
            /// Copies every field from param without checks. Paths become UTF-8 bytes, and origPath
            /// stays null when there is no source path, so that field is null for plain adds and
            /// edits.
            /// </summary>
            public WriteObjectMetaRequestEntity(WriteMetaDataParams param)
            {
                path = param.renleniaPath.ToRenleniaPathUTF8Bytes();
                hash = param.sha256HashBase64;
                size = param.size;
                version = param.version;
                operation = param.operation;
                origPath = param.origRenleniaPath != null ? param.origRenleniaPath.ToRenleniaPathUTF8Bytes() : null;
                objectType = param.objectType;
                fullObject = param.fullObjectNameBase64;
                blockList = param.blockListNameBase64;
                deltaObject = param.deltaObjectNameBase64;
                compressible = param.compressible;
                exAttr = param.exAttr;
            }

            // Below attributes are used by JSON library protocol
            // Do not make it private unless you know what you are doing
            [JsonProperty]
            public String objectType;

            [JsonProperty]
            public String operation;

            [JsonProperty]
            public Byte[] path;

            [JsonProperty]
            public long size;

            [JsonProperty]
            public String hash;

            [JsonProperty]
            public String fullObject;

            [JsonProperty]
            public String deltaObject;

            [JsonProperty]
            public String blockList;

            [JsonProperty]
            public long version;

            [JsonProperty]
            public Byte[] origPath;

            [JsonProperty]
            public Boolean compressible;

            [JsonProperty]
            public ExAttribute exAttr;
        }

        /**
         * Used by REST API writeObjectMeta
         * Operation field should be "add", objectType field should be "directory"
         */
        [JsonObject(MemberSerialization.OptIn)]
        public class CreateDirectoryRequestEntity
        {
            // Below attributes are used by JSON library protocol
            // Do not make it private unless you know what you are doing
            [JsonProperty]
            public String objectType;

            /// <summary>
            /// The caller fills every field; the factory sends the entity as-is without checking
            /// operation or object type.
            /// </summary>
            [JsonProperty]
            public String operation;

            [JsonProperty]
            public Byte[] path;

            [JsonProperty]
            public ExAttribute exAttr;
        }

        /**
         * Used by REST API writeObjectMeta
         * Operation field should be "add", objectType field should be "file"
         */
        [JsonObject(MemberSerialization.OptIn)]
        public class CreateFileRequestEntity
        {
            // Below attributes are used by JSON library protocol
            // Do not make it private unless you know what you are doing
            [JsonProperty]
            public String objectType;

            /// <summary>
            /// Filled entirely by the caller. size and compressible are value types and so are
            /// always serialized, even when left at 0 or false.
            /// </summary>
            [JsonProperty]
            public String operation;

            [JsonProperty]
            public long size;

            [JsonProperty]
            public String hash;

            [JsonProperty]
            public Byte[] path;

            [JsonProperty]
            public Boolean compressible;

            [JsonProperty]
            public String fullObject;

            [JsonProperty]
            public String blockList;

            [JsonProperty]
            public ExAttribute exAttr;
        }

        /**
         * Used by REST API checkBlockList, checkBlock
         */
        [JsonObject(MemberSerialization.OptIn)]
        internal class CheckBlockOrBlockListRequestEntity
        {
            /// <summary>
            /// Content name sent in the JSON body for both check endpoints.
            /// </summary>
            [JsonProperty]
            public String name;
        }

        /**
         * Maps to getObject REST API
         */
        [JsonObject(MemberSerialization.OptIn)]
        internal class GetObjectRequestEntity
        {
            /// <summary>
            /// The path is sent as UTF-8 bytes; the version fields are filled from the factory's
            /// arguments.
            /// </summary>
            [JsonProperty]
            public Byte[] path;

            [JsonProperty]
            public long version;

            [JsonProperty]
            public long localVersion;

            /*
             * Indicate whether this getObject request accepts deltaObject as
             * response
             */
            [JsonProperty]
            public Boolean acceptDelta;

            /*
             * Start offset of partial download
             */
            [JsonProperty]
            public long start;

            /*
             * End offset (exclusive) of partial download
             */
            [JsonProperty]
            public long end;
        }
    }
}
