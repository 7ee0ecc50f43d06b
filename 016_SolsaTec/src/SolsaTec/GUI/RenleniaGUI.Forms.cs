/*
 * Opens and reuses the application's secondary windows and confirmation dialogs from this form.
 * Each public Async method posts its work to the form's UI thread with BeginInvoke and returns
 * without waiting, so worker threads can request windows. Most Show methods keep one window per
 * field: the first call creates it, attaches a FormClosed handler and shows it, and later calls
 * only restore it. Both paths then call ForceTopAndStealFocus. The recent-updates window is
 * instead closed and rebuilt on every request, and the sync-to-local dialog is a fresh modal each
 * time.
 */
namespace SolsaTec.GUI
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using log4net;
	using App.Resources;
	using SolsaTec.Common;
	using SolsaTec.Context;
	using SolsaTec.Extensions;
	using SolsaTec.Helpers;
	using SolsaTec.GUI.ConflictProcess;
	using SolsaTec.GUI.UI;
	using SolsaTec.Shared;
	using SyvoNor.Utils;

	public partial class RenleniaGUI : Form
	{
		/// <summary>
		/// Only a null field creates a window, so a second request while it is open reuses that
		/// instance. Setting WindowState brings back a minimized window without calling Show again.
		/// </summary>
		private void ShowConfigurationForm()
		{
			if (this.configurationForm == null)
			{
				this.configurationForm = new ConfigurationForm();
				// The close handler is attached before Show, so it is in place for every close of
				// this instance.
				this.configurationForm.FormClosed += new FormClosedEventHandler(
					this.ReleaseConfigurationFormOnClose);
				this.configurationForm.Show();
			}
			else
			{
				this.configurationForm.WindowState = FormWindowState.Normal;
			}

			// Runs on both branches, so a newly created window and a restored one are both brought
			// to the front.
			ForceTopAndStealFocus(this.configurationForm);
		}

		// 仅仅后来启动它而已
		public void AsyncShowSyncErrorsForm()
		{
			// BeginInvoke queues the call on the thread that owns this form's handle and returns
			// at once. The child form is therefore created on the UI thread even when the caller
			// is a worker thread.
			BeginInvoke(new MethodInvoker(ShowSyncErrorsForm));
		}

		private void ShowSyncErrorsForm()
		{
			if (this.viewSyncErrorsForm == null)
			{
				this.viewSyncErrorsForm = new ViewSyncErrorsForm();
				this.viewSyncErrorsForm.FormClosed += new FormClosedEventHandler(
					this.ViewSyncErrorsForm_FormClosed);
				this.viewSyncErrorsForm.Show();
			}
			else
			{
				this.viewSyncErrorsForm.WindowState = FormWindowState.Normal;
			}

			ForceTopAndStealFocus(this.viewSyncErrorsForm);
		}

		public void AsyncShowLockedFilesForm()
		{
			BeginInvoke(new MethodInvoker(ShowLockedFilesForm));
		}

		private void ShowLockedFilesForm()
		{
			if (this.viewLockedFilesForm == null)
			{
				this.viewLockedFilesForm = new ViewLockedFilesForm();
				this.viewLockedFilesForm.FormClosed += new FormClosedEventHandler(
					ViewLockedFilesFrom_FormClosed);
				this.viewLockedFilesForm.Show();
			}
			else
			{
				this.viewLockedFilesForm.WindowState = FormWindowState.Normal;
			}

			ForceTopAndStealFocus(this.viewLockedFilesForm);
		}

		public void AsyncShowConflictsProcessForm()
		{
			BeginInvoke(new MethodInvoker(ShowConflictsProcessForm));
		}

		/// <summary>
		/// 显示冲突对话框
		/// </summary>
		private void ShowConflictsProcessForm()
		{
			// Conflicts are gathered only when the dialog is created. Restoring an existing dialog
			// keeps the snapshot taken at that time.
			if (this.conflictsProcessForm == null)
			{
				var conflictFiles = new Dictionary<string, ConflictFileEntry>();
				var conflictDirs = new Dictionary<string, ConflictDirEntry>();
				// One pair of dictionaries collects entries from every registered sandbox. With
				// sandboxes A and B, conflicts from both end up in the same two maps passed to the
				// dialog. With no sandboxes, the dialog gets empty maps.
				foreach (var sandbox in SandboxRegistry.Instance.Sandboxes)
				{
					ConflictsProcessor.GroupConflictFiles(sandbox.LocalAbsPath, conflictFiles);
					ConflictsProcessor.GroupConflictFolders(sandbox.LocalAbsPath, conflictDirs);
				}
				this.conflictsProcessForm = new BatchProcessConflictsDialog(conflictFiles, conflictDirs);
				this.conflictsProcessForm.FormClosed += new FormClosedEventHandler(
					ConflictsProcessForm_FormClosed);
				this.conflictsProcessForm.Show();
			}
			else
			{
				this.conflictsProcessForm.WindowState = FormWindowState.Normal;
			}

			ForceTopAndStealFocus(this.conflictsProcessForm);
		}

		/// <summary>
		/// Shares the viewLockedFilesForm field with ShowLockedFilesForm but attaches a different
		/// close handler. Whichever method creates the window decides which handler runs; the other
		/// method only restores it.
		/// </summary>
		private void ShowLockedFilesFormOnReopen()
		{
			if (this.viewLockedFilesForm == null)
			{
				this.viewLockedFilesForm = new ViewLockedFilesForm();
				this.viewLockedFilesForm.FormClosed += new FormClosedEventHandler(
					ReopenedLockedFilesForm_FormClosed);
				this.viewLockedFilesForm.Show();
			}
			else
			{
				this.viewLockedFilesForm.WindowState = FormWindowState.Normal;
			}

			ForceTopAndStealFocus(this.viewLockedFilesForm);
		}

		public void AsyncShowPhoneVerifyDialog()
		{
			BeginInvoke(new MethodInvoker(ShowPhoneVerifyForm));
		}

		private void ShowPhoneVerifyForm()
		{
			if (this.phoneVerifyDialog == null)
			{
				this.phoneVerifyDialog = new PhoneVerifyDialog();
				this.phoneVerifyDialog.FormClosed += new FormClosedEventHandler(
					PhoneVerifyDialog_FormClosed);
				this.phoneVerifyDialog.Show();
			}
			else
			{
				this.phoneVerifyDialog.WindowState = FormWindowState.Normal;
			}

			ForceTopAndStealFocus(this.phoneVerifyDialog);
		}

		/// <summary>
		/// 同步遇到错误的时候，暂停同步。显示同步错误文件
		/// </summary>
		/// <param name="folderPath">同步错误文件的绝对路径</param>
		public void AsyncPauseSyncAndShowSyncExceptionForm(string folderPath, DeleteErrorReason reason)
		{
			// The null check runs before logging, the balloon and the pause, so a null path stops
			// the whole sequence.
			string message = SyvoNor.Utils.Preconditions.CheckNotNull(folderPath,
				"folderPath is null!");
			logger.Info(string.Format(StringTable.DecodeString(93287),
				reason, folderPath));

			Instance.AsyncShowBalloonMsg(ToolTipIcon.None, LocalizedResources.SYNC_IS_PAUSED,
				LocalizedResources.FILES_WAITING_FOR_PROCESS, null);
			// The pause is requested before the form is queued, so by the time the form appears
			// the pause has already been requested.
			Instance.AsyncPauseSync(true, false);

			this.BeginInvoke(new MethodInvoker(() => ShowSyncExceptionForm(folderPath, reason)));
		}

		/// <summary>
		/// If a form already exists, the new folderPath and reason are not used. The open form
		/// keeps showing the first request until it is closed.
		/// </summary>
		private void ShowSyncExceptionForm(string folderPath, DeleteErrorReason reason)
		{
			if (this.syncExceptionForm == null)
			{
				this.syncExceptionForm = new SyncExceptionForm(folderPath, reason);
				this.syncExceptionForm.FormClosed += new FormClosedEventHandler(
					this.SyncExceptionForm_FormClosed);
				this.syncExceptionForm.Show();
			}
			else
			{
				this.syncExceptionForm.WindowState = FormWindowState.Normal;
			}

			ForceTopAndStealFocus(this.syncExceptionForm);
		}

		/// <summary>
		/// 取消同步文件夹，但文件夹还是存在的
		/// </summary>
		public void AsyncCancelSyncSandbox(long sndId)
		{
			IAsyncResult asyncResult = BeginInvoke(new MethodInvoker(
				delegate
				{
					ConfirmCancelSandboxSync(sndId);
				}));
		}

		/// <summary>
		/// An id missing from the registry returns without a prompt. Only OK queues the removal, by
		/// sandbox name, and the removal is not done here.
		/// </summary>
		private void ConfirmCancelSandboxSync(long sndId)
		{
			var sndInfo = SandboxRegistry.Instance.FindContextById(sndId);
			if (sndInfo == null)
			{
				return;
			}

			var confirmDialog = new ConfirmCancelSyncDialog();
			var dlgRst = confirmDialog.ShowDialog();

			if (dlgRst == DialogResult.OK)
			{
				SandboxManager.EnqueueRemoveSandbox(sndInfo.Name);
			}
		}

		public void AsyncCancelJoinSandbox(long sndId)
		{
			BeginInvoke(new MethodInvoker(
				delegate
				{
					ConfirmCancelJoinSandbox(sndId);
				}));
		}

		/// <summary>
		/// Prompts only when the sandbox is in the cache, the user is not its owner and it is not
		/// private. Every other case returns silently.
		/// </summary>
		private void ConfirmCancelJoinSandbox(long sndId)
		{
			var sbInfo = SandboxCache.Instance.FindSandboxById(sndId);
			if (sbInfo != null)
			{
				if (!sbInfo.IsOwner)
				{
					if (!sbInfo.IsPrivate)
					{
						if (MessageBox.Show(
							this,
							LocalizedResources.CANCEL_JOIN_CONFIRM_MSG,
							LocalizedResources.TIPS_TITLE,
							MessageBoxButtons.OKCancel,
							MessageBoxIcon.Error,
							MessageBoxDefaultButton.Button1,
							(MessageBoxOptions)0x40000) == DialogResult.OK)
						{
							logger.Info("Copy share to sandbox: " + sbInfo.Name);
							var dlg = new LoadingForm();
							dlg.DoWork += (s, e) =>
							{
								// Leaving a folder shared with the user is quitting its sandbox, as the
								// sync folder manager does.
								AccountApi.QuitSandbox(new SandboxIdentifier(sbInfo.SandboxId, sbInfo.SandboxMagic));
							};
							// A failure raised by the quit call arrives here as e.Error, and its
							// message is shown. A successful quit shows nothing.
							dlg.RunWorkerCompleted += (s, e) =>
							{
								if (e.Error != null)
								{
									SolsaTec.GUI.UI.MessageBoxEx.ShowError(e.Error.Message);
								}
							};
							dlg.Run();
						}
					}
				}
			}
		}

		public void AsyncShowSyncToLocalDialog(long sndId)
		{
			IAsyncResult asyncResult = BeginInvoke(new MethodInvoker(
				delegate
				{
					ShowSyncToLocalForm(sndId);
				}));
		}

		/// <summary>
		/// Runs these steps in order: drop any earlier dialog, re-authenticate if needed, look up
		/// the sandbox, check read rights, load its local state, pick a location, bind. Each
		/// failing step returns before any binding.
		/// </summary>
		private void ShowSyncToLocalForm(long sndId)
		{
			// 删除已经存在的对话框
			if (this.syncFolderHomeSettingDialog != null)
			{
				this.syncFolderHomeSettingDialog.Close();
				this.syncFolderHomeSettingDialog = null;
			}

			// 重新登录
			if (SigninDialog.NeedReAuth())
			{
				// Cancelling re-authentication abandons the request.
				if (new SigninDialog(SigninDialog.OpenMode.Reauth).ShowDialog() != DialogResult.OK)
				{
					return;
				}
			}

			var sb = SandboxCache.Instance.FindSandboxById(sndId);
			if (sb == null)
			{
				logger.Info(string.Format(StringTable.DecodeString(93427), sndId));
				return;
			}

			// Without read capability the user is informed and nothing is bound.
			if (!SandboxACL.HasReadCap(sb.Caps))
			{
				DialogResult dd = MessageBox.Show(
					LocalizedResources.YOU_DONT_HAVE_READ_PERMISSION.Replace("{0}", "{1}"),
					LocalizedResources.TIPS_TITLE,
					MessageBoxButtons.OK, MessageBoxIcon.Information);

				return;
			}

			sb.LoadLocalSandbox();
			using (var dlg = new SyncFolderHomeSettingDialog(sb.Name, SandboxRegistry.Instance.Sandboxes))
			{
				ForceTopAndStealFocus(dlg);
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					string selectedPath = dlg.SelectedPath;
					// Binding happens only when the user confirms a path. The read-only notice
					// comes after binding, so a read-only folder is still bound.
					SandboxManager.BindSandboxLocation(sb, selectedPath);
					if (SandboxACL.IsReadOnlyCap(sb.Caps))
					{
						MessageBox.Show(string.Format(
							LocalizedResources.SYNC_FOLDER_IS_READ_ONLY_YOU_CAN_ONLY_READ_FILES_IN_THE_FOLDER,
							sb.Name),
							LocalizedResources.READ_ONLY_SYNC_FOLDER,
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning);
					}
				}
			}
		}

		/// <summary>
		/// 展示文件夹最近更新
		/// </summary>
		public void AsyncShowFolderRecentUpdatesForm(string folderPath)
		{
			BeginInvoke(
				new MethodInvoker(
					delegate
					{
						ShowFolderRecentUpdatesForm(folderPath);
					}));
		}

		/// <summary>
		/// An empty or null path throws before any existing window is touched. Otherwise the old
		/// window is closed and replaced, so the window always shows the latest requested folder.
		/// </summary>
		private void ShowFolderRecentUpdatesForm(string folderPath)
		{
			SyvoNor.Utils.Preconditions.CheckArgument(
				!string.IsNullOrEmpty(folderPath),
				"folder absolute path = null!");

			if (this.folderRecentUpdatesForm != null)
			{
				this.folderRecentUpdatesForm.Close();
				this.folderRecentUpdatesForm = null;
			}

			this.folderRecentUpdatesForm = new FolderRecentUpdatesForm(folderPath);
			this.folderRecentUpdatesForm.Show();
			ForceTopAndStealFocus(this.folderRecentUpdatesForm);
		}

		/// <summary>
		/// Responds to left clicks only. A user who is not logged in gets the welcome wizard.
		/// Before initialization finishes, a logged-in click does nothing. When a proxy is in use
		/// and exactly one sandbox exists, its folder opens in Explorer instead of the main form;
		/// with zero or two sandboxes the main form opens.
		/// </summary>
		private void OnNotifyIconMouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}

			if (!this.HasUserLogined())
			{
				ShowWelcomeWizard();
				return;
			}

			if (initFinished)
			{
				var sandboxInfos = SandboxRegistry.Instance.Sandboxes;
				if (SyncSession.GetInstance().UseProxy)
				{
					if (sandboxInfos.Count == 1)
					{
						ShellHelper.OpenFolderInExplorer(sandboxInfos[0].LocalAbsPath);
						return;
					}
				}

				ShowMainForm();
			}
		}

		private void ShowMainForm()
		{
			ShowMainForm(false);
		}

		/// <summary>
		/// The init guard is repeated here because this overload is also reachable apart from the
		/// tray click. The main form is created once and then reused; Show is called on every
		/// request.
		/// </summary>
		private void ShowMainForm(bool focusSearch)
		{
			if (!initFinished)
			{
				return;
			}

			if (this.mainForm == null)
			{
				this.mainForm = new MainForm(this);
				this.mainForm.FormClosed += new FormClosedEventHandler(
					this.MainForm_FormClosed);
			}

			if (this.mainForm != null)
			{
				this.mainForm.Show();
				ForceTopAndStealFocus(this.mainForm);
				if (focusSearch)
				{
					// The search bar focus is requested only after the form has been shown and
					// brought forward.
					this.mainForm.AsyncFocusSearchBar();
				}
			}
		}

		/// <summary>
		/// Runs on the calling thread, so it must be called on the UI thread;
		/// AsyncOpenSyncFolderMngForm marshals there. firstSelectionId is used only when the window
		/// is created, so an open window keeps its current selection.
		/// </summary>
		public void SyncOpenSyncFolderMngForm(long firstSelectionId)
		{
			if (this.syncFolderManagerForm != null)
			{
				this.syncFolderManagerForm.WindowState = FormWindowState.Normal;
			}
			else
			{
				this.syncFolderManagerForm = new SyncFolderMngForm(firstSelectionId);
				this.syncFolderManagerForm.FormClosed += new FormClosedEventHandler(
					this.SyncFolderMngForm_FormClosed);
				this.syncFolderManagerForm.Show();
			}

			ForceTopAndStealFocus(this.syncFolderManagerForm);
		}

		public void AsyncOpenSyncFolderMngForm(long sndId)
		{
			BeginInvoke(new MethodInvoker(delegate { this.SyncOpenSyncFolderMngForm(sndId); }));
		}

		public void AsyncShowDragDropPrompt()
		{
			IAsyncResult asyncResult = BeginInvoke(new MethodInvoker(ShowDragDropPrompt));
		}

		public void AsyncInviteFriends(string absPath)
		{
			BeginInvoke(new MethodInvoker(
				delegate
				{
					ShowInviteFriendsForm(absPath);
				}));
		}

		public void AsyncCreateSyncFolder(string abusolutePath, SyncFolderWizardForm.SyncFolderWizardMode mode)
		{
			IAsyncResult asyncResult = BeginInvoke(new MethodInvoker(
				delegate
				{
					ShowSyncFolderWizard(abusolutePath, mode);
				}));
		}

		private void ShowSyncFolderWizard(string abusolutePath, SyncFolderWizardForm.SyncFolderWizardMode mode)
		{
			// The select-private and select-invite modes take no source path, so path validation
			// applies only to the other modes.
			bool isCreateEmpty = mode == SyncFolderWizardForm.SyncFolderWizardMode.SELECT_PRIVATE ||
				mode == SyncFolderWizardForm.SyncFolderWizardMode.SELECT_INVITE;
			// Validation also runs when a wizard is already open. An invalid path returns without
			// restoring that wizard.
			if (!isCreateEmpty)
			{
				var sndInfos = SandboxRegistry.Instance.Sandboxes;
				if (SandboxManager.ValidateSyncPath(
					abusolutePath, sndInfos, true) != SandboxManager.PathCheckResult.Valid)
				{
					return;
				}
			}

			// An existing wizard is restored with its original path and mode, and the new
			// arguments are dropped.
			if (this.syncFolderWizardForm != null)
			{
				this.syncFolderWizardForm.WindowState = FormWindowState.Normal;
			}
			else
			{
				this.syncFolderWizardForm = isCreateEmpty
					? new SyncFolderWizardForm(mode)
					: new SyncFolderWizardForm(abusolutePath, mode);
				this.syncFolderWizardForm.FormClosed +=
					new FormClosedEventHandler(
						this.SyncFolderWizardForm_FormClosed);
				this.syncFolderWizardForm.Show();
			}

			ForceTopAndStealFocus(this.syncFolderWizardForm);
		}

		private void ShowCrashGuideDialog()
		{
			if (this.crashGuideDialog != null)
			{
				this.crashGuideDialog.WindowState = FormWindowState.Normal;
			}
			else
			{
				this.crashGuideDialog = new CrashGuideDialog();
				this.crashGuideDialog.FormClosed += new FormClosedEventHandler(
					this.CrashGuideDialog_FormClosed);
				this.crashGuideDialog.Show();
			}

			ForceTopAndStealFocus(this.crashGuideDialog);
		}

		public void AsyncShowDotNetUpgradeDialog(DotNetUpgradeTarget dotNetUpgradeTarget, string netFxInstallerPath)
		{
			// The call is wrapped in a delegate instance and queued on the UI thread like the
			// other Async methods.
			IAsyncResult asyncResult = BeginInvoke(new DotNetUpgradeDialog(
				delegate
				{
					ShowDotNetUpgradeDialog(dotNetUpgradeTarget, netFxInstallerPath);
				}));
		}

		public void AsyncRefreshNotifyIcon(NotifyIconStat status, string message)
		{
			// BeginInvoke passes status and message as arguments, so SyncRefreshNotifyIcon
			// receives them on the UI thread.
			var handle = new RefreshNotifyIconHandle(SyncRefreshNotifyIcon);
			this.BeginInvoke(handle, status, message);
		}
	}
}
