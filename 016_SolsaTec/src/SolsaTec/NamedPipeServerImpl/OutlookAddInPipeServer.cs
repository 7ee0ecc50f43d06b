/*
 * Serves the Outlook add-in over a local named pipe. ProcessRequest checks each incoming frame,
 * decodes its body as UTF-8 text and dispatches on the frame's Code byte to one handler. Each
 * handler answers with a frame that carries the request's magic number, a NamedPipeResponseType
 * code and, for some requests, a UTF-8 body holding JSON, a URL, a path or a number. Handlers read
 * shared singletons (SandboxCache, AttachmentUploadContext, SyncSession, EndPointManager) and call
 * AccountApi, and they turn most remote failures into status codes. SendResponse then writes the
 * frame to the stream as a magic byte, a code byte, a four-byte length and the body.
 */
using Downstream;
using Renlenia.Common.Models.Outlook;
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SolsaTec.OutlookAddIn;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SolsaTec.NamedPipeServerImpl
{
    /// <summary>
    /// Handles one request frame at a time and returns the response frame that the base server
    /// writes back through SendResponse.
    /// </summary>
    public class OutlookAddInPipeServer : SyvoNor.NamedPipe.AbstractNamedPipeServer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(OutlookAddInPipeServer));

        /// <summary>
        /// Local-machine pipe path that the add-in connects to.
        /// </summary>
        public const string OUTLOOK_ADDIN_PIPE_NAME = @"\\.\pipe\OutlookAddInPipe";

        /// <summary>
        /// Request codes that the client puts in the frame's Code byte; ProcessRequest switches on
        /// them, and any other value gets UNEXPECTED_REQUEST_TYPE.
        /// </summary>
        private const byte CHECK_RENLENIA_RUNNING_STATUS = 32;
        private const byte SET_OUTLOOK_MAIL = 35;
        private const byte FIND_RENLENIA_FILE_WITH_ATTACHMENT_NAME = 36;
        private const byte PROGRESS = 37;
        private const byte SANDBOX_LIST = 39;
        private const byte NAME_LIST = 40;
        private const byte GET_SANDBOX_PUBLIC_LINK = 41;
        private const byte OUTLOOK_DIRECTORY = 42;
        private const byte VERSION = 48;

        public OutlookAddInPipeServer()
            : base(OUTLOOK_ADDIN_PIPE_NAME, 2)
        { }

        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            // Guards against a null request before IsValid and the other members are read.
            NamedPipeFrame response = Preconditions.CheckNotNull(request,
                Strings.PRECONDITION_CHECK_RESULT_EMPTY_NULLABLE);
            // A frame that fails its own validity check gets an empty BAD_FORMAT reply and reaches
            // no handler.
            if (!request.IsValid())
            {
                return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 
                    (byte)NamedPipeResponseType.BAD_FORMAT);
            }

            // Parse parameters and call related event handlers.
            string bodyText = request.Body == null ? null : Encoding.UTF8.GetString(request.Body);
            // bodyText is null when the frame has no body, and the handlers receive it as it is.
            byte magicNumber = request.MagicNumber;
            // Each case returns directly, so only one handler runs per request.
            switch (request.Code)
            {
                case CHECK_RENLENIA_RUNNING_STATUS:
                    return OnCheckClientStatus(magicNumber);
                case OUTLOOK_DIRECTORY:
                    return OnGetOutlookDirectory(magicNumber);
                case SET_OUTLOOK_MAIL:
                    return OnSetOutlookMail(magicNumber, bodyText);
                case FIND_RENLENIA_FILE_WITH_ATTACHMENT_NAME:
                    return OnFindRenleniaFileWithAttachName(magicNumber, bodyText);
                case PROGRESS:
                    return OnProgress(magicNumber, bodyText);
                case SANDBOX_LIST:
                    return OnGetSandboxList(magicNumber);
                case NAME_LIST:
                    return OnNameList(magicNumber, bodyText);
                case GET_SANDBOX_PUBLIC_LINK:
                    return OnGetShareLink(magicNumber, bodyText);
                case VERSION:
                    return OnGetClientVersion(magicNumber);
                default:
                    return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 
                        (byte)NamedPipeResponseType.UNEXPECTED_REQUEST_TYPE);
            }
        }

        private NamedPipeFrame OnGetOutlookDirectory(byte magicNumber)
        {
            // The reply body is the Outlook data directory path as UTF-8 text.
            var outlookDir = UserDataPathHelper.PATH_OUTLOOK_DIR;
            return NamedPipeFrame.NewFrameWithBody(magicNumber, (byte)NamedPipeResponseType.WELL_FORMED_GOOD,
                StringUtils.StringToUTF8Bytes(outlookDir));
        }

        private NamedPipeFrame OnGetClientVersion(byte magicNumber)
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return NamedPipeFrame.NewFrameWithBody(magicNumber, (byte)NamedPipeResponseType.WELL_FORMED_GOOD,
                StringUtils.StringToUTF8Bytes($"{version}"));
        }

        /// <summary>
        /// 获取沙盒列表
        /// </summary>
        private NamedPipeFrame OnGetSandboxList(byte magicNumber)
        {
            // Projects every cached sandbox into a SandboxItemInfo with its id, magic, name,
            // privacy and default-sync flag, then sends the list as JSON.
            var sandboxList = SandboxCache.Instance.Sandboxes
                .Select(x =>
                {
                    var result = new SandboxItemInfo(x.SandboxId, x.SandboxMagic);
                    result.SandboxName = x.Name;
                    result.IsPrivate = x.IsPrivate;
                    result.IsDefault = x.IsDefaultSyncFolder;
                    return result;
                }).ToList();

            var body = JsonUtils.SerializeObject(sandboxList);
            return NamedPipeFrame.NewFrameWithBody(magicNumber, (byte)NamedPipeResponseType.WELL_FORMED_GOOD,
                StringUtils.StringToUTF8Bytes(body));
        }

        private NamedPipeFrame OnNameList(byte magicNumber, string body)
        {
            var list = new List<NsItemInfo>();
            // The body must be an NsItemRequest in JSON; a null result gets BAD_FORMAT before any
            // remote call.
            var model = JsonUtils.DeserializeObject<NsItemRequest>(body);
            if (model == null)
            {
                return NamedPipeFrame.NewEmptyFrame(magicNumber, (byte)NamedPipeResponseType.BAD_FORMAT);
            }

            // Builds the sandbox from the request's id and magic with the temp directory as its
            // local root, then resolves model.NsPath inside it.
            var nsPath = RenleniaPath.FromRenleniaPath(new NSSandbox(model.SandboxId, model.SandboxMagic, Pri.LongPath.Path.GetTempPath()), model.NsPath);
            List<SolsaTec.Commands.DownstreamObjectCommand> objectCommands;
            try
            {
                // Lists the entries under nsPath; the null second argument is passed as it is.
                objectCommands = AccountApi.ListStats(nsPath, null);
            }
            catch (RemoteException ex)
            {
                // RemoteException must be caught before the general handler, and it maps to
                // SANBOX_NOT_MAINTAINED.
                log.Warn(string.Format("OnNameList failed: {0}", nsPath), ex);
                return NamedPipeFrame.NewEmptyFrame(magicNumber,
                    (byte)NamedPipeResponseType.SANBOX_NOT_MAINTAINED);
            }
            catch (Exception ex)
            {
                // Any other listing failure is reported as RENLENIA_NOT_RUNNING.
                log.Warn(string.Format("OnNameList failed: {0}", nsPath), ex);
                return NamedPipeFrame.NewEmptyFrame(magicNumber,
                    (byte)NamedPipeResponseType.RENLENIA_NOT_RUNNING);
            }

            foreach (var objectCommand in objectCommands)
            {
                var nsItemPath = objectCommand.RenleniaPath;
                // Each entry becomes an NsItemInfo: IsDir only for DIRECTORY objects, its path
                // turned back into string form, and its size.
                var nsItemModel = new NsItemInfo
                {
                    IsDir = objectCommand.ObjectType == ObjectType.DIRECTORY,
                    NsPath = nsItemPath.ToRenleniaPath(),
                    Size = objectCommand.Size,
                };
                list.Add(nsItemModel);
            }

            var result = JsonUtils.SerializeObject(list);
            return NamedPipeFrame.NewFrameWithBody(magicNumber, (byte)NamedPipeResponseType.WELL_FORMED_GOOD,
                StringUtils.StringToUTF8Bytes(result));
        }

        private NamedPipeFrame OnCheckClientStatus(byte magicNumber)
        {
            // Login state stands in for the running check; both outcomes are empty frames that
            // differ only in code.
            if (!AccountApi.IsLoggedIn())
            {
                return NamedPipeFrame.NewEmptyFrame(magicNumber, (byte)NamedPipeResponseType.RENLENIA_NOT_RUNNING);
            }
            else
            {
                return NamedPipeFrame.NewEmptyFrame(magicNumber, (byte)NamedPipeResponseType.WELL_FORMED_GOOD);
            }
        }

        private NamedPipeFrame OnGetShareLink(byte magicNumber, string body)
        {
            // If the body does not deserialize, model is null and the first use of model inside
            // the try throws; the catch then logs with model?.NsPath and returns
            // RENLENIA_NOT_RUNNING.
            var model = JsonUtils.DeserializeObject<NsItemRequest>(body);
            try
            {
                var nscontent = RenleniaPath.FromRenleniaPath(new NSSandbox(model.SandboxId, model.SandboxMagic, Pri.LongPath.Path.GetTempPath()), model.NsPath);
                WebACL webACL;
                // On a non-foreign host that is offline or syncing, the link uses
                // SigninUserWebACL; otherwise it uses PublicWebACL. On a foreign host the link is
                // always public.
                if (!EndPointManager.Instance.IsForeignHost &&
                    (!SyncSession.GetInstance().IsOnline || SyncSession.GetInstance().IsSyncing))
                {
                    webACL = WebACL.SigninUserWebACL;
                }
                else
                {
                    webACL = WebACL.PublicWebACL;
                }
                var webACLInfo = new PublishedObjectInfo(webACL);
                // Publishes the object with the chosen ACL and replies with the resulting URL.
                var result = AccountApi.PublishDocument(nscontent, webACLInfo);
                return NamedPipeFrame.NewFrameWithBody(magicNumber, (byte)NamedPipeResponseType.WELL_FORMED_GOOD,
                    StringUtils.StringToUTF8Bytes(result.Url));
            }
            catch (Exception ex)
            {
                log.Warn("OnGetShareLink failed: " + model?.NsPath, ex);

                // A RequestException with OPERATION_NOT_CAPTCHA_VERIFIED opens the phone
                // verification dialog asynchronously and replies PHONE_VERIFY_REQUIRED; any other
                // failure is RENLENIA_NOT_RUNNING.
                var e = ex as RequestException;
                if (e != null &&
                    e.ErrorCode.Equals(Protocol.ErrorCodes.OPERATION_NOT_CAPTCHA_VERIFIED))
                {
                    RenleniaGUI.Instance.AsyncShowPhoneVerifyDialog();

                    return NamedPipeFrame.NewEmptyFrame(magicNumber,
                        (byte)NamedPipeResponseType.PHONE_VERIFY_REQUIRED);
                }

                return NamedPipeFrame.NewEmptyFrame(magicNumber,
                    (byte)NamedPipeResponseType.RENLENIA_NOT_RUNNING);
            }
        }

        private NamedPipeFrame OnFindRenleniaFileWithAttachName(byte magicNumber, string body)
        {
            // Deserialization and path building run before the try, so an error here leaves the
            // handler as an exception instead of a status frame.
            var model = JsonUtils.DeserializeObject<ShareLinkRequestModel>(body);
            // Resolves the local attachment file into the Outlook sandbox at model.TargetNsPath
            // without requiring it to be synced.
            var nscontent = RenleniaPath.FromObjectNotSynced(AttachmentUploadContext.Instance.OutlookSandboxId, model.FileAbsPath, model.TargetNsPath);
            try
            {
                // Ignored objects are not published. A file that is too large gets
                // IGNORE_TARGET_NS_PATH_TOO_LONG, and any other ignored file gets
                // IGNORE_TARGET_NS_PATH_FORBIDED_TYPE.
                if (RenleniaPathHelper.IsIgnoredFSObject(nscontent))
                {
                    log.Warn(string.Format(Strings.NTF_USER_WILL_UPLOAD_FORBIDED_TYPE_FILE, nscontent));

                    return NamedPipeFrame.NewEmptyFrame(magicNumber,
                        RenleniaPathHelper.IsTargetFileTooLarge(model.FileAbsPath)
                            ? (byte)NamedPipeResponseType.IGNORE_TARGET_NS_PATH_TOO_LONG
                            : (byte)NamedPipeResponseType.IGNORE_TARGET_NS_PATH_FORBIDED_TYPE);
                }

                // Inbox items always use CurrentUserWebACL; other items follow the same
                // offline-or-syncing rule as OnGetShareLink.
                var webACL = model.IsInbox ? WebACL.CurrentUserWebACL :
                    !EndPointManager.Instance.IsForeignHost &&
                    (!SyncSession.GetInstance().IsOnline || SyncSession.GetInstance().IsSyncing) ?
                    WebACL.SigninUserWebACL : WebACL.PublicWebACL;

                var webACLInfo = new PublishedObjectInfo(webACL);
                var result = AccountApi.PublishDocument(nscontent, webACLInfo);
                return NamedPipeFrame.NewFrameWithBody(magicNumber, (byte)NamedPipeResponseType.WELL_FORMED_GOOD,
                    StringUtils.StringToUTF8Bytes(result.Url));
            }
            catch (RemoteException ex)
            {
                // Logged at Info level; a RemoteException maps to SANBOX_NOT_MAINTAINED.
                log.Info("OnGetShareLink failed: " + nscontent, ex);
                return NamedPipeFrame.NewEmptyFrame(magicNumber,
                    (byte)NamedPipeResponseType.SANBOX_NOT_MAINTAINED);
            }
            catch (Exception ex)
            {
                log.Info("OnGetShareLink failed: " + nscontent, ex);

                // Same captcha handling as OnGetShareLink: show the phone dialog and reply
                // PHONE_VERIFY_REQUIRED, otherwise reply RENLENIA_NOT_RUNNING.
                var e = ex as RequestException;
                if (e != null && e.ErrorCode.Equals(Protocol.ErrorCodes.OPERATION_NOT_CAPTCHA_VERIFIED))
                {
                    RenleniaGUI.Instance.AsyncShowPhoneVerifyDialog();

                    return NamedPipeFrame.NewEmptyFrame(magicNumber,
                        (byte)NamedPipeResponseType.PHONE_VERIFY_REQUIRED);
                }
                return NamedPipeFrame.NewEmptyFrame(magicNumber,
                    (byte)NamedPipeResponseType.RENLENIA_NOT_RUNNING);
            }
        }

        private NamedPipeFrame OnSetOutlookMail(byte magicNumber, string body)
        {
            // A null or empty body is skipped, but the reply is still WELL_FORMED_GOOD.
            if (!string.IsNullOrEmpty(body))
            {
                var model = JsonUtils.DeserializeObject<MailItemInfo>(body);
                // Registers the mail item in the shared upload context, where later PROGRESS
                // requests look it up.
                AttachmentUploadContext.Instance.AddMailItem(model);
            }
            return NamedPipeFrame.NewEmptyFrame(magicNumber, (byte)NamedPipeResponseType.WELL_FORMED_GOOD);
        }

        private NamedPipeFrame OnProgress(byte magicNumber, string body)
        {
            // The raw body, possibly null, is the lookup key; the integer goes back as decimal
            // text, so 42 is sent as "42".
            int progress = AttachmentUploadContext.Instance.GetMailItemProgress(body);
            return NamedPipeFrame.NewFrameWithBody(magicNumber, (byte)NamedPipeResponseType.WELL_FORMED_GOOD,
                StringUtils.StringToUTF8Bytes(progress.ToString()));
        }

        /// <summary>
        /// Writes the wire format: magic byte, code byte, four length bytes, then ContentLength
        /// body bytes.
        /// </summary>
        protected override void SendResponse(NamedPipeFrame response, Stream fs)
        {
            fs.WriteByte(response.MagicNumber);
            fs.WriteByte(response.Code);

            // BitConverter uses the machine's byte order, so on a little-endian host a length of
            // 300 goes out as 2C 01 00 00.
            byte[] additionalInfoLength = BitConverter
                .GetBytes(response.ContentLength);

            // Throws if the length's type encodes to more than four bytes, because only four
            // length bytes are written.
            if (additionalInfoLength.Length > sizeof(int))
            {
                throw new ArgumentOutOfRangeException(
                    Strings.CONFIG_ENTRY_TOO_LARGE,
                    Strings.CONFIG_ENTRY_TOO_LARGE);
            }

            fs.Write(additionalInfoLength, 0,
                sizeof(int));

            // Write body
            if (response.ContentLength > 0)
            {
                // The body is written only when the length is positive, and Flush is called only
                // in that branch.
                fs.Write(response.Body, 0, response.ContentLength);
                fs.Flush();
            }
        }
    }
}
