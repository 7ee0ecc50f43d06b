/*
 * Shows the user's sync folders in a grouped list, with a details panel and right-click menus for
 * acting on the selected folder. When the form is first shown, a BackgroundWorker loads the folder
 * list. The same worker is later reused to leave a folder. The shared workType field tells
 * Bw_DoWork and Bw_RunWorkerCompleted which of the two jobs is running. Selecting an item calls
 * SetupInfoPanel, which stores that item in syncFolderMenuItem; every menu, button and link
 * handler then acts on that stored item rather than on whatever is under the mouse. After a
 * change, UpdateListItem and SetupInfoPanel are called together so the list icon, group and
 * details panel match the folder's new state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualBasic;

using App.Resources;

using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Extensions;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SolsaTec.Shared.DAO;

using SyvoNor.Utils;

namespace SolsaTec.GUI {
    /// <summary>
    /// Modal-style management window; its only external inputs are the id of the folder to
    /// preselect and the main form reached through RenleniaGUI.Instance.
    /// </summary>
    public class SyncFolderMngForm : Form {
        /// <summary>
        /// firstSelectionId picks the item selected after loading; zero means the first item in the
        /// list is selected. The two groups split folders into owned ones and subscribed ones.
        /// </summary>
        public SyncFolderMngForm(long firstSelectionId) {
            InitializeComponent ();
            Icon = CustomizationManager.Instance.GetIcon (StringTable.DecodeString (28069));

            mainForm = RenleniaGUI.Instance;
            this.firstSelectionId = firstSelectionId;
            myGroup = new ListViewGroup (LocalizedResources.MY_SYNC_FOLDER, HorizontalAlignment.Left);
            mysubsGroup = new ListViewGroup (LocalizedResources.MY_SUBSCRIPTION, HorizontalAlignment.Left);
            listView_main.Groups.Add (myGroup);
            listView_main.Groups.Add (mysubsGroup);
            // The order of these four images fixes the indexes returned by CalculateImageIndex: 0
            // private on disk, 1 private online only, 2 public on disk, 3 public online only.
            imageList_syncFolder.Images.Add (LocalizedResources.sync_folder_disk_48px);
            imageList_syncFolder.Images.Add (LocalizedResources.sync_folder_online);
            imageList_syncFolder.Images.Add (LocalizedResources.shared_folder_disk);
            imageList_syncFolder.Images.Add (LocalizedResources.shared_folder_online);
        }

        private static readonly log4net.ILog log =
              log4net.LogManager.GetLogger (typeof (SyncFolderMngForm));

        /// <summary>
        /// Starts the initial load each time the form is shown. If a previous worker is still
        /// running, it only logs a warning and returns.
        /// </summary>
        private void SyncFolder_Shown (object sender, EventArgs e) {
            if (bw != null) {
                if (bw.IsBusy) {
                    log.Warn (StringTable.DecodeString (104091));
                    return;
                }
            }
            // A fresh worker is created per showing, and CancelJoin later reuses it, so CancelJoin
            // relies on this handler having run first.
            bw = new BackgroundWorker ();
            bw.DoWork += Bw_DoWork;
            bw.RunWorkerCompleted += Bw_RunWorkerCompleted;
            // workType must be set before RunWorkerAsync because Bw_DoWork reads it on the worker
            // thread to decide what to do.
            workType = WorkerTask.LoadSandboxes;
            if (!bw.IsBusy) {
                bw.RunWorkerAsync ();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it must not touch controls. It hands its result to
        /// Bw_RunWorkerCompleted through e.Result, and any exception reaches that handler through
        /// e.Error.
        /// </summary>
        private void Bw_DoWork (object sender, DoWorkEventArgs e) {
            switch (workType) {
                case WorkerTask.LoadSandboxes:
                    var result = SandboxCache.Instance.Sandboxes;
                    // Sorting is done on the list object the cache returned, using SandboxInfo's
                    // own ordering, so the list appears in that order.
                    result.Sort ();
                    foreach (var item in result) {
                        // Loading each local sandbox here keeps the disk work off the UI thread;
                        // after this, info.Sandbox is what the panel and menu handlers read.
                        item.LoadLocalSandbox ();
                    }
                    e.Result = result;
                    break;
                case WorkerTask.JoinSandbox:
                    // The argument is the identifier passed by CancelJoin. If it is missing or of
                    // another type, no call is made and e.Result stays null.
                    var ssi = e.Argument as SandboxIdentifier;
                    if (ssi != null) {
                        e.Result = AccountApi.QuitSandbox (ssi);
                    }
                    break;
                default:
                    // Guards against a WorkerTask value added without a matching case here.
                    throw new ArgumentOutOfRangeException (string.Format (StringTable.DecodeString (105511), workType));
            }
        }

        /// <summary>
        /// Back on the UI thread, this turns the worker's outcome into UI changes. Failures are
        /// either shown in label_Error or logged and rethrown. Success is then dispatched on the
        /// same workType that Bw_DoWork used.
        /// </summary>
        private void Bw_RunWorkerCompleted (object sender, RunWorkerCompletedEventArgs e) {
            // The user can close the form while the worker runs; touching disposed controls would
            // throw, so the result is dropped.
            if (IsDisposed) {
                return;
            }
            if (e.Error != null) {
                label_Error.Visible = true;
                // Only the server-error and unauthorized cases of RequestException are turned into
                // a message. Any other RequestException is logged and rethrown on the UI thread.
                if (e.Error is RequestException) {
                    var rex = e.Error as RequestException;
                    if (rex.IsInternalServerError){
                        label_Error.Text = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                    } else if (rex.IsUnauthorized) {
                        label_Error.Text = LocalizedResources.AUTH_FAILED;
                    } else {
                        log.Error (StringTable.DecodeString (583), e.Error);
                        throw e.Error;
                    }
                } else if (e.Error is RemoteException) {
                    if (log.IsDebugEnabled) {
                        log.Debug (StringTable.DecodeString (80804), e.Error);
                    }
                    label_Error.Text = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                } else {
                    log.Error (StringTable.DecodeString (583), e.Error);
                    throw e.Error;
                }
                // Reached only when the error was mapped to a message; the rethrow branches leave
                // this method before it.
                label_Error.ForeColor = Color.Red;
            } else {
                switch (workType) {
                    case WorkerTask.LoadSandboxes: {
                        // Bw_DoWork stored a List<SandboxInfo> in the LoadSandboxes case, so this
                        // cast matches that result.
                        var connectedSyncFolders = e.Result as List<SandboxInfo>;
                        label_Error.Visible = false;
                        label_syncFoldersLabel.Visible = true;
                        listView_main.Visible = true;

                        // -1 means nothing has been chosen for selection yet; it stays -1 if no
                        // item matches firstSelectionId.
                        var selectionIndex = -1;
                        foreach (var item in connectedSyncFolders) {
                            var lvi = CreateListViewItem (item);
                            // With firstSelectionId 0, the first item processed sets
                            // selectionIndex to 0 and is selected. Later items fail the first test
                            // because selectionIndex is no longer -1.
                            if (firstSelectionId == 0L && selectionIndex == -1) {
                                selectionIndex = 0;
                                lvi.Selected = true;
                            } else if (item.SandboxId == firstSelectionId) {
                                // Items.Count is read before the Add below, so it equals the index
                                // the item will get; for example, a match found as the third
                                // folder gives 2.
                                selectionIndex = listView_main.Items.Count;
                                lvi.Selected = true;
                            }
                            listView_main.Items.Add (lvi);
                        }
                        // Focusing the list makes the selected item show as highlighted.
                        listView_main.Select ();
                        if (selectionIndex >= 0) {
                            // Scrolls so the preselected folder is visible even when it sits far
                            // down a long list.
                            listView_main.EnsureVisible (selectionIndex);
                        }
                        break;
                    }
                    case WorkerTask.JoinSandbox:
                        // The result is the value AccountApi.QuitSandbox returned in Bw_DoWork.
                        var result = (bool)e.Result;
                        if (result) {
                            // syncFolderMenuItem is read now, when the worker finishes, not when
                            // CancelJoin started it. The details panel is left as it was.
                            listView_main.Items.Remove (syncFolderMenuItem);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException (string.Format (StringTable.DecodeString (85921), workType));
                }
            }
        }

        /// <summary>
        /// On a right-click over an item, this decides which of two context menus to show and which
        /// of its entries are enabled or visible. The choice depends on sync state, ownership,
        /// manage rights and private/public state. Only the left mouse button changes selection
        /// through ItemSelectionChanged; this handler does not set syncFolderMenuItem itself.
        /// </summary>
        private void listView_main_MouseDown (object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                ListViewItem focused = listView_main.GetItemAt (e.X, e.Y);
                if (focused != null) {
                    var info = focused.Tag as SandboxInfo;
                    if (info == null) {  //shouldn't happen
                        return;
                    }
                    // Manage rights come from the folder's path permissions, so a non-owner can
                    // still get the owner-level entries.
                    var managable = SandboxACL.HasManageCap (
                        RenleniaPathHelper.GetPathCaps (StringTable.DecodeString (6023), info.PathPerms));
                    var listView = listView_main;
                    
                    // Folders synced to disk use syncFolderMenu; online-only folders use
                    // noSyncFolderMenu. The two menus have their own item sets.
                    if (info.IsSyncToDisk) {
                        // Owners get both folder entries but no join entry, since CancelJoin
                        // returns at once for owners anyway.
                        if (info.IsOwner) {
                            privateFolderToolStripMenuItem.Enabled = true;
                            publicFolderToolStripMenuItem.Enabled = true;
                            joinToolStripMenuItem.Visible = false;
                        } else if (managable) {
                            privateFolderToolStripMenuItem.Enabled = true;
                            publicFolderToolStripMenuItem.Enabled = true;
                            joinToolStripMenuItem.Visible = true;
                        } else {
                            joinToolStripMenuItem.Visible = true;
                            joinToolStripMenuItem.Enabled = true;
                            privateFolderToolStripMenuItem.Enabled = false;
                            publicFolderToolStripMenuItem.Enabled = false;
                        }
                        
                        // Only one of the private and public entries is visible at a time, chosen
                        // by the folder's privacy. Private opens the invite wizard; public opens
                        // the settings dialog.
                        if (info.IsPrivate) {
                            privateFolderToolStripMenuItem.Visible = true;
                            publicFolderToolStripMenuItem.Visible = false;
                        } else {
                            privateFolderToolStripMenuItem.Visible = false;
                            publicFolderToolStripMenuItem.Visible = true;
                        }
                        
                        // The menu items are shared fields, so every state set above carries over
                        // to the next time the menu opens until it is set again.
                        syncFolderMenu.Show (listView, e.Location);
                    } else {
                        // Same three-way split as the synced branch, using the invite, settings
                        // and leave entries of noSyncFolderMenu.
                        if(info.IsOwner){
                            inviteMenu.Enabled = true;
                            syncFolderSettingsMenu.Enabled = true;
                            cancelJoinMenu.Visible = false;
                        } else if (managable) {
                            inviteMenu.Enabled = true;
                            syncFolderSettingsMenu.Enabled = true;
                            cancelJoinMenu.Visible = true;
                        } else {
                            cancelJoinMenu.Visible = true;
                            cancelJoinMenu.Enabled = true;
                            inviteMenu.Enabled = false;
                            syncFolderSettingsMenu.Enabled = false;
                        }

                        // Invite is offered for private folders, settings for public ones.
                        if (info.IsPrivate) {
                            inviteMenu.Visible = true;
                            syncFolderSettingsMenu.Visible = false;
                        } else {
                            inviteMenu.Visible = false;
                            syncFolderSettingsMenu.Visible = true;
                        }
                        
                        noSyncFolderMenu.Show (listView, e.Location);
                    }

                    // Applied after the menu is shown, so it adjusts whichever menu just opened.
                    // The default sync folder never offers the private-folder or invite entries.
                    if(info.IsDefaultSyncFolder){
                        privateFolderToolStripMenuItem.Visible = false;
                        inviteMenu.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only the selecting event is handled, so deselecting an item leaves the details panel and
        /// syncFolderMenuItem on the last folder.
        /// </summary>
        private void listView_main_ItemSelectionChanged (object sender, ListViewItemSelectionChangedEventArgs e) {
            if (e.IsSelected) {
                var item = e.Item;
                SetupInfoPanel (item);
            }
        }

        private void openLocalFolderToolStripMenuItem_Click (object sender, EventArgs e) {
            // Assumes the selected folder has a loaded local sandbox; it is reachable only from
            // syncFolderMenu, which opens only for folders synced to disk.
            ShellHelper.OpenFolderInExplorer (((SandboxInfo)syncFolderMenuItem.Tag).Sandbox.LocalAbsPath);
        }

        private void showInBrowserMenu_Click (object sender, EventArgs e) {
            GotoShareLink (syncFolderMenuItem);
        }

        private void showSyncFolderToken_Click (object sender, EventArgs e) {
            // Reached from the public-folder entry, so for public folders that entry opens the
            // settings dialog.
            ShowSyncFolderSettings (syncFolderMenuItem);
        }

        private void privateFolderToolStripMenuItem_Click (object sender, EventArgs e) {
            // The private-folder entry opens the invite wizard, the same path as inviteMenu and
            // public_link_label.
            InviteToSyncFolder (syncFolderMenuItem);
        }

        /// <summary>
        /// Runs as the desktop-shortcut submenu opens. It reads the folder's stored shortcut
        /// setting so that only one of "add" and "remove" is offered.
        /// </summary>
        private void addDesktopShortcutMenu_DropDownOpening (object sender, EventArgs e) {
            var info = (SandboxInfo)syncFolderMenuItem.Tag;

            // Both are hidden first, so exactly one of the branches below makes one of them
            // visible.
            addDesktopShortcutMenu.Visible = false;
            removeDesktopIconMenu.Visible = false;

            var configTablename = NSSandboxDAO.GetConfigTableName (info.Sandbox);
            var shortcutSetting =
                PropertyDAO.Get (RenleniaDb.Instance, configTablename, StringTable.DecodeString (63831));
            // No stored setting means no shortcut was recorded, so "add" is offered. Otherwise the
            // stored JSON show flag picks "remove" when true and "add" when false.
            if (shortcutSetting != null) {
                var settingObj = JsonUtils.DeserializeObject<SandboxManager.ShortcutSettingsEntity> (shortcutSetting.Value);
                if (settingObj.show) {
                    removeDesktopIconMenu.Visible = true;
                } else {
                    addDesktopShortcutMenu.Visible = true;
                }
            } else {
                addDesktopShortcutMenu.Visible = true;
            }
        }

        private void addDesktopShortcutMenu_Click (object sender, EventArgs e) {
            AddShortcut (syncFolderMenuItem);
        }

        private void removeDesktopIconMenu_Click (object sender, EventArgs e) {
            RemoveShortcut (syncFolderMenuItem);
        }

        private void cancelSyncToolStripMenuItem_Click (object sender, EventArgs e) {
            CancelSync (syncFolderMenuItem);
        }

        private void syncToDiskMenu_Click (object sender, EventArgs e) {
            ChangeSyncSettings (syncFolderMenuItem);
        }

        private void syncInbrowserToolStripMenuItem_Click (object sender, EventArgs e) {
            var item = (ListViewItem)syncFolderMenuItem;
            GotoShareLink (item);
        }

        private void syncFolderSettingsMenu_Click (object sender, EventArgs e) {
            ShowSyncFolderSettings (syncFolderMenuItem);
        }

        private void inviteMenu_Click (object sender, EventArgs e) {
            InviteToSyncFolder (syncFolderMenuItem);
        }

        private void joinToolStripMenuItem_Click (object sender, EventArgs e) {
            // Both the join entry here and cancelJoinMenu lead to CancelJoin, which filters out
            // owners and private folders itself.
            CancelJoin (syncFolderMenuItem);
        }

        /// <summary>
        /// Reached from cancelJoinMenu and starts the leave flow.
        /// </summary>
        private void cancelJoinMenu_Click (object sender, EventArgs e) {
            CancelJoin (syncFolderMenuItem);
        }

        private void button_spawn_join_sync_folder_Click (object sender, EventArgs e) {
            // The details-panel button shown for online-only folders starts the same bind-to-disk
            // flow as syncToDiskMenu.
            ChangeSyncSettings (syncFolderMenuItem);
        }

        private void changeSyncFolderSettingsButton_Click (object sender, EventArgs e) {
            // Shown only for folders synced to disk, which is where a current local path exists to
            // move.
            var info = (SandboxInfo)syncFolderMenuItem.Tag;
            ChangeLocalFolder (info);
        }

        /// <summary>
        /// Clipboard.SetText throws ExternalException when the clipboard cannot be written, for
        /// example when another process holds it. That case is logged and ignored so the click does
        /// nothing instead of crashing the form.
        /// </summary>
        private void link_copy_to_clipboard_Click (object sender, EventArgs e) {
            try {
                Clipboard.SetText (linktextBox.Text);
            } catch (ExternalException ex) {
                if (log.IsInfoEnabled) {
                    log.Info (StringTable.DecodeString (104836), ex);
                }
            }
        }

        /// <summary>
        /// The blue label in the details panel; clicking it opens the invite wizard.
        /// </summary>
        private void showSyncFolder_Click (object sender, EventArgs e) {
            InviteToSyncFolder (syncFolderMenuItem);
        }

        /// <summary>
        /// Wired to double-click on the list. It opens the folder in Explorer when it has a local
        /// sandbox, and otherwise opens the web link.
        /// </summary>
        private void openFolderMenuItem_Click (object sender, EventArgs e) {
            var item = (ListViewItem)syncFolderMenuItem;
            var info = (SandboxInfo)item.Tag;

            if (info.Sandbox != null) {
                ShellHelper.OpenFolderInExplorer (info.Sandbox.LocalAbsPath);
            } else {
                GotoShareLink (item);
            }
        }

        /// <summary>
        /// Shows the details for item and makes it the target of every menu and button handler by
        /// storing it in syncFolderMenuItem. The disk part has three cases: no read right, synced
        /// to disk and not synced. The link part depends on privacy, and the default folder never
        /// shows public_link_label.
        /// </summary>
        private void SetupInfoPanel (ListViewItem item) {
            syncFolderMenuItem = item;
            var info = (SandboxInfo)item.Tag;
            groupBox_selectedFolderInfo.Visible = true;
            groupBox_selectedFolderInfo.Text = info.Name;

            // Without read rights the folder cannot be synced to disk, so the path box and both
            // disk buttons are hidden and only the link route is described.
            if (!SandboxACL.HasReadCap (info.Caps)) {
                label_disk_path_description.Visible = true;
                label_disk_path_description.Text = LocalizedResources.NO_RIGHT_TO_SYNC_ON_DISK_YOU_CAN_ACCESS_VIA_LINK_BELOWE;
                // The description label's font is rebuilt in each branch because the not-synced
                // branch switches it to bold and the others must switch it back.
                label_disk_path_description.Font = new Font (StringTable.DecodeString (105550), 9F, FontStyle.Regular,
                                                             GraphicsUnit.Point, ( (byte)( 134 ) ));

                textBox_local_disk_path.Visible = false;
                changeSyncFolderSettingsButton.Visible = false;
                button_spawn_join_sync_folder.Visible = false;
            } else {
                // Reading info.Sandbox.LocalAbsPath here expects a loaded local sandbox whenever
                // IsSyncToDisk is true.
                if (info.IsSyncToDisk) {
                    label_disk_path_description.Visible = true;
                    label_disk_path_description.Text = LocalizedResources.SYNC_PATH_COLON;
                    label_disk_path_description.Font = new Font (StringTable.DecodeString (105550), 9F, FontStyle.Regular,
                                                                 GraphicsUnit.Point, ( (byte)( 134 ) ));
                    textBox_local_disk_path.Visible = true;
                    textBox_local_disk_path.Text = info.Sandbox.LocalAbsPath;
                    changeSyncFolderSettingsButton.Visible = true;
                    button_spawn_join_sync_folder.Visible = false;
                } else { // 不同步到本地硬盘
                    label_disk_path_description.Visible = true;
                    label_disk_path_description.Text = LocalizedResources.SYNC_FOLDER_NOT_SYNCED_TO_YOUR_DISK;
                    label_disk_path_description.Font = new Font (StringTable.DecodeString (105550), 9F, FontStyle.Bold,
                                                                 GraphicsUnit.Point, ( (byte)( 134 ) ));
                    textBox_local_disk_path.Visible = false;
                    changeSyncFolderSettingsButton.Visible = false;
                    button_spawn_join_sync_folder.Visible = true;
                }
            }

            // Private folders have no shareable URL, so the URL row is replaced by the label that
            // opens the invite wizard. Public folders show their share URL with a copy button.
            if (info.IsPrivate) {
                label_url_description.Visible = false;
                linktextBox.Visible = false;
                link_copy_to_clipboard.Visible = false;
                public_link_label.Visible = true;
            } else { // 公开文件夹
                label_url_description.Visible = true;
                linktextBox.Visible = true;
                linktextBox.Text = info.GetShareUrl ();
                link_copy_to_clipboard.Visible = true;
                public_link_label.Visible = false;
            }

            // Runs after the privacy branch so it overrides it: the default folder never shows the
            // invite label.
            if (info.IsDefaultSyncFolder) {
                public_link_label.Visible = false;
            }
        }

        /// <summary>
        /// Maps privacy and sync state to an image index whose order was fixed in the constructor.
        /// For example, a public folder that is not synced gives 3, the online shared-folder image.
        /// </summary>
        private int CalculateImageIndex (SandboxInfo info) {
            var idx = 0;
            if (info.IsPrivate) {
                idx = info.IsSyncToDisk ? 0 : 1;
            } else {
                idx = info.IsSyncToDisk ? 2 : 3;
            }
            return idx;
        }

        /// <summary>
        /// Refreshes an existing item after its SandboxInfo changed, with the same name, group and
        /// icon rules as CreateListViewItem.
        /// </summary>
        private void UpdateListItem (ListViewItem item) {
            var info = (SandboxInfo)item.Tag;
            item.Text = info.Name;
            item.Group = info.IsOwner ? myGroup : mysubsGroup;
            item.ImageIndex = CalculateImageIndex (info);
        }

        /// <summary>
        /// The SandboxInfo is kept in Tag; every handler later reads the folder back from there.
        /// </summary>
        private ListViewItem CreateListViewItem (SandboxInfo info) {
            var item = new ListViewItem {Text = info.Name, ImageIndex = CalculateImageIndex (info)};
            item.Group = info.IsOwner ? myGroup : mysubsGroup;
            item.Tag = info;
            return item;
        }

        /// <summary>
        /// Lets the user move a synced folder to a new local path. The move itself goes through
        /// WatchDogNotifier, and the application is then exited through NotifyRestart.
        /// </summary>
        private void ChangeLocalFolder (SandboxInfo info) {
            var path = info.Sandbox.LocalAbsPath;
            var sandboxes = SandboxRegistry.Instance.Sandboxes;
            // The registered sandboxes are passed in, presumably for the dialog to check the
            // choice against them.
            var dialog = new SyncFolderHomeSettingDialog(info.Name, path, sandboxes);
            if (dialog.ShowDialog () == DialogResult.OK) {
                var newPath = dialog.SelectedPath;
                WatchDogNotifier.MigrateSandboxPath (info.Sandbox, newPath);
                NotifyRestart ();
            }
        }

        /// <summary>
        /// Leaves a folder the user joined. It asks for confirmation, then runs
        /// AccountApi.QuitSandbox on the background worker; Bw_RunWorkerCompleted removes the item
        /// if that returns true.
        /// </summary>
        private void CancelJoin (ListViewItem item) {
            var info = item.Tag as SandboxInfo;
            if (info == null) {
                return;
            }
            // Owners cannot leave their own folder, and private folders are excluded here too.
            if (info.IsOwner || info.IsPrivate) {
                return;
            }

            var confirm = MessageBox.Show (LocalizedResources.CANCEL_JOIN_CONFIRM_MSG, LocalizedResources.TIPS_TITLE,
                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
            if (confirm == DialogResult.OK) {
                // Switched before starting the worker so Bw_DoWork takes the JoinSandbox case. The
                // identifier goes through the worker argument, not through shared state.
                workType = WorkerTask.JoinSandbox;
                if (!bw.IsBusy) {
                    bw.RunWorkerAsync (info.ToIdentifier ());
                }
            }
        }

        /// <summary>
        /// Binds a folder to a local path chosen by the user. If reauthentication is needed, the
        /// user must sign in again first, and cancelling that dialog aborts the whole flow.
        /// </summary>
        private void ChangeSyncSettings (ListViewItem item) {
            if (SigninDialog.NeedReAuth ()) {
                if (new SigninDialog (SigninDialog.OpenMode.Reauth).ShowDialog () != DialogResult.OK) {
                    return;
                }
            }
            var info = (SandboxInfo)item.Tag;
            // Refreshes the local sandbox before the dialog so info reflects the current disk
            // state.
            info.LoadLocalSandbox ();
            var dialog = new SyncFolderHomeSettingDialog (info.Name, SandboxRegistry.Instance.Sandboxes);
            if (dialog.ShowDialog () == DialogResult.OK) {
                var path = dialog.SelectedPath;
                // After binding, the list item and details panel are refreshed so the icon and
                // disk path show the folder as synced.
                SandboxManager.BindSandboxLocation (info, path);
                UpdateListItem (item);
                SetupInfoPanel (item);
                // Read-only folders are bound as usual; the user is only warned that files can be
                // read but not changed.
                if (SandboxACL.IsReadOnlyCap (info.Caps)) {
                    var result = MessageBox.Show (string.Format (LocalizedResources.SYNC_FOLDER_IS_READ_ONLY_YOU_CAN_ONLY_READ_FILES_IN_THE_FOLDER, info.Name),
                                    LocalizedResources.READ_ONLY_SYNC_FOLDER, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            dialog.Dispose ();
        }

        /// <summary>
        /// LoadLocalSandbox runs first so info.Sandbox is current before the shortcut is created
        /// with the folder's caps and privacy.
        /// </summary>
        private void AddShortcut (ListViewItem item) {
            var info = (SandboxInfo)item.Tag;
            info.LoadLocalSandbox ();
            SandboxManager.CreateSandboxShortcut (info.Sandbox, info.Caps, info.IsPrivate);
        }

        /// <summary>
        /// Removes the desktop shortcut recorded in the folder's config table and saves the setting
        /// back with show set to false. Afterwards the shortcut submenu offers "add" again.
        /// </summary>
        private void RemoveShortcut (ListViewItem item) {
            var info = (SandboxInfo)item.Tag;
            var context = SandboxRegistry.Instance.FindContext (info.Sandbox);
            // CheckNotNull makes a missing setting fail here; the menu offers "remove" only when
            // this setting exists with show true.
            var configProp = 
                    Preconditions.CheckNotNull (
                PropertyDAO.Get (RenleniaDb.Instance, context.ConfigTableName, StringTable.DecodeString (63831)));
            var shortcutSetting = JsonUtils.DeserializeObject<SandboxManager.ShortcutSettingsEntity> (configProp.Value);
            // The stored clsid identifies which registry shortcut to delete; the Try prefix
            // suggests a failed delete does not stop the save below.
            RegistryUtils.TryDeleteShortcut (shortcutSetting.clsid);
            shortcutSetting.show = false;
            PropertyDAO.Save (
                RenleniaDb.Instance, context.ConfigTableName, new Property (StringTable.DecodeString (63831),
                                                                            JsonUtils.SerializeObject (shortcutSetting)));
        }

        /// <summary>
        /// Stops syncing a folder to disk after a confirmation dialog. Removal is queued through
        /// SandboxManager, and the info is cleared at once so the list and panel show the folder as
        /// online-only straight away.
        /// </summary>
        private void CancelSync (ListViewItem item) {
            ConfirmCancelSyncDialog dialog = new ConfirmCancelSyncDialog ();
            if (dialog.ShowDialog () == DialogResult.OK) {
                var info = (SandboxInfo)item.Tag;
                SandboxManager.EnqueueRemoveSandbox (info.Sandbox);
                info.ClearSyncLocation ();
                UpdateListItem (item);
                SetupInfoPanel (item);
            }
        }

        /// <summary>
        /// Shows the restart notice and then calls the main form's SyncExit with false, whatever
        /// button the user pressed.
        /// </summary>
        private void NotifyRestart () {
            var result = MessageBox.Show (LocalizedResources.TO_BE_RESTARTED_TEXT, LocalizedResources.TO_BE_RESTARTED_TITLE,
                                          MessageBoxButtons.OK, MessageBoxIcon.Warning);
            mainForm.SyncExit (false);
        }

        private void GotoShareLink (ListViewItem item) {
            // The web-access URL is opened through WebLinks as a signed URL; the returned flag is
            // not used.
            var browserOpened = WebLinks.OpenSignedUrl ( ((SandboxInfo)item.Tag).GetWebAccessUrl ());
        }

        /// <summary>
        /// Opens the invite wizard for an existing folder after an optional reauthentication. The
        /// wizard is shown modelessly and this form closes, so the wizard outlives it.
        /// </summary>
        private void InviteToSyncFolder (ListViewItem item) {
            if (SigninDialog.NeedReAuth ()) {
                if (new SigninDialog (SigninDialog.OpenMode.Reauth).ShowDialog () != DialogResult.OK) {
                    return;
                }
            }
            var info = (SandboxInfo)item.Tag;
            var add = new SyncFolderWizardForm (info,null,SyncFolderWizardForm.SyncFolderWizardMode.INVITE_ON_EXIST);
            add.Show ();
            Close ();
        }

        /// <summary>
        /// Opens the folder's configuration dialog after an optional reauthentication. A new name
        /// and description from the dialog are copied into the in-memory SandboxInfo.
        /// </summary>
        private void ShowSyncFolderSettings (ListViewItem item) {

            if (SigninDialog.NeedReAuth ()) {
                if (new SigninDialog (SigninDialog.OpenMode.Reauth).ShowDialog () != DialogResult.OK) {
                    return;
                }
            }

            var info = (SandboxInfo)item.Tag;

            var dialog = new SyncFolderConfigDialog (info);
            var result = dialog.ShowDialog ();

            if (result == DialogResult.OK) {
                var updateResult = dialog.UpdateResult;
                // UpdateResult can be null even after OK, in which case the local info is left
                // unchanged.
                if (updateResult != null) {
                    info.Name = updateResult.Name;
                    info.Desc = updateResult.Desc;
                }
            }

            // The item and panel are refreshed even after Cancel, which is harmless because the
            // info is then unchanged.
            UpdateListItem (item);
            SetupInfoPanel (item);

        }

        /// <summary>
        /// Disposes the designer container, which owns the image list and both context menus.
        /// </summary>
        protected override void Dispose (bool disposing) {
            if (disposing && components != null) {
                components.Dispose ();
            }
            base.Dispose (disposing);
        }

        /// <summary>
        /// Builds and lays out the controls. Each control's layout and text come from the form's
        /// resources through ApplyResources, keyed by the control name. This is also where all
        /// event handlers, including the form's Shown handler, are attached.
        /// </summary>
        private void InitializeComponent () {
            components = new Container ();
            var resources = new ComponentResourceManager (typeof (SyncFolderMngForm));
            listView_main = new ListView ();
            columnHeader_name = new ColumnHeader ();
            imageList_syncFolder = new ImageList (components);
            panel_header = new Panel ();
            panel_logo = new Panel ();
            label_header_title = new Label ();
            label_header_description = new Label ();
            label_url_description = new Label ();
            label_disk_path_description = new Label ();
            linktextBox = new TextBox ();
            textBox_local_disk_path = new TextBox ();
            groupBox_selectedFolderInfo = new GroupBox ();
            public_link_label = new Label ();
            button_spawn_join_sync_folder = new Button ();
            changeSyncFolderSettingsButton = new Button ();
            link_copy_to_clipboard = new Button ();
            label_syncFoldersLabel = new Label ();
            syncFolderMenu = new ContextMenuStrip (components);
            openLocalFolderToolStripMenuItem = new ToolStripMenuItem ();
            showInBrowserToolStripMenuItem = new ToolStripMenuItem ();
            publicFolderToolStripMenuItem = new ToolStripMenuItem ();
            privateFolderToolStripMenuItem = new ToolStripMenuItem ();
            toolStripSeparator1 = new ToolStripSeparator ();
            desktopShortcutMenu = new ToolStripMenuItem ();
            addDesktopShortcutMenu = new ToolStripMenuItem ();
            removeDesktopIconMenu = new ToolStripMenuItem ();
            cancelSyncToolStripMenuItem = new ToolStripMenuItem ();
            joinToolStripMenuItem = new ToolStripMenuItem ();
            noSyncFolderMenu = new ContextMenuStrip (components);
            syncToDiskMenu = new ToolStripMenuItem ();
            openInBrowserMenu = new ToolStripMenuItem ();
            syncFolderSettingsMenu = new ToolStripMenuItem ();
            inviteMenu = new ToolStripMenuItem ();
            cancelJoinMenu = new ToolStripMenuItem ();
            label_Error = new Label ();
            panel_header.SuspendLayout ();
            groupBox_selectedFolderInfo.SuspendLayout ();
            syncFolderMenu.SuspendLayout ();
            noSyncFolderMenu.SuspendLayout ();
            // Layout is suspended while controls are configured and resumed at the end, so it is
            // computed once rather than after each change.
            SuspendLayout ();
            // 
            // listView_main
            // 
            listView_main.Activation = ItemActivation.OneClick;
            resources.ApplyResources (listView_main, StringTable.DecodeString (105559));
            listView_main.Columns.AddRange (new ColumnHeader[] { columnHeader_name });
            listView_main.GridLines = true;
            listView_main.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            listView_main.LargeImageList = imageList_syncFolder;
            // Single selection keeps syncFolderMenuItem pointing at exactly one folder.
            listView_main.MultiSelect = false;
            listView_main.Name = StringTable.DecodeString (105559);
            listView_main.UseCompatibleStateImageBehavior = false;
            // Selection drives the details panel, double-click opens the folder, and MouseDown
            // shows the context menus.
            listView_main.ItemSelectionChanged += listView_main_ItemSelectionChanged;
            listView_main.DoubleClick += openFolderMenuItem_Click;
            listView_main.MouseDown += listView_main_MouseDown;
            // 
            // columnHeader_name
            // 
            resources.ApplyResources (columnHeader_name, StringTable.DecodeString (105592));
            // 
            // imageList_syncFolder
            // 
            imageList_syncFolder.ColorDepth = ColorDepth.Depth32Bit;
            resources.ApplyResources (imageList_syncFolder, StringTable.DecodeString (105619));
            imageList_syncFolder.TransparentColor = Color.Transparent;
            // 
            // panel_header
            // 
            panel_header.BackColor = Color.White;
            panel_header.BorderStyle = BorderStyle.Fixed3D;
            panel_header.Controls.Add (panel_logo);
            panel_header.Controls.Add (label_header_title);
            panel_header.Controls.Add (label_header_description);
            resources.ApplyResources (panel_header, StringTable.DecodeString (84509));
            panel_header.Name = StringTable.DecodeString (84509);
            // 
            // panel_logo
            // 
            panel_logo.BackgroundImage = LocalizedResources.sync_folder_settings_128px;
            resources.ApplyResources (panel_logo, StringTable.DecodeString (85493));
            panel_logo.Name = StringTable.DecodeString (85493);
            // 
            // label_header_title
            // 
            resources.ApplyResources (label_header_title, StringTable.DecodeString (84364));
            label_header_title.Name = StringTable.DecodeString (84364);
            // 
            // label_header_description
            // 
            resources.ApplyResources (label_header_description, StringTable.DecodeString (84024));
            label_header_description.Name = StringTable.DecodeString (84024);
            // 
            // label_url_description
            // 
            resources.ApplyResources (label_url_description, StringTable.DecodeString (105654));
            label_url_description.Name = StringTable.DecodeString (105654);
            // 
            // label_disk_path_description
            // 
            resources.ApplyResources (label_disk_path_description, StringTable.DecodeString (105687));
            label_disk_path_description.Name = StringTable.DecodeString (105687);
            // 
            // linktextBox
            // 
            resources.ApplyResources (linktextBox, StringTable.DecodeString (105732));
            linktextBox.Name = StringTable.DecodeString (105732);
            linktextBox.ReadOnly = true;
            // 
            // textBox_local_disk_path
            // 
            resources.ApplyResources (textBox_local_disk_path, StringTable.DecodeString (105761));
            textBox_local_disk_path.Name = StringTable.DecodeString (105761);
            textBox_local_disk_path.ReadOnly = true;
            // 
            // groupBox_selectedFolderInfo
            // 
            resources.ApplyResources (groupBox_selectedFolderInfo, StringTable.DecodeString (105800));
            groupBox_selectedFolderInfo.Controls.Add (public_link_label);
            groupBox_selectedFolderInfo.Controls.Add (button_spawn_join_sync_folder);
            groupBox_selectedFolderInfo.Controls.Add (changeSyncFolderSettingsButton);
            groupBox_selectedFolderInfo.Controls.Add (link_copy_to_clipboard);
            groupBox_selectedFolderInfo.Controls.Add (label_url_description);
            groupBox_selectedFolderInfo.Controls.Add (textBox_local_disk_path);
            groupBox_selectedFolderInfo.Controls.Add (label_disk_path_description);
            groupBox_selectedFolderInfo.Controls.Add (linktextBox);
            groupBox_selectedFolderInfo.Name = StringTable.DecodeString (105800);
            groupBox_selectedFolderInfo.TabStop = false;
            // 
            // public_link_label
            // 
            resources.ApplyResources (public_link_label, StringTable.DecodeString (105843));
            public_link_label.Cursor = Cursors.Hand;
            public_link_label.ForeColor = Color.Blue;
            public_link_label.Name = StringTable.DecodeString (105843);
            public_link_label.Click += showSyncFolder_Click;
            // 
            // button_spawn_join_sync_folder
            // 
            resources.ApplyResources (button_spawn_join_sync_folder, StringTable.DecodeString (105878));
            button_spawn_join_sync_folder.Name = StringTable.DecodeString (105878);
            button_spawn_join_sync_folder.UseVisualStyleBackColor = true;
            button_spawn_join_sync_folder.Click += button_spawn_join_sync_folder_Click;
            // 
            // changeSyncFolderSettingsButton
            // 
            resources.ApplyResources (changeSyncFolderSettingsButton, StringTable.DecodeString (105909));
            changeSyncFolderSettingsButton.Name = StringTable.DecodeString (105909);
            changeSyncFolderSettingsButton.UseVisualStyleBackColor = true;
            changeSyncFolderSettingsButton.Click += changeSyncFolderSettingsButton_Click;
            // 
            // link_copy_to_clipboard
            // 
            resources.ApplyResources (link_copy_to_clipboard, StringTable.DecodeString (105956));
            link_copy_to_clipboard.Name = StringTable.DecodeString (105956);
            link_copy_to_clipboard.UseVisualStyleBackColor = true;
            link_copy_to_clipboard.Click += link_copy_to_clipboard_Click;
            // 
            // label_syncFoldersLabel
            // 
            resources.ApplyResources (label_syncFoldersLabel, StringTable.DecodeString (105993));
            label_syncFoldersLabel.Name = StringTable.DecodeString (105993);
            // 
            // syncFolderMenu
            // 
            syncFolderMenu.Items.AddRange (new ToolStripItem[] {
                openLocalFolderToolStripMenuItem,
                showInBrowserToolStripMenuItem,
                publicFolderToolStripMenuItem,
                privateFolderToolStripMenuItem,
                toolStripSeparator1,
                desktopShortcutMenu,
                cancelSyncToolStripMenuItem,
                joinToolStripMenuItem});
            syncFolderMenu.Name = StringTable.DecodeString (106018);
            resources.ApplyResources (syncFolderMenu, StringTable.DecodeString (106075));
            // 
            // openLocalFolderToolStripMenuItem
            // 
            resources.ApplyResources (openLocalFolderToolStripMenuItem, StringTable.DecodeString (106120));
            openLocalFolderToolStripMenuItem.Name = StringTable.DecodeString (106120);
            openLocalFolderToolStripMenuItem.Click += openLocalFolderToolStripMenuItem_Click;
            // 
            // showInBrowserToolStripMenuItem
            // 
            showInBrowserToolStripMenuItem.Name = StringTable.DecodeString (106161);
            resources.ApplyResources (showInBrowserToolStripMenuItem, StringTable.DecodeString (106161));
            showInBrowserToolStripMenuItem.Click += showInBrowserMenu_Click;
            // 
            // publicFolderToolStripMenuItem
            // 
            publicFolderToolStripMenuItem.Name = StringTable.DecodeString (106212);
            resources.ApplyResources (publicFolderToolStripMenuItem, StringTable.DecodeString (106212));
            publicFolderToolStripMenuItem.Click += showSyncFolderToken_Click;
            // 
            // privateFolderToolStripMenuItem
            // 
            privateFolderToolStripMenuItem.Name = StringTable.DecodeString (106267);
            resources.ApplyResources (privateFolderToolStripMenuItem, StringTable.DecodeString (106267));
            privateFolderToolStripMenuItem.Click += privateFolderToolStripMenuItem_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = StringTable.DecodeString (95528);
            resources.ApplyResources (toolStripSeparator1, StringTable.DecodeString (95528));
            // 
            // desktopShortcutMenu
            // 
            desktopShortcutMenu.DropDownItems.AddRange (new ToolStripItem[] {
                addDesktopShortcutMenu,
                removeDesktopIconMenu});
            desktopShortcutMenu.Name = StringTable.DecodeString (106326);
            resources.ApplyResources (desktopShortcutMenu, StringTable.DecodeString (106326));
            // The add/remove choice is made when the parent submenu opens, because its two
            // children depend on the stored shortcut setting.
            desktopShortcutMenu.DropDownOpening += addDesktopShortcutMenu_DropDownOpening;
            // 
            // addDesktopShortcutMenu
            // 
            addDesktopShortcutMenu.Name = StringTable.DecodeString (106375);
            resources.ApplyResources (addDesktopShortcutMenu, StringTable.DecodeString (106375));
            addDesktopShortcutMenu.Click += addDesktopShortcutMenu_Click;
            // 
            // removeDesktopIconMenu
            // 
            removeDesktopIconMenu.Name = StringTable.DecodeString (106432);
            resources.ApplyResources (removeDesktopIconMenu, StringTable.DecodeString (106432));
            removeDesktopIconMenu.Click += removeDesktopIconMenu_Click;
            // 
            // cancelSyncToolStripMenuItem
            // 
            cancelSyncToolStripMenuItem.Name = StringTable.DecodeString (106489);
            resources.ApplyResources (cancelSyncToolStripMenuItem, StringTable.DecodeString (106489));
            cancelSyncToolStripMenuItem.Click += cancelSyncToolStripMenuItem_Click;
            // 
            // joinToolStripMenuItem
            // 
            joinToolStripMenuItem.Name = StringTable.DecodeString (106534);
            resources.ApplyResources (joinToolStripMenuItem, StringTable.DecodeString (106534));
            joinToolStripMenuItem.Click += joinToolStripMenuItem_Click;
            // 
            // noSyncFolderMenu
            // 
            resources.ApplyResources (noSyncFolderMenu, StringTable.DecodeString (106587));
            noSyncFolderMenu.Items.AddRange (new ToolStripItem[] {
                syncToDiskMenu,
                openInBrowserMenu,
                syncFolderSettingsMenu,
                inviteMenu,
                cancelJoinMenu});
            noSyncFolderMenu.Name = StringTable.DecodeString (106630);
            // 
            // syncToDiskMenu
            // 
            syncToDiskMenu.Name = StringTable.DecodeString (106679);
            resources.ApplyResources (syncToDiskMenu, StringTable.DecodeString (106679));
            syncToDiskMenu.Click += syncToDiskMenu_Click;
            // 
            // openInBrowserMenu
            // 
            resources.ApplyResources (openInBrowserMenu, StringTable.DecodeString (106732));
            openInBrowserMenu.Name = StringTable.DecodeString (106732);
            openInBrowserMenu.Click += syncInbrowserToolStripMenuItem_Click;
            // 
            // syncFolderSettingsMenu
            // 
            resources.ApplyResources (syncFolderSettingsMenu, StringTable.DecodeString (106789));
            syncFolderSettingsMenu.Name = StringTable.DecodeString (106789);
            syncFolderSettingsMenu.Click += syncFolderSettingsMenu_Click;
            // 
            // inviteMenu
            // 
            resources.ApplyResources (inviteMenu, StringTable.DecodeString (106850));
            inviteMenu.Name = StringTable.DecodeString (106850);
            inviteMenu.Click += inviteMenu_Click;
            // 
            // cancelJoinMenu
            // 
            resources.ApplyResources (cancelJoinMenu, StringTable.DecodeString (106915));
            cancelJoinMenu.Name = StringTable.DecodeString (106915);
            cancelJoinMenu.Click += cancelJoinMenu_Click;
            // 
            // label_Error
            // 
            resources.ApplyResources (label_Error, StringTable.DecodeString (106974));
            label_Error.Name = StringTable.DecodeString (106974);
            // 
            // SyncFolderMngForm
            // 
            resources.ApplyResources (this, StringTable.DecodeString (80455));
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add (label_Error);
            Controls.Add (panel_header);
            Controls.Add (label_syncFoldersLabel);
            Controls.Add (groupBox_selectedFolderInfo);
            Controls.Add (listView_main);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.DecodeString (107003);
            // Attaching the load to Shown, not the constructor, lets the window appear before the
            // background load starts.
            Shown += SyncFolder_Shown;
            panel_header.ResumeLayout (false);
            panel_header.PerformLayout ();
            groupBox_selectedFolderInfo.ResumeLayout (false);
            groupBox_selectedFolderInfo.PerformLayout ();
            syncFolderMenu.ResumeLayout (false);
            noSyncFolderMenu.ResumeLayout (false);
            ResumeLayout (false);
            PerformLayout ();
        }

        /// <summary>
        /// Tells the worker handlers which job is running; it is written on the UI thread and read
        /// by Bw_DoWork on the worker thread.
        /// </summary>
        WorkerTask workType;
        /// <summary>
        /// Zero selects the first item after loading; any other value selects the folder with that
        /// SandboxId.
        /// </summary>
        readonly long firstSelectionId;
        BackgroundWorker bw;
        /// <summary>
        /// The folder the menu and button handlers act on; set only by SetupInfoPanel, and null
        /// until an item has been selected.
        /// </summary>
        ListViewItem syncFolderMenuItem;
        readonly RenleniaGUI mainForm;
        /// <summary>
        /// Owned folders go in myGroup and all others in mysubsGroup, in both CreateListViewItem
        /// and UpdateListItem.
        /// </summary>
        readonly ListViewGroup myGroup;
        readonly ListViewGroup mysubsGroup;

        private IContainer components;
        private ListView listView_main;
        private ColumnHeader columnHeader_name;
        private Panel panel_header;
        private Label label_header_description;
        private Label label_header_title;
        private Label label_url_description;
        private Label label_disk_path_description;
        private ImageList imageList_syncFolder;
        private TextBox linktextBox;
        private TextBox textBox_local_disk_path;
        private GroupBox groupBox_selectedFolderInfo;
        private Button changeSyncFolderSettingsButton;
        private Button link_copy_to_clipboard;
        private Label label_syncFoldersLabel;
        private ContextMenuStrip syncFolderMenu;
        private ToolStripMenuItem openLocalFolderToolStripMenuItem;
        private ToolStripMenuItem showInBrowserToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem cancelSyncToolStripMenuItem;
        private ContextMenuStrip noSyncFolderMenu;
        private ToolStripMenuItem publicFolderToolStripMenuItem;
        private ToolStripMenuItem syncToDiskMenu;
        private ToolStripMenuItem openInBrowserMenu;
        private ToolStripMenuItem syncFolderSettingsMenu;
        private Button button_spawn_join_sync_folder;
        private Label label_Error;
        private ToolStripMenuItem privateFolderToolStripMenuItem;
        private ToolStripMenuItem inviteMenu;
        private Label public_link_label;
        private ToolStripMenuItem desktopShortcutMenu;
        private ToolStripMenuItem addDesktopShortcutMenu;
        private ToolStripMenuItem removeDesktopIconMenu;
        private Panel panel_logo;
        private ToolStripMenuItem joinToolStripMenuItem;
        private ToolStripMenuItem cancelJoinMenu;

        /// <summary>
        /// The two jobs the single background worker can run.
        /// </summary>
        private enum WorkerTask {
            LoadSandboxes = 0,
            JoinSandbox = 1
        }
    }
}
