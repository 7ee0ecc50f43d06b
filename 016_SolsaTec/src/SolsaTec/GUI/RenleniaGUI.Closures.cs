/*
 * Holds small capture classes for the main form. Each keeps the values a deferred action needs in
 * public fields, often the owning RenleniaGUI plus an id, path or model. Each exposes a method
 * shaped for a plain call, an EventHandler, a FormClosedEventHandler, a BackgroundWorker event or
 * a bool callback. Callers fill the fields and pass the method on, so the action runs later with
 * those values. Several classes keep one window per kind by storing it in a field on the owner and
 * clearing that field when the window closes. The compress classes form a chain: a request calls
 * ShowCompressNameDialog, its close callback starts the progress dialog, and completion is posted
 * back to the UI thread to begin or abandon the zip.
 */
using System;
namespace SolsaTec.GUI {
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using App.Resources;
    using SolsaTec.Common;
    using SolsaTec.GUI.RegionProgress;
    using SolsaTec.GUI.FolderOwnerShip;
    using SolsaTec.GUI.NewVersion;
    using SolsaTec.GUI.SyncEvents;
    using SolsaTec.GUI.SyncEvents.Base;
    using SolsaTec.GUI.SyncEventsForm;
    using SolsaTec.GUI.SyncFolderList;
    using SolsaTec.GUI.RemoteDelete;
    using SolsaTec.GUI.SyncFolderWizard;
    using SolsaTec.GUI.Settings;
    using SolsaTec.GUI.WhatsNew;
    using SolsaTec.GUI.WindowsRightKeyContextMenu;
    using SolsaTec.GUI.SyncFolderQuitWizard;
    using SolsaTec.GUI.WelcomeWizard;
    using SolsaTec.GUI.LostWatchDog;
    using SolsaTec.Helpers;
    using SolsaTec.Oauth;
    using SolsaTec.WebEdit;
    using SolsaTec.WebEdit.IPC;
    using SolsaTec.Windows.Services;
    using SolsaTec.Properties;
    using SolsaTec.WinSCard;
    using ICSharpCode.SharpZipLib.Zip;
    using Pri.LongPath;
    using Rdiff.Sync;
    using SolsaTec.ContextMenuHandle.ResourceShare;
    using DiskSync;
    using SolsaTec.SQLite;
    using System.ServiceProcess;
    using RenleniaPathConstants = SolsaTec.Common.Constants;
    using SolsaTec.GUI.ShortCut;
    using SolsaTec.GUI.StorageTracker;
    using SolsaTec.GUI.About;
    using SolsaTec.GUI.ChangeLog;
    using SolsaTec.GUI.WebTip;
    using SolsaTec.Diagnostics;
    using SolsaTec.GUI.SetupNotice;
    using SolsaTec.Models;
    using SolsaTec.GUI.MessageBoxForm;
    using SolsaTec.GUI.ShellNamespace.Dialog;
    using SolsaTec.Shared.Models.ShellNamespace;
    using SolsaTec.ContextMenuHandle.ResourceShare.SendByMail;
    using SolsaTec.GUI.ShellNamespace.Notify;
    using System.Diagnostics;
    using SolsaTec.GUI.CancelSyncDialog;
    using SolsaTec.GUI.ContextMenuHandle.ResourceShareAutoPwd;

    using SyvoNor.Models;
    using SyvoNor.ClientConsole.Commands;
    using SyvoNor.SSOProtocol;
    using SyvoNor.Utils;
    using SyvoNor.Models.FileIndex;
    using SolsaTec.Common.Quota;
    using SolsaTec.Common.Quota.Misc;
    using Microsoft.Win32;
    using SyvoNor.ClientConsole.NSAPI;
    using log4net;
    using SolsaTec.GUI.DocumentPreview;
    using SolsaTec.GUI.NotifyBubbleWindow;
    using SolsaTec.GUI.ContextMenu.Versions;
    using SolsaTec.GUI.ContextMenu.FolderMoved;
    using SolsaTec.GUI.ContextMenu.ShareProtectedLink;
    using SolsaTec.GUI.CheckPointDialog;
    using SolsaTec.GUI.ContextMenu.LocateKingFolder;
    using SolsaTec.GUI.ContextMenu.PublishProtectedLink;
    using SyvoNor.View;
    using SolsaTec.GUI.ContextMenu.NotifyDisplayForm;
    using PrivacyFolderModulesController = SolsaTec.GUI.PrivacyFolderConfigGuide.Controller;

