/*
 * Answers requests from the light application over a named pipe: single and batch image-signature
 * lookups, file population, a login probe and client identity. Image request bodies are UTF-8
 * JSON, and population bodies are a raw UTF-8 path. Replies echo the request's magic number and
 * carry UTF-8 JSON when there is a result. Image and population requests first find the sandbox
 * holding the host path. Image lookups fall back to local naming outside a sandbox. Population
 * requires an initialized sandbox and a readable or restorable placeholder on the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;
using Renlenia.Common.Exceptions;
using Renlenia.Common.Helpers;
using Renlenia.Common.Models.LightApp;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;
using log4net;

namespace SolsaTec.NamedPipeServerImpl
{
    public class LightAppNamedPipeServer : AbstractNamedPipeServer
    {
        public LightAppNamedPipeServer() : base(PipeName) { }

        public const string PipeName = @"\\.\pipe\SolsaTec.Wpf.LightApp.ToRenlenia";


        private static readonly ILog log = LogManager.GetLogger(typeof(LightAppNamedPipeServer));

        public const byte GetImageSignatureCommand = 17;

        public const byte IsAccountLoggedInCommand = 18;

        public const byte GetClientInfoCommand = 19;

        public const byte GetBatchImageSignatureCommand = 20;

        public const byte PopulateFileCommand = 21;

        /// <summary>
        /// Dispatches on the request code. Invalid frames and unknown codes throw
        /// ArgumentException. Only the population case turns its own failures into a reply;
        /// exceptions in the other cases propagate to the base server.
        /// </summary>
        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            if (!request.IsValid())
            {
                throw new ArgumentException("Request is invalid");
            }

            var body = request.Body;
            var requestCode = request.Code;

            switch (requestCode)
            {
                case GetImageSignatureCommand:
                {
                    var imageInfo = JsonUtils.DeserializeObject<ImagePathInfo>(Encoding.UTF8.GetString(body));

                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Server: Received GetImageSignatureCommand, " +
                                  $"HostFilePath={imageInfo.HostFilePath}, ImageName={imageInfo.ImageName}");
                    }

                    var result =
                        ServeGetImageSignatureCommand(imageInfo.HostFilePath, imageInfo.ImageName);

                    // The result object is always serialized, including the error form built from
                    // a RequestException, so the client reads status fields rather than relying on
                    // the frame code.
                    var resultBytes = StringUtils.StringToUTF8Bytes(JsonUtils.SerializeObject(result));

                    return NamedPipeFrame.NewFrameWithBody(request.MagicNumber,
                        225, resultBytes);
                }
                case GetBatchImageSignatureCommand:
                {
                    var imageInfo = JsonUtils.DeserializeObject<BatchImagePathInfo>(Encoding.UTF8.GetString(body));

                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Server: Received GetBatchImageSignatureCommand, " +
                                  $"HostFilePath={imageInfo.HostFilePath}, ImageRelativePath=[{string.Join(",", imageInfo.ImageRelativePaths)}]");
                    }

                    var result =
                        ServeGetBatchImageSignatureCommand(imageInfo.HostFilePath, imageInfo.ImageRelativePaths);

                    var resultBytes = StringUtils.StringToUTF8Bytes(JsonUtils.SerializeObject(result));

                    return NamedPipeFrame.NewFrameWithBody(request.MagicNumber,
                        225, resultBytes);
                }
                case PopulateFileCommand:
                {
                    // Here the body is the raw path text, not JSON.
                    var path = Encoding.UTF8.GetString(body);
                    try
                    {
                        ServePopulateFileCommand(path);
                        return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 225);
                    }
                    catch (Exception ex)
                    {
                        log.Warn($"Server: Failed to populate file {path}", ex);
                        // Any failure, such as a file outside an initialized sandbox or a download
                        // or write error, becomes reply code 226 instead of propagating.
                        return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 226);
                    }
                }
                case IsAccountLoggedInCommand:
                {
                    // Replies 225 without consulting any authentication state.
                    return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 225);
                }
                case GetClientInfoCommand:
                {
                    var deviceId = DeviceUtils.GetSmBiosUuid();
                    // When the SMBIOS UUID helper returns the literal "None", the authentication
                    // manager's machine name serves as the device id instead.
                    if (deviceId == "None")
                    {
                        deviceId = SolsaTecApplication.GetAuthenticationManager().MachineName;
                    }

                    var jsonClientInfo = JsonUtils.SerializeObject(new ClientInfo
                    {
                        UserId = SolsaTecApplication.GetAuthenticationManager().UserUniqueId,
                        DeviceUniqueId = deviceId,
                    });

                    var body2 = StringUtils.StringToUTF8Bytes(jsonClientInfo);
                    return NamedPipeFrame.NewFrameWithBody(request.MagicNumber,
                        225, body2);
                }
                default:
                    throw new ArgumentException("Unsupported request");
            }
        }

        /// <summary>
        /// Fills a local file from the store. The placeholder gives the object's path, version and
        /// size. The object is downloaded as a gzip stream, decompressed and appended to the file.
        /// </summary>
        private void ServePopulateFileCommand(string parasiticMediaPath)
        {
            var succeed = false;
            // The full path is used so the sandbox lookup and placeholder read see the same
            // absolute form.
            parasiticMediaPath = Path.GetFullPath(parasiticMediaPath);
            var command = GetLatestCommand(parasiticMediaPath);
            // Null covers three cases: no sandbox, a sandbox still initializing, or no
            // placeholder.
            if (command == null)
            {
                throw new InvalidOperationException($"File {parasiticMediaPath} is not in an initialized sandbox");
            }

            // The three streams are nested usings, so they are disposed in reverse order even if
            // the copy fails. The download asks for the command's version with a range starting at
            // 0 and sized by the command's Size.
            using (var remoteInputStream = SolsaTecApplication.GetStoreService()
                       .DownloadFile(command.RenleniaPath, 0, command.Version, out succeed, new GetRange(0, command.Size)))
            using (var localInputStream = SolsaTecApplication.GetStoreService()
                       .GzipDecompressStream(remoteInputStream))
            using (var localOutputStream = File.Open(parasiticMediaPath, System.IO.FileMode.Append,
                       System.IO.FileAccess.Write,
                       System.IO.FileShare.None))
            {
                // Append mode adds the decompressed bytes after whatever the file already holds.
                // FileShare.None keeps other openers out until the copy finishes.
                localInputStream.CopyTo(localOutputStream);
            }

            return;
        }

        /// <summary>
        /// Inside a sandbox, the host path is converted to a sandbox-relative path and the store is
        /// asked for the image signature. A RequestException is folded into a result carrying its
        /// status, error code, message and payload. Outside a sandbox, a free local file name is
        /// chosen and a 200 result with a null token is returned.
        /// </summary>
        private static GetEmbImgSigResult ServeGetImageSignatureCommand(string hostPath, string embeddedImgName)
        {
            var sandbox = SolsaTecApplication.GetPreferenceSetting()
                .RenleniaSandboxContext.FindSandboxBy(hostPath);
            GetEmbImgSigResult getEmbImgSigResult;
            if (sandbox != null)
            {
                try
                {
                    var hostResourcePath = RenleniaPath.FromAbsolutePath(sandbox.Name, hostPath);
                    getEmbImgSigResult = SolsaTecApplication.GetStoreService().GetEmbeddedImageSig(
                        sandbox.Name,
                        hostResourcePath.ToRenleniaPath(),
                        embeddedImgName);
                }
                catch (RequestException requestException)
                {
                    getEmbImgSigResult = new GetEmbImgSigResult()
                    {
                        HttpStatusCode = (int)requestException.ReturnCode,
                        ErrorCode = requestException.ErrorCode,
                        DetailMessage = requestException.DetailMsg,
                        Payload = requestException.Payload
                    };
                }
            }
            else
            {
                var dirName = LightAppParasiticMedia.GetDirectoryName(hostPath);
                // The candidate sits in a folder named by the media helper, beside the host file's
                // own directory.
                var notSandboxImgPath = Path.Combine(Path.GetDirectoryName(hostPath), dirName, embeddedImgName);
                // This picks a path that does not clash with an existing file, so the returned
                // name may differ from the requested one.
                notSandboxImgPath = DirectoryUtils.GetUniqueNewFilePath(notSandboxImgPath);
                getEmbImgSigResult = new GetEmbImgSigResult()
                {
                    HttpStatusCode = 200,
                    Token = null,
                    ImageRelativePath = Path.Combine(dirName, Path.GetFileName(notSandboxImgPath))
                };
            }

            return getEmbImgSigResult;
        }

        /// <summary>
        /// Mirrors the single lookup but for many names, and the store call is made once for the
        /// whole list.
        /// </summary>
        private static BatchGetEmbImgSigResult ServeGetBatchImageSignatureCommand(string hostPath,
            IReadOnlyList<string> embeddedImgNames)
        {
            var sandbox = SolsaTecApplication.GetPreferenceSetting()
                .RenleniaSandboxContext.FindSandboxBy(hostPath);
            BatchGetEmbImgSigResult ret;
            if (sandbox != null)
            {
                try
                {
                    var hostResourcePath = RenleniaPath.FromAbsolutePath(sandbox.Name, hostPath);
                    ret = SolsaTecApplication.GetStoreService().BatchGetEmbeddedImageSig(sandbox.Name,
                        hostResourcePath.ToRenleniaPath(),
                        embeddedImgNames);
                }
                catch (RequestException requestException)
                {
                    ret = new BatchGetEmbImgSigResult()
                    {
                        HttpStatusCode = (int)requestException.ReturnCode,
                        ErrorCode = requestException.ErrorCode,
                        DetailMessage = requestException.DetailMsg,
                        Payload = requestException.Payload
                    };
                }
            }
            else
            {
                // Outside a sandbox, no uniqueness check is made. Each name is cut to its file
                // name and placed under the helper's folder with '/' separators. If the helper
                // returned "D", then "imgs\pic.png" becomes "D/pic.png". OldImageRelativeName
                // keeps the original so the client can map each answer back.
                ret = new BatchGetEmbImgSigResult()
                {
                    HttpStatusCode = 200,
                    Images = embeddedImgNames.Select(oldImageName => new ImageSigItem()
                    {
                        Token = null,
                        OldImageRelativeName = oldImageName,
                        ImageRelativePath = Path
                            .Combine(LightAppParasiticMedia.GetDirectoryName(hostPath), Path.GetFileName(oldImageName))
                            .Replace('\\', '/')
                    }).ToList()
                };
            }

            return ret;
        }

        /// <summary>
        /// Rebuilds the latest downstream command for a file from its placeholder data, so
        /// population knows which remote object, version and size to fetch.
        /// </summary>
        private static DownstreamObjectCommand GetLatestCommand(string hostPath)
        {
            var sandbox = SolsaTecApplication.GetPreferenceSetting().RenleniaSandboxContext
                .FindSandboxBy(hostPath);
            if (sandbox == null || !sandbox.InitFinished)
                return null;
            EvroTorPlaceholder placeholder;
            try
            {
                placeholder = EvroTorPlaceholder.Read(hostPath);
            }
            catch (PlaceholderDataCorruptedException)
            {
                // Corrupted placeholder data is restored from the sandbox-relative path rather
                // than failing the request.
                log.Warn($"Server: Placeholder data of file {hostPath} is corrupted. Restoring placeholder data...");
                placeholder = RewriteToPlaceholderTask.RestorePlaceholderData(
                    RenleniaPath.FromAbsolutePath(sandbox.Name, hostPath));
            }

            // A null placeholder yields null, which the population handler turns into an
            // InvalidOperationException.
            return placeholder?.ToCommand(sandbox.Name);
        }
    }
}
