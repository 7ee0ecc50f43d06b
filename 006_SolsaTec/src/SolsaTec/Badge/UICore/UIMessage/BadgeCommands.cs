/*
 * Defines the badge actions that act on a BadgeState: joining online editing with or without
 * saving first, sending an online-edit invitation, viewing or downloading a document, and hiding
 * or dismissing the badge. Callers get each command through a property, or by name through a
 * dictionary that is built on first use. Both join commands, and the view command when online
 * editing applies, go through _join. _join wraps _tryJoin, which saves the document if asked,
 * closes it, optionally shows the upload dialog, then asks the named-pipe client to open online
 * editing. If that fails, _join shows a toast and reopens the document.
 */
namespace SolsaTec.Badge.UICore.UIMessage {
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using SolsaTec.Badge.Common;
    using SolsaTec.Badge.Models;
    using SolsaTec.Badge.NamedPipe;
    using SolsaTec.Badge.Network;
    using SolsaTec.Badge.Properties;
    using SolsaTec.Connection;
    using SolsaTec.Helpers;
    using SolsaTec.Notification;
    using SyvoNor.Utils;
    using WpfExtensions.Xaml;

    public static class BadgeCommands {
        public const int LockAgainSoonDurationInSecond = 10;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(BadgeCommands));
        /// <summary>
        /// The lookup is lazy because static fields start up in text order and the command fields
        /// are declared below. Building the dictionary on first GetByName reads the properties only
        /// after they are set. The view command is registered under the key "ViewExcelCommand", so
        /// looking up "ViewDocumentCommand" by name returns null.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, BadgeCommand>> _commands = new Lazy<IReadOnlyDictionary<string, BadgeCommand>>(
            () => new Dictionary<string, BadgeCommand> {
                { nameof(GotoCECommand), GotoCECommand },
                { nameof(JoinCECommand), JoinCECommand },
                { nameof(SendCEICommand), SendCEICommand },
                { "ViewExcelCommand", ViewDocumentCommand },
                { nameof(InactivateCommand), InactivateCommand },
                { nameof(CollapseCommand), CollapseCommand },
                { nameof(OpenUrlCommand), OpenUrlCommand },
            });

        /// <summary>
        /// Passes isSave true, so the local document is saved and the upload dialog is shown before
        /// online editing opens.
        /// </summary>
        private static readonly BadgeCommand _gotoCECommand = new BadgeCommand(
            async (message, parameter) => {
                await _join(message, true);
            },
            null);

        /// <summary>
        /// Joins without saving or uploading; the document is still closed first.
        /// </summary>
        private static readonly BadgeCommand _joinCECommand = new BadgeCommand(
            async (message, parameter) => {
                await _join(message, false);
            },
            null);

        private static readonly BadgeCommand _sendCommand = new BadgeCommand(
            async (message, parameter) => {
                try {
                    // Files at or above the 20 MiB limit get a localized error on the badge, and
                    // no invitation is sent.
                    if (!CheckIsFileSizeWithinLimit(message)) {
                        message.ErrorMessage = I18nManager.Instance.Get(UiStrings.ErrorMesage_TooLargeForOnlineEditing) as string;
                        return;
                    }

                    var recipient = message.GetOnlineEditRecipient();

                    // With no online-edit recipient, the command ends quietly and changes no
                    // state.
                    if (recipient == null) {
                        return;
                    }

                    var notify = new NotifyData();
                    // The notification goes only to the recipient's machine id. Its payload
                    // repeats the sandbox id and path and adds the local viewer as the sender.
                    notify.Type = "ce:join_ce";
                    notify.Receivers = new[] { recipient.MachineId };
                    notify.SandboxId = message.RenleniaFile.SandboxId.ToString();
                    notify.Path = message.RenleniaFile.RenleniaPath;

                    var sender = new SenderData();
                    sender.SandboxId = message.RenleniaFile.SandboxId.ToString();
                    sender.Path = message.RenleniaFile.RenleniaPath;
                    sender.Sender = message.LocalViewer;
                    notify.Data = sender;

                    // Without a network client the post is skipped, but the steps below still show
                    // the invitation as sent.
                    if (BadgeManager.Instance.BadgeNetworkClient != null) {
                        await BadgeManager.Instance.BadgeNetworkClient.PostNotify(notify);
                    }

                    // Both buttons stay disabled for 500 ms so the sent state is visible. Then
                    // they are enabled again and the message is hidden.
                    message.Features.IsSentInvitation = true;
                    message.MutableBadgeMessage.IsEnabledButton1 = false;
                    message.MutableBadgeMessage.IsEnabledButton2 = false;

                    await Task.Delay(TimeSpan.FromMilliseconds(500));
                    message.Features.IsSentInvitation = false;
                    message.MutableBadgeMessage.IsEnabledButton1 = true;
                    message.MutableBadgeMessage.IsEnabledButton2 = true;
                    message.IsVisibleMessage = false;
                } catch (Exception e) {
                    // Any failure, from the size check to the post, is only logged as a warning;
                    // the badge keeps whatever state it had reached.
                    BadgeCommands.Log.Warn("Failed to CE join ci", e);
                }
            },
            null);

        private static readonly BadgeCommand _viewCommand = new BadgeCommand(
            async (message, parameter) => {
                // Online editing is used only when all three hold: the document is Office, the
                // features allow online editing, and the size is under the limit. Any other case
                // takes the download path.
                if (message.Features.DocumentCategory == DocumentCategory.Office &&
                        message.Features.CanOnlineEdit &&
                        CheckIsFileSizeWithinLimit(message)) {
                    await _join(message, false);
                } else {
                    // 不支持 Office 在线编辑的情况下,关闭该文档
                    message.DocumentInterop?.Close();

                    // A failed download dialog is logged, and the document is still reopened after
                    // it.
                    try {
                        if (message.RenleniaFile != null) {
                            await GrpcBadgeNamedPipeClient.Instance.ShowDownloadFileDialogAsync(message.RenleniaFile);
                        }
                    } catch (Exception e) {
                        BadgeCommands.Log.Warn("Failed to show the download file dialog", e);
                    }

                    message.DocumentInterop?.Reopen();
                }
            },
            null);

        private static readonly BadgeCommand _inactivateCommand = new BadgeCommand(
            (message, parameter) => {
                // Unlike collapse, which only hides the badge, this also clears the invitation and
                // new-version flags and marks the message handled.
                message.Features.IsInvited = false;
                message.IsMessageHandled = true;
                message.IsVisibleMessage = false;
                message.Features.HasNewVersion = false;
            },
            null);

        private static readonly BadgeCommand _collapseCommand = new BadgeCommand(
            (message, parameter) => {
                message.IsVisibleMessage = false;
            },
            null);

        private static readonly BadgeCommand _openUrlCommand = new BadgeCommand(
            (message, parameter) => {
                message.IsVisibleMessage = false;

                // Only a string parameter is opened as a URL; any other value just hides the
                // message.
                var url = parameter as string;
                if (url != null) {
                    WebUrlHelper.OpenWebSiteUrl(url, false);
                }
            },
            null);

        public static BadgeCommand GotoCECommand {
            get {
                return _gotoCECommand;
            }
        }

        public static BadgeCommand JoinCECommand {
            get {
                return _joinCECommand;
            }
        }

        public static BadgeCommand SendCEICommand {
            get {
                return _sendCommand;
            }
        }

        public static BadgeCommand ViewDocumentCommand {
            get {
                return _viewCommand;
            }
        }

        public static BadgeCommand InactivateCommand {
            get {
                return _inactivateCommand;
            }
        }

        public static BadgeCommand CollapseCommand {
            get {
                return _collapseCommand;
            }
        }

        public static BadgeCommand OpenUrlCommand {
            get {
                return _openUrlCommand;
            }
        }

        /// <summary>
        /// Returns null for a name that is not registered. A null name makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public static BadgeCommand GetByName(string name) {
            if (!_commands.Value.TryGetValue(name, out var result)) {
                return null;
            }

            return result;
        }

        static async Task _join(BadgeState message, bool isSave) {
            // success starts true, so the finally block reopens the document only when _tryJoin
            // returns false or throws. For example, an empty DocumentPath makes _tryJoin return
            // false without closing anything, and Reopen is still called.
            var success = true;
            try {
                success = await _tryJoin(message, isSave);
            } catch (RequestException e) {
                success = false;
                SystemNotification.ShowToastNotification(new NotificationData {
                    Title = Resource.ErrorMesage_FailToOnlineEdit,
                    Message = message.DocumentPath,
                    Icon = NotificationIcon.Error,
                    Tag = "OnlineEdit"
                });

                // The error code only picks the log message and level. The toast is the same for
                // every request failure.
                switch (e.ErrorCode) {
                    case "OnlineEditNotAllowed":
                        Log.Warn("Online edit is not allowed for this document", e);
                        break;
                    case "OnlineEditUnavailable":
                        Log.Warn("Online edit is unavailable for this document", e);
                        break;
                    default:
                        Log.Error("Failed to open the document for online edit because of a request error", e);
                        break;
                }
            } catch (Exception e) {
                success = false;
                SystemNotification.ShowToastNotification(new NotificationData {
                    Title = Resource.ErrorMesage_FailToOnlineEdit,
                    Message = message.DocumentPath,
                    Icon = NotificationIcon.Error,
                    Tag = "OnlineEdit"
                });
                Log.Error("Failed to open the document for online edit", e);
            } finally {
                if (!success) {
                    message.DocumentInterop?.Reopen();
                }
            }
        }

        static async Task<bool> _tryJoin(BadgeState message, bool isSave) {
            // Without a document path, nothing is saved or closed, and the join counts as failed.
            if (!string.IsNullOrEmpty(message.DocumentPath)) {
                if (isSave) {
                    message.DocumentInterop?.Save();
                }

                message.DocumentInterop?.Close();

                if (isSave) {
                    // Upload dialog errors are swallowed so the online-edit request is still made.
                    try {
                        await GrpcBadgeNamedPipeClient.Instance.ShowUploadFileDialogAsync(message.DocumentPath);
                    } catch { }
                }

                var result = await GrpcBadgeNamedPipeClient.Instance.GotoOnlineEditAsync(message.DocumentPath);
                // The result is returned to _join, where false leads to reopening the local
                // document.
                Preconditions.CheckState(result, "Can not join CE, docPath {0}", message.DocumentPath);
                return result;
            }

            return false;
        }

        static bool CheckIsFileSizeWithinLimit(BadgeState message) {
            // The larger of the local file size and the remote file size must be strictly below
            // 20,971,520 bytes. For example, a local 10 MiB file whose remote copy is 25 MiB
            // fails, and a file of exactly 20 MiB also fails.
            return Math.Max(IOUtils.GetFileSize(message.DocumentPath), message.RenleniaFile.Size) < (1024 * 1024 * 20);
        }
    }
}