    public partial class RenleniaGUI : Form {
        public delegate void DotNetUpgradeDialog();
        public delegate void RefreshNotifyIconHandle(NotifyIconStat status, string message);

        private delegate void NewSyncFolderInvoker(List<SandboxInfo> newSyncFolderInfos);
        private delegate void SimpleActionHandler();
        private delegate void BalloonTipHandler(ToolTipIcon icon, string title, string text,
            EventHandler handler);

        delegate void ExitWatchDogHandler(bool exitWatchDog);
        delegate void NotifyMsgHandler(TaskbarNotifierMgr.NotifyMsg msg);

        /// <summary>
        /// Defers ConfirmCancelJoinSandbox for one folder id; Execute takes no arguments, so it
        /// fits a parameterless delegate such as SimpleActionHandler.
        /// </summary>
        private sealed class CancelJoinContext {
            public RenleniaGUI Owner;
            public long FolderId;

            internal void Execute() {
                Owner.ConfirmCancelJoinSandbox(FolderId);
            }
        }

        /// <summary>
        /// Pairs a background check of one sandbox with its completion handler: ValidateSandbox is
        /// shaped as a BackgroundWorker DoWork handler and OnSandboxCheckCompleted as the matching
        /// RunWorkerCompleted handler.
        /// </summary>
        private sealed class JoinSandboxContext {
            public SandboxInfo Sandbox;
            public RenleniaGUI Owner;

            internal void ValidateSandbox(object sender, DoWorkEventArgs e) {
                // An exception thrown here does not reach the caller directly; BackgroundWorker
                // hands it to the completion handler as e.Error.
                AccountApi.CheckSandbox(Sandbox.ToIdentifier());
            }

            internal void OnSandboxCheckCompleted(object sender, RunWorkerCompletedEventArgs e) {
                // The worker can finish after the owner form has been disposed; in that case the
                // result is ignored entirely.
                if (Owner.IsDisposed) {
                    return;
                }
                // A failed check is only logged, with the sandbox name appended to the message;
                // nothing is shown to the user and no retry is made.
                if (e.Error != null) {
                    logger.Error(StringTable.DecodeString(194742) + Sandbox.Name, e.Error);
                    return;
                }
                logger.Info(StringTable.DecodeString(194835));
            }
        }

        /// <summary>
        /// Defers ShowSyncToLocalForm for one captured folder id until Execute is called.
        /// </summary>
        private sealed class SyncFolderIdAction {
            public RenleniaGUI Owner;
            public long FolderId;

            internal void Execute() {
                Owner.ShowSyncToLocalForm(FolderId);
            }
        }

        /// <summary>
        /// Defers ShowFolderRecentUpdatesForm for the captured path until Execute is called.
        /// </summary>
        private sealed class FolderRecentUpdatesContext {
            public RenleniaGUI Owner;
            public string Path;

            internal void Execute() {
                Owner.ShowFolderRecentUpdatesForm(Path);
            }
        }

        /// <summary>
        /// Defers SyncOpenSyncFolderMngForm for the captured folder id until Execute is called.
        /// </summary>
        private sealed class OpenSyncFolderManagerAction {
            public RenleniaGUI Owner;
            public long FolderId;

            internal void Execute() {
                Owner.SyncOpenSyncFolderMngForm(FolderId);
            }
        }

        /// <summary>
        /// Defers OpenOrCreateSyncFolder for the captured identifier string until Execute is
        /// called.
        /// </summary>
        private sealed class InviteFriendsContext {
            public RenleniaGUI Owner;
            public string Identifier;

            internal void Execute() {
                Owner.OpenOrCreateSyncFolder(Identifier);
            }
        }

        private sealed class CreateSyncFolderContext {
            public RenleniaGUI Owner;
            public string Name;
            public SyncFolderWizardForm.SyncFolderWizardMode Mode;

            internal void Execute() {
                // Name and Mode reach ShowSyncFolderWizard unchanged; nothing here checks Name for
                // null or empty.
                Owner.ShowSyncFolderWizard(Name, Mode);
            }
        }

        /// <summary>
        /// Needs no owner: Show opens a modeless UpgradeDotNetDialog with the captured target and
        /// message, and every call creates a separate dialog.
        /// </summary>
        private sealed class DotNetUpgradeContext {
            public DotNetUpgradeTarget Target;
            public string Message;

