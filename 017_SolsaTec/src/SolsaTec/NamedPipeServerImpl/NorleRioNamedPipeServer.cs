/*
 * Serves requests arriving on a named pipe, dispatching each validated frame by its one-byte code
 * to a handler whose response frame reuses the request's magic number. Image signature lookups
 * decode a UTF-8 JSON body and then either ask the API for the file's workspace or, when the host
 * file lies outside any workspace, build local paths under a sibling "_files" folder. Yes/no
 * queries such as internal-user filtering, team membership and opening the workspace report their
 * answer through the success or error status alone. Hydration reads placeholder data for a local
 * path and appends the downloaded object bytes to that file.
 */
using GetEmbImgSigResult = Renlenia.Common.Models.ExternalApp.GetEmbImgSigResult;
using BatchGetEmbImgSigResult = Renlenia.Common.Models.ExternalApp.BatchGetEmbImgSigResult;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Downstream;
using log4net;
using Newtonsoft.Json;
using Renlenia.Common.Exceptions;
using Renlenia.Common.Models.ExternalApp;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;
using SolsaTec.Upgrade;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using Pri.LongPath;

namespace SolsaTec.NamedPipeServerImpl
{
	public class NorleRioNamedPipeServer : AbstractNamedPipeServer
	{
		private const string PipeName = @"\\.\pipe\SolsaTec.Wpf.LightApp.ToRenlenia";

		public NorleRioNamedPipeServer() : base(PipeName) { }

		private const byte MESSAGE_ID_GET_EMBIMG_SIG = 17;
		private const byte MESSAGE_ID_PING = 18;
		private const byte MESSAGE_ID_GET_CLIENT_INFO = 19;
		private const byte MESSAGE_ID_BATCH_GET_EMBIMG_SIG = 20;
		private const byte MESSAGE_ID_HYDRATE_FILE = 21;
		private const byte MESSAGE_ID_SHOULD_APPLY_FILTER = 22;
		private const byte MESSAGE_ID_IS_IN_TEAM = 23;
		private const byte MESSAGE_ID_OPEN_WORKSPACE = 24;

		private static readonly ILog Log = LogManager.GetLogger(typeof(NorleRioNamedPipeServer));

