/*
 * Builds descriptions of HTTP calls to the service's command endpoints but does not send them.
 * Each static factory picks an endpoint path, fills query parameters and a body, and returns a
 * RenleniaRequest. The sending code then reads its URL, method, content type, body or stream,
 * compression, session header and timeouts. Nearly every factory goes through
 * CreateRenleniaRequest, which joins the configured server's scheme and host with the path and a
 * URL-encoded query string. Many factories then call SetDefaultValuesForRenleniaRequest to
 * serialize an argument object into a JSON POST body. Sync-folder calls carry the folder id and
 * magic as hexadecimal query values from GetSandboxIdParamsMap, and streamed uploads share
 * setCommonStreamUploadProps, which also stretches the timeout with payload size.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SolsaTec.LongPolling;
using Renlenia.Common;
using Renlenia.Common.Models.ClickHouse;
using Renlenia.Common.Models.ExternalApp;
using SyvoNor.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using System.Web;
using Downstream;

namespace SolsaTec.Connection
{
    /// <summary>
    /// A request is created only by the static factories, because the constructor is private, and
    /// every private field is written only inside this class; the public read-only properties
    /// expose those fields to the sender. CustomHeaders is the one exception: it hands out the live
    /// dictionary. Factories that need GET never call SetDefaultValuesForRenleniaRequest, because
    /// that helper forces POST and JSON on whatever it touches.
    /// </summary>
    public class RenleniaRequest
    {
        /// <summary>
        /// 通用请求接口
        /// </summary>
        private const string COMMON_COMMAND_API = "/cmd/";

        /// <summary>
        /// 团队版指令请求接口
        /// </summary>
        private const string TEAM_ADMIN_COMMAND_API = "/mcmd/";

        /// <summary>
        /// 开通团队版免费试用请求接口
        /// </summary>
        private const string START_TEAM_FREE_TRIAL_API = "/mcmd/startTeamFreeTrial";


        /// <summary>
        /// 登录请求接口
        /// </summary>
        private const string LOGIN_API = "/cmd/desktopLoginV1";

        /// <summary>
        /// 取得验证码请求接口
        /// </summary>
        private const string GET_CAPTCHA_API = "/cmd/getCaptchaV2";

        /// <summary>
        /// 取得登录页验证码请求接口
        /// </summary>
        private const string GET_LOGIN_CAPTCHA_API = "/cmd/getLoginCaptchaV2";

        /// <summary>
        /// 登录请求接口
        /// </summary>
        private const string LOGIN_V2_API = "/cmd/loginV2";

        /// <summary>
        /// 登录请求接口
        /// </summary>
        private const string LOGIN_BY_WEB_ASSISTANCE_API = "/cmd/logInByWebAssistance";

        /// <summary>
        /// 验证填写邮箱请求接口
        /// </summary>
        private const string VERIFY_EMAIL_V2_API = "/cmd/verifyEmailV3";

        /// <summary>
        /// 注册请求接口
        /// </summary>
        private const string SIGNUP_API = "/cmd/signupV4";

        /// <summary>
        /// 团队版试用申请请求接口
        /// </summary>
        private const string APPLY_TEAM_TRIAL_API = "/mcmd/applyTrial";

        /// <summary>
        /// 创建文件指令请求接口
        /// </summary>
        private const string TEAM_CREATE_FILE_API = "/mcmd/createFile";

        /// <summary>
        /// 接入计算机请求接口
        /// </summary>
        private const string ATTACH_MACHINE_API = "/cmd/attachMachineV1";

        /// <summary>
        /// 撤消计算机接入请求接口
        /// </summary>
        private const string DETTACH_MACHINE_API = "/cmd/dettachMachineV1";

        /// <summary>
        /// 上传元数据请求接口
        /// </summary>
        private const string WRITE_OBJECT_META_API = "/cmd/writeObjectMetaV1";

        /// <summary>
        /// 检查块是否存储请求接口
        /// </summary>
        private const string CHECK_BLOCK_LIST = "/cmd/checkBlockListV1";

        /// <summary>
        /// 检查单个块是否存储请求接口
        /// </summary>
        private const string CHECK_BLOCK = "/cmd/checkBlockV1";

        /// <summary>
        /// 上传块列表内容请求接口
        /// </summary>
        private const string STORE_BLOCK_LIST = "/cmd/storeBlockListV1";

        /// <summary>
        /// 上传块内容请求接口
        /// </summary>
        private const string STORE_BLOCK = "/cmd/storeBlockV1";

        /// <summary>
        /// 上传完整文件对象内容请求接口
        /// </summary>
        private const string STORE_FULL_OBJECT = "/cmd/storeFullObjectV1";

        /// <summary>
        /// 上传MMeida接口
        /// </summary>
        private const string STORE_MMEDIA = "/cmd/storeMMediaV1";

        /// <summary>
        /// 上传文件delta内容请求接口
        /// </summary>
        private const string STORE_DELTA_OBJECT = "/cmd/storeDeltaObjectV1";

        /// <summary>
        /// 获取文件内容请求接口
        /// </summary>
        private const string GET_OBJECT_API = "/cmd/getObjectV1";

        /// <summary>
        /// 获取目录内容请求接口
        /// </summary>
        private const string LIST_DIR_API = "/cmd/listDirV1";

        /// <summary>
        /// 获取元数据请求接口
        /// </summary>
        private const string GET_META_DATA_API = "/cmd/getMetaDataV1";

        /// <summary>
        /// 批量获取元数据请求接口
        /// </summary>
        private const string BATCH_GET_META_DATA_API = "/cmd/batchGetMetaDataV2";

        /// <summary>
        /// 通过EventID获取事件请求接口
        /// </summary>
        private const string GET_EVENTS_API = "/cmd/getEventsV4";

        /// <summary>
        /// 获取最新EventID请求接口
        /// </summary>
        private const string GET_LATEST_EVENTID_API = "/cmd/getLatestEventIdV1";

        /// <summary>
        /// 发布文件对象请求接口
        /// </summary>
        private const string PUBLIST_OBJECT_API = "/cmd/pubObjectV1";

        /// <summary>
        /// 发布文件对象到Email请求接口
        /// </summary>
        private const string PUBLIST_OBJECT_TO_EMAIL_API = "/cmd/pubObjectByEmailV1";

        /// <summary>
        /// 获取发布目录信息请求接口
        /// </summary>
        private const string GET_COLLECTION_DIR_INFO_API = "/cmd/getColDirInfoV1";

        /// <summary>
        /// 发布目录更新接口
        /// </summary>
        private const string UPDATE_COLLECTION_DIR_API = "/cmd/updateColDirV1";

        /// <summary>
        /// 取得发布文件对象信息请求接口
        /// </summary>
        private const string GET_PUBLISHED_OBJECT_INFO_V2_API = "/cmd/getPubObjectV2";

        /// <summary>
        /// 取得用户信息请求接口
        /// </summary>
        private const string GET_USER_INFO_V3_API = "/cmd/getUserInfoV3";

        /// <summary>
        /// 取得文件夹权限请求接口
        /// </summary>
        private const string GET_SANDBOX_PERMISSIONS_API = "/cmd/getSandboxPathPerms";

        /// <summary>
        /// 获取当前账户中空间已使用情况请求接口
        /// </summary>
        private const string GET_USER_METERING_API = "/cmd/getMetering";

        /// <summary>
        /// 创建同步文件夹请求接口
        /// </summary>
        private const string CREATE_SYNC_FOLDER_API = "/cmd/createSandboxV1";

        /// <summary>
        /// 更新同步文件夹请求接口
        /// </summary>
        private const string UPDATE_SYNC_FOLDER_API = "/cmd/updateSandboxV1";

        /// <summary>
        /// 获取同步文件夹信息请求接口
        /// </summary>
        private const string GET_SYNC_FOLDER_DETAIL_API = "/cmd/getSandboxDetailV1";

        /// <summary>
        /// 获取文件/文件夹的Acl请求接口
        /// </summary>
        private const string GET_PATH_ACL_API = "/cmd/getPathAclBySubAdmin";

        /// <summary>
        /// 设置文件/文件夹的Acl请求接口
        /// </summary>
        private const string UPDATE_PATH_ACL_API = "/cmd/updatePathAclBySubAdmin";

        /// <summary>
        /// 浏览版本请求接口
        /// </summary>
        private const string BROWSE_VERSIONS_API = "/cmd/browseVersionsV1";

        /// <summary>
        /// 获取联系人请求接口
        /// </summary>
        private const string GET_CONTACTS_API = "/cmd/getContactsV1";

        /// <summary>
        /// 浏览分组请求接口
        /// </summary>
        private const string BROWSE_TEAM_GROUPS_API = "/cmd/browseTeamGroupsV1";

        /// <summary>
        /// 删除指定文件夹
        /// </summary>
        private const string DELETE_SANDBOX_API = "/cmd/deleteSandboxV1";

        /// <summary>
        /// 获取企业配置请求接口
        /// </summary>
        private const string GET_ETP_CONF_API = "/cmd/getEtpConfV1";

        /// <summary>
        /// 更新文件锁
        /// </summary>
        private const string UPDATE_FILE_LOCK_API = "/cmd/updateFileLockV1";

        /// <summary>
        /// 获取发布文件对象信息请求接口
        /// </summary>
        private const string GET_PUBLISHED_OBJECT_INFO_API = "/cmd/getPubObjectByKey";

        /// <summary>
        /// 获取其他版本同一文件信息的请求接口
        /// </summary>
        private const string GET_IDENTICAL_OBJECT_VERSION_INFO_API = "/cmd/getIdenticialObjectVersionV1";

        /// <summary>
        /// 获取嵌入图片签名请求接口
        /// </summary>
        private const string GET_EMB_IMG_SIG_API = "/cmd/getEmbImgSig";

        /// <summary>
        /// 批量获取嵌入图片签名请求接口
        /// </summary>
        private const string GET_BATCH_EMB_IMG_SIG_API = "/cmd/batchGetEmbImgSig";

        /// <summary>
        /// 发送短信请求接口
        /// </summary>
        private const string SEND_TF_SMS_API = "/cmd/sendTfSms";

        /// <summary>
        /// 提交复制请求接口
        /// </summary>
        private const string SUBMIT_COPY_API = "/cmd/submitUniversalCopyV1";

        /// <summary>
        /// 创建快捷方式请求接口
        /// </summary>
        private const string CREATE_SHORTCUT_API = "/cmd/createShortcutV1";

        /// <summary>
        /// 获取缩略图请求接口
        /// </summary>
        private const string GET_THUMBNAIL_API = "/mcmd/getThumbnail";

        /// <summary>
        /// 发送验证短信请求接口
        /// </summary>
        private const string SEND_VERIFY_PHONE_MSG_API = "/cmd/sendVerifyPhoneMsgV2";

        /// <summary>
        /// 发送验证短信请求接口
        /// </summary>
        private const string SEND_VERIFY_REG_PHONE_MSG_API = "/cmd/sendVerifyRegPhoneMsgV3";

        /// <summary>
        /// 验证手机操作请求接口
        /// </summary>
        private const string VERIFY_PHONE_V2_API = "/cmd/verifyPhoneV2";

        /// <summary>
        /// 验证手机操作(手机注册)请求接口
        /// </summary>
        private const string VERIFY_REG_PHONE_V3_API = "/cmd/verifyRegPhoneV3";

        /// <summary>
        /// 移动目录中子目录及子文件请求接口
        /// </summary>
        private const string MOVE_OBJECTS_UNDER_DIR_API = "/cmd/moveObjectsUnderDirV1";

        /// <summary>
        /// 恢复文件请求接口
        /// </summary>
        private const string RESTORE_FILES_API = "/cmd/restoreFilesV1";

        /// <summary>
        /// 搜索文件请求接口
        /// </summary>
        private const string SEARCH_API = "/cmd/search/run";

        /// <summary>
        /// 查询复制进度请求接口
        /// </summary>
        private const string COPY_PROGRESS_API = "/cmd/copyProgressV1";



        /// <summary>
        /// 取得最新版本请求接口
        /// </summary>
        private const string GET_LATEST_VERSION_API = "/static/exe/latestVersion";

        /// <summary>
        /// 取得最新web资源版本请求接口
        /// </summary>
        private const string GET_LATEST_RESOURCE_VERSION_API = "/static/exe/lightapp/exe/latestVersion";

        /// <summary>
        /// 取得锁定文件黑名单
        /// </summary>
        private const string GET_LOCKED_FILE_BLACK_LIST_API = "/static/others/AppLockedFilesBlackList.txt";

        /// <summary>
        /// get longpolling request
        /// </summary>
        private const string POLLING_API = "/subscribeV2";

        /// <summary>
        /// ensure connection Http链接确认
        /// </summary>
        private const string HTTP_PING_API = "/httpPingV1";

        /// <summary>
        /// 获取微软online office 打开文件的地址
        /// </summary>
        private const string GET_OFFICE_EDIT_LINK_API = "/cmd/officeEditLink";

        /// <summary>
        /// 获取讨论打开文件的地址
        /// </summary>
        private const string GET_DISCUSS_LINK_API = "/cmd/getDiscussObjectInfo";

        /// <summary>
        /// 获取徽章服务器的token
        /// </summary>
        private const string GET_BADGE_SERVER_TOKEN_API = "/cmd/getBadgeServerTokenV1";

        /// <summary>
        /// 上传open file点击事件到后台
        /// </summary>
        private const string LOG_OPEN_FILE_EVENT_API = "/cmd/logOpenFileEvents";

        /// <summary>
        /// 上报批量删除信息到后端
        /// </summary>
        private const string REPORT_MASS_DELETION_API = "/cmd/reportMassDeletionV1";

        /// <summary>
        /// 上传app activity信息到后端
        /// </summary>
        private const string LOG_APP_ACTIVITY_EVENT_API = "/cmd/logAppActivityEvents";

        //请求方式
        public const String METHOD_POST = "POST";
        public const String METHOD_GET = "GET";

        //操作
        public const String OPERATION_ADD = "add";
        public const String OPERATION_EDIT = "edit";
        public const String OPERATION_DELETE = "delete";
        public const String OPERATION_RENAME = "rename";
        public const String OPERATION_MOVE = "move";
        public const String OPERATION_COPY = "copy";

        public const String OPERATION_OVERWRITE = "overwrite";

        //上传元数据指令必须参数
        public const String OBJECT_TYPE_FILE = "file";
        public const string OBJECT_TYPE_DIRECTORY = "directory";

        // header 的键
        public const String SANDBOX_ID = "sndId";
        /// <summary>
        /// Paired with SANDBOX_ID above. Both are used as query-string keys, not HTTP headers:
        /// GetSandboxIdParamsMap puts the folder id and magic under them, written in base 16.
        /// </summary>
        public const String SANDBOX_MAGIC = "sndMagic";
        /// <summary>
        /// This is the content type that SetDefaultValuesForRenleniaRequest stamps on every body it
        /// serializes, and the one the JSON factories for images, events and deletion reports set
        /// by hand.
        /// </summary>
        public const String CONTENT_TYPE_JSON = "application/json; charset=UTF-8";
        public const String CONTENT_TYPE_UTF8_PLAIN_TEXT = "text/plain; charset=UTF-8";

        //文件上传下载内容类型
        public const String CONTENT_TYPE_OCTET_STREAM = "application/octet-stream";
        public const String CONTENT_TYPE_DELTA_STREAM = "application/delta-data";
        public const String CONTENT_TYPE_FORM_URL_ENCODED = "application/x-www-form-urlencoded";

        /// <summary>
        /// Serves two purposes. It is the Accept-Encoding value asked for on responses, and it is
        /// the Content-Encoding for gzip stream uploads. DEFLATE is the Content-Encoding for
        /// deflate uploads and for large batch metadata bodies.
        /// </summary>
        public const String GZIP_COMPRESSION = "gzip";
        public const String DEFLATE_COMPRESSION = "deflate";

        public const String MORE_DATA_HEADER = "x-more-data";
        public const String LATEST_EVENTID_HEADER = "x-latest-event";

        private static readonly ILog log = LogManager.GetLogger(typeof(RenleniaNetManager));

        /// <summary>
        /// The read/write timeout for the long-polling subscribe call, and only MakePollingRequest
        /// sets it. At 150,000 ms it is half of the 300,000 ms default read/write timeout below.
        /// </summary>
        private const int POLLING_READ_WRITE_TIMEOUT_IN_MSEC = 150 * 1000;

        /// <summary>
        /// The starting Timeout of every request (120,000 ms). Block-list and stream uploads raise
        /// it in proportion to payload size but never below this value. The ping request lowers it.
        /// </summary>
        private const int DEFAULT_TIMEOUT_IN_MSEC = 120 * 1000;

        private const int DEFAULT_READ_WRITE_TIMEOUT_IN_MSEC = 300 * 1000;

        /// <summary>
        /// The assumed minimum throughput, in bytes per second, used to size upload timeouts. The
        /// formula is timeout in ms = bytes × 1000 / 2048, never below DEFAULT_TIMEOUT_IN_MSEC. So
        /// any payload up to 245,760 bytes keeps the 120,000 ms default, and larger ones get
        /// proportionally more.
        /// </summary>
        private const int BLOCKLIST_PREFIX_SPEED = 2 * 1024;//2K per second

        public const string ClientSignatureHeader = "X-Client-Signature";

        /// <summary>
        /// 初始化请求
        /// </summary>
        private RenleniaRequest()
        { }

        //取得验证码请求
        public static RenleniaRequest MakeGetLoginCaptchaRequest(string userName, string deviceToken = "")
        {
            // The user name always goes in the query string. The device token is added only when
            // it is non-empty, so with the default empty token the query has just one parameter.
            Dictionary<string, string> param = new Dictionary<string, string>(1)
            {
                {RenleniaApiConstants.UserName, userName }
            };
            if (!string.IsNullOrEmpty(deviceToken))
            {
                param.Add(RenleniaApiConstants.DeviceToken, deviceToken);
            }

            // The query parameters alone describe this call. It is switched to a GET with no body,
            // and gzip is requested for the response.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_LOGIN_CAPTCHA_API, param);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.acceptEnconding = RenleniaRequest.GZIP_COMPRESSION;
            return renleniaRequest;
        }

        //登录Request
        public static RenleniaRequest MakeLoginRequest(string userName, string password, string tfPasscode, CaptchaInfo captchaInfo, string deviceToken = "")
        {
            // No query string is built, so the credentials travel in the JSON body. User name and
            // password are placed as UTF-8 byte arrays, and an empty or null two-factor passcode
            // becomes null. Each captcha field is read from captchaInfo, so a null captchaInfo
            // throws NullReferenceException here.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(LOGIN_V2_API, null);
            // The capacity of 9 is only an initial size hint. Eleven entries are added, and the
            // dictionary grows as needed.
            Dictionary<string, object> dict = new Dictionary<string, object>(9)
            {
                { RenleniaApiConstants.UserName, StringUtils.StringToUTF8Bytes(userName)},
                { RenleniaApiConstants.Password, StringUtils.StringToUTF8Bytes(password)},
                { RenleniaApiConstants.TFPasscode, ((!string.IsNullOrEmpty(tfPasscode)) ? tfPasscode : null)},
                { RenleniaApiConstants.CustomTicket, captchaInfo.CustomTicket},
                { RenleniaApiConstants.Exp, captchaInfo.Exp},
                { RenleniaApiConstants.Sig, captchaInfo.Sig},
                { RenleniaApiConstants.Reusable, captchaInfo.Reusable},
                { RenleniaApiConstants.Ticket, captchaInfo.Ticket},
                { RenleniaApiConstants.RandStr, captchaInfo.RandStr},
                { RenleniaApiConstants.DeviceToken, deviceToken},
                { RenleniaApiConstants.IfPortalDownload, true}
            };

            // Serializes the finished dictionary at once into the JSON body and sets POST. Any
            // entry added after this call would not reach the body.
            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);

            return renleniaRequest;
        }

        //登录Request
        public static RenleniaRequest MakeLoginByWebAssistanceRequest(string encryptedToken)
        {
            // Sends only the encrypted token in a JSON POST body to the web-assistance login
            // endpoint. No session header is attached.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(LOGIN_BY_WEB_ASSISTANCE_API, null);

            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                { RenleniaApiConstants.Token, encryptedToken }
            };

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);

            return renleniaRequest;
        }
        
        //登录Request
        public static RenleniaRequest MakeLoginWithSSORequest(string authCode)
        {
            // The SSO sign-in skips CreateRenleniaRequest, because its URL comes from ClientConfig
            // rather than the endpoint server. Its body is the UTF-8 bytes of
            // Build.SSO_AUTHCODE_KEY followed directly by the auth code. That body is passed as
            // raw bytes under a JSON content type, without going through the serializer.
            var authCodeByteArray = StringUtils.StringToUTF8Bytes($"{Build.SSO_AUTHCODE_KEY}{authCode}");
            var request = new RenleniaRequest()
            {
                method = METHOD_POST,
                url = ClientConfig.Instance.SSOAppSigninUri,
                contentType = CONTENT_TYPE_JSON,
                entity = authCodeByteArray
            };

            return request;
        }

        //发送短信Request
        public static RenleniaRequest MakeSendTfSmsRequest(string userName, string password)
        {
            // The credentials are UTF-8 byte arrays in a JSON POST body, the same way
            // MakeLoginRequest sends them. No session header is set, and no captcha fields are
            // included.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(SEND_TF_SMS_API, null);
            Dictionary<string, object> dict = new Dictionary<string, object>(2)
            {
                { RenleniaApiConstants.UserName, StringUtils.StringToUTF8Bytes(userName)},
                { RenleniaApiConstants.Password, StringUtils.StringToUTF8Bytes(password)}
            };

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            return renleniaRequest;
        }

        //取得验证码请求
        public static RenleniaRequest MakeGetCaptchaRequest()
        {
            // A parameterless GET that accepts gzip. Unlike MakeGetLoginCaptchaRequest, it takes
            // no user name or device token and has no query string.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_CAPTCHA_API, null);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.acceptEnconding = RenleniaRequest.GZIP_COMPRESSION;

            return renleniaRequest;
        }

        //验证email请求
        public static RenleniaRequest MakeVerifyEmailRequest(string email, CaptchaInfo captchaInfo)
        {
            // The email and the six captcha fields go in a JSON POST body with no session header.
            // captchaInfo is dereferenced once per field, so it must be non-null.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(VERIFY_EMAIL_V2_API, null);
            Dictionary<string, object> dict = new Dictionary<string, object>(7)
            {
                { RenleniaApiConstants.Email, email},
                { RenleniaApiConstants.CustomTicket, captchaInfo.CustomTicket},
                { RenleniaApiConstants.Exp, captchaInfo.Exp},
                { RenleniaApiConstants.Sig, captchaInfo.Sig},
                { RenleniaApiConstants.Reusable, captchaInfo.Reusable},
                { RenleniaApiConstants.Ticket, captchaInfo.Ticket},
                { RenleniaApiConstants.RandStr, captchaInfo.RandStr}
            };

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            return renleniaRequest;
        }

        //注册Request
        public static RenleniaRequest MakeSignupRequest(string userName, string password, string nickName, string phoneNumber, string phoneCode)
        {
            // Unlike the login factories, the credentials here stay plain strings in a
            // Dictionary<string, string>. They therefore serialize as ordinary JSON strings rather
            // than byte-array values.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(SIGNUP_API, null);
            Dictionary<string, string> dict = new Dictionary<string, string>
            {
                {RenleniaApiConstants.UserName, userName},
                {RenleniaApiConstants.Password, password},
                {RenleniaApiConstants.VerifyPhoneNumber, phoneNumber},
                {RenleniaApiConstants.PhoneCheckCode, phoneCode}
            };
            // The nickname is optional. When it is null or empty it is left out of the body
            // entirely rather than sent empty.
            if (!string.IsNullOrEmpty(nickName))
            {
                dict.Add(RenleniaApiConstants.NickName, nickName);
            }
            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            return renleniaRequest;
        }

        //团队版申请试用Request
        public static RenleniaRequest MakeApplyTrialRequest(string nickName, string phoneNumber)
        {
            // No session header is attached. The OEM id is a fixed literal, sent as a string
            // alongside the nickname and phone number in the JSON body.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(APPLY_TEAM_TRIAL_API, null);
            Dictionary<string, string> dict = new Dictionary<string, string>
            {
                {RenleniaApiConstants.NickName, nickName},
                {RenleniaApiConstants.VerifyPhoneNumber, phoneNumber},
                {RenleniaApiConstants.OEMID, "00000000"}
            };
            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            return renleniaRequest;
        }

        //团队版申请开通
        public static RenleniaRequest MakeStartTeamFreeTrialRequest(string jobId, string jobSignature, string phoneNumber, string company, string xSessionHeader)
        {
            // Unlike the other team calls, every value goes into the query string of a GET and no
            // body is built. The session header is attached directly afterward.
            Dictionary<string, string> dict = new Dictionary<string, string>
            {
                {RenleniaApiConstants.JobId, jobId},
                {RenleniaApiConstants.JobSignature, jobSignature},
                {RenleniaApiConstants.VerifyPhoneNumber, phoneNumber},
                {RenleniaApiConstants.CompanyName, company},
                {RenleniaApiConstants.OEMID, "00000000"}
            };
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(START_TEAM_FREE_TRIAL_API, dict);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.acceptEnconding = RenleniaRequest.CONTENT_TYPE_JSON;
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeCreateTeamInitFileRequest(SandboxIdentifier identifier, string xSessionHeader)
        {
            // The body names the initial team file by prefixing '/' to its configured name, so the
            // file lands at the folder root. The create-file type is set to
            // RenleniaApiConstants.CreateFileType_SPECIAL.
            Dictionary<string, string> entity = new Dictionary<string, string>();
            entity.Add(RenleniaApiConstants.DestPath, "/" + StringResources.TEAM_EDITION_INIT_FILE_NAME);
            entity.Add(RenleniaApiConstants.CreateFileType, RenleniaApiConstants.CreateFileType_SPECIAL);

            // The query carries the sync folder id and magic, and the body carries the file
            // details. SetDefaultValuesForRenleniaRequest makes it a JSON POST, and the session
            // header is attached last.
            RenleniaRequest request = CreateRenleniaRequest(TEAM_CREATE_FILE_API, GetSandboxIdParamsMap(identifier));
            SetDefaultValuesForRenleniaRequest(request, entity);
            request.xSessionHeader = xSessionHeader;

            return request;
        }

        public static RenleniaRequest MakeCreateTeamGuidanceFileRequest(SandboxIdentifier identifier, string xSessionHeader)
        {
            // Has the same shape as MakeCreateTeamInitFileRequest. It differs only in the file
            // name placed under '/' and in the create-file type used for the user guidance file.
            Dictionary<string, string> entity = new Dictionary<string, string>();
            entity.Add(RenleniaApiConstants.DestPath, "/" + StringResources.TEAM_EDITION_USER_GUIDANCE_FILE_NAME);
            entity.Add(RenleniaApiConstants.CreateFileType, RenleniaApiConstants.CreateFileType_TEAM_USER_GUIDANCE_FILE);

            RenleniaRequest request = CreateRenleniaRequest(TEAM_CREATE_FILE_API, GetSandboxIdParamsMap(identifier));
            SetDefaultValuesForRenleniaRequest(request, entity);
            request.xSessionHeader = xSessionHeader;
            return request;
        }

        public static RenleniaRequest MakeAttachMachineRequest(string userName, string machineName, string xSessionHeader)
        {
            // There are no query parameters. The machine to attach is described only by the body.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(ATTACH_MACHINE_API, null);

            // The entity's opt-in attributes keep exactly userName and machineName in the JSON,
            // both as UTF-8 byte arrays.
            AttachMachineEntity entity = new AttachMachineEntity();
            entity.userName = StringUtils.StringToUTF8Bytes(userName);
            entity.machineName = StringUtils.StringToUTF8Bytes(machineName);

            SetDefaultValuesForRenleniaRequest(renleniaRequest, entity);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeDettachMachineRequest(string userName, string machineName, string xSessionHeader)
        {
            // Mirror of MakeAttachMachineRequest aimed at the detach endpoint. It uses its own
            // entity type with the same two byte-array fields.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(DETTACH_MACHINE_API, null);

            DettachMachineEntity entity = new DettachMachineEntity();
            entity.userName = StringUtils.StringToUTF8Bytes(userName);
            entity.machineName = StringUtils.StringToUTF8Bytes(machineName);

            SetDefaultValuesForRenleniaRequest(renleniaRequest, entity);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeWriteObjectMetaRequest(WriteMetaDataParams param, string xSessionHeader)
        {

            // Path, operation, object type and session header are required for every operation. If
            // any is null, the method throws before building anything, and the message lists all
            // four; a null value prints as nothing after its label. param itself is dereferenced
            // here, so it must be non-null.
            if ((param.renleniaPath == null) || (param.operation == null) || (param.objectType == null) || (xSessionHeader == null))
            {
                throw new ArgumentNullException("InvalidParameters. renleniaPath:" + param.renleniaPath?.ToString() + 
                    ";operation:" + param.operation + 
                    ";objectType:" + param.objectType  + 
                    ";xSessionHeader:" + xSessionHeader);
            }

            // Only file add and edit need content. They require a SHA-256 hash plus at least one
            // of the block list, full object or delta object names. Example: a file edit with a
            // hash and only deltaObjectNameBase64 passes. A directory add with no hash also
            // passes, because the outer case matches files only.
            switch (param.objectType)
            {
                case OBJECT_TYPE_FILE:
                    switch (param.operation)
                    {
                        case OPERATION_ADD:
                        case OPERATION_EDIT:
                            if (
                                (param.sha256HashBase64 == null)
                                || ((param.blockListNameBase64 == null) && (param.fullObjectNameBase64 == null) && (param.deltaObjectNameBase64 == null))
                                )
                            {
                                throw new ArgumentNullException("Abnormal operation and parameters");
                            }
                            break;
                    }
                    break;
            }

            // Rename, move and copy need the original path whatever the object type. Every other
            // operation skips this check.
            switch (param.operation)
            {
                case OPERATION_RENAME:
                case OPERATION_MOVE:
                case OPERATION_COPY:
                    if (param.origRenleniaPath == null)
                    {
                        throw new ArgumentNullException("Abnormal operation and parameters");
                    }
                    break;
            }

            // The sync folder in the query comes from the target path's sandbox. The entity
            // constructor then copies the parameters into the JSON body field by field.
            var _params = GetSandboxIdParamsMap(param.renleniaPath.Sandbox);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(WRITE_OBJECT_META_API, _params);
            WriteObjectMetaRequestEntity entity = new WriteObjectMetaRequestEntity(param);

            SetDefaultValuesForRenleniaRequest(renleniaRequest, entity);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeCreateDirectoryRequest(CreateDirectoryRequestEntity entity, SandboxIdentifier identifier, string xSessionHeader)
        {
            // The entity and identifier must be non-null and the session header non-empty, or
            // Preconditions throws. No field inside the caller-built entity is checked.
            entity = Preconditions.CheckNotNull(entity);
            var identifier_ = Preconditions.CheckNotNull(identifier);
            Preconditions.CheckArgument(!string.IsNullOrEmpty(xSessionHeader));

            // Shares the write-meta endpoint with MakeWriteObjectMetaRequest and
            // MakeUploadFileRequest. The caller-built CreateDirectoryRequestEntity is serialized
            // exactly as given.
            var _params = GetSandboxIdParamsMap(identifier);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(WRITE_OBJECT_META_API, _params);
            SetDefaultValuesForRenleniaRequest(renleniaRequest, entity);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        /// <summary>
        /// 移动目录中子目录及子文件请求，源与目标须在同一Sandbox中。
        /// </summary>
        public static RenleniaRequest MakeMoveDirRequest(
            RenleniaPath srcPath,
            RenleniaPath destPath,
            IEnumerable<WriteMetaDataParams> metaDataUpdateRequests,
            string xSessionHeader)
        {

            // Both paths must be non-null and in the same sync folder, and the update list must be
            // non-null and non-empty. Each check throws through Preconditions before any request
            // is built.
            RenleniaPath o1 = Preconditions.CheckNotNull(srcPath);
            RenleniaPath o2 = Preconditions.CheckNotNull(destPath);
            Preconditions.CheckArgument(srcPath.Sandbox.Equals(destPath.Sandbox), "Cross Sandbox copy or move of direcotry contents, use MakeCopyContents instead");

            IEnumerable<WriteMetaDataParams> o3 = Preconditions.CheckNotNull(metaDataUpdateRequests);
            Preconditions.CheckArgument(metaDataUpdateRequests.Any());

            // The query's sync folder is taken from the source path. After the check above, it is
            // also the destination's.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(MOVE_OBJECTS_UNDER_DIR_API,
                GetSandboxIdParamsMap(srcPath.Sandbox));
            // The top-level source and destination paths are sent as strings. Each nested metadata
            // entry carries its paths as UTF-8 byte arrays from WriteObjectMetaRequestEntity.
            // ToList materializes the caller's sequence here, so a lazy sequence is enumerated
            // again after Any above.
            MoveDirRequestEntity entity = new MoveDirRequestEntity
            {
                srcPath = srcPath.ToRenleniaPath(),
                destPath = destPath.ToRenleniaPath(),
                metaDataRequests = metaDataUpdateRequests.Select(d => new WriteObjectMetaRequestEntity(d)).ToList()
            };

            SetDefaultValuesForRenleniaRequest(renleniaRequest, entity);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeUploadFileRequest(CreateFileRequestEntity entity, SandboxIdentifier identifier, string xSessionHeader)
        {
            // Same shape as MakeCreateDirectoryRequest but with CreateFileRequestEntity. Its
            // content fields (hash, size, full object or block list name) are passed through
            // without checks.
            Preconditions.CheckNotNull(entity);
            var identifier_ = Preconditions.CheckNotNull(identifier);
            Preconditions.CheckArgument(!string.IsNullOrEmpty(xSessionHeader));

            var _params = GetSandboxIdParamsMap(identifier);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(WRITE_OBJECT_META_API, _params);
            SetDefaultValuesForRenleniaRequest(renleniaRequest, entity);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //获取文件、目录元数据请求
        public static RenleniaRequest MakeGetMetaDataRequest(NSSandbox sandbox, RenleniaPath renleniaPath, string xSessionHeader)
        {
            // The body is not JSON. It is the raw UTF-8 text of the path, posted as an octet
            // stream, and gzip is accepted for the response.
            var _params = GetSandboxIdParamsMap(sandbox);
            var request = CreateRenleniaRequest(GET_META_DATA_API, _params);
            request.method = RenleniaRequest.METHOD_POST;
            request.contentType = RenleniaRequest.CONTENT_TYPE_OCTET_STREAM;
            byte[] entity = StringUtils.StringToUTF8Bytes(renleniaPath.ToRenleniaPath());
            request.entity = entity;
            request.xSessionHeader = xSessionHeader;
            request.acceptEnconding = RenleniaRequest.GZIP_COMPRESSION;

            return request;
        }

        //批量获取文件、目录元数据请求
        public static RenleniaRequest MakeBatchGetMetaDataRequest(NSSandbox sandbox, List<RenleniaPath> paths, string xSessionHeader)
        {
            // The paths are joined as UTF-8 text with a newline after each one, including the
            // last. Example: paths /a and /b give "/a", newline, "/b", newline. An empty list
            // gives an empty body.
            var _params = GetSandboxIdParamsMap(sandbox);
            var request = CreateRenleniaRequest(BATCH_GET_META_DATA_API, _params);
            request.method = RenleniaRequest.METHOD_POST;
            request.contentType = RenleniaRequest.CONTENT_TYPE_OCTET_STREAM;
            var builder = new StringBuilder();
            foreach (var p in paths)
            {
                builder.Append(p.ToRenleniaPath()).Append("\n");
            }
            var bytes = StringUtils.StringToUTF8Bytes(builder.ToString());
            // Bodies longer than 2048 bytes are deflated, and the Content-Encoding is set to
            // deflate so the server can undo it. A body of 2048 bytes or fewer is sent
            // uncompressed, with no Content-Encoding.
            if (bytes.Length > 2048)
            {
                bytes = IOUtils.DeflateBytes(bytes);
                request.contentEncoding = RenleniaRequest.DEFLATE_COMPRESSION;
            }
            request.entity = bytes;
            request.xSessionHeader = xSessionHeader;
            request.acceptEnconding = RenleniaRequest.GZIP_COMPRESSION;

            return request;
        }

        //枚举文件夹请求
        public static RenleniaRequest MakeListDirRequest(RenleniaPath dir,
            RenleniaPath marker,
            String type,
            string xSessionHeader)
        {
            // Converts the path objects to strings and delegates to the overload below. A null
            // marker stays null, so that overload omits it. dir must be non-null, because its
            // Sandbox is read first.
            var identifier = dir.Sandbox.Identifier;
            var directory = dir.ToRenleniaPath();
            var markerString = (marker != null) ? marker.ToRenleniaPath() : null;

            return MakeListDirRequest(identifier, directory, markerString, type, xSessionHeader);
        }

        public static RenleniaRequest MakeListDirRequest(SandboxIdentifier identifier, 
            string dir,
            String marker,
            String type,
            string xSessionHeader)
        {
            // The folder id and magic, the directory path, and the optional content type and
            // continuation marker all go in the query string. Passing null for type or marker
            // leaves that key out rather than sending it empty.
            var _params = GetSandboxIdParamsMap(identifier);
            _params.Add(RenleniaApiConstants.Path, dir);
            if (type != null)
            {
                _params.Add(RenleniaApiConstants.ContentType, type);
            }
            if (marker != null)
            {
                _params.Add(RenleniaApiConstants.Marker, marker);
            }
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(LIST_DIR_API, _params);
            // A GET with no body, gzip accepted. Paging relies on the caller passing back a
            // marker.
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;
            renleniaRequest.acceptEnconding = RenleniaRequest.GZIP_COMPRESSION;
            return renleniaRequest;
        }

        //获取最新事件ID请求
        public static RenleniaRequest MakeGetLatestEventIdRequest(NSSandbox sandbox, String xSessionHeader)
        {
            // A GET with only the sync folder in the query. No Accept-Encoding is set, unlike
            // MakeGetEventsRequest.
            var _params = GetSandboxIdParamsMap(sandbox);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_LATEST_EVENTID_API, _params);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //获取事件请求
        public static RenleniaRequest MakeGetEventsRequest(NSSandbox sandbox, long eventID, String xSessionHeader)
        {
            var _params = GetSandboxIdParamsMap(sandbox);
            // The event id is written in decimal, while the folder id and magic beside it are base
            // 16. Example: event 255 in folder 255 is sent as 255 next to sndId=ff.
            _params.Add(RenleniaApiConstants.EventID, eventID.ToString());
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_EVENTS_API, _params);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.acceptEnconding = RenleniaRequest.GZIP_COMPRESSION;
            renleniaRequest.xSessionHeader = xSessionHeader;

            return renleniaRequest;
        }

        //设置文件锁
        public static RenleniaRequest MakeUpdateFileLockRequest(RenleniaPath nsPath, bool toLock, bool forceUnlock, string xSessionHeader)
        {
            // The session header is set before SetDefaultValuesForRenleniaRequest. That is
            // harmless, because the helper only touches method, content type and body.
            var _params = GetSandboxIdParamsMap(nsPath.Sandbox);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(UPDATE_FILE_LOCK_API, _params);
            renleniaRequest.xSessionHeader = xSessionHeader;

            // The path is a string here. toLock and forceUnlock pass through unchanged, so one
            // endpoint serves both locking and unlocking.
            Dictionary<string, object> dict = new Dictionary<string, object> {
                { RenleniaApiConstants.Path, nsPath.ToRenleniaPath()},
                { RenleniaApiConstants.FileLocked, toLock},
                { RenleniaApiConstants.ForceUnlock, forceUnlock},
            };

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            return renleniaRequest;

        }

        //立即解锁文件
        public static RenleniaRequest MakeUnlockImmediatelyRequest(RenleniaPath nsPath, String xSessionHeader)
        {
            var _params = GetSandboxIdParamsMap(nsPath.Sandbox);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(UPDATE_FILE_LOCK_API, _params);
            renleniaRequest.xSessionHeader = xSessionHeader;

            // A fixed unlock: FileLocked is false and both ForceUnlock and ForceUnlockImmediately
            // are true. It differs from MakeUpdateFileLockRequest(path, false, true, …) only by
            // the extra immediate flag.
            Dictionary<string, object> dict = new Dictionary<string, object> {
                {RenleniaApiConstants.Path, nsPath.ToRenleniaPath()},
                {RenleniaApiConstants.FileLocked, false},
                {RenleniaApiConstants.ForceUnlock, true},
                {RenleniaApiConstants.ForceUnlockImmediately, true}
            };

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            return renleniaRequest;

        }

        //取得文件已发布信息请求
        public static RenleniaRequest MakeGetPublishedObjectInfoRequest(RenleniaPath renleniaPath, string xSessionHeader)
        {
            // The sync folder and path both go in the query string of a GET. This uses the V2
            // published-info endpoint, not the lookup by published key in
            // MakeGetWebObjectInfoRequest.
            var _params = GetSandboxIdParamsMap(renleniaPath.Sandbox);
            _params.Add(RenleniaApiConstants.Path, renleniaPath.ToRenleniaPath());

            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_PUBLISHED_OBJECT_INFO_V2_API, _params);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;

            return renleniaRequest;
        }

        //发送验证短信请求
        public static RenleniaRequest MakeSendVerifyPhoneMsgRequest(string phoneNum, string xSessionHeader, CaptchaInfo captchaInfo)
        {
            // Builds the same captcha body as MakeVerifyEmailRequest, with the phone number in
            // place of the email. It also attaches the session header; the registration variant
            // below does not.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(SEND_VERIFY_PHONE_MSG_API, null);
            Dictionary<string, object> dict = new Dictionary<string, object>(7)
            {
                { RenleniaApiConstants.VerifyPhoneNumber, phoneNum},
                { RenleniaApiConstants.CustomTicket, captchaInfo.CustomTicket},
                { RenleniaApiConstants.Exp, captchaInfo.Exp},
                { RenleniaApiConstants.Sig, captchaInfo.Sig},
                { RenleniaApiConstants.Reusable, captchaInfo.Reusable},
                { RenleniaApiConstants.Ticket, captchaInfo.Ticket},
                { RenleniaApiConstants.RandStr, captchaInfo.RandStr}
            };

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeSendVerifyRegPhoneMsgRequest(string phoneNum, CaptchaInfo captchaInfo)
        {
            // The registration flow. There is no session header; otherwise it matches
            // MakeSendVerifyPhoneMsgRequest but targets the registration endpoint.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(SEND_VERIFY_REG_PHONE_MSG_API, null);
            Dictionary<string, object> dict = new Dictionary<string, object>(7)
            {
                { RenleniaApiConstants.VerifyPhoneNumber, phoneNum},
                { RenleniaApiConstants.CustomTicket, captchaInfo.CustomTicket},
                { RenleniaApiConstants.Exp, captchaInfo.Exp},
                { RenleniaApiConstants.Sig, captchaInfo.Sig},
                { RenleniaApiConstants.Reusable, captchaInfo.Reusable},
                { RenleniaApiConstants.Ticket, captchaInfo.Ticket},
                { RenleniaApiConstants.RandStr, captchaInfo.RandStr}
            };

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            return renleniaRequest;
        }

        public static RenleniaRequest MakeVerifyPhoneRequest(string phoneNum, string passCode, string xSessionHeader)
        {

            // The phone number and SMS code go in a string-valued JSON body, and the session
            // header is attached after serialization.
            RenleniaRequest request = CreateRenleniaRequest(VERIFY_PHONE_V2_API, null);
            Dictionary<string, string> entity = new Dictionary<string, string>{
                {RenleniaApiConstants.VerifyPhoneNumber, phoneNum},
                {RenleniaApiConstants.PhoneCheckCode, passCode}
            };
            SetDefaultValuesForRenleniaRequest(request, entity);
            request.xSessionHeader = xSessionHeader;
            return request;
        }

        public static RenleniaRequest MakeVerifyRegPhoneRequest(string phoneNum, string passCode)
        {
            // The registration counterpart of MakeVerifyPhoneRequest, sent with no session header.
            RenleniaRequest request = CreateRenleniaRequest(VERIFY_REG_PHONE_V3_API, null);
            Dictionary<string, string> entity = new Dictionary<string, string>{
                {RenleniaApiConstants.VerifyPhoneNumber, phoneNum},
                {RenleniaApiConstants.PhoneCheckCode, passCode}
            };
            SetDefaultValuesForRenleniaRequest(request, entity);
            return request;
        }

        //发布文件、目录请求
        public static RenleniaRequest MakePublishObjectRequest(
            RenleniaPath renleniaPath,
            PublishedObjectInfo pubObjInfo,
            string xSessionHeader)
        {
            // The path goes in the body as UTF-8 bytes, unlike the string path
            // MakePublishObjectByEmailRequest uses. The ACL enum is cast to its int value.
            var _params = GetSandboxIdParamsMap(renleniaPath.Sandbox);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(PUBLIST_OBJECT_API, _params);
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(RenleniaApiConstants.Path, renleniaPath.ToRenleniaPathUTF8Bytes());
            dict.Add(RenleniaApiConstants.ACLID, (int)pubObjInfo.ACL);
            // The ACE list and group ids are included only when non-null and non-empty. An empty
            // list and a missing one therefore produce the same body.
            if (pubObjInfo.Aclist != null && pubObjInfo.Aclist.Count > 0)
            {
                dict.Add(RenleniaApiConstants.ACEList, pubObjInfo.Aclist);
            }
            if (pubObjInfo.GroupIds != null && pubObjInfo.GroupIds.Count > 0)
            {
                dict.Add(RenleniaApiConstants.GroupIDList, pubObjInfo.GroupIds);
            }
            // The download-disabled, upload-enabled and expiry values are always sent, even at
            // their defaults. The password is added only when non-empty.
            dict.Add(RenleniaApiConstants.DownloadDisabled, pubObjInfo.DownloadDisabled);
            dict.Add(RenleniaApiConstants.EnableUpload, pubObjInfo.EnableUpload);
            dict.Add(RenleniaApiConstants.ExpiredTime, pubObjInfo.ExpireMillsSinceEpoch);
            if (!string.IsNullOrEmpty(pubObjInfo.Password))
            {
                dict.Add(RenleniaApiConstants.PublishPassword, pubObjInfo.Password);
            }
            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //发布文件、目录Email请求
        public static RenleniaRequest MakePublishObjectByEmailRequest(
            RenleniaPath renleniaPath,
            ICollection<string> recipients,
            bool ccToMyself,
            string body,
            int aclID,
            ICollection<int> groupIds,
            string xSessionHeader)
        {

            // The path is sent as a plain string, and the recipients collection is serialized as
            // given. The email body and group ids are optional and dropped when empty, while the
            // CC flag and ACL id are always present.
            var _params = GetSandboxIdParamsMap(renleniaPath.Sandbox);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(PUBLIST_OBJECT_TO_EMAIL_API, _params);
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(RenleniaApiConstants.Path, renleniaPath.ToRenleniaPath());
            dict.Add(RenleniaApiConstants.Recipients, recipients);
            dict.Add(RenleniaApiConstants.CcToMyself, ccToMyself);
            if (!string.IsNullOrEmpty(body))
            {
                dict.Add(RenleniaApiConstants.EmailBody, body);
            }
            dict.Add(RenleniaApiConstants.ACLID, aclID);
            if (groupIds != null && groupIds.Count > 0)
            {
                dict.Add(RenleniaApiConstants.GroupIDList, groupIds);
            }

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //文件修改历史请求
        public static RenleniaRequest MakeGetFileHistoryRequest(RenleniaPath renleniaPath, string xSessionHeader)
        {
            // Browsing versions is a GET whose query holds the folder id and magic, the path, and
            // the browse operation type.
            var _params = GetSandboxIdParamsMap(renleniaPath.Sandbox);
            _params.Add(RenleniaApiConstants.Path, renleniaPath.ToRenleniaPath());
            _params.Add(RenleniaApiConstants.OperationType, RenleniaApiConstants.OperationType_BROWSE);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(BROWSE_VERSIONS_API, _params);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //获取联系人请求
        public static RenleniaRequest MakeGetContactsRequest(string xSessionHeader)
        {
            // A GET with no parameters. The account is identified only by the session header.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_CONTACTS_API, null);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //浏览分组请求
        public static RenleniaRequest MakeGetTeamGroupsRequest(int gid, string xSessionHeader)
        {
            // The group id is the only query parameter, and it is written in decimal. No sync
            // folder is involved.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add(RenleniaApiConstants.GID, gid.ToString());

            RenleniaRequest renleniaRequest = CreateRenleniaRequest(BROWSE_TEAM_GROUPS_API, dict);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeCheckBlockListRequest(string name, string xSessionHeader)
        {
            // The block list name is the only body field. MakeCheckBlockRequest below builds an
            // identical body for the single-block endpoint.
            RenleniaRequest request = CreateRenleniaRequest(CHECK_BLOCK_LIST, null);
            CheckBlockOrBlockListRequestEntity entity = new CheckBlockOrBlockListRequestEntity();
            entity.name = name;

            SetDefaultValuesForRenleniaRequest(request, entity);
            request.xSessionHeader = xSessionHeader;
            return request;
        }

        public static RenleniaRequest MakeCheckBlockRequest(string name, string xSessionHeader)
        {
            RenleniaRequest request = CreateRenleniaRequest(CHECK_BLOCK, null);
            CheckBlockOrBlockListRequestEntity entity = new CheckBlockOrBlockListRequestEntity();
            entity.name = name;

            SetDefaultValuesForRenleniaRequest(request, entity);
            request.xSessionHeader = xSessionHeader;
            return request;
        }

        public static RenleniaRequest MakeStoreBlockListRequest(string name, string blockListEntity, string xSessionHeader)
        {
            // The name travels in the query string, while the block list text is the raw UTF-8
            // body, posted as an octet stream rather than JSON.
            Dictionary<string, string> queryParams = new Dictionary<string, string>();
            queryParams.Add(RenleniaApiConstants.Name, name);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(STORE_BLOCK_LIST, queryParams);
            renleniaRequest.method = RenleniaRequest.METHOD_POST;
            renleniaRequest.contentType = RenleniaRequest.CONTENT_TYPE_OCTET_STREAM;
            renleniaRequest.entity = StringUtils.StringToUTF8Bytes(blockListEntity);
            renleniaRequest.xSessionHeader = xSessionHeader;
            // The timeout grows with body size at BLOCKLIST_PREFIX_SPEED bytes per second and
            // never drops below 120,000 ms. Example: a 500,000-byte body gives 500,000 × 1000 /
            // 2048 = 244,140 ms. A 100,000-byte body gives 48,828 ms, so it keeps 120,000.
            renleniaRequest.timeout = Math.Max(DEFAULT_TIMEOUT_IN_MSEC, (renleniaRequest.entity.Length) * 1000 / BLOCKLIST_PREFIX_SPEED);
            return renleniaRequest;
        }

        /// <summary>
        /// The shared tail for every streamed upload. It sets POST, octet-stream content type, the
        /// stream and its byte count, the content encoding, the session header and a size-based
        /// timeout. bytesInStream is the count the stream will deliver and becomes ContentLength.
        /// The stream is only stored here, never read or positioned.
        /// </summary>
        private static RenleniaRequest setCommonStreamUploadProps(RenleniaRequest request, Stream openedStream,
            CompressionMethod method, long bytesInStream,
            string xSessionHeader)
        {
            request.method = RenleniaRequest.METHOD_POST;
            request.contentType = RenleniaRequest.CONTENT_TYPE_OCTET_STREAM;
            request.bytesInStream = bytesInStream;

            // GZIP and DEFLATE set the matching Content-Encoding, and NONE leaves it unset. Any
            // other enum value throws NotSupportedException before the stream is stored.
            switch (method)
            {
                case CompressionMethod.GZIP:
                    request.contentEncoding = RenleniaRequest.GZIP_COMPRESSION;
                    break;

                case CompressionMethod.DEFLATE:
                    request.contentEncoding = RenleniaRequest.DEFLATE_COMPRESSION;
                    break;

                case CompressionMethod.NONE:
                    break;

                default:
                    throw new NotSupportedException("Unsupported compression method");
            }

            request.openedStream = openedStream;
            request.xSessionHeader = xSessionHeader;
            // ContentLength is read only after openedStream and bytesInStream are set. These
            // requests have no entity, so it returns bytesInStream; read any earlier, it would be
            // 0 and the timeout would stay at the default. Example: 1,048,576 bytes gives 512,000
            // ms.
            long length = request.ContentLength;
            request.timeout = Math.Max(DEFAULT_TIMEOUT_IN_MSEC, (int)((length) * 1000 / BLOCKLIST_PREFIX_SPEED));
            return request;
        }

        public static RenleniaRequest MakeStoreMMediaObjectRequest(
            SandboxIdentifier identifier,
            Stream opendStream,
            long size,
            string urlSafeBase64BlockListName,
            string xSessionHeader)
        {
            // The block list name is the only extra query value. The stream is always declared
            // uncompressed, whatever its content.
            var _params = GetSandboxIdParamsMap(identifier);
            _params.Add(RenleniaApiConstants.BlockList_Name, urlSafeBase64BlockListName);
            RenleniaRequest request = CreateRenleniaRequest(STORE_MMEDIA, _params);
            setCommonStreamUploadProps(request, opendStream, CompressionMethod.NONE, size, xSessionHeader);

            return request;
        }

        public static RenleniaRequest MakeStoreFullObjectRequest(SandboxIdentifier identifier,
            Stream opendStream,
            CompressionMethod method,
            long size,
            long bytesInStream,
            string urlSafeBase64Md5Sum,
            string xSessionHeader)
        {
            // The query carries the object size and the MD5 value. setCommonStreamUploadProps uses
            // bytesInStream, not size, for ContentLength and the timeout, so the two are passed
            // separately.
            var _params = GetSandboxIdParamsMap(identifier);
            _params.Add(RenleniaApiConstants.Size, size.ToString());
            _params.Add(RenleniaApiConstants.HexMd5, urlSafeBase64Md5Sum);
            RenleniaRequest postRenleniaRequest = CreateRenleniaRequest(STORE_FULL_OBJECT, _params);
            setCommonStreamUploadProps(postRenleniaRequest, opendStream, method, bytesInStream, xSessionHeader);

            return postRenleniaRequest;

        }
        public static RenleniaRequest MakeStoreDeltaObjectRequest(RenleniaPath nsPath,
            long basisVersion,
            Stream opendStream,
            CompressionMethod method,
            long size,
            long bytesInStream,
            string urlSafeBase64Md5Sum,
            string xSessionHeader)
        {
            // The target path, basis version, size and MD5 value all go in the query string. Basis
            // version and size are decimal, while the folder id and magic from
            // GetSandboxIdParamsMap are base 16.
            var _params = GetSandboxIdParamsMap(nsPath.Sandbox);
            _params.Add(RenleniaApiConstants.Path, nsPath.ToRenleniaPath());
            _params.Add(RenleniaApiConstants.BasisVersion, basisVersion.ToString());
            _params.Add(RenleniaApiConstants.Size, size.ToString());
            _params.Add(RenleniaApiConstants.HexMd5, urlSafeBase64Md5Sum);
            RenleniaRequest request = CreateRenleniaRequest(STORE_DELTA_OBJECT, _params);
            setCommonStreamUploadProps(request, opendStream, method, bytesInStream, xSessionHeader);
            return request;
        }

        /// <summary>
        /// The older form, as RenleniaRequestHelper sends it: the delta names no path or basis
        /// version, only the sync folder.
        /// </summary>
        public static RenleniaRequest MakeStoreDeltaObjectRequest(SandboxIdentifier identifier,
            Stream opendStream,
            CompressionMethod method,
            long size,
            long bytesInStream,
            string urlSafeBase64Md5Sum,
            string xSessionHeader)
        {
            // The query holds only the folder id and magic, the size and the MD5 value. Stream
            // handling is the same as in the path-bearing overload above.
            var _params = GetSandboxIdParamsMap(identifier);
            _params.Add(RenleniaApiConstants.Size, size.ToString());
            _params.Add(RenleniaApiConstants.HexMd5, urlSafeBase64Md5Sum);
            RenleniaRequest request = CreateRenleniaRequest(STORE_DELTA_OBJECT, _params);
            setCommonStreamUploadProps(request, opendStream, method, bytesInStream, xSessionHeader);
            return request;
        }

        public static RenleniaRequest MakeStoreBlockRequest(string name,
            Stream openedStream,
            CompressionMethod method,
            long bytesInStream,
            string xSessionHeader)
        {
            // A block upload carries no sync folder, only the block name in a fresh query
            // dictionary.
            var _params = new Dictionary<string, string>();
            _params.Add(RenleniaApiConstants.Name, name);
            RenleniaRequest request = CreateRenleniaRequest(STORE_BLOCK, _params);
            setCommonStreamUploadProps(request, openedStream, method, bytesInStream, xSessionHeader);
            return request;
        }

        //下载文件请求
        public static RenleniaRequest MakeGetObjectRequest(RenleniaPath path,
            long version,
            long localVersion,
            bool acceptDeltaStream,
            GetRange range,
            bool isCompress,
            string xSessionHeader)
        {
            // A byte range and a delta response cannot be combined. Asking for both throws
            // ArgumentException before anything is built.
            if ((range != null) && (acceptDeltaStream))
            {
                throw new ArgumentException("Cannot use acceptDeltaStream in combination with range");
            }

            var _params = GetSandboxIdParamsMap(path.Sandbox);
            RenleniaRequest request = CreateRenleniaRequest(GET_OBJECT_API, _params);
            GetObjectRequestEntity entity = new GetObjectRequestEntity();
            entity.path = path.ToRenleniaPathUTF8Bytes();
            entity.version = version;
            entity.localVersion = localVersion;
            entity.acceptDelta = acceptDeltaStream;
            // Without a range, start and end keep their default of 0 and are still serialized,
            // because both are marked JsonProperty.
            if (range != null)
            {
                entity.start = range.Start;
                entity.end = range.End;
            }

            SetDefaultValuesForRenleniaRequest(request, entity);
            request.xSessionHeader = xSessionHeader;
            // Gzip is requested only when isCompress is true; otherwise no Accept-Encoding is set.
            if (isCompress)
            {
                request.acceptEnconding = RenleniaRequest.GZIP_COMPRESSION;
            }
            return request;
        }

        //长轮询请求
        public static RenleniaRequest MakePollingRequest(IPAddress localIp,
            Dictionary<string, PollingContext> channedlIdToCxt,
            string machineName)
        {
            // Long polling goes to the polling server from ProxyEndpoints rather than the endpoint
            // server. It gets a 150,000 ms read/write timeout, while its Timeout keeps the 120,000
            // ms default.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(ProxyEndpoints.Instance.PollingServer, POLLING_API, null);
            renleniaRequest.readWriteTimeout = POLLING_READ_WRITE_TIMEOUT_IN_MSEC;
            Dictionary<string, object> dict = new Dictionary<string, object>(3);
            dict.Add(RenleniaApiConstants.MachineName, machineName);
            // localIp is formatted with ToString, so it must be non-null. There is no session
            // header; the machine name and local address are the only identity in the body.
            dict.Add(RenleniaApiConstants.LocalIP, localIp.ToString());

            // Builds one subscription entry per channel: the channel id key plus the context's
            // NotifyEtag and PeerTs under PreETag and PreReqTs. An empty map gives an empty
            // subscription list, which is still sent.
            List<Dictionary<string, object>> subsciptionList = new List<Dictionary<string, object>>(channedlIdToCxt.Count);
            foreach (var kvPair in channedlIdToCxt)
            {
                Dictionary<string, object> cxtDict = new Dictionary<string, object>(3);
                cxtDict.Add(RenleniaApiConstants.ChannelId, kvPair.Key);
                var cxt = kvPair.Value;
                cxtDict.Add(RenleniaApiConstants.PreETag, cxt.NotifyEtag);
                cxtDict.Add(RenleniaApiConstants.PreReqTs, cxt.PeerTs);
                subsciptionList.Add(cxtDict);
            }

            dict.Add(RenleniaApiConstants.SubscribeList, subsciptionList);
            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);

            return renleniaRequest;
        }

        //获取最新版本请求
        public static RenleniaRequest MakeGetLatestRenleniaVersionRequest()
        {
            //无提交参数，不需要设置参数
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_LATEST_VERSION_API, null);
            // A static resource fetch: a GET to the endpoint server with no parameters, body or
            // session header.
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            return renleniaRequest;
        }

        //获取最新web资源版本请求
        public static RenleniaRequest MakeGetLatestWebResourceVersionRequest()
        {
            //无提交参数，不需要设置参数
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_LATEST_RESOURCE_VERSION_API, null);
            // Same shape as MakeGetLatestRenleniaVersionRequest, pointed at the web resource
            // version path.
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            return renleniaRequest;
        }

        //获取锁定文件黑名单
        public static RenleniaRequest MakeGetLockedFileBlackListRequest()
        {
            //无提交参数，不需要设置参数
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_LOCKED_FILE_BLACK_LIST_API, null);
            // Same plain GET shape, returning the locked-file black list text file.
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            return renleniaRequest;
        }

        //获取用户信息请求
        public static RenleniaRequest MakeGetUserInfoRequest(bool firstAccess, string xSessionHeader)
        {
            // When firstAccess is false, the poll operation type is added. The
            // searchable-permission key is always sent, with the poll constant as its value.
            // Example: firstAccess true gives one query parameter, false gives two.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (!firstAccess)
            {
                dict.Add(RenleniaApiConstants.OperationType, RenleniaApiConstants.OperationType_POLL);
            }
            dict.Add(RenleniaApiConstants.WantSearchablePermission, RenleniaApiConstants.OperationType_POLL);

            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_USER_INFO_V3_API, dict);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //获取文件夹权限请求
        public static RenleniaRequest MakeGetSandboxPermsRequest(SandboxIdentifier identifier, string xSessionHeader)
        {
            // Calls the id/magic overload directly. The result is the same as passing the
            // identifier to the SandboxIdentifier overload.
            var _params = GetSandboxIdParamsMap(identifier.ID, identifier.Magic);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_SANDBOX_PERMISSIONS_API, _params);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;

            return renleniaRequest;
        }

        //获取当前账户中空间已使用情况请求
        public static RenleniaRequest MakeGetUserMeteringRequest(string xSessionHeader)
        {
            // An account-wide GET: no sync folder, only the session header.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_USER_METERING_API, null);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //创建同步文件夹请求
        public static RenleniaRequest MakeCreateSyncFolderRequest(string name, string desc, SandboxACL acl,
            bool doNotSync, string xSessionHeader)
        {
            // No sync folder query is sent. The name, description, ACL enum value and do-not-sync
            // flag form the JSON body.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(CREATE_SYNC_FOLDER_API, null);
            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                { RenleniaApiConstants.Name, name},
                { RenleniaApiConstants.Description, desc},
                { RenleniaApiConstants.ACLID, acl},
                { RenleniaApiConstants.DoNotSync, doNotSync}
            };

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //更新同步文件夹请求
        public static RenleniaRequest MakeUpdateSyncFolderRequest(SandboxIdentifier identifier, string name, string desc,
            SandboxACL acl, string xSessionHeader)
        {
            // This overload leaves DoNotSync out of the body; the overload below adds it. Both
            // place the folder id and magic in the query.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(UPDATE_SYNC_FOLDER_API,
                GetSandboxIdParamsMap(identifier.ID, identifier.Magic));
            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                { RenleniaApiConstants.Name, name},
                { RenleniaApiConstants.Description, desc},
                { RenleniaApiConstants.ACLID, acl}
            };

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeUpdateSyncFolderRequest(SandboxIdentifier identifier, string name, string desc,
            SandboxACL acl, string xSessionHeader, bool doNotSync)
        {
            // Same as the overload above, with the do-not-sync flag added as a fourth body entry.
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(UPDATE_SYNC_FOLDER_API,
                GetSandboxIdParamsMap(identifier.ID, identifier.Magic));
            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                { RenleniaApiConstants.Name, name},
                { RenleniaApiConstants.Description, desc},
                { RenleniaApiConstants.ACLID, acl},
                { RenleniaApiConstants.DoNotSync, doNotSync}
            };

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //获取同步文件夹信息请求
        public static RenleniaRequest MakeGetSyncFolderDetailRequest(SandboxIdentifier identifier, string xSessionHeader)
        {
            // A GET with only the folder id and magic in the query.
            var _params = GetSandboxIdParamsMap(identifier.ID, identifier.Magic);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_SYNC_FOLDER_DETAIL_API, _params);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeDeleteSandboxRequest(SandboxIdentifier identifier, string xSessionHeader)
        {
            // The delete is a POST whose body is the literal two-character JSON object {}, sent as
            // an octet stream. The folder is identified only by the query string.
            RenleniaRequest renleniaRequest =
                CreateRenleniaRequest(DELETE_SANDBOX_API, GetSandboxIdParamsMap(identifier.ID, identifier.Magic));
            renleniaRequest.method = RenleniaRequest.METHOD_POST;
            renleniaRequest.contentType = RenleniaRequest.CONTENT_TYPE_OCTET_STREAM;
            renleniaRequest.entity = StringUtils.StringToUTF8Bytes("{}");
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //获取文件/文件夹的ACL请求
        public static RenleniaRequest MakeGetPathAclRequest(SandboxIdentifier identifier, string path, string xSessionHeader)
        {
            // The path string is sent as given, with no conversion, next to the base-16 folder id
            // and magic.
            var _params = GetSandboxIdParamsMap(identifier.ID, identifier.Magic);
            _params.Add(RenleniaApiConstants.Path, path);

            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_PATH_ACL_API, _params);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeGetWebObjectInfoRequest(string pubKey, string xSessionHeader)
        {
            // A lookup by published key. The key is the only query parameter, and no sync folder
            // is included.
            var _params = new Dictionary<string, string>();
            _params.Add(RenleniaApiConstants.PublishedKey, pubKey);

            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_PUBLISHED_OBJECT_INFO_API, _params);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //设置文件/文件夹的ACL请求
        public static RenleniaRequest MakeUpdatePathAclRequest(SandboxIdentifier identifier, string path, SandboxACL acl,
            string xSessionHeader)
        {
            // The path and ACL enum go in the JSON body, while the sync folder stays in the query.
            RenleniaRequest renleniaRequest =
                CreateRenleniaRequest(UPDATE_PATH_ACL_API, GetSandboxIdParamsMap(identifier.ID, identifier.Magic));
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(RenleniaApiConstants.Path, path);
            dict.Add(RenleniaApiConstants.ACLID, acl);

            SetDefaultValuesForRenleniaRequest(renleniaRequest, dict);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        //获取企业配置请求
        public static RenleniaRequest MakeGetEtpConfRequest(string host, bool useSsl)
        {
            // An empty host is allowed only in the test environment; otherwise CheckState throws.
            // An empty host uses the configured endpoint server. A given host gets its own URL
            // from the chosen scheme, that host and the path /cmd/getEtpConfV1, on the scheme's
            // default port. No session header is set either way.
            Preconditions.CheckState(!string.IsNullOrEmpty(host) || ProxyEndpoints.Instance.IsTestEnvironment);
            RenleniaRequest renleniaRequest = null;
            if (string.IsNullOrEmpty(host))
            {
                renleniaRequest = CreateRenleniaRequest(GET_ETP_CONF_API, null);
            }
            else
            {
                renleniaRequest = new RenleniaRequest();
                var ub = new UriBuilder(useSsl? Uri.UriSchemeHttps : Uri.UriSchemeHttp, host);
                ub.Path = GET_ETP_CONF_API;
                renleniaRequest.url = ub.Uri.AbsoluteUri;
            }
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            return renleniaRequest;
        }

        /// <summary>
        /// Uses the full URL exactly as given, bypassing the endpoint server and query building.
        /// The result is a GET with default timeouts and no session header. The three public
        /// web-edit factories below all return this same shape.
        /// </summary>
        private static RenleniaRequest MakeGetFileRequest(string url)
        {
            return new RenleniaRequest
            {
                url = url,
                method = METHOD_GET
            };
        }

        public static RenleniaRequest MakeGetWebEditInfoRequest(string url)
        {
            return MakeGetFileRequest(url);
        }

        public static RenleniaRequest MakeWebEditDownloadRequest(string url)
        {
            return MakeGetFileRequest(url);
        }

        public static RenleniaRequest MakeWebEditUnlockRequest(string url)
        {
            return MakeGetFileRequest(url);
        }

        public static RenleniaRequest MakeWebEditUploadRequest(string url, Stream inStream, long length)
        {
            // An upload to an absolute URL with an uncompressed stream. The session header is
            // passed as null, so none is set.
            var request = new RenleniaRequest
            {
                url = url
            };

            setCommonStreamUploadProps(request, inStream, CompressionMethod.NONE, length, null);
            return request;
        }

        //网络复制相关
        public static RenleniaRequest MakeSubmitCopyRequest(RenleniaPath destPath, RenleniaPath srcPath, long version, string xSessionHeader)
        {

            // The source folder id, magic, path and version go in the body. The destination folder
            // goes in the query in base 16, and the destination path in the body.
            var request = new UniverseCopyRequest
            {
                srcSandboxId = srcPath.Sandbox.ID,
                srcSandboxMagic = srcPath.Sandbox.Magic,
                srcPath = srcPath.ToRenleniaPath(),
                srcVersion = version,

                destPath = destPath.ToRenleniaPath()
            };

            RenleniaRequest renleniaRequest = CreateRenleniaRequest(SUBMIT_COPY_API,
                GetSandboxIdParamsMap(destPath.Sandbox.ID, destPath.Sandbox.Magic));
            SetDefaultValuesForRenleniaRequest(renleniaRequest, request);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakePollCopyProgress(string uuid)
        {
            // A GET keyed only by the uuid, with no session header.
            var queryParams = new Dictionary<string, string>();
            queryParams.Add(RenleniaApiConstants.UUID, uuid);
            RenleniaRequest renleniaRequest = CreateRenleniaRequest(COPY_PROGRESS_API, queryParams);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            return renleniaRequest;
        }

        //HTTP链接确认
        public static RenleniaRequest MakeHttpPingRequest(EpServerInfo server)
        {
            // The ping targets the given server, not the configured one. Both timeouts are 10,000
            // ms, far below the 120,000 ms and 300,000 ms defaults.
            var renleniaRequest = CreateRenleniaRequest(server, HTTP_PING_API, null);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.readWriteTimeout = 10 * 1000;
            renleniaRequest.timeout = 10 * 1000;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeGetOfficeEditLinkRequest(RenleniaPath nsPath, string xSessionHeader)
        {
            // nsPath must be non-null or Preconditions throws. The path goes in the query beside
            // the folder id and magic of a GET.
            var identifier_ = Preconditions.CheckNotNull(nsPath);
            var _params = GetSandboxIdParamsMap(nsPath.Sandbox);
            _params.Add(RenleniaApiConstants.Path, nsPath.ToRenleniaPath());

            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_OFFICE_EDIT_LINK_API, _params);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;

            return renleniaRequest;
        }

        public static RenleniaRequest MakeGetDiscussLinkRequest(RenleniaPath nsPath, string xSessionHeader)
        {
            // Same query shape as MakeGetOfficeEditLinkRequest, sent to the discuss-link endpoint.
            var identifier_ = Preconditions.CheckNotNull(nsPath);
            var _params = GetSandboxIdParamsMap(nsPath.Sandbox);
            _params.Add(RenleniaApiConstants.Path, nsPath.ToRenleniaPath());

            RenleniaRequest renleniaRequest = CreateRenleniaRequest(GET_DISCUSS_LINK_API, _params);
            renleniaRequest.method = RenleniaRequest.METHOD_GET;
            renleniaRequest.xSessionHeader = xSessionHeader;

            return renleniaRequest;
        }

        public static RenleniaRequest MakeCreateNslinkFileRequest(
            SandboxIdentifier identifier,
            string destPath,
            string xSessionHeader)
        {
            // The identifier, destination path and session header are all checked first. The
            // destination path is the only body field.
            var identifier_ = Preconditions.CheckNotNull(identifier);
            Preconditions.CheckArgument(!string.IsNullOrEmpty(destPath));
            Preconditions.CheckArgument(!string.IsNullOrEmpty(xSessionHeader));

            var dict = new Dictionary<string, string>();
            dict.Add(RenleniaApiConstants.DestPath, destPath);

            RenleniaRequest req = CreateRenleniaRequest(CREATE_SHORTCUT_API, GetSandboxIdParamsMap(identifier));
            SetDefaultValuesForRenleniaRequest(req, dict);
            req.xSessionHeader = xSessionHeader;

            return req;
        }

        public static RenleniaRequest MakeGetThumbnailRequest(
            string tblId,
            string type,
            string xSessionHeader)
        {
            // All three arguments must be non-empty. The thumbnail id and type go in the query
            // with no sync folder, on the /mcmd/ prefix rather than /cmd/.
            Preconditions.CheckArgument(!string.IsNullOrEmpty(tblId));
            Preconditions.CheckArgument(!string.IsNullOrEmpty(type));
            Preconditions.CheckArgument(!string.IsNullOrEmpty(xSessionHeader));


            var dict = new Dictionary<string, string>();
            dict.Add(RenleniaApiConstants.Tblid, tblId);
            dict.Add(RenleniaApiConstants.ContentType, type);

            RenleniaRequest req = CreateRenleniaRequest(GET_THUMBNAIL_API, dict);
            req.method = RenleniaRequest.METHOD_GET;
            req.xSessionHeader = xSessionHeader;
            return req;
        }

        public static RenleniaRequest MakeGetIdenticalVersionRequest(RenleniaPath firstPath, long firstVersion,
            RenleniaPath secondPath, string xSessionHeader)
        {
            // The query holds the first path's folder id and magic, plus both paths as strings.
            // The first version and the second path's folder id and magic are written in base 16
            // like the folder fields. Example: version 4096 is sent as 1000.
            var dict = GetSandboxIdParamsMap(firstPath.Sandbox.Identifier);
            dict.Add(RenleniaApiConstants.FirstPath, firstPath.ToRenleniaPath());
            dict.Add(RenleniaApiConstants.SecondPath, secondPath.ToRenleniaPath());
            dict.Add(RenleniaApiConstants.FirstVersion, Convert.ToString(firstVersion, 16));
            dict.Add(RenleniaApiConstants.SecondSanboxId, Convert.ToString(secondPath.Sandbox.ID, 16));
            dict.Add(RenleniaApiConstants.SecondSandboxMagic, Convert.ToString(secondPath.Sandbox.Magic, 16));

            RenleniaRequest request = CreateRenleniaRequest(GET_IDENTICAL_OBJECT_VERSION_INFO_API, dict);
            request.xSessionHeader = xSessionHeader;
            request.method = RenleniaRequest.METHOD_GET;
            return request;
        }

        //恢复文件请求
        public static RenleniaRequest MakeRestoreFileRequest(RenleniaPath toPath, RenleniaPath fromPath, long version,
            string xSessionHeader)
        {
            // Both paths must share a sync folder. The version in the body is decimal text, not
            // base 16 as in MakeGetIdenticalVersionRequest. Example: version 4096 is sent as the
            // string 4096.
            Preconditions.CheckArgument(toPath.Sandbox.Equals(fromPath.Sandbox), "Only same sandbox operation is supported.");

            var param = new Dictionary<string, string>
            {
                { RenleniaApiConstants.Path, toPath.ToRenleniaPath()},
                { RenleniaApiConstants.FromPath, fromPath.ToRenleniaPath()},
                { RenleniaApiConstants.Version, version.ToString()},
                { RenleniaApiConstants.CreateFileType, RenleniaApiConstants.CreateFileType_RESTORE}
            };

            RenleniaRequest renleniaRequest = CreateRenleniaRequest(RESTORE_FILES_API, GetSandboxIdParamsMap(toPath.Sandbox.Identifier));
            SetDefaultValuesForRenleniaRequest(renleniaRequest, param);
            renleniaRequest.xSessionHeader = xSessionHeader;
            return renleniaRequest;
        }

        public static RenleniaRequest MakeGetEmbImgSigRequest(NSSandbox sandbox, string hostFilePath, string imageName, string xSessionHeader)
        {
            // The host file path and image name go in the query of a GET, alongside the folder id
            // and magic.
            var _params = GetSandboxIdParamsMap(sandbox);
            _params.Add(RenleniaApiConstants.HostFilePath, hostFilePath);
            _params.Add(RenleniaApiConstants.ImgName, imageName);

            RenleniaRequest request = CreateRenleniaRequest(GET_EMB_IMG_SIG_API, _params);
            request.method = RenleniaRequest.METHOD_GET;
            request.xSessionHeader = xSessionHeader;
            return request;
        }

        public static RenleniaRequest MakeGetBadgeServerTokenRequest(string xSessionHeader)
        {
            RenleniaRequest request = CreateRenleniaRequest(GET_BADGE_SERVER_TOKEN_API, null);
            request.method = RenleniaRequest.METHOD_GET;
            request.xSessionHeader = xSessionHeader;
            return request;
        }

       
        public static RenleniaRequest MakeBatchGetEmbImgSigRequest(NSSandbox sandbox,
            string hostFilePath, IReadOnlyList<string> imageNames, string xSessionHeader)
        {
            // Unlike the single-image call, the image names are sent in a JSON body posted with
            // JSON content type. Only the folder id and magic stay in the query.
            var _params = GetSandboxIdParamsMap(sandbox);
          
            var request = CreateRenleniaRequest(GET_BATCH_EMB_IMG_SIG_API, _params);
            request.method = RenleniaRequest.METHOD_POST;
            request.contentType = RenleniaRequest.CONTENT_TYPE_JSON;
            request.xSessionHeader = xSessionHeader;

            var pathInfo = new BatchImagePathInfo
            {
                HostFilePath = hostFilePath, 
                ImageRelativePaths = imageNames
            };

            var json = JsonUtils.SerializeObject(pathInfo);
            request.entity = StringUtils.StringToUTF8Bytes(json);
            return request;
        }

        public static RenleniaRequest MakeSearchRequest(string searchKey,string xSessionHeader)
        {
            // An empty search key throws. The other three query values are fixed literals, and no
            // sync folder is included.
            Preconditions.CheckArgument(!string.IsNullOrEmpty(searchKey));

            var _params = new Dictionary<string, string>();
            _params.Add("__area", "default_v1");
            _params.Add("q", searchKey);
            _params.Add("source", "api");
            var request = CreateRenleniaRequest(SEARCH_API, _params);
            request.method = RenleniaRequest.METHOD_GET;
            request.xSessionHeader = xSessionHeader;

            return request;
        }

        public static RenleniaRequest MakeLogOpenFileEventsRequest(NSSandbox sandbox,
            ClickHouseEvents events,
            string xSessionHeader)
        {
            // The events are serialized to JSON here directly rather than through
            // SetDefaultValuesForRenleniaRequest. They still end up as a POST with JSON content
            // type.
            var _params = GetSandboxIdParamsMap(sandbox);
            var request = CreateRenleniaRequest(LOG_OPEN_FILE_EVENT_API, _params);
            request.method = RenleniaRequest.METHOD_POST;
            request.contentType = RenleniaRequest.CONTENT_TYPE_JSON;
            request.xSessionHeader = xSessionHeader;

            var json = JsonUtils.SerializeObject(events);
            request.entity = StringUtils.StringToUTF8Bytes(json);

            return request;
        }

        public static RenleniaRequest MakeReportMassDeletionRequest(NSSandbox sandbox,
            DeletionDeviceInfo device,
            string xSessionHeader)
        {
            // Same pattern as MakeLogOpenFileEventsRequest, with the deletion device info as the
            // body.
            var _params = GetSandboxIdParamsMap(sandbox);
            var request = CreateRenleniaRequest(REPORT_MASS_DELETION_API, _params);
            request.method = RenleniaRequest.METHOD_POST;
            request.contentType = RenleniaRequest.CONTENT_TYPE_JSON;
            request.xSessionHeader = xSessionHeader;

            var json = JsonUtils.SerializeObject(device);
            request.entity = StringUtils.StringToUTF8Bytes(json);

            return request;
        }

        public static RenleniaRequest MakeLogAppActivityEventsRequest(ClickHouseEvents events,
            string xSessionHeader)
        {
            // App activity events are account-wide, so there is no sync folder query, only the
            // session header.
            var request = CreateRenleniaRequest(LOG_APP_ACTIVITY_EVENT_API, null);
            request.method = RenleniaRequest.METHOD_POST;
            request.contentType = RenleniaRequest.CONTENT_TYPE_JSON;
            request.xSessionHeader = xSessionHeader;

            var json = JsonUtils.SerializeObject(events);
            request.entity = StringUtils.StringToUTF8Bytes(json);

            return request;
        }

        /// <summary>
        /// 设置请求的默认值：method、contentType、entity
        /// </summary>
        /// <param name="request"></param>
        /// <param name="args"></param>
        private static void SetDefaultValuesForRenleniaRequest(RenleniaRequest request, Object args)
        {
            // Overwrites method and content type, so factories that need GET skip this helper. The
            // args object is serialized immediately, and any session header or timeout is set on
            // fields it does not touch.
            request.method = RenleniaRequest.METHOD_POST;
            request.contentType = RenleniaRequest.CONTENT_TYPE_JSON;
            string json = JsonUtils.SerializeObject(args);
            request.entity = StringUtils.StringToUTF8Bytes(json);
        }


        private static Dictionary<string, string> GetSandboxIdParamsMap(NSSandbox sandbox)
        {
            // All three overloads produce the same two keys; NSSandbox and SandboxIdentifier only
            // supply ID and Magic.
            return GetSandboxIdParamsMap(sandbox.ID, sandbox.Magic);
        }
        private static Dictionary<string, string> GetSandboxIdParamsMap(SandboxIdentifier sandbox)
        {
            return GetSandboxIdParamsMap(sandbox.ID, sandbox.Magic);
        }

        private static Dictionary<string, string> GetSandboxIdParamsMap(long id, long magic)
        {
            // Returns a fresh dictionary on each call, so callers may add their own entries.
            // Values are lowercase base 16 with no prefix or padding. Example: id 255 and magic
            // 4096 give sndId=ff and sndMagic=1000. A negative value becomes its 16-digit
            // two's-complement form.
            return new Dictionary<string, string>{
                {SANDBOX_ID, Convert.ToString(id, 16) },
                {SANDBOX_MAGIC, Convert.ToString(magic, 16) }
            };
        }

        private static RenleniaRequest CreateRenleniaRequest(EpServerInfo server,
            string url,
            Dictionary<string, string> queryParams)
        {
            RenleniaRequest req = new RenleniaRequest();
            var builder = "";
            // A null or empty dictionary leaves the suffix as the empty string. Otherwise
            // ConvertDictionaryToUrlParams supplies it, starting with '?'.
            if (queryParams != null)
            {
                if (queryParams.Keys.Count > 0)
                {
                    builder = ConvertDictionaryToUrlParams(queryParams);
                }
            }
            // Scheme, host, path and query are joined with no separator added here, so each piece
            // must carry its own. No method, body or header is set; method stays null until the
            // caller fills it.
            req.url = server.ProtoScheme + server.HostName + url + builder;
            return req;
        }

        private static RenleniaRequest CreateRenleniaRequest(string url,
            Dictionary<string, string> queryParams)
        {
            // The default target is the endpoint server from the current proxy settings. It is
            // read on every call, so a settings change affects only requests built afterward.
            return CreateRenleniaRequest(ProxyEndpoints.Instance.Settings.EpServer, url, queryParams);
        }

        private static string ConvertDictionaryToUrlParams(Dictionary<string, string> queryParams)
        {
            // Returns null for a null or empty map. CreateRenleniaRequest never calls it with
            // either.
            string urlParam = null;
            if (queryParams != null)
            {
                if (queryParams.Count == 0)
                {
                    return urlParam;
                }
                StringBuilder builder = new StringBuilder();
                builder.Append("?");
                foreach (string key in queryParams.Keys)
                {
                    // Keys and values are UTF-8 URL-encoded: HttpUtility.UrlEncode turns a space
                    // into '+' and a slash into %2f. A null value encodes to null, which leaves
                    // nothing after '='.
                    string encodedKey = HttpUtility.UrlEncode(key, Encoding.UTF8);
                    string encodedValue = HttpUtility.UrlEncode(queryParams[key], Encoding.UTF8);
                    builder.Append(encodedKey).Append("=").Append(encodedValue).Append("&");
                }


                // Drops the trailing '&'. Example: {sndId: ff, path: /a b} gives
                // ?sndId=ff&path=%2fa+b.
                builder.Remove(builder.Length - 1, 1);
                urlParam = builder.ToString();
            }
            return urlParam;
        }

        public override string ToString()
        {
            // The body text is shown only when the entity is non-null and at most 1024 bytes.
            // Stream uploads, which have no entity, also print "too long to display".
            return string.Format("[request={0}, method={1}, contentType={2}, length={3}, body={4}]",
                this.url,
                this.method,
                this.contentType,
                this.ContentLength,
                (entity != null && entity.Length <= 1024) ? StringUtils.UTF8BytesToString(entity) : "too long to display");
        }

        private string url;
        private string contentType;
        public string URL => url;
        public string ContentType => contentType;


        /// <summary>
        /// An in-memory body takes precedence over a stream, and with neither the length is 0. For
        /// stream uploads this is the caller's bytesInStream, not a measured stream length.
        /// </summary>
        public long ContentLength
        {
            get
            {
                if (entity != null)
                {
                    return entity.Length;
                }
                else if (openedStream != null)
                {
                    return bytesInStream;
                }
                return 0;
            }
        }

        private string method;

        public string Method => method;

        private byte[] entity;
        public byte[] Entity => entity;

        private string xSessionHeader;
        /// <summary>
        /// Returns the session header stored by the factories, or null when a factory set none.
        /// </summary>
        public string AuthorizationHeader => xSessionHeader;

        private Stream openedStream;
        public Stream OpenedStream => openedStream;

        private long bytesInStream;
        public long BytesInStream => bytesInStream;

        private string contentEncoding;
        public string ContentEncoding => contentEncoding;

        private string acceptEnconding;

        public string AcceptEncoding => acceptEnconding;
        /// <summary>
        /// Starts at 300,000 ms. Only the polling and ping factories change it.
        /// </summary>
        private int readWriteTimeout = DEFAULT_READ_WRITE_TIMEOUT_IN_MSEC;
        public int ReadWriteTimeOut => readWriteTimeout;

        /// <summary>
        /// Starts at 120,000 ms. Block-list and stream uploads raise it by size, and the ping
        /// lowers it to 10,000 ms.
        /// </summary>
        private int timeout = DEFAULT_TIMEOUT_IN_MSEC;
        public int Timeout => timeout;

        /// <summary>
        /// Created empty and never filled by this class. The property returns the live dictionary,
        /// so entries a caller adds travel with this request.
        /// </summary>
        private readonly IDictionary<string, string> customHeaders = new Dictionary<string, string>();
        public IDictionary<string, string> CustomHeaders => customHeaders;

        /// <summary>
        /// Opt-in serialization: only members marked JsonProperty reach the JSON. The same
        /// attribute pattern is used on every nested entity below.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        internal class AttachMachineEntity
        {
            [JsonProperty]
            public byte[] userName;
            [JsonProperty]
            public byte[] machineName;
        }

        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        internal class DettachMachineEntity
        {
            [JsonProperty]
            public byte[] userName;
            [JsonProperty]
            public byte[] machineName;
        }

        /// <summary>
        /// The body of a metadata write, also used per entry in a directory move. initiator has
        /// NullValueHandling.Ignore, so it is left out when null. The other fields follow the
        /// serializer's default null handling.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        internal class WriteObjectMetaRequestEntity
        {
            [JsonProperty]
            public string objectType;
            [JsonProperty]
            public string operation;
            [JsonProperty]
            public byte[] path;
            [JsonProperty]
            public long size;
            [JsonProperty]
            public string hash;
            [JsonProperty]
            public string fullObject;
            [JsonProperty]
            public string deltaObject;
            [JsonProperty]
            public string blockList;
            [JsonProperty]
            public long version;
            [JsonProperty]
            public byte[] origPath;
            [JsonProperty]
            public bool compressible;
            [JsonProperty]
            public ExAttribute exAttr;
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public byte[] initiator;

            /// <summary>
            /// A parameterless constructor for the JSON deserializer. Code here always builds the
            /// entity from WriteMetaDataParams.
            /// </summary>
            [JsonConstructor]
            private WriteObjectMetaRequestEntity() { }

            public WriteObjectMetaRequestEntity(WriteMetaDataParams param)
            {
                // renleniaPath is dereferenced, so it must be non-null. The original path is
                // optional and stays null when absent, and both paths are stored as UTF-8 byte
                // arrays.
                this.path = param.renleniaPath.ToRenleniaPathUTF8Bytes();
                this.hash = param.sha256HashBase64;
                this.size = param.size;
                this.version = param.version;
                this.operation = param.operation;
                this.origPath = param.origRenleniaPath?.ToRenleniaPathUTF8Bytes();
                this.objectType = param.objectType;
                this.fullObject = param.fullObjectNameBase64;
                this.blockList = param.blockListNameBase64;
                this.deltaObject = param.deltaObjectNameBase64;
                this.compressible = param.compressible;
                this.exAttr = param.exAttr;
                this.initiator = StringUtils.StringToUTF8Bytes(param.initiator);
            }
        }

        /// <summary>
        /// The caller-built body for MakeCreateDirectoryRequest. No constructor or factory checks
        /// its fields.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class CreateDirectoryRequestEntity
        {
            [JsonProperty]
            public string objectType;
            [JsonProperty]
            public string operation;
            [JsonProperty]
            public byte[] path;
            [JsonProperty]
            public ExAttribute exAttr;
        }

        /// <summary>
        /// The caller-built body for MakeUploadFileRequest. Unlike WriteObjectMetaRequestEntity, it
        /// has no delta name, version, original path or initiator.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class CreateFileRequestEntity
        {
            [JsonProperty]
            public string objectType;
            [JsonProperty]
            public string operation;
            [JsonProperty]
            public long size;
            [JsonProperty]
            public string hash;
            [JsonProperty]
            public byte[] path;
            [JsonProperty]
            public bool compressible;
            [JsonProperty]
            public string fullObject;
            [JsonProperty]
            public string blockList;
            [JsonProperty]
            public ExAttribute exAttr;
        }

        /// <summary>
        /// Shared by the block and block-list check requests; only the name is sent.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        internal class CheckBlockOrBlockListRequestEntity
        {
            [JsonProperty]
            public string name;
        }

        /// <summary>
        /// The body of a download request. start and end stay 0 unless MakeGetObjectRequest was
        /// given a range.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        internal class GetObjectRequestEntity
        {
            [JsonProperty]
            public byte[] path;
            [JsonProperty]
            public long version;
            [JsonProperty]
            public long localVersion;
            [JsonProperty]
            public bool acceptDelta;
            [JsonProperty]
            public long start;
            [JsonProperty]
            public long end;
        }
    }
}
