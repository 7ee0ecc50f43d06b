/*
 * Turns tray-menu, custom-URL and shortcut-file requests into sync actions and dialogs. The
 * actions are opening local copies, inviting members, leaving or unbinding sync folders, pausing
 * sync and opening shortcut files. Public Async* entry points hand their work to the WPF
 * controller's BeginInvokeOnUiThread. Server and cache lookups run through Task.Run helpers inside
 * ShowLoadingDialog callbacks. Each callback calls onDone(false) before showing its result dialog.
 * OpenCustomUrl and OpenPlainTextOfSharePath both end in OpenLocalFile, which checks the sandbox
 * registry before opening anything.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Downstream;
using log4net;
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SyvoNor;
using SyvoNor.Utils;
using static Downstream.StringResources;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

using SyncFolderWizardMode = SolsaTec.GUI.SyncFolderWizardForm.SyncFolderWizardMode;

namespace SolsaTec.GUI
{
    public class RenleniaOperation
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RenleniaOperation));
        /// <summary>
        /// Gives access to notification and sync-folder-wizard calls, while _wpfUi (taken from the
        /// same wrapper in the constructor) shows the dialogs.
        /// </summary>
        private readonly UiCallbackWrapper _uiControllerWrapper;
        private readonly IWpfController _wpfUi;

        internal RenleniaOperation(UiCallbackWrapper uiController)
        {
            this._uiControllerWrapper = uiController;
            this._wpfUi = uiController.WpfController;
        }

        /// <summary>
        /// Returns false when not logged in, when the sandbox is unknown or its Magic differs, or
        /// when opening fails with showAlert set. With showAlert false, a failed open still returns
        /// true.
        /// </summary>
        public bool OpenLocalFile(long id, long magic, string nsPathStr, bool showAlert)
        {
            if (!Downstream.ApplicationContext.IsLoggedIn())
            {
                return false;
            }

            var sandbox = SandboxRegistry.SandboxRegistry.GetSandbox(id);
            // Both the id and the Magic value must match a registered sandbox. A sandbox found by
            // id but carrying a different Magic is treated the same as a missing one.
            if (sandbox == null || sandbox.Name.Magic != magic)
            {
                if (showAlert)
                {
                    _wpfUi.ShowMessageBox(SYNC_FOLDER_NOT_SYNCED_TO_YOUR_DISK, TIPS_TITLE,
                        MessageBoxButton.OK, MessageLevel.INFO, true);
                }

                return false;
            }

            // Builds the absolute path from the sandbox name plus the relative path. Passing
            // ignoreIfNotSynced lets the helper report failure instead of opening a path that has
            // no local copy.
            var succ = ShellHelper.OpenPathInExplorer(
                SolsaTec.Common.RenleniaPath.FromRenleniaPath(sandbox.Name, nsPathStr).ToAbsolutePath(),
                ignoreIfNotSynced: true,
                selectIfIsFile: false);
            if (!succ && showAlert)
            {
                var answer = _wpfUi.ShowMessageBox(
                    FILE_IS_NOT_SYNCED, TIPS_TITLE, MessageBoxButton.OK, MessageLevel.INFO, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each Async* wrapper below defers a dialog-showing method through BeginInvokeOnUiThread.
        /// Callers only supply the id or path.
        /// </summary>
        public void AsyncInviteFriends(string absPath)
        {
            _wpfUi.BeginInvokeOnUiThread(() => this.InviteFriends(absPath));
        }

        public void AsyncCancelJoinSandbox(long sndId)
        {
            _wpfUi.BeginInvokeOnUiThread(() => this.CancelJoinSandbox(sndId));
        }

        public void AsyncCancelSyncSandbox(long sndId)
        {
            _wpfUi.BeginInvokeOnUiThread(() => this.CancelSyncSandbox(sndId));
        }

        public void AsyncPauseSyncAndShowSyncExceptionDialog(string folderPath,
            SyncExceptionType exceptionType)
        {
            // Rejects a null folderPath before anything is logged, notified or paused.
            var absPath = Preconditions.CheckNotNull(folderPath, "folderPath is null");
            Log.Info($"[SyncException] type: {exceptionType}, path: {absPath}");
            _uiControllerWrapper.AsyncShowNotification(ToolTipIcon.None, SYNC_IS_PAUSED,
                FILES_WAITING_FOR_PROCESS, null);
            // Passes showBalloon false because the notification above already tells the user that
            // sync is paused.
            AsyncPauseSync(true, false);
            _wpfUi.BeginInvokeOnUiThread(() => _wpfUi.ShowSyncExceptionDialog(absPath, exceptionType));
        }

        public void AsyncPauseSync(bool isPause, bool showBalloon = true,
            ToolTipIcon icon = ToolTipIcon.Info, string message = null)
        {
            _wpfUi.BeginInvokeOnUiThread(() =>
            {
                // Sets the shared target sync status inside the UI-thread callback, so the flag
                // and the balloon that announces it change together.
                UserSession.GetTargetSyncStatus().IsPaused = isPause;
                if (isPause)
                {
                    if (showBalloon)
                    {
                        _uiControllerWrapper.SyncShowNotification(icon,
                            NOTIFYICON_BALLONTIP_TITLE_PAUSED,
                            string.IsNullOrWhiteSpace(message)
                                ? NOTIFYICON_BALLONTIP_TEXT_PAUSED
                                : message);
                    }

                    Log.Info("Pause sync");
                }
                else
                {
                    if (showBalloon)
                    {
                        _uiControllerWrapper.SyncShowNotification(icon,
                            NOTIFYICON_BALLONTIP_TITLE_RESUMED,
                            string.IsNullOrWhiteSpace(message)
                                ? NOTIFYICON_BALLONTIP_TEXT_RESUMED
                                : message);
                    }

                    Log.Info("Resume sync");
                }
            });
        }

        public void OpenCustomUrl(string customUrl)
        {
            var uri = new Uri(customUrl);
            Preconditions.CheckState(uri.Scheme.Equals("renlenia", StringComparison.OrdinalIgnoreCase));
            Preconditions.CheckState(uri.Host.Equals("v1", StringComparison.OrdinalIgnoreCase));

            var segs = uri.Segments;
            var paras = HttpUtility.ParseQueryString(uri.Query);

            var method = segs[1];
            switch (method)
            {
                case "editPaperContent":
                {
                    var token = paras["token"];
                    _wpfUi.ShowWebEditDialog(token);
                    break;
                }

                // V1/previewPlainTextFileLink?path=...&shareId=...
                case "previewPlainTextFileLink":
                {
                    var sharePath = paras["path"];
                    var shareId = paras["shareId"];
                    OpenPlainTextOfSharePath(shareId, sharePath);
                    break;
                }

                case "openLocalFile":
                {
                    var sandId = paras["id"];
                    var sandMagic = paras["magic"];
                    var nsPathStr = paras["path"];

                    // long.Parse throws if id or magic is missing or not numeric. Such exceptions
                    // are not caught here and reach the caller.
                    OpenLocalFile(long.Parse(sandId), long.Parse(sandMagic), nsPathStr, true);
                    break;
                }

                default:
                {
                    // Unmatched methods are only logged, except for one pooled name, which is
                    // ignored silently.
                    if (method != StringPool.GetString(113194))
                    {
                        Log.Info($"UnKnow custom url: {method}");
                    }

                    break;
                }
            }
        }

        private void OpenPlainTextOfSharePath(string webPubKey, string subPath)
        {
            // The lookup runs inside a loading dialog. Any failure in the lookup or in
            // OpenLocalFile closes the dialog and reports a connection failure.
            _wpfUi.ShowLoadingDialog(async (onDone) =>
            {
                try
                {
                    var findPath = await GetWebPubObjectAsync(webPubKey);
                    // The share's own path is extended with subPath unless subPath equals one
                    // pooled value, in which case the shared object's path is used as is.
                    if (subPath != StringPool.GetString(48275))
                    {
                        findPath.path += subPath;
                    }

                    OpenLocalFile(findPath.id, findPath.magic, findPath.path, true);
                }
                catch (Exception e)
                {
                    Log.Warn("OpenPlainTextOfSharePath error: " + webPubKey, e);
                    onDone.Invoke(false);
                    _wpfUi.ShowMessageBox(FAILED_TO_CONNECT_TO_SERVER, TIPS_TITLE,
                        MessageBoxButton.OK, MessageLevel.WARN);
                }
            }, null);
        }

        /// <summary>
        /// A re-sign-in check (in silence mode) must pass first; otherwise nothing happens.
        /// </summary>
        public void InviteFriends(string absolutePath)
        {
            if (!_wpfUi.ShowReSignInDialog(silence: true))
            {
                return;
            }

            var sandboxContext = SandboxRegistry.SandboxRegistry.FindSandboxByAbsolutePath(absolutePath);
            // A path that is not in a fully initialised sandbox is either ignored, if it lies in a
            // mirror, or opens the wizard that creates a sync folder and then invites.
            if (sandboxContext == null || !sandboxContext.InitFinished)
            {
                if (MirrorHelper.IsPathInMirror(absolutePath))
                {
                    return;
                }

                _uiControllerWrapper.SyncCreateSyncFolder(absolutePath, SyncFolderWizardMode.CREATE_AND_INVITE);
                return;
            }

            _wpfUi.ShowLoadingDialog(async (onDone) =>
            {
                try
                {
                    // The lookup reads the cached joinable-sandbox list on a worker thread. Each
                    // branch below closes the loading dialog with onDone(false) before showing its
                    // own dialog.
                    var info = await FindSandboxInfoAsync(sandboxContext.Name.ID);
                    if (null == info)
                    {
                        Log.Warn("Get sandbox info from server return NULL");
                        onDone.Invoke(false);
                        _wpfUi.ShowMessageBox(CAN_NOT_FOUND_THE_SYNC_FOLDER, RENLENIA, MessageBoxButton.OK,
                            MessageLevel.WARN);
                        return;
                    }

                    // A default sync folder cannot take invitations here. The user is only offered
                    // the team sync-folder wizard.
                    if (info.IsDefaultSyncFolder)
                    {
                        onDone.Invoke(false);
                        if (_wpfUi.ShowInviteOnDefaultSandboxDialog())
                        {
                            _wpfUi.ShowCreateSyncFolderForTeamWizard(null);
                        }

                        return;
                    }

                    // Converts the absolute path to a sandbox-relative path, then derives its
                    // capabilities from the server's per-path permissions. Without the manage
                    // capability, the owner's name is shown instead of the permission manager.
                    if (!SandboxACL.HasManageCap(RenleniaPathHelper.GetPathCaps(
                            Common.RenleniaPath.FromAbsolutePath(info.Sandbox, absolutePath).ToRenleniaPath(),
                            info.PathPerms)))
                    {
                        onDone.Invoke(false);
                        _wpfUi.ShowMessageBox(string.Format(YOU_ARE_NOT_THE_OWNER, info.Owner), TIPS_TITLE,
                            MessageBoxButton.OK, MessageLevel.INFO);
                        return;
                    }

                    onDone.Invoke(false);
                    _wpfUi.ShowPermissionManagerDialog(info, absolutePath);
                }
                catch (Exception e)
                {
                    Log.Info(e);
                    onDone.Invoke(false);
                    _wpfUi.ShowMessageBox(FAILED_TO_CONNECT_TO_SERVER, RENLENIA, MessageBoxButton.OK,
                        MessageLevel.ERROR);
                }
            }, null);
        }

        /// <summary>
        /// Acts only on a known joinable sandbox that the user neither owns nor holds as private,
        /// and only after the user confirms with OK.
        /// </summary>
        private void CancelJoinSandbox(long sandboxId)
        {
            var sandbox = JoinableSandboxHelper.Instance.GetJoinableSandboxInfo(sandboxId);
            if (null != sandbox)
            {
                if (!sandbox.IsOwner && !sandbox.IsPrivate)
                {
                    if (_wpfUi.ShowMessageBox(CANCEL_JOIN_CONFIRM_MSG, TIPS_TITLE, MessageBoxButton.OKCancel,
                            MessageLevel.WARN)
                        == MessageBoxResult.OK)
                    {
                        Log.Info($"Leaving joinable sandbox, name: {sandbox.Name}");
                        _wpfUi.ShowLoadingDialog(async (closer) =>
                        {
                            try
                            {
                                // Despite its name, this helper calls LeaveJoinableSandbox. Its
                                // failures are only logged and no message is shown.
                                await CheckSandboxExistsAsync(sandbox.ToIdentifier());
                                Log.Info(StringPool.GetString(113632));
                            }
                            catch (Exception e)
                            {
                                Log.Error($"Error while quit sandbox: {sandbox.Name}", e);
                            }
                        }, null);
                    }
                }
            }
        }

        private void CancelSyncSandbox(long id)
        {
            var s = SandboxRegistry.SandboxRegistry.GetSandbox(id);
            // Sandboxes that are unknown or still initialising are ignored without a prompt.
            if (null == s || !s.InitFinished)
            {
                return;
            }

            if (_wpfUi.ShowConfirmCancelSyncDialog(s.Name.Name, s.Name.Identifier))
            {
                // The unbind is queued, not run here, and only after the user confirms.
                SandboxManager.EnqueueUnbind(s.Name, false);
            }
        }

        /// <summary>
        /// Runs the blocking server request on the thread pool so the awaiting loading-dialog
        /// callback does not block.
        /// </summary>
        internal static Task<WebPubObjectBean> GetWebPubObjectAsync(string path)
        {
            var task = Task.Run(() =>
            {
                var webPubObjectBean =
                    ApiEndpoints.GetRemotePlainTextWebPubObjectBean(path);
                return webPubObjectBean;
            });
            return task;
        }

        internal static Task<SandboxInfo> FindSandboxInfoAsync(long sandboxId)
        {
            var task = Task.Run(() =>
            {
                // Returns null when no cached entry has this id. LoadLocalSandbox runs only for a
                // found entry.
                var info = JoinableSandboxHelper.Instance.Infos.FirstOrDefault(c => c.SandboxId == sandboxId);
                info?.LoadLocalSandbox();
                return info;
            });
            return task;
        }

        internal static Task CheckSandboxExistsAsync(SandboxIdentifier sandboxIdentifier)
        {
            return Task.Run(() => { return ApiEndpoints.LeaveJoinableSandbox(sandboxIdentifier); });
        }

        /// <summary>
        /// 打开RenleniaShortcut文件，内容为路径。
        /// </summary>
        public void OpenEvroTorShortcut(string evroTorShortcutPath)
        {
            EvroTorShortcut evroTorShortcut;
            try
            {
                // An ArgumentException from IsShortcut leads to the catch below, which shows a
                // different message than the non-shortcut case.
                if (!EvroTorShortcut.IsShortcut(evroTorShortcutPath))
                {
                    var answer = _wpfUi.ShowMessageBox(INVALID_SYNC_SHORTCUT_CONTENT, RENLENIA,
                        MessageBoxButton.OK,
                        MessageLevel.WARN);
                    return;
                }
            }
            catch (ArgumentException e)
            {
                var answer = _wpfUi.ShowMessageBox(NO_SYNC_FOLDER_SYNCING, RENLENIA, MessageBoxButton.OK,
                    MessageLevel.WARN);
                Log.Warn($"打开夹子命令中的文件时发现其不是一个有效的夹子文件{evroTorShortcutPath}, 用户有可能本地文件已损坏", e);
                return;
            }

            // A null result means the content could not be read as a shortcut. A guide file then
            // opens a web page, and anything else gets the invalid-content message.
            evroTorShortcut = EvroTorShortcut.Read(evroTorShortcutPath);
            if (evroTorShortcut == null)
            {
                if (EvroTorShortcut.IsSyncShortcutGuideFile(evroTorShortcutPath))
                {
                    var success = WebUrlHelper.OpenWebSiteUrl(StringPool.GetString(113441));
                }
                else
                {
                    var answer = _wpfUi.ShowMessageBox(INVALID_SYNC_SHORTCUT_CONTENT, RENLENIA,
                        MessageBoxButton.OK,
                        MessageLevel.WARN);
                }

                return;
            }

            var sndId = evroTorShortcut.SandboxId;
            var sandbox = SandboxRegistry.SandboxRegistry.GetSandbox(sndId.ID);
            // The shortcut may name a sandbox this machine does not sync, in which case nothing
            // can be downloaded.
            if (sandbox == null)
            {
                var answer = _wpfUi.ShowMessageBox(NO_SYNC_FOLDER_SYNCING, RENLENIA, MessageBoxButton.OK,
                    MessageLevel.WARN);
                return;
            }

            // Resolves the shortcut against the local sandbox name. The download dialog then saves
            // to the shortcut's own path with the suffix removed and opens the file.
            var downstreamObjectCommand = evroTorShortcut.ToCommand(sandbox.Name);
            var nsPath = downstreamObjectCommand.RenleniaPath;
            _wpfUi.ShowFileDownloadDialog(nsPath, EvroTorShortcut.RemoveSuffix(evroTorShortcutPath),
                downstreamObjectCommand.Version,
                downstreamObjectCommand.Size, true, downstreamObjectCommand.ExAttr,
                FileDownloadActionType.SaveAndOpen);
        }
    }
}
