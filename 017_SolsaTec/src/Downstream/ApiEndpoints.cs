/*
 * Wraps each server call as a static method. A RenleniaRequest factory builds the request,
 * RenleniaNetManager.SendHttpRequest sends it, ConfirmStatusCode checks it against HTTP 200, and
 * RetrieveJsonObjectFromResponse turns the body into the typed result. Methods that send directly
 * dispose the response before returning, using either a using block or a try/finally that
 * tolerates a null response. The login, sign-up, captcha, email-check and trial requests go out
 * without a token, while the link, team-file and metadata calls pass GetAuthToken().
 * UpdateFileMetaData and MoveObject hand sending to ExecuteWriteMetaRequest and report the version
 * it returns.
 */
using log4net;
using Renlenia.Common;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Connection.Shims;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Net;

namespace Downstream
{
	internal partial class ApiEndpoints
	{
		private static bool isInitialized;

		/// <summary>
		/// Shared by every method. Each debug call is guarded by IsDebugEnabled, so the StringPool
		/// lookups and string concatenation run only when debug output is on.
		/// </summary>
		private static ILog logger =
			LogManager.GetLogger(typeof(ApiEndpoints));

		/// <summary>
		/// Fetches a captcha for the given user name and optional fingerprint. The fingerprint
		/// defaults to an empty string rather than null, and the body is parsed into a
		/// CaptchaResponse only after the status check.
		/// </summary>
		public static CaptchaResponse GetLoginCaptcha(string userName,
			string fingerprint = "")
		{
			// Retrieve captcha image from the server
			var request = RenleniaRequest.MakeGetLoginCaptchaRequest(userName, fingerprint);
			HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null);
			try {
				//Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
				// Retrieve content
				return RenleniaNetManager.RetrieveJsonObjectFromResponse<CaptchaResponse>(httpWebResponseShim);
			}
			finally {
				// The null-conditional Dispose runs whether the status check or the parsing
				// throws, and it also copes with a null response.
				httpWebResponseShim?.Dispose();
			}
		}

