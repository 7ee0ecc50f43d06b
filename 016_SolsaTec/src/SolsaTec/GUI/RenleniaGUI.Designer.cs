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
			openWebItem = new System.Windows.Forms.ToolStripMenuItem();
			firstSeparator = new System.Windows.Forms.ToolStripSeparator();
			configurationItem = new System.Windows.Forms.ToolStripMenuItem();
			switchAccountItem = new System.Windows.Forms.ToolStripMenuItem();
			secondSeparator = new System.Windows.Forms.ToolStripSeparator();
			pauseSyncItem = new System.Windows.Forms.ToolStripMenuItem();
			inviteFriendItem = new System.Windows.Forms.ToolStripMenuItem();
			syncFolderMenu = new System.Windows.Forms.ToolStripMenuItem();
			manageSyncFoldersItem = new System.Windows.Forms.ToolStripMenuItem();
			newSyncFolderItem = new System.Windows.Forms.ToolStripMenuItem();
			conflictsItem = new System.Windows.Forms.ToolStripMenuItem();
			lockedFilesItem = new System.Windows.Forms.ToolStripMenuItem();
			syncFolderVisualizerItem = new System.Windows.Forms.ToolStripMenuItem();
			thirdSeparator = new System.Windows.Forms.ToolStripSeparator();
			helpMenu = new System.Windows.Forms.ToolStripMenuItem();
			welcomeItem = new System.Windows.Forms.ToolStripMenuItem();
			packageLogItem = new System.Windows.Forms.ToolStripMenuItem();
			exitItem = new System.Windows.Forms.ToolStripMenuItem();
			signInMenu = new System.Windows.Forms.ContextMenuStrip(components);
			signInItem = new System.Windows.Forms.ToolStripMenuItem();
			signInExitItem = new System.Windows.Forms.ToolStripMenuItem();
			contextMenu.SuspendLayout();
			signInMenu.SuspendLayout();
			base.SuspendLayout();
			notifyIcon.ContextMenuStrip = contextMenu;
			resources.ApplyResources(notifyIcon, StringTable.DecodeString(94670));
			notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(OnNotifyIconMouseClick);
			contextMenu.BackColor = System.Drawing.Color.White;
			contextMenu.ImageScalingSize = new System.Drawing.Size(28, 28);
			contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[11]
			{
				openWebItem,
				firstSeparator,
				configurationItem,
				switchAccountItem,
				secondSeparator,
				pauseSyncItem,
				inviteFriendItem,
				syncFolderMenu,
				thirdSeparator,
				helpMenu,
				exitItem
			});
			contextMenu.Name = StringTable.DecodeString(94691);
			resources.ApplyResources(contextMenu, StringTable.DecodeString(94734));
			contextMenu.Opened += new System.EventHandler(FocusContextMenu);
			resources.ApplyResources(openWebItem, StringTable.DecodeString(94787));
			openWebItem.Image = LocalizedResources.web_32;
			openWebItem.Name = StringTable.DecodeString(94787);
			openWebItem.Click += new System.EventHandler(OnOpenWebRequested);
			firstSeparator.Name = StringTable.DecodeString(94840);
			resources.ApplyResources(firstSeparator, StringTable.DecodeString(94840));
			resources.ApplyResources(configurationItem, StringTable.DecodeString(94879));
			configurationItem.Image = LocalizedResources.setting_32;
			configurationItem.Name = StringTable.DecodeString(94879);
			configurationItem.Text = LocalizedResources.RENLENIA_GUI_SETUP;
			configurationItem.Click += new System.EventHandler(OnConfigurationRequested);
			resources.ApplyResources(switchAccountItem, StringTable.DecodeString(94924));
			switchAccountItem.Image = LocalizedResources.exchange_32;
			switchAccountItem.Name = StringTable.DecodeString(94924);
			switchAccountItem.Text = LocalizedResources.SWITCH_ACCOUNT;
			switchAccountItem.Click += new System.EventHandler(OnSwitchAccountClicked);
			secondSeparator.BackColor = System.Drawing.Color.Transparent;
			secondSeparator.Name = StringTable.DecodeString(94985);
			resources.ApplyResources(secondSeparator, StringTable.DecodeString(94985));
			resources.ApplyResources(pauseSyncItem, StringTable.DecodeString(95024));
			pauseSyncItem.Image = LocalizedResources.paused_32;
			pauseSyncItem.Name = StringTable.DecodeString(95024);
			pauseSyncItem.Text = LocalizedResources.PAUSE_SYNC;
			pauseSyncItem.Click += new System.EventHandler(OnPauseSyncClicked);
			resources.ApplyResources(inviteFriendItem, StringTable.DecodeString(95077));
			inviteFriendItem.Image = LocalizedResources.invite_32;
			inviteFriendItem.Name = StringTable.DecodeString(95077);
			inviteFriendItem.Text = LocalizedResources.RENLENIA_GUI_INVITE_FRIEND_TO_SYNC;
			inviteFriendItem.Click += new System.EventHandler(OnSelectInviteFolderClick);
			syncFolderMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[5]
			{
				manageSyncFoldersItem,
				newSyncFolderItem,
				conflictsItem,
				lockedFilesItem,
				syncFolderVisualizerItem
			});
			resources.ApplyResources(syncFolderMenu, StringTable.DecodeString(95150));
			syncFolderMenu.Image = LocalizedResources.sync_32;
			syncFolderMenu.Name = StringTable.DecodeString(95150);
			syncFolderMenu.Text = LocalizedResources.RENLENIA_GUI_SYNC_FOLDER;
			manageSyncFoldersItem.Image = LocalizedResources.manage_32;
			resources.ApplyResources(manageSyncFoldersItem, StringTable.DecodeString(95209));
			manageSyncFoldersItem.Name = StringTable.DecodeString(95209);
			manageSyncFoldersItem.Text = LocalizedResources.MANAGE;
			manageSyncFoldersItem.Click += new System.EventHandler(OnSyncFolderManagerClick);
			newSyncFolderItem.Image = LocalizedResources.newsync_32;
			resources.ApplyResources(newSyncFolderItem, StringTable.DecodeString(95276));
			newSyncFolderItem.Name = StringTable.DecodeString(95276);
			newSyncFolderItem.Click += new System.EventHandler(OnSelectPrivateFolderClick);
			conflictsItem.Image = LocalizedResources.conflict_32;
			resources.ApplyResources(conflictsItem, StringTable.DecodeString(95353));
			conflictsItem.Name = StringTable.DecodeString(95353);
			conflictsItem.Click += new System.EventHandler(OnConflictsClick);
			lockedFilesItem.Image = LocalizedResources.lock_32;
			resources.ApplyResources(lockedFilesItem, StringTable.DecodeString(95414));
			lockedFilesItem.Name = StringTable.DecodeString(95414);
			lockedFilesItem.Click += new System.EventHandler(OnLockedFilesClick);
			syncFolderVisualizerItem.Image = LocalizedResources.mindmap_32;
			resources.ApplyResources(syncFolderVisualizerItem, StringTable.DecodeString(95469));
			syncFolderVisualizerItem.Name = StringTable.DecodeString(95469);
			syncFolderVisualizerItem.Click += new System.EventHandler(OnSyncFolderVisualizerClicked);
			thirdSeparator.BackColor = System.Drawing.Color.White;
			thirdSeparator.Name = StringTable.DecodeString(95528);
			resources.ApplyResources(thirdSeparator, StringTable.DecodeString(95528));
			helpMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[2]
			{
				welcomeItem,
				packageLogItem
			});
			resources.ApplyResources(helpMenu, StringTable.DecodeString(95567));
			helpMenu.Image = LocalizedResources.help_32;
			helpMenu.Name = StringTable.DecodeString(95567);
			welcomeItem.Image = LocalizedResources.function_32;
			resources.ApplyResources(welcomeItem, StringTable.DecodeString(95610));
			welcomeItem.Name = StringTable.DecodeString(95610);
			welcomeItem.Click += new System.EventHandler(OnWelcomeRequested);
			packageLogItem.Image = LocalizedResources.log_32;
			resources.ApplyResources(packageLogItem, StringTable.DecodeString(95661));
			packageLogItem.Name = StringTable.DecodeString(95661);
			packageLogItem.Click += new System.EventHandler(packageLogtoolStripMenuItem_Click);
			exitItem.Image = LocalizedResources.exit_32;
			resources.ApplyResources(exitItem, StringTable.DecodeString(95716));
			exitItem.Name = StringTable.DecodeString(95716);
			exitItem.Text = LocalizedResources.EXIT;
			exitItem.Click += new System.EventHandler(OnExitClicked);
			signInMenu.ImageScalingSize = new System.Drawing.Size(28, 28);
			signInMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[2]
			{
				signInItem,
				signInExitItem
			});
			signInMenu.Name = StringTable.DecodeString(95759);
			resources.ApplyResources(signInMenu, StringTable.DecodeString(95759));
			signInItem.Name = StringTable.DecodeString(95792);
			resources.ApplyResources(signInItem, StringTable.DecodeString(95792));
			signInExitItem.Name = StringTable.DecodeString(95823);
			resources.ApplyResources(signInExitItem, StringTable.DecodeString(95823));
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
			signInMenu.ResumeLayout(false);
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
		private void OnSandboxPathMigrationCompleted(object sender, RunWorkerCompletedEventArgs e)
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
		private void ReleasePubByEmailWindowOnClose(object sender, FormClosedEventArgs e)
		{
			pubByEmailWindow = null;
		}
		private void ReleasePubByLinkWindowOnClose(object sender, FormClosedEventArgs e)
		{
			pubByLinkWindow = null;
		}
		private void OnAccountDialogClosed(object sender, FormClosedEventArgs e)
		{
			welcomeWizard = null;
		}
		private void ReleaseConfigurationFormOnClose(object sender, FormClosedEventArgs e)
		{
			configurationForm = null;
		}
	}
}
