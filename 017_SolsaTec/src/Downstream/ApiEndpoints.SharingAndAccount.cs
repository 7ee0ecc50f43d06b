/*
 * Static wrappers for a remote service covering sharing, file history, phone verification, account
 * data, sandbox permissions, contacts, team groups and sync folders. Most methods follow one path:
 * build a RenleniaRequest through a factory, usually with the token from GetAuthToken, send it
 * with RenleniaNetManager.SendHttpRequest inside a using block so the response is disposed, check
 * the status with ConfirmStatusCode, then deserialize the JSON body if a result is needed. Debug
 * messages are built only when logger.IsDebugEnabled is true. GetUserInfo has wider effects: it
 * copies account fields into the UserSession singleton, calls GetSandboxPerms for decoupled
 * sandboxes, sets the shared isInitialized flag and replaces the sandbox cache.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using log4net;
using Renlenia.Common;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Connection.Shims;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace Downstream
{
    internal partial class ApiEndpoints
    {
        /// <summary>
        /// Takes the entities that FetchDirectoryEntities returns for this sandbox, path and
        /// cursor, and turns each entity's path bytes into a string with UTF8BytesToString. The
        /// result has one name per entity, in the same order, so three entities give a
        /// three-element list.
        /// </summary>
        public static List<string> ListDownstreamObjectNames(SandboxIdentifier sandbox, string path, string cursor)
        {
			List<DownstreamObjectEntityBean> entities = FetchDirectoryEntities(sandbox, path, cursor);
			return Enumerable.ToList(Enumerable.Select(entities, (DownstreamObjectEntityBean entity) => SyvoNor.Utils.StringUtils.UTF8BytesToString(entity.path)));
        }

        /// <summary>
        /// ConfirmStatusCode runs before the body is read, so a response with any status other than
        /// 200 OK never reaches JSON parsing as PublishedObjectInfo.
        /// </summary>
        public static PublishedObjectInfo PublishObject(RenleniaPath path, PublishedObjectInfo info)
        {
            if (logger.IsDebugEnabled)
            {
                // The null check only keeps this log line from dereferencing a null path. The
                // request factory still receives the path as given.
                logger.Debug(StringPool.GetString(88279) + ((path == null) ? null : path.ToString()));
            }
            RenleniaRequest request = RenleniaRequest.MakePublishObjectRequest(path, info, GetAuthToken());
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<PublishedObjectInfo>(response);
            }
        }

        /// <summary>
        /// No body is read. Success depends only on a 200 OK status, and the recipient emails and
        /// group ids are passed to the request factory unchanged.
        /// </summary>
        public static void PublishObjectByEmail(RenleniaPath path, ICollection<string> emails, bool sendNotification, string message, ICollection<int> groupIds)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(88340) + ((path == null) ? null : path.ToString()));
            }
            // The ACL sent depends only on whether the deployment shares publicly: 0 when it does, 1
            // on a private deployment. The value is cast to WebACL.ACL and then back to int, so only the
            // number reaches the request.
            WebACL.ACL acl = (WebACL.ACL)(!ProxyEndpoints.Instance.IsPrivateDeployment ? 0 : 1);
            RenleniaRequest request = RenleniaRequest.MakePublishObjectByEmailRequest(path, emails, sendNotification, message, (int)acl, groupIds, GetAuthToken());
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
            }
        }

        public static List<FileVersionObjectInfo> GetFileHistory(RenleniaPath path)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(88419) + ((path == null) ? null : path.ToString()));
            }
            RenleniaRequest request = RenleniaRequest.MakeGetFileHistoryRequest(path, GetAuthToken());
            // Declared outside the using block so that the key lookup below runs after the
            // response has been disposed.
            Dictionary<string, List<FileVersionObjectInfo>> dictionary = null;
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                dictionary = RenleniaNetManager.RetrieveJsonObjectFromResponse<Dictionary<string, List<FileVersionObjectInfo>>>(response);
            }
            // The version list sits under one key of a JSON object. For example, a body holding
            // that key with two entries returns a two-element list.
            string versionsKey = StringPool.GetString(88450);
            if (dictionary != null)
            {
                if (dictionary.ContainsKey(versionsKey))
                {
                    return dictionary[versionsKey];
                }
            }
            // Reached when the body deserializes to null or lacks the versions key. An empty list
            // under the key is returned as an empty list and does not reach this throw.
            throw new ServerException(StringPool.GetString(88467));
        }

        /// <summary>
        /// Asks the service to send a verification message to the phone, which must be non-empty. A
        /// 204 NoContent status is required, not 200.
        /// </summary>
        public static void SendVerifyPhoneMessage(string phone, CaptchaInfo captcha)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(phone), StringPool.GetString(88572));
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(88657) + phone + StringPool.GetString(88722));
            }
            string phoneNumber = phone;
            string token;
            // Before the user session exists there is no token, so the request is sent without
            // one. This lets the call work both before and after sign-in.
            if (!UserSession.IsInited)
            {
                token = null;
            }
            else
            {
                token = GetAuthToken();
            }
            RenleniaRequest request = RenleniaRequest.MakeSendVerifyPhoneMsgRequest(phoneNumber, token, captcha);
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.NoContent, response.StatusCode, request);
            }
        }

        /// <summary>
        /// The registration variant never attaches an auth token, whatever the session state. Like
        /// the other phone calls, it expects 204 NoContent.
        /// </summary>
        public static void SendVerifyRegPhoneMessage(string phone, CaptchaInfo captcha)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(phone), StringPool.GetString(88731));
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(88802) + phone + StringPool.GetString(88722));
            }
            RenleniaRequest request = RenleniaRequest.MakeSendVerifyRegPhoneMsgRequest(phone, captcha);
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.NoContent, response.StatusCode, request);
            }
        }

        /// <summary>
        /// Both arguments are checked for emptiness before anything is logged or sent. The log
        /// includes the phone but not the code. A token is always requested here, whereas
        /// SendVerifyPhoneMessage skips it when the session is not initialized.
        /// </summary>
        public static void VerifyPhone(string phone, string code)
        {
			Preconditions.CheckArgument(!string.IsNullOrEmpty(phone), StringPool.GetString(88572));
			Preconditions.CheckArgument(!string.IsNullOrEmpty(code), StringPool.GetString(88875));
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(88938) + phone);
            }
            RenleniaRequest request = RenleniaRequest.MakeVerifyPhoneRequest(phone, code, GetAuthToken());
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.NoContent, response.StatusCode, request);
            }
        }

        /// <summary>
        /// Confirms a registration code without an auth token. It pairs with
        /// SendVerifyRegPhoneMessage in the same way that VerifyPhone pairs with
        /// SendVerifyPhoneMessage.
        /// </summary>
        public static void VerifyRegPhone(string phone, string code)
        {
			Preconditions.CheckArgument(!string.IsNullOrEmpty(phone), StringPool.GetString(88731));
			Preconditions.CheckArgument(!string.IsNullOrEmpty(code), StringPool.GetString(88971));
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(89036) + phone);
            }
            RenleniaRequest request = RenleniaRequest.MakeVerifyRegPhoneRequest(phone, code);
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.NoContent, response.StatusCode, request);
            }
        }

        /// <summary>
        /// Besides returning the parsed info, this re-serializes it to JSON for the debug log, but
        /// only when debug logging is on, so the extra serialization costs nothing otherwise.
        /// </summary>
        public static PublishedObjectInfo GetPublishedObjectInfo(RenleniaPath path)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(89079) + ((path == null) ? null : path.ToString()));
            }
            RenleniaRequest request = RenleniaRequest.MakeGetPublishedObjectInfoRequest(path, GetAuthToken());
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                PublishedObjectInfo publishedObjectInfo = RenleniaNetManager.RetrieveJsonObjectFromResponse<PublishedObjectInfo>(response);
                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat(StringPool.GetString(89164), JsonUtils.SerializeObject(publishedObjectInfo));
                }
                return publishedObjectInfo;
            }
        }

        /// <summary>
        /// Fetches the account profile and makes it the process-wide state. The current
        /// isInitialized value goes into the request, so the first call sends false and every later
        /// call sends true.
        /// </summary>
        public static UserInfoBean GetUserInfo()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(89189));
            }
            RenleniaRequest request = RenleniaRequest.MakeGetUserInfoRequest(isInitialized, GetAuthToken());
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                UserInfoBean userInfoBean = RenleniaNetManager.RetrieveJsonObjectFromResponse<UserInfoBean>(response);
                // SanityCheck runs before any field is copied, so a response it rejects leaves
                // UserSession untouched.
                userInfoBean.SanityCheck();
                UserSession.GetInstance().IsPaidUser = userInfoBean.isPaidUser;
                UserSession.GetInstance().IsInTeam = userInfoBean.isInTeam;
                UserSession.GetInstance().IsFreeTrialTeam = userInfoBean.freeTrialTeam;
                UserSession.GetInstance().Language = userInfoBean.language;
                UserSession.GetInstance().IsPhoneVerified = userInfoBean.phoneVerified;
                UserSession.GetInstance().UserUniqueId = userInfoBean.uid;
                UserSession.GetInstance().NickName = userInfoBean.nickName;
                UserSession.GetInstance().MemberSince = userInfoBean.signUpTimeInMills;
                UserSession.GetInstance().GiftMoneyReportHost = userInfoBean.giftMoneyReportHost;
                UserSession.GetInstance().OnlineEdit = userInfoBean.onlineEdit;
                UserSession.GetInstance().UsedStorageSize = userInfoBean.usedStorageSize;
                UserSession.GetInstance().AtomicDirMove = userInfoBean.enableAtomicDirMove;
                // Decoupled sandboxes arrive without path permissions, and each one costs an extra
                // GetSandboxPerms request: three decoupled sandboxes mean three more round trips
                // before this method returns.
                foreach (SandboxInfo item in userInfoBean.sandboxes)
                {
                    if (item.Decoupled)
                    {
                        PathPermsBean pathPermsBean = GetSandboxPerms(item.ToIdentifier());
                        item.PathPerms = pathPermsBean.pathPerms;
                    }
                    else
                    {
                        // Sandboxes that are not decoupled must already carry their permissions in
                        // this response. CheckNotNull enforces that rule.
                        List<CapsOnPathBean> pathPerms = Preconditions.CheckNotNull(item.PathPerms, StringPool.GetString(89212));
                    }
                }
                // The flag only ever goes from false to true. Once set, later GetUserInfo requests
                // are built with true.
                if (!isInitialized)
                {
                    isInitialized = true;
                }
                // Sandboxes are published to the sandbox cache only after every decoupled entry has its
                // PathPerms filled in, so readers never see an entry whose permissions are still
                // missing.
                App.Resources.SandboxCache.Instance.Sandboxes = userInfoBean.sandboxes;
                return userInfoBean;
            }
        }

        /// <summary>
        /// Returns the permission set for one sandbox. GetUserInfo uses it to fill in PathPerms for
        /// decoupled sandboxes, so a failure here also stops GetUserInfo.
        /// </summary>
        public static PathPermsBean GetSandboxPerms(SandboxIdentifier sandbox)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(89305));
            }
            RenleniaRequest request = RenleniaRequest.MakeGetSandboxPermsRequest(sandbox, GetAuthToken());
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<PathPermsBean>(response);
            }
        }

        /// <summary>
        /// Reads the user's metering data. It needs a 200 OK status and returns the parsed body
        /// without further checks.
        /// </summary>
        public static UserMeteringBean GetUserMetering()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(89344));
            }
            RenleniaRequest request = RenleniaRequest.MakeGetUserMeteringRequest(GetAuthToken());
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<UserMeteringBean>(response);
            }
        }

        /// <summary>
        /// Unlike most methods here, this one does no debug logging. The result is assigned inside
        /// the using block and returned after the response is disposed.
        /// </summary>
        public static ContactList GetContacts()
        {
            RenleniaRequest request = RenleniaRequest.MakeGetContactsRequest(GetAuthToken());
            ContactList result = null;
            using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
                result = RenleniaNetManager.RetrieveJsonObjectFromResponse<ContactList>(httpWebResponseShim);
            }
            return result;
        }

        /// <summary>
        /// Passes the team id to the request factory unchanged and returns the parsed group list
        /// the same way GetContacts does.
        /// </summary>
        public static TeamGroupsBean GetTeamGroups(int teamId)
        {
            RenleniaRequest request = RenleniaRequest.MakeGetTeamGroupsRequest(teamId, GetAuthToken());
            TeamGroupsBean result = null;
            using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
                result = RenleniaNetManager.RetrieveJsonObjectFromResponse<TeamGroupsBean>(httpWebResponseShim);
            }
            return result;
        }

        /// <summary>
        /// RemoveUnusedData changes the caller's ACL object before the request is built, and the
        /// ACL must not be null because it is dereferenced here.
        /// </summary>
        public static SandboxInfo CreateSyncFolder(string name, string description, SandboxACL acl, bool option)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(89375));
            }
            acl.RemoveUnusedData();
            RenleniaRequest request = RenleniaRequest.MakeCreateSyncFolderRequest(name, description, acl, option, GetAuthToken());
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                SandboxInfo sandboxInfo = RenleniaNetManager.RetrieveJsonObjectFromResponse<SandboxInfo>(response);
                // A folder that was just created by this caller but does not report the caller as
                // owner is treated as a server error, not returned.
                if (!sandboxInfo.IsOwner)
                {
                    throw new ServerException(StringPool.GetString(89408));
                }
                return sandboxInfo;
            }
        }

        /// <summary>
        /// The request factory takes option after the auth token, a different order from
        /// MakeCreateSyncFolderRequest. Unlike creation, the returned SandboxInfo is not checked
        /// for ownership.
        /// </summary>
        public static SandboxInfo UpdateSyncFolder(SandboxIdentifier sandbox, string name, string description, SandboxACL acl, bool option)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Concat(StringPool.GetString(89453), sandbox.ID, StringPool.GetString(89514), sandbox.Magic, StringPool.GetString(89549), name, StringPool.GetString(89568), description, StringPool.GetString(89587), (acl == null) ? null : acl.ToString(), StringPool.GetString(89604), option));
            }
            acl.RemoveUnusedData();
            RenleniaRequest request = RenleniaRequest.MakeUpdateSyncFolderRequest(sandbox, name, description, acl, GetAuthToken(), option);
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<SandboxInfo>(response);
            }
        }
    }
}
