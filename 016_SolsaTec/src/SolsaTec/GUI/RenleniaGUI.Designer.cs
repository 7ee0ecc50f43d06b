using App.Resources;
using SolsaTec.Common;
using SolsaTec.Driver;
using SyvoNor.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
namespace SolsaTec.GUI
{
	public partial class RenleniaGUI : Form
	{
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RenleniaGUI));
			notifyIcon = new System.Windows.Forms.NotifyIcon(components);
			contextMenu = new System.Windows.Forms.ContextMenuStrip(components);
			exitItem = new System.Windows.Forms.ToolStripMenuItem();
			thirdSeparator = new System.Windows.Forms.ToolStripSeparator();
			emailShareMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			resumeSyncItem = new System.Windows.Forms.ToolStripMenuItem();
			firstSeparator = new System.Windows.Forms.ToolStripSeparator();
			pauseSyncItem = new System.Windows.Forms.ToolStripMenuItem();
			aboutItem = new System.Windows.Forms.ToolStripMenuItem();
			historyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			accountItem = new System.Windows.Forms.ToolStripMenuItem();
			helpItem = new System.Windows.Forms.ToolStripMenuItem();
			shareItem = new System.Windows.Forms.ToolStripMenuItem();
			recentUpdatesItem = new System.Windows.Forms.ToolStripMenuItem();
			viewOnlineItem = new System.Windows.Forms.ToolStripMenuItem();
			secondSeparator = new System.Windows.Forms.ToolStripSeparator();
			quitItem = new System.Windows.Forms.ToolStripMenuItem();
			lockedFilesItem = new System.Windows.Forms.ToolStripMenuItem();
			syncErrorsItem = new System.Windows.Forms.ToolStripMenuItem();
			dirMigrationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			folderMenu = new System.Windows.Forms.ContextMenuStrip(components);
			openFolderItem = new System.Windows.Forms.ToolStripMenuItem();
			copyLinkItem = new System.Windows.Forms.ToolStripMenuItem();
			contextMenu.SuspendLayout();
			folderMenu.SuspendLayout();
			base.SuspendLayout();
			notifyIcon.ContextMenuStrip = contextMenu;
			resources.ApplyResources(notifyIcon, StringTable.DecodeString(94670));
			notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(OnNotifyIconMouseClick);
			contextMenu.BackColor = System.Drawing.Color.White;
			contextMenu.ImageScalingSize = new System.Drawing.Size(28, 28);
			contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[11]
			{
				exitItem,
				thirdSeparator,
				emailShareMenuItem,
				resumeSyncItem,
				firstSeparator,
				pauseSyncItem,
				aboutItem,
				historyMenuItem,
				secondSeparator,
				quitItem,
				dirMigrationMenuItem
			});
			contextMenu.Name = StringTable.DecodeString(94691);
			resources.ApplyResources(contextMenu, StringTable.DecodeString(94734));
			contextMenu.Opened += new System.EventHandler(FocusContextMenu);
			resources.ApplyResources(exitItem, StringTable.DecodeString(94787));
			exitItem.Image = LocalizedResources.web_32;
			exitItem.Name = StringTable.DecodeString(94787);
			exitItem.Click += new System.EventHandler(OnHelpRequested);
			thirdSeparator.Name = StringTable.DecodeString(94840);
			resources.ApplyResources(thirdSeparator, StringTable.DecodeString(94840));
			resources.ApplyResources(emailShareMenuItem, StringTable.DecodeString(94879));
			emailShareMenuItem.Image = LocalizedResources.setting_32;
			emailShareMenuItem.Name = StringTable.DecodeString(94879);
			emailShareMenuItem.Text = LocalizedResources.RENLENIA_GUI_SETUP;
			emailShareMenuItem.Click += new System.EventHandler(OnConfigurationRequested);
			resources.ApplyResources(resumeSyncItem, StringTable.DecodeString(94924));
			resumeSyncItem.Image = LocalizedResources.exchange_32;
			resumeSyncItem.Name = StringTable.DecodeString(94924);
			resumeSyncItem.Text = LocalizedResources.SWITCH_ACCOUNT;
			resumeSyncItem.Click += new System.EventHandler(OnSwitchAccountClicked);
			firstSeparator.BackColor = System.Drawing.Color.Transparent;
			firstSeparator.Name = StringTable.DecodeString(94985);
			resources.ApplyResources(firstSeparator, StringTable.DecodeString(94985));
			resources.ApplyResources(pauseSyncItem, StringTable.DecodeString(95024));
			pauseSyncItem.Image = LocalizedResources.paused_32;
			pauseSyncItem.Name = StringTable.DecodeString(95024);
			pauseSyncItem.Text = LocalizedResources.PAUSE_SYNC;
			pauseSyncItem.Click += new System.EventHandler(OnPauseSyncClicked);
			resources.ApplyResources(aboutItem, StringTable.DecodeString(95077));
			aboutItem.Image = LocalizedResources.invite_32;
			aboutItem.Name = StringTable.DecodeString(95077);
			aboutItem.Text = LocalizedResources.RENLENIA_GUI_INVITE_FRIEND_TO_SYNC;
			aboutItem.Click += new System.EventHandler(OnSelectInviteFolderClick);
			historyMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[5]
			{
				accountItem,
				helpItem,
				shareItem,
				recentUpdatesItem,
				viewOnlineItem
			});
			resources.ApplyResources(historyMenuItem, StringTable.DecodeString(95150));
			historyMenuItem.Image = LocalizedResources.sync_32;
			historyMenuItem.Name = StringTable.DecodeString(95150);
			historyMenuItem.Text = LocalizedResources.RENLENIA_GUI_SYNC_FOLDER;
			accountItem.Image = LocalizedResources.manage_32;
			resources.ApplyResources(accountItem, StringTable.DecodeString(95209));
			accountItem.Name = StringTable.DecodeString(95209);
			accountItem.Text = LocalizedResources.MANAGE;
			accountItem.Click += new System.EventHandler(OnSyncFolderManagerClick);
			helpItem.Image = LocalizedResources.newsync_32;
			resources.ApplyResources(helpItem, StringTable.DecodeString(95276));
			helpItem.Name = StringTable.DecodeString(95276);
			helpItem.Click += new System.EventHandler(OnSelectPrivateFolderClick);
			shareItem.Image = LocalizedResources.conflict_32;
			resources.ApplyResources(shareItem, StringTable.DecodeString(95353));
			shareItem.Name = StringTable.DecodeString(95353);
			shareItem.Click += new System.EventHandler(OnSecondaryMenuClick);
			recentUpdatesItem.Image = LocalizedResources.lock_32;
			resources.ApplyResources(recentUpdatesItem, StringTable.DecodeString(95414));
			recentUpdatesItem.Name = StringTable.DecodeString(95414);
			recentUpdatesItem.Click += new System.EventHandler(OnTertiaryMenuClick);
			viewOnlineItem.Image = LocalizedResources.mindmap_32;
			resources.ApplyResources(viewOnlineItem, StringTable.DecodeString(95469));
			viewOnlineItem.Name = StringTable.DecodeString(95469);
			viewOnlineItem.Click += new System.EventHandler(OnSyncFolderVisualizerClicked);
			secondSeparator.BackColor = System.Drawing.Color.White;
			secondSeparator.Name = StringTable.DecodeString(95528);
			resources.ApplyResources(secondSeparator, StringTable.DecodeString(95528));
			quitItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[2]
			{
				lockedFilesItem,
				syncErrorsItem
			});
			resources.ApplyResources(quitItem, StringTable.DecodeString(95567));
			quitItem.Image = LocalizedResources.help_32;
			quitItem.Name = StringTable.DecodeString(95567);
			lockedFilesItem.Image = LocalizedResources.function_32;
			resources.ApplyResources(lockedFilesItem, StringTable.DecodeString(95610));
			lockedFilesItem.Name = StringTable.DecodeString(95610);
			lockedFilesItem.Click += new System.EventHandler(OnWelcomeRequested);
			syncErrorsItem.Image = LocalizedResources.log_32;
			resources.ApplyResources(syncErrorsItem, StringTable.DecodeString(95661));
			syncErrorsItem.Name = StringTable.DecodeString(95661);
			syncErrorsItem.Click += new System.EventHandler(packageLogtoolStripMenuItem_Click);
			dirMigrationMenuItem.Image = LocalizedResources.exit_32;
			resources.ApplyResources(dirMigrationMenuItem, StringTable.DecodeString(95716));
			dirMigrationMenuItem.Name = StringTable.DecodeString(95716);
			dirMigrationMenuItem.Text = LocalizedResources.EXIT;
			dirMigrationMenuItem.Click += new System.EventHandler(OnExitClicked);
			folderMenu.ImageScalingSize = new System.Drawing.Size(28, 28);
			folderMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[2]
			{
				openFolderItem,
				copyLinkItem
			});
			folderMenu.Name = StringTable.DecodeString(95759);
			resources.ApplyResources(folderMenu, StringTable.DecodeString(95759));
			openFolderItem.Name = StringTable.DecodeString(95792);
			resources.ApplyResources(openFolderItem, StringTable.DecodeString(95792));
			copyLinkItem.Name = StringTable.DecodeString(95823);
			resources.ApplyResources(copyLinkItem, StringTable.DecodeString(95823));
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, StringTable.DecodeString(80455));
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			base.Name = StringTable.DecodeString(95852);
			base.Opacity = 0.0;
			base.ShowInTaskbar = false;
			base.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(OnFormClosing);
			base.Load += new System.EventHandler(ProcessStartupFlags);
			contextMenu.ResumeLayout(false);
			folderMenu.ResumeLayout(false);
			base.ResumeLayout(false);
		}
		private void OnAccountFormClosed(object sender, FormClosedEventArgs e)
		{
			// Clearing the field lets the next request open a fresh window.
			welcomeWizard = null;
		}
		private void OnInitWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				logger.Error(StringTable.DecodeString(583), e.Error);
				// Logged first because the rethrow ends this handler on the UI thread, so
				// ProcessPendingMigration never runs after a failed worker.
				throw e.Error;
			}
			// The form can be disposed while the worker runs; migration is skipped then.
			if (!base.IsDisposed)
			{
				ProcessPendingMigration();
			}
		}
		private void OnSyncInitCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Cleared before the error check, so the worker reference is released even when it
			// failed.
			backgroundWorker = null;
			if (e.Error != null)
			{
				logger.Error(StringTable.DecodeString(583), e.Error);
				throw e.Error;
			}
			NotifyMigrationCompleted();
			InitFinished(false);
		}
		private void RunStartupTasks(object sender)
		{
			if (DriverUtils.IsDriverInstalled())
			{
				DriverUtils.CheckAndStartDriverService(ShowServiceFixIfNotAdmin);
				StartDriverEventPipeServer();
				DriverNotifier.Instance.UpdatePathCaps();
			}
			StartUpdatePipeServer();
			StartOutlookAddInPipe();
			StartLocalPipeServer();
			// The sync-status flyout of the Explorer add-in asks this pipe (Windows 10 1709 and later).
			if (CloudFileUtils.IsStorageProviderStatusUISupported)
			{
				new Downstream.StatusPipeServer().Start();
			}
			StartBackgroundServices();
			RequeueMissingUploads();
			ResumeAttachmentUploads();
			SignalExistingInstance();
			SearchIndexUtils.ExcludePathFromSystemSearchIndex(SignedInUsers.Instance.UserRootPath);
		}
		private void ShowServiceFixIfNotAdmin()
		{
			if (!BasicUtils.IsRunAsAdmin())
			{
				ShowServiceFixNotification();
				// When not elevated, blocks whichever thread runs this callback for six seconds.
				Thread.Sleep(6000);
			}
		}
		private void SetStatusPending()
		{
			OnUrlReceived(SyncStatus.NoSync);
		}
		private void SetStatusSyncing()
		{
			ShowUploadForm(SyncStatus.Running);
		}
		private void SetStatusPaused()
		{
			OpenSyncShortcut(SyncStatus.Paused);
		}
		private void ReleaseSetupFormOnClose(object sender, FormClosedEventArgs e)
		{
			pubByEmailWindow = null;
		}
		private void ReleaseInviteFormOnClose(object sender, FormClosedEventArgs e)
		{
			pubByLinkWindow = null;
		}
		private void OnAccountDialogClosed(object sender, FormClosedEventArgs e)
		{
			welcomeWizard = null;
		}
		private void ReleaseHelpFormOnClose(object sender, FormClosedEventArgs e)
		{
			configurationForm = null;
		}
	}
}