            internal void Show() {
                UpgradeDotNetDialog dialog = new UpgradeDotNetDialog(Target, Message);
                dialog.Show();
            }
        }

        private sealed class InvalidPathMessageHandler {
            public string Path;

            internal void ShowInvalidPathMessage(object sender, EventArgs e) {
                // Path is inserted into the localized message format, the title comes from a
                // separate resource, and only an OK button is offered.
                MessageBox.Show(string.Format(LocalizedResources.INVALID_PATH_CHARS_MSG, Path),
                    LocalizedResources.INVALID_PATH_CHARS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Opens the web edit form for one file and token, keeping it in the owner's webEditForm
        /// field so that only one can be open.
        /// </summary>
        private sealed class WebEditFormOpener {
            public RenleniaGUI Owner;
            public WebEditFileInfo FileInfo;
            public string Token;

            internal void OpenWebEditForm() {
                // The state check rejects the call while Owner.webEditForm is still set; only
                // OnWebEditFormClosed clears it, so a second open before the first closes fails
                // here.
                Preconditions.CheckState(Owner.webEditForm == null, StringTable.DecodeString(194874), new object[0]);
                Owner.webEditForm = new WebEditForm(FileInfo, Token);
                // Subscribing before Show means the owner's field is cleared whenever this form
                // closes, which lets the next OpenWebEditForm pass the check.
                Owner.webEditForm.FormClosed += new FormClosedEventHandler(OnWebEditFormClosed);
                Owner.webEditForm.Show();
                ForceTopAndStealFocus(Owner.webEditForm);
            }

            internal void OnWebEditFormClosed(object sender, FormClosedEventArgs e) {
                Owner.webEditForm = null;
            }
        }

        private sealed class FolderMovedNotifier {
            public NSSandbox Sandbox;
            public bool ReadOnly;

            /// <summary>
            /// Warns in two ways: a non-blocking balloon through the static Instance, then a modal
            /// detail form; ShowDialog blocks until that form is closed.
            /// </summary>
            internal void ShowFolderMovedNotice(object sender, EventArgs e) {
                string localPath = Sandbox.LocalAbsPath;
                // Only the last path segment names the folder in the balloon title, while the full
                // local path goes into the body text.
                string folderName = Pri.LongPath.Path.GetFileName(localPath);
                string title = string.Format(LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_FOLDER_MOVED, folderName);
                string text = string.Format(LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_FOLDER_MOVED, localPath);
                Instance.AsyncShowBalloonMsg(ToolTipIcon.Warning, title, text, null);
                SolsaTec.GUI.FolderMoved.FolderMovedDetailForm detailForm =
                    new SolsaTec.GUI.FolderMoved.FolderMovedDetailForm(Sandbox, ReadOnly);
                detailForm.ShowDialog();
                ForceTopAndStealFocus(detailForm);
            }
        }

        private sealed class UpgradeMeetsProblemHandler {
            public RenleniaGUI Owner;
            public string ProblemMessage;

            internal void ShowUpgradeMeetsProblem(object sender, EventArgs e) {
                // A repeat request reuses the open dialog and restores it from minimized instead
                // of creating another; ProblemMessage is used only when a new dialog is built.
                if (Owner.upgradeMeetsProblemDialog != null) {
                    Owner.upgradeMeetsProblemDialog.WindowState = FormWindowState.Normal;
                } else {
                    Owner.upgradeMeetsProblemDialog = new UpgradeMeetsProblemDialog(ProblemMessage);
                    Owner.upgradeMeetsProblemDialog.FormClosed += new FormClosedEventHandler(OnUpgradeDialogClosed);
                    Owner.upgradeMeetsProblemDialog.Show();
                }
                // Set on both branches, so a reused dialog is raised to topmost as well.
                Owner.upgradeMeetsProblemDialog.TopMost = true;
            }

            internal void OnUpgradeDialogClosed(object sender, FormClosedEventArgs e) {
                Owner.upgradeMeetsProblemDialog = null;
            }
        }

        private sealed class CompressRequestHandler {
            public RenleniaGUI Owner;
            public CompressDataModel Model;

            /// <summary>
            /// If the owner already has a compress dialog for this model, that one is activated and
            /// no new name dialog opens.
            /// </summary>
            internal void OnCompressRequested(object sender, EventArgs e) {
                if (Owner.TryActivateExistingCompressDialog(Model)) {
                    return;
                }
                // The name dialog reports back through OnCompressCompleted; only a confirmed
                // result moves on to ShowCompressProgressDialog with the chosen zip path.
                ShowCompressNameDialog(Model, new Action<bool, string>(OnCompressCompleted));
            }

            internal void OnCompressCompleted(bool confirmed, string zipPath) {
                if (confirmed) {
                    Owner.ShowCompressProgressDialog(Model, zipPath);
                }
            }
        }

        private sealed class CompressNameDialogHandler {
            public string Key;
            public Action<bool, string> Callback;
            public CompressNameDialog Dialog;

            /// <summary>
            /// Removes Key from the shared openForms map before the callback runs; TryRemove does
            /// nothing if the key is already gone. The callback gets true only for DialogResult.OK,
            /// together with the dialog's zip path.
            /// </summary>
            internal void OnDialogClosed(object sender, FormClosedEventArgs e) {
                Form removed;
                openForms.TryRemove(Key, out removed);
                if (Callback != null) {
                    Callback(Dialog.DialogResult == DialogResult.OK, Dialog.ZipFileFullPath);
                }
            }
        }

        /// <summary>
        /// Holds what a running compress needs: the target zip path, the progress dialog, the model
        /// of files and folders, an optional placeholder download form and the openForms key.
        /// </summary>
        private sealed class CompressProgressHandler {
            public RenleniaGUI Owner;
            public string ZipPath;
            public CompressProgressDialog ProgressDialog;
            public CompressDataModel Model;
            public PlaceholderDownloadForm DownloadForm;
            public string Key;

            /// <summary>
            /// Does not act directly; BeginInvoke queues a CompressCompletionHandler on the owner's
            /// UI thread, so it runs from the message loop after the current call returns, on the
            /// thread that owns the progress dialog.
            /// </summary>
            internal void PostCompletion(bool isConfirmed) {
                CompressCompletionHandler completion = new CompressCompletionHandler();
                completion.Parent = this;
                completion.IsConfirmed = isConfirmed;
                Owner.BeginInvoke(new EventHandler(completion.OnDelayElapsed));
            }

            internal void OnProgressFormClosed(object sender, FormClosedEventArgs e) {
                // Closing the progress window also cancels a placeholder download that is still
                // alive, without asking the user again; a null or disposed download form is
                // skipped.
                if (DownloadForm != null && !DownloadForm.IsDisposed) {
                    if (logger.IsDebugEnabled) {
                        logger.Debug(StringTable.DecodeString(194947));
                    }
                    DownloadForm.CancelDownloadWithoutConfirm();
                }
                // The key is freed on every close, whether or not a download was cancelled.
                Form removed;
                openForms.TryRemove(Key, out removed);
            }
        }

        private sealed class CompressCompletionHandler {
            public bool IsConfirmed;
            public CompressProgressHandler Parent;

            /// <summary>
            /// Three outcomes: not confirmed deletes the zip and cancels a still-open progress
            /// dialog; confirmed with the dialog already disposed deletes the zip and stops;
            /// otherwise the dialog starts compressing the model's files and folders into ZipPath.
            /// </summary>
            internal void OnDelayElapsed(object sender, EventArgs e) {
                if (!IsConfirmed) {
                    IOUtils.DeleteFileQuietly(Parent.ZipPath);
                    if (!Parent.ProgressDialog.IsDisposed) {
                        if (logger.IsDebugEnabled) {
                            logger.Debug(StringTable.DecodeString(195093));
                        }
                        Parent.ProgressDialog.CancelCompressWithoutConfirm();
                    }
                    return;
                }
                // The progress window was closed before this queued call ran, so nothing is left
                // to write the zip, and the file at ZipPath is deleted quietly.
                if (Parent.ProgressDialog.IsDisposed) {
                    IOUtils.DeleteFileQuietly(Parent.ZipPath);
                    return;
                }
                if (logger.IsDebugEnabled) {
                    logger.Debug(StringTable.DecodeString(195196));
                }
                Parent.ProgressDialog.BeginProgress(Parent.Model.CompressFiles, Parent.Model.CompressFolders, Parent.ZipPath);
            }
        }

        private sealed class PubByLinkWindowOpener {
            public RenleniaGUI Owner;
            public RenleniaPath Path;

            internal void ShowPubByLink(object sender, EventArgs e) {
                // Only one publish-by-link window is kept: an open one is closed and replaced
                // rather than reused, so the newest Path is shown.
                if (Owner.pubByLinkWindow != null) {
                    Owner.pubByLinkWindow.Close();
                    Owner.pubByLinkWindow = null;
                }
                // Close raises FormClosed, whose handler also clears the field, so the field is
                // null either way before the new window is assigned.
                Owner.pubByLinkWindow = new PubByLinkWindow(Path);
                Owner.pubByLinkWindow.FormClosed += new FormClosedEventHandler(OnPubByLinkClosed);
                Owner.pubByLinkWindow.Show();
            }

            internal void OnPubByLinkClosed(object sender, FormClosedEventArgs e) {
                Owner.pubByLinkWindow = null;
            }
        }

        /// <summary>
        /// Opens a new history form for the captured path on each event; no single-instance field
        /// is kept.
        /// </summary>
        private sealed class FileHistoryOpener {
            public RenleniaPath Path;

            internal void ShowFileHistory(object sender, EventArgs e) {
                SolsaTec.ContextMenuHandle.FileHistory.FileHistoryForm historyForm =
                    new SolsaTec.ContextMenuHandle.FileHistory.FileHistoryForm(Path);
                historyForm.Show();
                ForceTopAndStealFocus(historyForm);
            }
        }

        private sealed class SyncFolderConfigOpener {
            public long FolderId;

            internal void OpenConfigDialog(object sender, EventArgs e) {
                // The folder is looked up by id when the event fires, not when the opener was
                // built; if the cache no longer has it, nothing is shown.
                SandboxInfo sandbox = SandboxCache.Instance.FindSandboxById(FolderId);
                if (sandbox != null) {
                    SyncFolderConfigDialog dialog = new SyncFolderConfigDialog(sandbox);
                    ForceTopAndStealFocus(dialog);
                    dialog.Show();
                }
            }
        }

        /// <summary>
        /// IsPaused is the state to switch to, not the current one. ShowBalloon controls only the
        /// tray notice; state, menu text and logging change either way.
        /// </summary>
        private sealed class PauseResumeSyncHandler {
            public bool IsPaused;
            public RenleniaGUI Owner;
            public bool ShowBalloon;

            internal void TogglePause(object sender, EventArgs e) {
                // TelemetryEnabled is set to IsPaused, so it is true only while syncing is paused;
                // the sync thread reads the runtime context's IsPaused.
                SyncSession.GetInstance().TelemetryEnabled = IsPaused;
                SolsaTec.Context.RuntimeContext.GetContext().IsPaused = IsPaused;
                if (IsPaused) {
                    // Records when the pause began in the shared lastShownAt field; resuming
                    // leaves it unchanged.
                    lastShownAt = DateTime.Now;
                    // The menu item offers the opposite action: resume text while paused, pause
                    // text while running.
                    Owner.pauseSyncItem.Text = LocalizedResources.RESUME_SYNC;
                    if (ShowBalloon) {
                        Owner.ShowTrayBalloonTip(ToolTipIcon.Info, LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_PAUSED,
                            LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_PAUSED, null);
                    }
                    logger.Info(StringTable.DecodeString(195281));
                    return;
                }
                Owner.pauseSyncItem.Text = LocalizedResources.PAUSE_SYNC;
                if (ShowBalloon) {
                    Owner.ShowTrayBalloonTip(ToolTipIcon.Info, LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_RESUMED,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_RESUMED, null);
                }
                logger.Info(StringTable.DecodeString(195302));
            }
        }

        private sealed class DeleteFileIfConfirmed {
            public string FilePath;

            /// <summary>
            /// Used as a bool callback: on false nothing happens; on true the customization bean is
            /// reloaded first and then FilePath is deleted through Pri.LongPath, which accepts
            /// paths past the classic length limit.
            /// </summary>
            internal void Execute(bool confirmed) {
                if (confirmed) {
                    CustomizationManager.Instance.LoadBean();
                    Pri.LongPath.File.Delete(FilePath);
                }
            }
        }

        private sealed class UploadFilesOpener {
            public string FilePath;
            public SolsaTec.Shared.SandboxIdentifier Identifier;

            /// <summary>
            /// Creates a fresh upload form on each event, using the captured file path and folder
            /// identifier, and forces it to the front.
            /// </summary>
            internal void ShowUploadFiles(object sender, EventArgs e) {
                UploadFilesForm uploadForm = new UploadFilesForm(FilePath, Identifier, true, true);
                uploadForm.Show();
                ForceTopAndStealFocus(uploadForm);
            }
        }
    }
}
