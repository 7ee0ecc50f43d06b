/*
 * Turns HTTP error responses into RequestException values. A JSON body is read into InnerMessage,
 * whose error code, detail message and payload become the exception's fields. A plain-text body
 * becomes the detail message, with a code chosen from the status, and any other content type
 * yields an internal-error exception. The exception also keeps the HTTP status and offers checks
 * for server errors and for authentication failures, and the string constants name the codes the
 * server can send.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using SyvoNor.Utils;
using SyvoNor;

namespace SolsaTec.Connection
{
    /// <summary>
    /// Json.NET shape of an error body. It is filled through its private fields and read back by
    /// the private RequestException constructor.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    internal class InnerMessage
    {
        [JsonProperty]
        private string errorCode;
        [JsonProperty]
        private string detailMsg;
        [JsonProperty]
        private string payload;

        public InnerMessage() { }

        public string ErrorCode { get { return errorCode; } }

        public string DetailMsg { get { return detailMsg; } }

        public string Payload { get { return payload; } }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class RequestException : Exception
    {
        /// <summary>
        /// Error code strings exactly as the server sends them, for comparison with ErrorCode.
        /// IsUnauthorized checks three of these.
        /// </summary>
        public const String ERROR_CODE_AUTH_FAILED = "AuthenticationFailed";
        public const String ERROR_CODE_NO_SUCH_USER = "NoSuchUser";
        public const String ERROR_CODE_UNAUTHORIZED = "UnAuthorized";
        public const String ERROR_CODE_TWOFACTOR_AUTH_FAILED = "TwoFactorsAuthenticationFailed";
        public const String ERROR_CODE_NEED_TWO_FACTORS_AUTHENTICATION = "NeedTwoFactorsAuthentication";
        public const String ERROR_CODE_NEED_SMS_AUTHENTICATION = "NeedSmsAuthentication";
        public const String ERROR_CODE_NEED_WECHAT_AUTHENTICATION = "NeedWechatAuthentication";
        public const String ERROR_CODE_NEED_EMAIL_AUTHENTICATION = "NeedEmailAuthentication";
        public const String ERROR_CODE_TOO_BIG_ENTITY = "TooBigEntity";
        public const String ERROR_CODE_TOO_MANY_BLOCKS = "TooManyBlocks";
        public const String ERROR_CODE_INTERNAL_SERVER_ERROR = "InternalError";
        public const String ERROR_CODE_INVALID_META_DATA = "InvalidObjectMetaData";
        public const String ERROR_CODE_CONCURRENT_UPDATE = "ConcurrentUpdate";
        public const String ERROR_CODE_DUPLICATE_NAME = "DuplicateName";
        public const String ERROR_CODE_INVALID_OBJECT = "InvalidObject";
        public const String ERROR_CODE_TOO_MANY_EVENTS = "TooManyEvents";
        public const String ERROR_CODE_TOO_MANY_OBJECTS = "TooManyObjects";
        public const String ERROR_CODE_OBJECT_NOT_FOUND = "ObjectNotFound";
        public const String ERROR_CODE_SANDOBX_NOT_FOUND = "SandboxNotFound";
        public const String ERROR_CODE_BLOCK_LIST_NOT_FOUND = "BlockListNotFound";
        public const String ERROR_CODE_BLOCK_LIST_NOT_VALID = "BlockListNotValid";
        public const String ERROR_CODE_BLOCK_NOT_FOUND = "BlockNotFound";
        public const String ERROR_CODE_BLOCK_LIST_EXISTED = "BlockListExisted";
        public const String ERROR_CODE_BLOCK_EXISTED = "BlockExisted";
        public const String ERROR_CODE_BLOCK_NOT_VALID = "BlockNotValid";
        public const String ERROR_CODE_MISSING_CONTENT_LENGTH = "MissingContentLength";
        public const String ERROR_CODE_ILLEGAL_ARGUMENT = "IllegalArgument";
        public const String ERROR_CODE_STORAGE_SPACE_EXHAUSTED = "StorageSpaceExhausted";
        public const String ERROR_CODE_TRAFFIC_RATE_EXHAUSTED = "TrafficRateExhausted";
        public const String ERROR_CODE_REFERRAL_EXHAUSTED = "ReferralExhausted";
        public const String DELTAOBJECT_NOT_ACCEPTED = "DeltaObjectNotAccepted";
        public const String ERROR_CODE_TOO_MANY_COLLABORATORS = "TooManyCollaborators";
        public const String ERROR_CODE_USER_EXISTED = "UserExisted";
        public const String ERROR_CODE_ACCOUNT_EXPIRED = "AccountExpired";
        public const String ERROR_CODE_SANDBOX_ACCESS_DENIED = "SandboxAccessDenied";
        public const String ERROR_CODE_NO_SUCH_TEAM = "NoSuchTeam";
        public const String ERROR_CODE_DISABLED_BY_TEAM_ADMIN = "DisabledByTeamAdmin";
        public const String ERROR_CODE_URI_EXPIRED = "URIExpired";
        public const String ERROR_CODE_FILE_BEING_LOCKED = "FileBeingLocked";
        public const String ERROR_CODE_DISABLED_FOR_FREE_USER = "DisabledForFreeUser";
        public const String ERROR_CODE_GROUP_SHARING_DENIED = "GroupSharingDenied";
        public const String ERROR_CODE_BLOCKED_TEMPORARILY = "BlockedTemporarily";
        public const String ERROR_CODE_NEED_SETUP_TWO_FACTORS_AUTH = "NeedSetupTwoFactorsAuth";
        public const String ERROR_CODE_CONFLICT_WITH_ANOTHER_ACCOUNT = "ConflictWithAnotherAccount";
        public const String PAYLOAD_TOO_MANY_LOGIN_FAILURES = "TooManyLoginFailures";
        public const String PAYLOAD_NOT_IN_ACCESSIBLE_NETWORK = "NotInAccessibleNetwork";
        public const String PAYLOAD_SUSPICIOUS_LOGIN_LOCATION = "SuspiciousLoginLocation";
        public const String ERROR_CODE_INVALID_EMAIL = "ENUM_EMAIL_INVALID";
        public const string ERROR_CODE_OPERATION_NOT_ALLOWED = "OperationNotAllowed";
        public const String ENUM_PHONE_INVALID = "ENUM_PHONE_INVALID";
        public const string ENUM_CODE_INVALID = "ENUM_CODE_INVALID";
        public const string ENUM_PHONE_ON_BLACKLIST = "ENUM_PHONE_ON_BLACKLIST";

        private readonly String errorCode;
        private readonly String detailMsg;
        private readonly String payload;
        private readonly HttpStatusCode returnCode;

        /// <summary>
        /// Forwards the three parsed body fields and the status to the public constructor. There
        /// errorCode and detailMsg go through CheckNotNull, while the payload may be null.
        /// </summary>
        private RequestException(InnerMessage message, HttpStatusCode returnCode) : this(message.ErrorCode, message.DetailMsg, message.Payload, returnCode) { }

        /// <summary>
        /// The base message packs all four values, for example "errorCode:ObjectNotFound,
        /// detailMsg:gone, payload:, returnCode:NotFound", so logs show them without reading the
        /// properties.
        /// </summary>
        public RequestException(String errorCode, String detailMsg, String payload, System.Net.HttpStatusCode returnCode) : base(String.Format("errorCode:{0}, detailMsg:{1}, payload:{2}, returnCode:{3}", errorCode, detailMsg, payload, returnCode))
        {
            Preconditions.CheckNotNull(errorCode);
            Preconditions.CheckNotNull(detailMsg);
            this.errorCode = errorCode;
            this.detailMsg = detailMsg;
            // Payload may be null, and HasPayload reports whether one was given.
            this.payload = payload;
            this.returnCode = returnCode;
        }

        /// <summary>
        /// Expects a status of 400 or more and chooses by Content-Type prefix. JSON bodies are
        /// parsed into InnerMessage. Plain text becomes the detail message, with InternalError for
        /// 5xx and IllegalArgument for 4xx. Anything else gives InternalError with a message naming
        /// the status. Example: a 503 with text/plain body "busy" yields InternalError, detailMsg
        /// "busy" and no payload.
        /// </summary>
        public static RequestException ParseRequestException(HttpWebResponse webResponse)
        {
            Preconditions.CheckArgument((int)webResponse.StatusCode >= 400, "请确定HttpWebResponse是错误回应");
            return webResponse.ContentType.StartsWith(FrameworkContractManager.JSON_CONTENT_TYPE) ? new RequestException(RenleniaNetManager.RetrieveJsonObjectFromResponse<InnerMessage>(webResponse), webResponse.StatusCode) : webResponse.ContentType.StartsWith(FrameworkContractManager.TEXT_PLAIN_CONTENT_TYPE) ? new RequestException((int)webResponse.StatusCode >= 500 ? RequestException.ERROR_CODE_INTERNAL_SERVER_ERROR : RequestException.ERROR_CODE_ILLEGAL_ARGUMENT, RenleniaNetManager.RetrieveAsString(webResponse), (string)null, webResponse.StatusCode) : new RequestException(RequestException.ERROR_CODE_INTERNAL_SERVER_ERROR, "服务器回复了不支持的Content-Type,返回码是" + webResponse.StatusCode.ToString(), (string)null, webResponse.StatusCode);
        }

        public HttpStatusCode ReturnCode
        {
            get { return returnCode; }
        }

        public String ErrorCode
        {
            get { return errorCode; }
        }

        public String DetailMsg
        {
            get { return detailMsg; }
        }

        public bool HasPayload
        {
            // Only a null payload gives false, so an empty string still counts as a payload.
            get { return payload != null; }
        }

        public String Payload
        {
            get { return payload; }
        }

        public bool IsInternalServerError
        {
            // Looks only at the HTTP status. A 4xx response carrying errorCode InternalError,
            // which the unsupported Content-Type branch can produce, therefore reports false.
            get { return (int)returnCode >= 500; }
        }

        public bool IsUnauthorized
        {
            // Exact, case-sensitive comparison against three codes; the Need...Authentication
            // codes do not count.
            get { return errorCode.Equals(RequestException.ERROR_CODE_UNAUTHORIZED) || errorCode.Equals(RequestException.ERROR_CODE_AUTH_FAILED) || errorCode.Equals(RequestException.ERROR_CODE_TWOFACTOR_AUTH_FAILED); }
        }
    }
}
