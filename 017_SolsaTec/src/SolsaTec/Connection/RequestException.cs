/*
 * Turns HTTP error responses from the server into RequestException objects that carry the server's
 * error code, detail message, optional payload and HTTP status. ParseRequestException reads the
 * response through HttpWebResponseShim and chooses how to build the exception from the content
 * type. A JSON body is deserialized into InnerMessage, a text body becomes the detail message, and
 * anything else gets a generic message. ServerException is a separate exception that carries only
 * a message and an optional status code.
 */
using Newtonsoft.Json;
using SolsaTec.Connection.Shims;
using SyvoNor.Utils;
using System;
using System.Linq;
using System.Net;

namespace SolsaTec.Connection
{
    /// <summary>
    /// Mirrors the JSON error body. With opt-in serialization and unnamed [JsonProperty]
    /// attributes, Newtonsoft.Json fills the private fields from the keys errorCode, detailMsg and
    /// payload, and the getters only expose them.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal class InnerMessage
    {
        [JsonProperty]
        private string errorCode;

        [JsonProperty]
        private string detailMsg;

        [JsonProperty]
        private string payload;

        public string ErrorCode
        {
            get
            {
                return errorCode;
            }
        }

        public string DetailMsg
        {
            get
            {
                return detailMsg;
            }
        }

        public string Payload
        {
            get
            {
                return payload;
            }
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class RequestException : Exception
    {
        /// <summary>
        /// Values the server sends in errorCode; IsUnauthorized tests three of them.
        /// </summary>
        public const string ERROR_CODE_AUTH_FAILED = "AuthenticationFailed";
        public const string ERROR_CODE_NO_SUCH_USER = "NoSuchUser";
        public const string ERROR_CODE_UNAUTHORIZED = "UnAuthorized";
        public const string ERROR_CODE_TWOFACTOR_AUTH_FAILED = "TwoFactorsAuthenticationFailed";
        public const string ERROR_CODE_NEED_TWO_FACTORS_AUTHENTICATION = "NeedTwoFactorsAuthentication";
        public const string ERROR_CODE_NEED_SMS_AUTHENTICATION = "NeedSmsAuthentication";
        public const string ERROR_CODE_NEED_WECHAT_AUTHENTICATION = "NeedWechatAuthentication";
        public const string ERROR_CODE_NEED_EMAIL_AUTHENTICATION = "NeedEmailAuthentication";
        public const string ERROR_CODE_TOO_BIG_ENTITY = "TooBigEntity";
        public const string ERROR_CODE_TOO_MANY_BLOCKS = "TooManyBlocks";
        public const string ERROR_CODE_INTERNAL_SERVER_ERROR = "InternalError";
        public const string ERROR_CODE_INVALID_META_DATA = "InvalidObjectMetaData";
        public const string ERROR_CODE_CONCURRENT_UPDATE = "ConcurrentUpdate";
        public const string ERROR_CODE_DUPLICATE_NAME = "DuplicateName";
        public const string ERROR_CODE_INVALID_OBJECT = "InvalidObject";
        public const string ERROR_CODE_TOO_MANY_EVENTS = "TooManyEvents";
        public const string ERROR_CODE_TOO_MANY_OBJECTS = "TooManyObjects";
        public const string ERROR_CODE_TOO_MANY_SANDBOXES = "TooManySandboxes";
        public const string ERROR_CODE_TOO_MANY_NESTED_LEVEL = "TooManyNestedLevel";
        public const string ERROR_CODE_OBJECT_NOT_FOUND = "ObjectNotFound";
        public const string ERROR_CODE_SANDOBX_NOT_FOUND = "SandboxNotFound";
        public const string ERROR_CODE_BLOCK_LIST_NOT_FOUND = "BlockListNotFound";
        public const string ERROR_CODE_BLOCK_LIST_NOT_VALID = "BlockListNotValid";
        public const string ERROR_CODE_BLOCK_NOT_FOUND = "BlockNotFound";
        public const string ERROR_CODE_BLOCK_LIST_EXISTED = "BlockListExisted";
        public const string ERROR_CODE_BLOCK_EXISTED = "BlockExisted";
        public const string ERROR_CODE_BLOCK_NOT_VALID = "BlockNotValid";
        public const string ERROR_CODE_MISSING_CONTENT_LENGTH = "MissingContentLength";
        public const string ERROR_CODE_ILLEGAL_ARGUMENT = "IllegalArgument";
        public const string ERROR_CODE_STORAGE_SPACE_EXHAUSTED = "StorageSpaceExhausted";
        public const string ERROR_CODE_TRAFFIC_RATE_EXHAUSTED = "TrafficRateExhausted";
        public const string ERROR_CODE_REFERRAL_EXHAUSTED = "ReferralExhausted";
        public const string ERROR_CODE_DELTAOBJECT_NOT_ACCEPTED = "DeltaObjectNotAccepted";
        public const string ERROR_CODE_TOO_MANY_COLLABORATORS = "TooManyCollaborators";
        public const string ERROR_CODE_USER_EXISTED = "UserExisted";
        public const string ERROR_CODE_ACCOUNT_EXPIRED = "AccountExpired";
        public const string ERROR_CODE_SANDBOX_ACCESS_DENIED = "SandboxAccessDenied";
        public const string ERROR_CODE_NO_SUCH_TEAM = "NoSuchTeam";
        public const string ERROR_CODE_DISABLED_BY_TEAM_ADMIN = "DisabledByTeamAdmin";
        public const string ERROR_CODE_URI_EXPIRED = "URIExpired";
        public const string ERROR_CODE_FILE_BEING_LOCKED = "FileBeingLocked";
        public const string ERROR_CODE_DISABLED_FOR_FREE_USER = "DisabledForFreeUser";
        public const string ERROR_CODE_GROUP_SHARING_DENIED = "GroupSharingDenied";
        public const string ERROR_CODE_BLOCKED_TEMPORARILY = "BlockedTemporarily";
        public const string ERROR_CODE_NEED_SETUP_TWO_FACTORS_AUTH = "NeedSetupTwoFactorsAuth";
        public const string ERROR_CODE_CONFLICT_WITH_ANOTHER_ACCOUNT = "ConflictWithAnotherAccount";
        public const string ERROR_CODE_NO_SUCH_GROUP = "NoSuchGroup";
        public const string ERROR_CODE_UPGRADE_APP_REQUIRED = "UpgradeAppRequired";
        public const string ERROR_CODE_ANCESTORS_NOT_FOUND = "AncestorsNotFound";
        public const string PAYLOAD_TOO_MANY_LOGIN_FAILURES = "TooManyLoginFailures";
        public const string PAYLOAD_NOT_IN_ACCESSIBLE_NETWORK = "NotInAccessibleNetwork";
        public const string PAYLOAD_SUSPICIOUS_LOGIN_LOCATION = "SuspiciousLoginLocation";
        public const string ERROR_CODE_INVALID_EMAIL = "ENUM_EMAIL_INVALID";
        public const string ERROR_CODE_OPERATION_NOT_ALLOWED = "OperationNotAllowed";
        public const string ENUM_PHONE_ON_BLACKLIST = "ENUM_PHONE_ON_BLACKLIST";
        public const string ENUM_CAPTCHA_INVALID = "ENUM_CAPTCHA_INVALID";
        public const string ENUM_CODE_INVALID = "ENUM_CODE_INVALID";
        public const string ENUM_PHONE_INVALID = "ENUM_PHONE_INVALID";

        /// <summary>
        /// Only ParseRequestException's JSON branch calls this, so a null errorCode or detailMsg in
        /// the body reaches the null checks inside that branch's try.
        /// </summary>
        private RequestException(InnerMessage message, HttpStatusCode returnCode) : this(message.ErrorCode, message.DetailMsg, message.Payload, returnCode)
        {
        }

        public RequestException(string errorCode, string detailMsg, string payload, HttpStatusCode returnCode) : this(errorCode, detailMsg, payload, returnCode, null)
        {
        }

        /// <summary>
        /// The base message is built before the null checks run. For a 404 with a null payload it
        /// reads "ErrorCode: X\r\nDetailMsg: Y\r\nPayload: \r\nStatusCode: 404", because {0:D}
        /// prints the enum's number and a null payload concatenates as empty.
        /// </summary>
        public RequestException(string errorCode, string detailMsg, string payload, HttpStatusCode returnCode, Exception inner) : base(("ErrorCode: " + errorCode + "\r\n" + "DetailMsg: " + detailMsg
                + "\r\n" + "Payload: " + payload + "\r\n" + "StatusCode: " + string.Format("{0:D}", returnCode)), inner)
        {
            string code = Preconditions.CheckNotNull(errorCode);
            Preconditions.CheckNotNull(detailMsg);
            // Once the constructor returns, ErrorCode and DetailMsg are non-null, while Payload
            // may still be null.
            ErrorCode = errorCode;
            DetailMsg = detailMsg;
            this.Payload = payload;
            ReturnCode = returnCode;
        }

        /// <summary>
        /// Callers holding a .NET HttpWebResponse can pass it directly, because HttpWebResponseShim
        /// converts from it implicitly.
        /// </summary>
        public static RequestException ParseRequestException(HttpWebResponseShim webResponse)
        {
            // Only 4xx and 5xx responses are accepted; a 200 response fails this check.
            Preconditions.CheckArgument((int)webResponse.StatusCode >= 400, "your webResponse is not an error response!");

            RequestException ret;
            // ContentType is matched by prefix, so a value with extra parameters after the media
            // type still selects this branch as long as it starts with the constant.
            if (webResponse.ContentType.StartsWith(RenleniaNetManager.HTTP_CONTENT_JSON))
            {
                try
                {
                    ret = new RequestException(RenleniaNetManager.RetrieveJsonObjectFromResponse<InnerMessage>(webResponse), webResponse.StatusCode);
                }
                catch (Exception e)
                {
                    // Any exception from reading or deserializing the body, or from the
                    // constructor, is wrapped as InternalError, with the original kept as the
                    // inner exception.
                    ret = new RequestException(ERROR_CODE_INTERNAL_SERVER_ERROR, "when parse RequestException from server response: " + e.Message, null, webResponse.StatusCode, e);
                }
            }
            else if (webResponse.ContentType.StartsWith(RenleniaNetManager.HTTP_CONTENT_TEXT))
            {
                // The plain-text body becomes the detail message. A 503 maps to InternalError and
                // a 404 maps to IllegalArgument.
                ret = new RequestException((int)webResponse.StatusCode >= 500 ? ERROR_CODE_INTERNAL_SERVER_ERROR
                    : RequestException.ERROR_CODE_ILLEGAL_ARGUMENT, RenleniaNetManager.RetrieveAsString(webResponse), null, webResponse.StatusCode);
            }
            else
            {
                // StatusCode.ToString() gives the enum name, so a 502 reads "unknown error:
                // BadGateway".
                ret = new RequestException(ERROR_CODE_INTERNAL_SERVER_ERROR, "unknown error: " + webResponse.StatusCode.ToString(), null, webResponse.StatusCode);
            }
            return ret;
        }

        public HttpStatusCode ReturnCode { get; }

        public string ErrorCode { get; }
        public string DetailMsg { get; }

        /// <summary>
        /// HasPayload is false for every exception built from a text or unrecognized body, since
        /// those branches pass null.
        /// </summary>
        public bool HasPayload { get { return Payload != null; } }

        public string Payload { get; }

        /// <summary>
        /// Looks at the HTTP status, not ErrorCode. A 4xx response whose JSON failed to parse gets
        /// the InternalError code yet still returns false here.
        /// </summary>
        public bool IsInternalServerError { get { return (int)ReturnCode >= 500; } }

        public bool IsUnauthorized
        {
            get
            {
                // Uses ordinal, case-sensitive string comparison against three codes; any other
                // code, such as TwoFactorsAuthenticationFailed, gives false.
                return this.ErrorCode.Equals(ERROR_CODE_AUTH_FAILED)
                    || this.ErrorCode.Equals(ERROR_CODE_NO_SUCH_USER)
                    || this.ErrorCode.Equals(ERROR_CODE_UNAUTHORIZED);
            }
        }
    }

    /// <summary>
    /// StatusCode stays at its default of 0 when a constructor without a status is used, and it can
    /// be set afterward.
    /// </summary>
    public class ServerException : Exception
    {
        private HttpStatusCode _statusCode;
        public ServerException() : base() { }
        public ServerException(string msg) : base(msg) { }
        public ServerException(string msg, Exception e) : base(msg, e) { }
        public ServerException(string msg, HttpStatusCode statusCode) : base(msg) { StatusCode = statusCode; }
        public ServerException(string msg, HttpStatusCode statusCode, Exception e) : base(msg, e) { StatusCode = statusCode; }

        public HttpStatusCode StatusCode { get { return _statusCode; } set { _statusCode = value; } }
    }
}