		/// <summary>
		/// Invalid frames and unknown codes throw ArgumentException, while every handled code
		/// returns a frame, either empty or carrying a UTF-8 body.
		/// </summary>
		protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
		{
			if (!request.IsValid()) {
				throw new ArgumentException(PipeServerStrings.USER_REQUEST_INVALID);
			}

			var messageBody = request.Body;
			switch (request.Code) {
				case MESSAGE_ID_GET_EMBIMG_SIG: {
					// The reply is always RESPONSE_SUCCESS, even when the server call failed,
					// because failures are carried inside the serialized result as HttpStatusCode,
					// ErrorCode and DetailMessage.
					var data = JsonUtils.DeserializeObject<ImagePathInfo>(Encoding.UTF8.GetString(messageBody));
					if (Log.IsDebugEnabled) {
						Log.Debug($"Request for getting embedded image succeeded: {data.HostFilePath}, {data.ImageName}");
					}

					var responseBody =
						StringUtils.StringToUTF8Bytes(JsonUtils.SerializeObject(GetEmbeddedImageSignature(
							data.HostFilePath,
							data.ImageName)));

					return NamedPipeFrame.NewFrameWithBody(request.MagicNumber, NamedPipeFrame.RESPONSE_SUCCESS,
						responseBody);
				}
				case MESSAGE_ID_BATCH_GET_EMBIMG_SIG: {
					var data = JsonUtils.DeserializeObject<BatchImagePathInfo>(Encoding.UTF8.GetString(messageBody));
					if (Log.IsDebugEnabled) {
						Log.Debug(
							$"Request for batch getting embedded images succeeded: {data.HostFilePath}, {string.Join(",", data.ImageRelativePaths)}");
					}

					var responseBody =
						StringUtils.StringToUTF8Bytes(JsonUtils.SerializeObject(BatchGetEmbeddedImageSignature(
							data.HostFilePath, data.ImageRelativePaths)));

					return NamedPipeFrame.NewFrameWithBody(request.MagicNumber, NamedPipeFrame.RESPONSE_SUCCESS,
						responseBody);
				}
				// Only placeholder files are hydrated, so an ordinary file still gets
				// RESPONSE_SUCCESS; any exception from the check or the download is logged and
				// answered with RESPONSE_ERROR instead of propagating.
				case MESSAGE_ID_HYDRATE_FILE:
					var hydratePath = Encoding.UTF8.GetString(messageBody);
					try {
						if (EvroTorPlaceholder.IsPlaceholder(hydratePath)) {
							HydrateFile(hydratePath);
						}

						return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, NamedPipeFrame.RESPONSE_SUCCESS);
					} catch (Exception e) {
						Log.Warn($"Failed to hydrate file '{hydratePath}'", e);
						return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, NamedPipeFrame.RESPONSE_ERROR);
					}
				case MESSAGE_ID_PING:
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, NamedPipeFrame.RESPONSE_SUCCESS);
				case MESSAGE_ID_GET_CLIENT_INFO:
					var deviceUniqId = DeviceUtils.GetSmBiosUuid();
					if (deviceUniqId == "00000000-0000-0000-0000-000000000000") {
						deviceUniqId = UserSession.GetCurrent().MachineName;
					}
					// The user id and the chosen device id travel as UTF-8 JSON in the success
					// body.
					var jsonResult = JsonUtils.SerializeObject(new ClientInfo()
					{
						UserId = UserSession.GetCurrent().UserUniqueId,
						DeviceUniqueId =  deviceUniqId
					});
					return NamedPipeFrame.NewFrameWithBody(request.MagicNumber, NamedPipeFrame.RESPONSE_SUCCESS, StringUtils.StringToUTF8Bytes(jsonResult));
				case MESSAGE_ID_SHOULD_APPLY_FILTER: {
					// Success means internal user and error means not; the body stays empty in
					// both cases.
					bool isInternalUser = PrimitiveMethods.IsInternalUser(true);
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber,
						isInternalUser ? NamedPipeFrame.RESPONSE_SUCCESS : NamedPipeFrame.RESPONSE_ERROR);
				}
				case MESSAGE_ID_IS_IN_TEAM:
					var isInTeam = UserSession.GetCurrent().IsInTeam;
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber,
						isInTeam ? NamedPipeFrame.RESPONSE_SUCCESS : NamedPipeFrame.RESPONSE_ERROR);
				case MESSAGE_ID_OPEN_WORKSPACE:
					// Here RESPONSE_ERROR only means OpenWorkspace returned false, not that the
					// request was malformed.
					bool success = WebUrlHelper.OpenWorkspace();
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, success ? NamedPipeFrame.RESPONSE_SUCCESS : NamedPipeFrame.RESPONSE_ERROR);
				default:
					throw new ArgumentException(PipeServerStrings.USER_REQUEST_UNSUPPORTED);
			}
		}

		/// <summary>
		/// Builds a download command from the placeholder, fetches the recorded version over a
		/// range built from 0 and placeholder.Size, and appends the bytes to the local file.
		/// </summary>
		private void HydrateFile(string filePath)
		{
			var foundDownloadCommand = false;
			var placeholder = _getDownstreamObjectCommand(filePath);
			using (var s = ApiEndpoints.GetObject(placeholder.RenleniaPath, 0, placeholder.Version,
				       ref foundDownloadCommand, new GetRange(0, placeholder.Size), true)) {
				using (var responseStream = ApiEndpoints.OpenStreamForRead(s)) {
					// FileShare.None keeps any other handle from opening the file while the copy
					// runs; the nested using blocks dispose the file, then the response stream,
					// then the request object, even if CopyTo throws.
					using (var fileStream = File.Open(filePath, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.None)) {
						responseStream.CopyTo(fileStream);
					}
				}
			}
		}

		/// <summary>
		/// Inside a workspace, the absolute host path is converted to a workspace-relative path
		/// before the API call, and a RequestException becomes a result holding its status code,
		/// error code, message and payload, so callers receive the failure as data.
		/// </summary>
		private static GetEmbImgSigResult GetEmbeddedImageSignature(string hostFilePath, string imageName)
		{
			var sandBoxContext = SandboxRegistry.Instance.GetWorkspace(hostFilePath);
			if (sandBoxContext != null) {
				GetEmbImgSigResult getEmbImgSigResult;
				try {
					var renleniaPath =
						SolsaTec.Common.RenleniaPath.FromAbsolutePath(sandBoxContext.Name, hostFilePath);
					getEmbImgSigResult =
						ApiEndpoints.GetEmbeddedImageSignature(sandBoxContext.Name,
							renleniaPath.ToRenleniaPath(), imageName);
				}
				catch (RequestException e) {
					getEmbImgSigResult = new GetEmbImgSigResult() {
						HttpStatusCode = (int)e.ReturnCode,
						ErrorCode = e.ErrorCode,
						DetailMessage = e.DetailMsg,
						Payload = e.Payload
					};
				}

				return getEmbImgSigResult;
			}

			// non-NorleRio new save 
			var tempStorageFolderName = Path.GetFileName(hostFilePath)?.Replace('.', '_') + @"_files";
			var newStorePath = Path.Combine(Path.GetDirectoryName(hostFilePath), tempStorageFolderName, Path.GetFileName(imageName));
			newStorePath = DirectoryUtils.GetUniqueNewFilePath(newStorePath);
			// The relative path takes its file name from whatever GetUniqueNewFilePath returned,
			// not from imageName.
			return new GetEmbImgSigResult() {
				HttpStatusCode = 200,
				Token = null,
				// should be the new image path, due to it might be changed because of there alreay exits the same image name.
				ImageRelativePath = Path.Combine(tempStorageFolderName, Path.GetFileName(newStorePath))
			};
		}

		/// <summary>
		/// Follows the same two branches as the single-image lookup for a list of relative paths,
		/// with the same conversion of RequestException into a result object.
		/// </summary>
		private static BatchGetEmbImgSigResult BatchGetEmbeddedImageSignature(string hostFilePath,
			IReadOnlyList<string> imageRelativePaths)
		{
			var sandBoxContext = SandboxRegistry.Instance.GetWorkspace(hostFilePath);
			if (sandBoxContext != null) {
				BatchGetEmbImgSigResult batchGetEmbImgSigResult;
				try {
					var renleniaPath =
						SolsaTec.Common.RenleniaPath.FromAbsolutePath(sandBoxContext.Name, hostFilePath);
					batchGetEmbImgSigResult = ApiEndpoints.BatchGetEmbeddedImageSignature(sandBoxContext.Name,
						renleniaPath.ToRenleniaPath(), imageRelativePaths);
				}
				catch (RequestException e) {
					batchGetEmbImgSigResult = new BatchGetEmbImgSigResult() {
						HttpStatusCode = (int)e.ReturnCode,
						ErrorCode = e.ErrorCode,
						DetailMessage = e.DetailMsg,
						Payload = e.Payload
					};
				}

				return batchGetEmbImgSigResult;
			}

			// non-NorleRio new save 
			var ret = new BatchGetEmbImgSigResult() {
				HttpStatusCode = 200,
				Images = imageRelativePaths.Select(o => {
					var tempStorageFolderName =
						Path.GetFileName(hostFilePath)?.Replace('.', '_') + @"_files";
					return new ImageSigItem() {
						Token = null,
						OldImageRelativeName = o,
						ImageRelativePath = Path.Combine(tempStorageFolderName, Path.GetFileName(o)).Replace('\\', '/')
					};
				}).ToList()
			};
			return ret;
		}

		/// <summary>
		/// Returns null when the path has no workspace or the workspace has not finished
		/// initializing; otherwise it reads the placeholder metadata and turns it into a download
		/// command for that workspace.
		/// </summary>
		private static DownstreamObjectCommand _getDownstreamObjectCommand(string localPath)
		{
			NSSandboxContext sandbox = SandboxRegistry.Instance.GetWorkspace(localPath);
			if (sandbox == null || !sandbox.InitFinished) return null;

			EvroTorPlaceholder placeHolder;
			try
			{
				placeHolder = EvroTorPlaceholder.Read(localPath);
			}
			catch (PlaceholderDataCorruptedException)
			{
				Log.Warn("读取 CloudFiles placeholder 出错，localPath: " + localPath);
				placeHolder = RewriteToPlaceholderTask.RestorePlaceholderData(
					SolsaTec.Common.RenleniaPath.FromAbsolutePath(sandbox.Name, localPath));
			}

			return placeHolder?.ToCommand(sandbox.Name);
		}
	}
}