		/// <param name="userName">The username</param>
		/// <param name="password">The password</param>
		/// <param name="verificationCode">The user-input verification code</param>
		/// <param name="captchaInfo">The saved CAPTCHA information</param>
		/// <param name="fingerprint">The browser fingerprint</param>
		/// <returns>An UserLoginResponse object containing the login process result</returns>
		public static UserLoginResponse LoginWithCaptcha(string userName,
			string password, string verificationCode, CaptchaInfo captchaInfo,
			string fingerprint = "")
		{
			if (logger.IsDebugEnabled) {
				// The literal *** is written in place of the password, so the real password never
				// reaches the log.
				logger.Debug(StringPool.GetString(81173) + userName + StringPool.GetString(81218) + "***");
			}
			UserLoginResponse userLoginResponse = null;
			var request = RenleniaRequest.MakeLoginRequest(userName, password, verificationCode, captchaInfo, fingerprint);
			// The result is assigned inside the using block so the body is parsed before the
			// response is disposed, and it is returned after the block ends.
			using (var httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null)) {
				// Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
				// Retrieve content
				userLoginResponse = RenleniaNetManager.RetrieveJsonObjectFromResponse<UserLoginResponse>(httpWebResponseShim);
			}
			return userLoginResponse;
		}

		/// <summary>
		/// Logs in with a single token instead of credentials. It follows the same send, check and
		/// parse sequence as LoginWithCaptcha, and no auth token is attached.
		/// </summary>
		public static UserLoginResponse LoginByWebAssistance(string token)
		{
			if (logger.IsDebugEnabled) {
				// Only *** follows the message, which keeps the token out of the log.
				logger.Debug(StringPool.GetString(81245) + "***");
			}
			UserLoginResponse userLoginResponse = null;
			var request = RenleniaRequest.MakeLoginByWebAssistanceRequest(token);
			using (var httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null)) {
				// Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
				// Retrieve content
				userLoginResponse = RenleniaNetManager.RetrieveJsonObjectFromResponse<UserLoginResponse>(httpWebResponseShim);
			}
			return userLoginResponse;
		}

		/// <summary>
		/// The debug line carries no ticket value at all.
		/// </summary>
		public static UserLoginResponse LoginWithSso(string ssoTicket)
		{
			if (logger.IsDebugEnabled) {
				logger.Debug(StringPool.GetString(81324));
			}
			UserLoginResponse userLoginResponse = null;
			var request = RenleniaRequest.MakeLoginWithSSORequest(ssoTicket);
			using (var httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null)) {
				// Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
				// Retrieve content
				userLoginResponse = RenleniaNetManager.RetrieveJsonObjectFromResponse<UserLoginResponse>(httpWebResponseShim);
			}
			return userLoginResponse;
		}

		/// <summary>
		/// Sends the credentials in a request and reads nothing from the body. The only outcome the
		/// caller sees is what ConfirmStatusCode does with the status.
		/// </summary>
		public static void SendTfSms(string userName,
			string password)
		{
			if (logger.IsDebugEnabled) {
				logger.Debug(StringPool.GetString(81357) + userName);
			}
			var request = RenleniaRequest.MakeSendTfSmsRequest(userName, password);
			using (var httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null)) {
				// Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
			}
		}

		/// <summary>
		/// Takes no user name or fingerprint, unlike GetLoginCaptcha, and otherwise follows the
		/// same send, check, parse and dispose steps.
		/// </summary>
		public static CaptchaResponse GetCaptcha()
		{
			var request = RenleniaRequest.MakeGetCaptchaRequest();
			HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null);
			try {
				// Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
				// Retrieve content
				return RenleniaNetManager.RetrieveJsonObjectFromResponse<CaptchaResponse>(httpWebResponseShim);
			}
			finally {
				httpWebResponseShim?.Dispose();
			}
		}

		/// <summary>
		/// The CaptchaInfo is sent alongside the email in the same request, and the reply is parsed
		/// into a VerifyEmailResponse.
		/// </summary>
		public static VerifyEmailResponse VerifyEmail(String email,
			CaptchaInfo captchaInfo) {
			var request = RenleniaRequest.MakeVerifyEmailRequest(email, captchaInfo);
			HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null);
			try {
				//Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
				// Retrieve content
				return RenleniaNetManager.RetrieveJsonObjectFromResponse<VerifyEmailResponse>(httpWebResponseShim);
			}
			finally {
				httpWebResponseShim?.Dispose();
			}
		}

		/// <summary>
		/// Requests a relative link for the path using the current auth token, then prefixes it
		/// with the scheme and host of the EpServer entry in ProxyEndpoints settings.
		/// </summary>
		public static string GetOfficeEditLink(RenleniaPath path)
		{
			if (logger.IsDebugEnabled) {
				logger.Debug(string.Format(StringPool.GetString(81402), path));
			}
			var request = RenleniaRequest.MakeGetOfficeEditLinkRequest(path, GetAuthToken());
			HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null);
			try {
				// The status code is confirmed here before the body is parsed, like the
				// login and sign-up calls in this class.
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
				LinkUrlResponse linkUrlResponse = RenleniaNetManager.RetrieveJsonObjectFromResponse<LinkUrlResponse>(httpWebResponseShim);
				EpServerInfo epServerInfo = ProxyEndpoints.Instance.Settings.EpServer;
				return epServerInfo.ProtoScheme + epServerInfo.HostName + linkUrlResponse.Url;
			}
			finally {
				httpWebResponseShim?.Dispose();
			}
		}

		/// <summary>
		/// Returns the Url field exactly as the server sent it, without the scheme and host prefix
		/// that GetOfficeEditLink adds.
		/// </summary>
		public static string GetDiscussLink(RenleniaPath path)
		{
			if (logger.IsDebugEnabled) {
				logger.Debug(string.Format(StringPool.GetString(81489), path));
			}
			using (var httpWebResponseShim = RenleniaNetManager.SendHttpRequest(RenleniaRequest.MakeGetDiscussLinkRequest(path, GetAuthToken()), null)) {
				return RenleniaNetManager.RetrieveJsonObjectFromResponse<LinkUrlResponse>(httpWebResponseShim).Url;
			}
		}

		/// <summary>
		/// The return sits inside the using block, so the response is disposed after parsing and
		/// before the caller gets the result. Only the user name and email are logged, never the
		/// password.
		/// </summary>
		public static UserSignupResponse Signup(String userName,
		String password, String email, String channel,
		String invitationCode) {
			if (logger.IsDebugEnabled) {
				logger.Debug(StringPool.GetString(81578) + userName + StringPool.GetString(81625) + email);
			}
			var request = RenleniaRequest.MakeSignupRequest(userName, password, email, channel, invitationCode);
			using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null)) {
				//Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
				// Retrieve content
				return RenleniaNetManager.RetrieveJsonObjectFromResponse<UserSignupResponse>(httpWebResponseShim);
			}
		}

		/// <summary>
		/// Sent without an auth token, unlike StartTeamFreeTrial.
		/// </summary>
		public static ApplyTrialResponse ApplyTrial(string email, string channel)
		{
			if (logger.IsDebugEnabled) {
				logger.Debug(StringPool.GetString(81650) + email);
			}
			var request = RenleniaRequest.MakeApplyTrialRequest(email, channel);
			HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null);
			try {
				//Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
				// Retrieve content
				return RenleniaNetManager.RetrieveJsonObjectFromResponse<ApplyTrialResponse>(httpWebResponseShim);
			}
			finally {
				httpWebResponseShim?.Dispose();
			}
		}

		/// <summary>
		/// Attaches the current auth token. Only the phone number is written to the debug log, not
		/// the team or contact name.
		/// </summary>
		public static TeamFreeTrialResponse StartTeamFreeTrial(string teamName, string contactName, string channel, string phone)
		{
			if (logger.IsDebugEnabled) {
				logger.Debug(StringPool.GetString(81697) + phone);
			}
			var request = RenleniaRequest.MakeStartTeamFreeTrialRequest(teamName, contactName, channel, phone, GetAuthToken());
			HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null);
			try {
				//Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
				// Retrieve content 
				return RenleniaNetManager.RetrieveJsonObjectFromResponse<TeamFreeTrialResponse>(httpWebResponseShim);
			}
			finally {
				httpWebResponseShim?.Dispose();
			}
		}

		/// <summary>
		/// A status-only call for the sandbox: nothing is parsed from the body, and the debug line
		/// shows only the sandbox ID.
		/// </summary>
		public static void CreateTeamInitFile(SandboxIdentifier sandbox)
		{
			if (logger.IsDebugEnabled) {
				logger.Debug(string.Format(StringPool.GetString(81758), sandbox.ID));
			}
			var request = RenleniaRequest.MakeCreateTeamInitFileRequest(sandbox, GetAuthToken());
			using (var httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null)) {
				//Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
			}
		}

		/// <summary>
		/// Same shape as CreateTeamInitFile, differing only in the request factory it calls.
		/// </summary>
		public static void CreateTeamGuidanceFile(SandboxIdentifier sandbox)
		{
			if (logger.IsDebugEnabled) {
				logger.Debug(string.Format(StringPool.GetString(81829), sandbox.ID));
			}
			var request = RenleniaRequest.MakeCreateTeamGuidanceFileRequest(sandbox, GetAuthToken());
			using (var httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null)) {
				//Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
			}
		}

		public static UpdateMetaDataResult UpdateFileMetaData(CreateFileParam param)
		{
			if (logger.IsDebugEnabled) {
				logger.Debug(StringPool.GetString(81908) + param.path?.ToString() + StringPool.GetString(81963) + param.blockListNameBase64 + StringPool.GetString(82012) + param.fullObjectNameBase64 + StringPool.GetString(82063) + param.compressible.ToString());
			}
			// Each non-null name counts as 1, so exactly one of the block-list name and the
			// full-object name must be set. Both set gives 2 and neither gives 0, and in either
			// case an ArgumentNullException is thrown before any request is built.
			if ((param.blockListNameBase64 != null ? 1 : 0) + (param.fullObjectNameBase64 != null ? 1 : 0) != 1) {
				throw new ArgumentNullException(
					StringPool.GetString(82098));
			}

			// objectType and operation are fixed pool entries rather than taken from param. The
			// operation entry is the same one MoveDir's logging matches first.
			var request = RenleniaRequest.MakeWriteObjectMetaRequest(new WriteMetaDataParams
			{
				blockListNameBase64 = param.blockListNameBase64,
				compressible = param.compressible,
				fullObjectNameBase64 = param.fullObjectNameBase64,
				renleniaPath = param.path,
				sha256HashBase64 = param.hashBase64,
				size = param.size,
				objectType = StringPool.GetString(1190),
				operation = StringPool.GetString(82286),
				exAttr = param.exAttr
			}, GetAuthToken());
			// The path is echoed from the input, and the version is whatever
			// ExecuteWriteMetaRequest yields for this request.
			return new UpdateMetaDataResult
				{
					path = param.path,
					version = ExecuteWriteMetaRequest(request)
				};

		}

		public static List<MoveDirResult> MoveDir(RenleniaPath srcPath,
		RenleniaPath destPath, IEnumerable<WriteMetaDataParams> metaDataParams)
		{
			// Source and destination must share a sandbox, and neither may be the root. These
			// checks run before anything is logged or sent.
			Preconditions.CheckArgument(srcPath.Sandbox.Equals(destPath.Sandbox));
			Preconditions.CheckArgument(!srcPath.IsRoot);
			Preconditions.CheckArgument(!destPath.IsRoot);
			if (logger.IsDebugEnabled) {
				logger.Debug(string.Format(StringPool.GetString(82293), srcPath, destPath));
				// This loop runs inside the debug check. Each entry's operation selects which
				// message is logged for that entry.
				foreach (WriteMetaDataParams writeMetaDataParams in metaDataParams) {
					string operation = writeMetaDataParams.operation;
					if (operation == StringPool.GetString(82286)) {
						logger.Debug(string.Format(StringPool.GetString(82415), writeMetaDataParams.renleniaPath));
					}
					else if (operation == StringPool.GetString(82380)) {
						logger.Debug(string.Format(StringPool.GetString(82444), writeMetaDataParams.renleniaPath));
					}
					else {
						// The double negations reduce to operation equalling either of two pool
						// entries. These are the two values MoveObject chooses between, and both
						// cases log the original and the new path.
						if (!(operation != StringPool.GetString(82393)) || !(operation != StringPool.GetString(82402))) {
							logger.Debug(string.Format(StringPool.GetString(82479), writeMetaDataParams.origRenleniaPath, writeMetaDataParams.renleniaPath));
						}
						else {
							// An operation that matches none of the four pool entries throws
							// ArgumentOutOfRangeException, naming the offending value.
							throw new ArgumentOutOfRangeException(StringPool.GetString(82526), StringPool.GetString(82545) + writeMetaDataParams.operation);
						}
					}
				}
			}
			var request = RenleniaRequest.MakeMoveDirRequest(srcPath, destPath, metaDataParams, GetAuthToken());
			using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(request, null)) {
				//Confirm status code
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, request);
				// Retrieve content 
				MoveDirResponse moveDirResponse = RenleniaNetManager.RetrieveJsonObjectFromResponse<MoveDirResponse>(httpWebResponseShim);
				// The caller receives only the responses list from the parsed MoveDirResponse.
				return moveDirResponse.responses;
			}
		}

		public static UpdateMetaDataResult MoveObject(RenleniaObject renleniaObject,
		RenleniaPath destPath)
		{
			RenleniaPath renleniaPath = renleniaObject.NsPath;
			Preconditions.CheckArgument(renleniaPath.Sandbox.Equals(destPath.Sandbox));
			Preconditions.CheckArgument(!renleniaPath.IsRoot);
			Preconditions.CheckArgument(!destPath.IsRoot);
			if (logger.IsDebugEnabled) {
				logger.Debug(string.Format(StringPool.GetString(82293), renleniaPath, destPath));
			}
			// version is the object's current version plus one, so 4 becomes 5. operation takes
			// the 82402 entry when source and destination share a parent (/a/x to /a/y) and the
			// 82393 entry otherwise (/a/x to /b/x). objectType is a different pool entry from the
			// one UpdateFileMetaData uses.
			WriteMetaDataParams writeMetaDataParams = new WriteMetaDataParams
				{
					renleniaPath = destPath, 
					origRenleniaPath = renleniaPath, 
					version = renleniaObject.Version + 1L, 
					operation = (renleniaPath.GetParent().Equals(destPath.GetParent()) ? StringPool.GetString(82402) : StringPool.GetString(82393)), 
					objectType = StringPool.GetString(82582)
				};
			var request = RenleniaRequest.MakeWriteObjectMetaRequest(writeMetaDataParams, GetAuthToken());
			// The result reports destPath, not the original path, together with the version from
			// ExecuteWriteMetaRequest.
			return new UpdateMetaDataResult
				{
					path = destPath,
					version = ExecuteWriteMetaRequest(request)
				};

		}
	}
}
