/*
 * A WinForms control that shows a SandboxACL and lets the user edit it: the owner, invited users
 * and groups appear in one grouped list view, with either an invite panel or a panel of radio
 * buttons for the signed permission. LoadACL stores the ACL that every later edit writes into.
 * Search filtering, adding, deleting, menu permission changes and the radio handlers all use that
 * object, so LoadACL must run before the user interacts. Auto-suggest contacts are first read from
 * local storage, then replaced by a background load started when the control loads. The host reads
 * SandboxACL, HasNewInvitees and IsEmailShare, and calls FinishSetup to close out.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using SolsaTec.Shared;
using SyvoNor.Utils;
using log4net;
using Renlenia.Common.Exceptions;
using SolsaTec.Common;
using System.ComponentModel;
using App.Resources;

namespace SolsaTec.GUI
{
    public class SyncFolderACLControl : UserControl
    {
        /// <summary>
        /// Used only when the background contact load fails.
        /// </summary>
        ILog LOG = LogManager.GetLogger(typeof(SyncFolderACLControl));

        /// <summary>
        /// Passed to GetContacts as the cap on suggestions. Already-invited accounts are removed
        /// after the cap is applied, so fewer than 10 may be shown.
        /// </summary>
        const int SEARCH_LIST_MAX = 10;

        /// <summary>
        /// The "change" sub-item currently underlined under the mouse, or null. listView1_MouseMove
        /// sets its font back to regular once the pointer leaves it.
        /// </summary>
        private ListViewItem.ListViewSubItem _selectedChangeSubItem;

        /// <summary>
        /// The placeholder text, taken from textBox1 the first time it gets focus. It is put back
        /// on blur when the box is empty.
        /// </summary>
        private string defaultTextBoxText;

        // The left label in list view
        private readonly ListViewGroup accountLabelGroup;

        // The left label in list view
        private readonly ListViewGroup groupLabelGroup;

        /// <summary>
        /// Created in the Load handler, not the constructor. Its Tag holds the List&lt;Contact&gt;
        /// currently shown, so a selected index maps back to a contact.
        /// </summary>
        private SuggestionListBox autoSuggestTextBox;

        /// <summary>
        /// Replaced by the background load result when that load succeeds. It is also handed to
        /// ContactSelectForm and receives newly added accounts.
        /// </summary>
        private ContactList localContacts;

        /// <summary>
        /// Started once from the Load handler; its DoWork and RunWorkerCompleted handlers are
        /// attached in the constructor.
        /// </summary>
        private readonly BackgroundWorker loadAllInOneWorker;

        /// <summary>
        /// Set only by MoveGUIRaidoButtonToWorkableMode, from LoadACL. It is true when the loaded
        /// ACL's Signed was BEFORE_SIGNED.
        /// </summary>
        private bool _isEmailShared;

        /// <summary>
        /// Null until LoadACL runs. Every edit in this control is written into this object, and the
        /// SandboxACL property returns it.
        /// </summary>
        private SandboxACL _originalSandboxACL;
        /// <summary>
        /// Set by AddContact and AddGroup; this control never resets it.
        /// </summary>
        private bool hasNewInvitees;

        /// <summary>
        /// True while the gray placeholder is showing. The Enter handler sets it to false; blur
        /// with an empty box sets it back to true. The invite button and CheckInputBox use it so
        /// they never treat placeholder text as an address.
        /// </summary>
        private bool shouldAddDefaultText = true;

        /// <summary>
        /// Set by LoadACL. It decides whether OWNER rows get a change link and whether right-click
        /// opens the menu on them.
        /// </summary>
        private bool isCurrentACLOwner = false;

        public SyncFolderACLControl()
        {
            InitializeComponent();
            // The worker is built before the design-mode return so the readonly field is assigned
            // either way.
            this.loadAllInOneWorker = new BackgroundWorker();
            this.loadAllInOneWorker.DoWork +=
                new DoWorkEventHandler(loadAllInOneWorker_DoWork);
            loadAllInOneWorker.RunWorkerCompleted += loadAllInOneWorker_RunWorkerCompleted;

            // In the designer the constructor stops here, so the list groups and localContacts
            // stay null.
            if (BasicUtils.IsDesignMode())
            {
                return;
            }

            // 把list分为2个组来显示：用户和部门
            this.accountLabelGroup = new ListViewGroup(LocalizedResources.USER);
            // Each row later sets its Group to one of these two groups, which splits the list into
            // a user section and a group section.
            var i = this.listView1.Groups.Add(this.accountLabelGroup);
            this.groupLabelGroup = new ListViewGroup(LocalizedResources.GROUP);
            int j = this.listView1.Groups.Add(this.groupLabelGroup);

            // Defaults to true; callers may overwrite it.
            this.IsRootPath = true;

            this.localContacts = new ContactList();
            // Loads saved contacts right away, so suggestions work before the background load
            // finishes or if it fails.
            this.localContacts.LoadLocalSavedContacts();            
        }

        /// <summary>
        /// Set up the auto-suggest box after Form is loaded
        /// </summary>
        private void SyncFolderACLControl_Load(object sender, EventArgs e)
        {
            if (BasicUtils.IsDesignMode())
            {
                return;
            }
            // SuggestionListBox wraps textBox1. Picking a suggestion goes to
            // autoSuggestComboBox_OnSelect, and losing focus goes to autoSuggestComboBox_OnBlur.
            this.autoSuggestTextBox = new SuggestionListBox(this.textBox1);
            this.autoSuggestTextBox.IndexSelected += this.autoSuggestComboBox_OnSelect;
            this.autoSuggestTextBox.HostLost += this.autoSuggestComboBox_OnBlur;
            // The server contact load starts only after the control has loaded, and runs on a
            // worker thread.
            this.loadAllInOneWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 载入联系人
        /// </summary>
        void loadAllInOneWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs off the UI thread. The result reaches RunWorkerCompleted through e.Result, and
            // an exception arrives there as e.Error.
            e.Result = AccountApi.GetAllInOne();
        }

        /// <summary>
        /// Check whether this SyncFolderACL is ROOT folder
        /// </summary>
        public bool IsRootPath { get; set; }

        /// <summary>
        /// 联系人结果返回
        /// </summary>
        void loadAllInOneWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On failure the locally loaded contacts from the constructor stay in use and the
            // error is only logged.
            if (e.Error != null)
            {
                LOG.Warn(
                    GlobalConst.USER_PICKER_LOAD_ACCOUNTS_FAILD, e.Error);
                return;
            }
            //从loadAllInoneWorker中返回后，localContacts中的联系人可能并不存在本地
            this.localContacts = (ContactList)e.Result;
            // The returned list replaces the constructor's list, and LoadLocalSavedContacts is
            // called on it just as the constructor did on its own list.
            this.localContacts.LoadLocalSavedContacts();
        }

        /// <summary>
        /// Treats the current session as the owner: its ApiEndpoint is passed as the owner account
        /// and its PendingSetting as the owner nick.
        /// </summary>
        public void LoadACL(SandboxACL sandboxACL)
        {
            this.LoadACL(
                sandboxACL,
                true,
                SyncSession.GetInstance().ApiEndpoint,
                SyncSession.GetInstance().PendingSetting);
        }

        /// <summary>
        /// The ACL is stored before the switch. Setting a radio button's Checked raises its
        /// CheckedChanged handler, which writes Signed back into the stored ACL. The list is not
        /// cleared, so a second call appends rows after the existing ones.
        /// </summary>
        public void LoadACL(SandboxACL sandboxACL, bool isOwner, string owner, string ownerNick)
        {
            this._originalSandboxACL = sandboxACL;
            this.isCurrentACLOwner = isOwner;
            // promise the gui is synced to sandboxACL.Signed prog
            switch (sandboxACL.Signed)
            {
                case SandboxACL.SandboxPermission.BEFORE_SIGNED:
                    MoveGUIRaidoButtonToWorkableMode(true);
                    break;
                case SandboxACL.SandboxPermission.READ_WRITE:
                    MoveGUIRaidoButtonToWorkableMode(false);
                    this.readwriteRadioButton.Checked = true;
                    break;
                case SandboxACL.SandboxPermission.WRITE_ONLY:
                    MoveGUIRaidoButtonToWorkableMode(false);
                    this.writeOnlyRadioButton.Checked = true;
                    break;
                case SandboxACL.SandboxPermission.READ_ONLY:
                    MoveGUIRaidoButtonToWorkableMode(false);
                    this.readOnlyRadioButton.Checked = true;
                    break;
                case SandboxACL.SandboxPermission.PREVIEW_ONLY:
                    MoveGUIRaidoButtonToWorkableMode(false);
                    this.previewRadioButton.Checked = true;
                    break;
                default:
                    throw new FatalException(GlobalConst.AUTHORIZATION_INVALID + sandboxACL.Signed);
            }

            // Rows are added in this order: the owner, then each user with its permission, then
            // each group. BeginUpdate/EndUpdate repaint the list once for the whole batch.
            Dictionary<string, SandboxACL.SandboxPermission> users = sandboxACL.Users;
            var userNicksDict = sandboxACL.userNicks;

            this.listView1.BeginUpdate();
            // The owner row has only two sub-items and a null Tag. So a left click never finds a
            // change link on it and a right click never opens the menu for it.
            this.listView1.Items.Add(CreateListViewItem(owner, ownerNick));
            foreach (var user in users)
            {
                // The nick is null when there is no nick dictionary or no entry for the account;
                // GetFriendlyAccoutName then gets null.
                string nick = (userNicksDict != null && userNicksDict.ContainsKey(user.Key))
                    ? userNicksDict[user.Key]
                    : null;
                this.listView1.Items.Add(
                    CreateListViewItem(new UserPermissionEntry(user.Key, nick, user.Value)));
            }
            foreach (GroupEntity groupEntity in sandboxACL.groups)
            {
                this.listView1.Items.Add(CreateListViewItem(groupEntity));
            }
            this.listView1.EndUpdate();
        }

        /// <summary>
        /// search account
        /// </summary>
        void autoSuggestTextBox_TextChanged(object sender, EventArgs e)
        {
            // Wired to textBox1.Enter, not TextChanged. On the first focus after the placeholder
            // is shown, it saves the placeholder, empties the box and switches to black text.
            if (this.shouldAddDefaultText)
            {
                this.defaultTextBoxText = this.textBox1.Text;
                this.textBox1.Text = String.Empty;
                this.textBox1.ForeColor = Color.Black;
                this.shouldAddDefaultText = false;
            }

            this.searchContacts();
        }

        /// <summary>
        /// add account
        /// </summary>
        void textBoxAccount_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter on a non-empty box adds the typed text as an account with no nick. Handled
            // stops further processing of the key.
            if (this.textBox1.Text.Length > 0 && e.KeyCode == System.Windows.Forms.Keys.Enter)
            {
                this.AddContact(this.textBox1.Text, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs on every text change, including the Clear calls in AddContact and AddGroup. With
        /// empty text, searchContacts just hides the suggestion list.
        /// </summary>
        private void textBoxAccount_TextChanged(object sender, EventArgs e)
        {
            this.searchContacts();
        }

        /// <summary>
        /// Blur with an empty box restores the gray placeholder and re-arms the next Enter to clear
        /// it again.
        /// </summary>
        void autoSuggestComboBox_OnBlur(Control c)
        {
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                this.textBox1.Text = this.defaultTextBoxText;
                this.textBox1.ForeColor = Color.Gray;
                this.shouldAddDefaultText = true;
            }
        }

        /// <summary>
        /// selectedIndex is a position in the same list that searchContacts gave SetItems and
        /// stored in Tag. Shift moves focus to the list; otherwise focus returns to the text box
        /// for the next address.
        /// </summary>
        void autoSuggestComboBox_OnSelect(int selectedIndex, bool shiftPressed)
        {
            var contacts = this.autoSuggestTextBox.Tag as List<Contact>;
            Preconditions.CheckNotNull(contacts);

            var c = contacts[selectedIndex];
            this.AddContact(c.Account, c.NickName);
            if (shiftPressed)
            {
                this.listView1.Focus();
            }
            else
            {
                this.textBox1.Focus();
            }
        }

        /// <summary>
        /// do search account
        /// </summary>
        private void searchContacts()
        {
            // The Focused check skips text changes made while the box is not focused, such as the
            // resource text applied in InitializeComponent before autoSuggestTextBox exists.
            if (this.textBox1.Focused && null != this.localContacts)
            {
                string searchString = this.textBox1.Text;
                if (String.IsNullOrEmpty(searchString))
                {
                    this.autoSuggestTextBox.HideList();
                    return;
                }
                // Search contacts，限制搜索数量为10个
                var allowedContacts =
                    this.localContacts.GetContacts(searchString, SEARCH_LIST_MAX);

                // Filtering comes after the cap. For example, 10 matches with 3 already invited
                // leave 7 suggestions.
                allowedContacts = this.filterAccountThatAlreadyInACL(allowedContacts);

                // Items and Tag are set from the same list in the same order, which keeps
                // selection indexes aligned.
                this.autoSuggestTextBox.SetItems(allowedContacts.ToArray());
                this.autoSuggestTextBox.Tag = allowedContacts;

                if (allowedContacts.Count > 0)
                {
                    this.autoSuggestTextBox.ShowIfAny();
                }
                else
                {
                    this.autoSuggestTextBox.HideList();
                }
            }
        }

        /// <summary>
        /// filter exsited ACl account
        /// </summary>
        /// <param name="allowedContacts"></param>
        /// <returns></returns>
        private List<Contact> filterAccountThatAlreadyInACL(List<Contact> allowedContacts)
        {
            // Only the Users keys are checked, not groups. For example, contacts a@x and b@x with
            // a@x in Users gives [b@x]. A null list throws through CheckNotNull.
            return Preconditions.CheckNotNull(allowedContacts).FindAll(x => !this._originalSandboxACL.Users.ContainsKey(x.Account));
        }

        private void createFolderSharingInviteButton_Click(
            object sender, EventArgs e)
        {
            // With real text typed, the click adds it. With the placeholder showing or an empty
            // box, a tip is shown and focus goes back to the box.
            if (!this.shouldAddDefaultText)
            {
                if (this.textBox1.Text.Length > 0)
                {
                    this.AddContact(this.textBox1.Text, null);
                    return;
                }
            }
            var result = MessageBox.Show(
                    LocalizedResources.PLEASE_ENTER_EMAIL_AND_CLICK_INVITE.Replace(
                        StringTable.DecodeString(4694), StringTable.DecodeString(4699)),
                    LocalizedResources.TIPS_TITLE, MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            // Select gives the box focus, which fires the Enter handler and clears the
            // placeholder.
            this.textBox1.Select();
        }

        /// <summary>
        /// Wired to MouseDown, and opens the permission menu in two ways. A left click must land on
        /// sub-item 2, the change link. Rows that show no link have only two sub-items, so the
        /// owner-permission rule is already kept by the row layout.
        /// </summary>
        private void deleteInviteeButton_ListClick(
            object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                ListViewHitTestInfo info = this.listView1.HitTest(e.Location);
                if (info.SubItem != null)
                {
                    if (info.Item.SubItems.Count >= 3 &&
                        info.Item.SubItems[2] == info.SubItem)
                    {
                        this.changePermissionContextMenu.Show(
                            this.listView1.PointToScreen(e.Location));
                    }
                }
            }

            // A right click anywhere on a row with a Tag opens the menu, except that a non-owner
            // viewer gets nothing on rows whose Tag permission is OWNER.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // context menu.
                ListViewItem item = this.listView1.GetItemAt(e.X, e.Y);
                if (item != null)
                {
                    if (item.Tag != null)
                    {
                        // 如果修改的用户不是管理员，则不能修改/删除管理员的权限
                        if (!this.isCurrentACLOwner)
                        {
                            if (item.Tag is UserPermissionEntry)
                            {
                                if (((UserPermissionEntry)item.Tag).Permission == SandboxACL.SandboxPermission.OWNER)
                                {
                                    return;
                                }
                            }
                            else if (item.Tag is GroupEntity) 
                            {
                                if (((GroupEntity)item.Tag).Permission == SandboxACL.SandboxPermission.OWNER)
                                {
                                    return;
                                }
                            }
                        }
                        this.changePermissionContextMenu.Show(
                            this.listView1.PointToScreen(e.Location));
                    }
                }
            }
        }

        /// <summary>
        /// Gives the change link a hover effect. It underlines the link while the pointer is on it
        /// and shows a hand cursor, and restores both when the pointer moves off.
        /// </summary>
        private void listView1_MouseMove(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ListViewHitTestInfo info = this.listView1.HitTest(e.Location);
            if (this._selectedChangeSubItem != null)
            {
                // Compared by reference, so moving to the same link on another row also resets the
                // previous one.
                if (this._selectedChangeSubItem != info.SubItem)
                {
                    // _selectedChangeSubItem is not info.SubItem, deselect.
                    _selectedChangeSubItem.Font = new Font(
                        _selectedChangeSubItem.Font, FontStyle.Regular);
                    this._selectedChangeSubItem = null;
                }
            }

            if (info.SubItem != null)
            {
                // is is the modify button
                if (info.Item.SubItems.Count >= 3 &&
                    info.Item.SubItems[2]
                        == info.SubItem)
                {
                    // A new underlined Font is made only once per entry onto a link, not on every
                    // move inside it.
                    if (this._selectedChangeSubItem == null)
                    {
                        // current select modify button
                        this._selectedChangeSubItem = info.SubItem;
                        info.SubItem.Font = new Font(info.SubItem.Font, FontStyle.Underline);
                    }
                    listView1.Cursor = Cursors.Hand;
                    return;
                }
            }
            listView1.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Wired to previewToolStripMenuItem, so it sets PREVIEW_ONLY despite its name.
        /// </summary>
        private void permissionToolStripMenuItem_manual_Click(
            object sender, EventArgs e)
        {
            this.setPermission(SandboxACL.SandboxPermission.PREVIEW_ONLY);
        }

        private void permissionToolStripMenuItem1_readOnly_Click(object sender, EventArgs e)
        {
            this.setPermission(SandboxACL.SandboxPermission.READ_ONLY);
        }

        private void permissionToolStripMenuItem_writeonly_Click(
            object sender, EventArgs e)
        {
            this.setPermission(SandboxACL.SandboxPermission.WRITE_ONLY);
        }

        /// <summary>
        /// Wired to readWriteToolStripMenuItem, so it sets READ_WRITE.
        /// </summary>
        private void permissionToolStripMenuItem_manage_Click(
            object sender, EventArgs e)
        {
            this.setPermission(SandboxACL.SandboxPermission.READ_WRITE);
        }

        /// <summary>
        /// Can make a user or group OWNER. Afterwards, a right click by a non-owner is blocked only
        /// if the Tag's permission reads OWNER.
        /// </summary>
        private void OwnerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.setPermission(SandboxACL.SandboxPermission.OWNER);
        }

        /// <summary>
        /// Acts on the selected row. A UserPermissionEntry tag is removed from Users by account.
        /// Any other tag is treated as a GroupEntity and removed from the groups list. The row is
        /// removed after the ACL is updated.
        /// </summary>
        private void deleteInvitee_Click(object sender, EventArgs e)
        {
            ListViewItem item =
                                this.listView1.SelectedItems[0];

            if (item.Tag is UserPermissionEntry)
            {
                var invitee = (UserPermissionEntry)item.Tag;
                this._originalSandboxACL.RemoveUser(invitee.Account);
            }
            else
            {
                var groupEntity = (GroupEntity)item.Tag;
                var result = this._originalSandboxACL.groups.Remove(groupEntity);
            }
            this.listView1.Items.Remove(item);
        }

        #region Helper Function: Add ListViewItem

        /// <summary>
        /// Create ListViewItem that representing the user
        /// </summary>
        /// <param name="account">The renlenia id of user to be added</param>
        /// <returns>Created ListViewItem</returns>
        private ListViewItem CreateListViewItem(string account, string nick)
        {
            // The owner row always uses image 2 and the OWNER label. It has no change sub-item and
            // no Tag.
            return new ListViewItem()
            {
                Group = accountLabelGroup,
                UseItemStyleForSubItems = false,
                Text = StringUtils.GetFriendlyAccoutName(account, nick),
                ImageIndex = 2,
                SubItems =
            {
                new ListViewItem.ListViewSubItem()
                {
                    // add permission text
                    Text = LocalizedResources.OWNER,
                }
            }
            };
        }

        /// <summary>
        /// The permission maps to label and image: READ_WRITE and OWNER use 2, WRITE_ONLY uses 1,
        /// READ_ONLY and PREVIEW_ONLY use 0. BEFORE_SIGNED leaves the label empty and the image
        /// unset. The change link is added unless the row is OWNER and the viewer is not the owner.
        /// </summary>
        private ListViewItem CreateListViewItem(UserPermissionEntry info)
        {
            ListViewItem item = new ListViewItem();
            item.Group = accountLabelGroup;
            item.UseItemStyleForSubItems = false;

            item.Text = StringUtils.GetFriendlyAccoutName(info.Account, info.Nick);

            // create ListViewItem.ListViewSubItem
            var textSubItem = new ListViewItem.ListViewSubItem();
            // 添加账户和权限

            // add sub item
            bool isOwner = false;

            switch (info.Permission)
            {
                case SandboxACL.SandboxPermission.READ_WRITE:
                    textSubItem.Text = LocalizedResources.READ_WRITE;
                    item.ImageIndex = 2;
                    break;
                case SandboxACL.SandboxPermission.READ_ONLY:
                    textSubItem.Text = LocalizedResources.READONLY;
                    item.ImageIndex = 0;
                    break;
                case SandboxACL.SandboxPermission.WRITE_ONLY:
                    textSubItem.Text = LocalizedResources.WRITEONLY;
                    item.ImageIndex = 1;
                    break;
                case SandboxACL.SandboxPermission.PREVIEW_ONLY:
                    textSubItem.Text = LocalizedResources.PREVIEW_ONLY;
                    item.ImageIndex = 0;
                    break;
                case SandboxACL.SandboxPermission.OWNER:
                    textSubItem.Text = LocalizedResources.MANAGER;
                    item.ImageIndex = 2;
                    isOwner = true;
                    break;
                case SandboxACL.SandboxPermission.BEFORE_SIGNED:
                    break;
                default:
                    throw new FatalException(GlobalConst.AUTHORIZATION_INVALID + info.Permission.ToString());
            }
            item.SubItems.Add(textSubItem);

            // add modify button，仅在不是OWNER和用户是OWNER的情况下显示
            if (!isOwner || this.isCurrentACLOwner)
            {
                var changeSubItem = new ListViewItem.ListViewSubItem();
                changeSubItem.Text = LocalizedResources.CHANGE;
                changeSubItem.ForeColor = System.Drawing.Color.Blue;
                item.SubItems.Add(changeSubItem);
            }
            // The struct is boxed into Tag. setPermission does not replace it, so Tag.Permission
            // keeps the value the row was created with.
            item.Tag = info;
            return item;
        }

        /// <summary>
        /// Same layout rules as the user row, with the group name as text. GroupEntity's Permission
        /// is assigned through a cast in setPermission, so it is a reference type and the Tag
        /// reflects later changes.
        /// </summary>
        private ListViewItem CreateListViewItem(GroupEntity groupEntity)
        {
            ListViewItem item = new ListViewItem();
            item.Group = groupLabelGroup;
            item.UseItemStyleForSubItems = false;

            item.Text = groupEntity.Name;

            // create ListViewItem.ListViewSubItem
            var textSubItem = new ListViewItem.ListViewSubItem();
            // 添加账户和权限

            // add sub item
            bool isOwner = false;

            switch (groupEntity.Permission)
            {
                case SandboxACL.SandboxPermission.OWNER:
                    textSubItem.Text = LocalizedResources.MANAGER;
                    item.ImageIndex = 2;
                    isOwner = true;
                    break;
                case SandboxACL.SandboxPermission.READ_WRITE:
                    textSubItem.Text = LocalizedResources.READ_WRITE;
                    item.ImageIndex = 2;
                    break;
                case SandboxACL.SandboxPermission.READ_ONLY:
                    textSubItem.Text = LocalizedResources.READONLY;
                    item.ImageIndex = 0;
                    break;
                case SandboxACL.SandboxPermission.WRITE_ONLY:
                    textSubItem.Text = LocalizedResources.WRITEONLY;
                    item.ImageIndex = 1;
                    break;
                case SandboxACL.SandboxPermission.PREVIEW_ONLY:
                    textSubItem.Text = LocalizedResources.PREVIEW_ONLY;
                    item.ImageIndex = 0;
                    break;
                case SandboxACL.SandboxPermission.BEFORE_SIGNED:
                    break;
                default:
                    throw new FatalException(GlobalConst.AUTHORIZATION_INVALID + groupEntity.Permission.ToString());
            }
            var permssionSubItem = item.SubItems.Add(textSubItem);

            if (!isOwner || this.isCurrentACLOwner)
            {
                var changeSubItem = new ListViewItem.ListViewSubItem();
                changeSubItem.Text = LocalizedResources.CHANGE;
                changeSubItem.ForeColor = System.Drawing.Color.Blue;
                item.SubItems.Add(changeSubItem);
            }
            item.Tag = groupEntity;
            return item;
        }

        /// <summary>
        /// Checks run in order: a malformed address shows a warning; the session's own ApiEndpoint
        /// returns silently; an account already in Users returns silently. Otherwise the account is
        /// added as READ_WRITE to the list and the ACL, and saved to local contacts.
        /// </summary>
        private void AddContact(string inviteeAccount, string nickname)
        {
            Preconditions.CheckNotNull(
                inviteeAccount, "Invitee account should never be null");

            if (!StringUtils.IsEmailAddr(inviteeAccount))
            {
                var result = MessageBox.Show(
                    string.Format(LocalizedResources.INPUT_IS_MAILFORMED
                        , inviteeAccount),
                    LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (SyncSession.GetInstance().ApiEndpoint.Equals(inviteeAccount))
            {
                // shared for self, return.
                return;
            }

            if (this._originalSandboxACL.Users.ContainsKey(inviteeAccount))
            {
                // Already a invitee
                return;
            }

            var newInviteeInfo = new UserPermissionEntry(inviteeAccount, nickname,
               SandboxACL.SandboxPermission.READ_WRITE);

            // 0. 向 Invitees 中添加
            var newListViewItem =
                    this.listView1.Items.Add(CreateListViewItem(newInviteeInfo));
            // Clearing only after a successful add leaves rejected text in the box. CheckInputBox
            // relies on this to report failure.
            this.textBox1.Clear();
            // 将当前 Account 和权限添加到 SandboxAcl 中
            _originalSandboxACL.AddUser(newInviteeInfo.Account, newInviteeInfo.Permission);

            // save new contact to local
            localContacts.SaveNewContactsToLocal(inviteeAccount);
            this.hasNewInvitees = true;
        }

        /// <summary>
        /// Duplicates are detected by group Id only. A new group starts at READ_WRITE and, unlike a
        /// user, is not saved to local contacts.
        /// </summary>
        private void AddGroup(int groupId, string groupName)
        {
            // 过滤重复
            if (this._originalSandboxACL.groups.Exists(x => x.Id == groupId))
            {
                return;
            }
            var newGroupEntity = new GroupEntity(groupId, groupName,
               SandboxACL.SandboxPermission.READ_WRITE);

            // 0. 向 Invitees 中添加
            var newListViewItem =
                    this.listView1.Items.Add(CreateListViewItem(newGroupEntity));
            this.textBox1.Clear();
            // 将当前 GroupId 和权限添加到 SandboxAcl 中
            _originalSandboxACL.groups.Add(newGroupEntity);

            this.hasNewInvitees = true;
        }

        #endregion Helper Function: Add ListViewItem

        /// <summary>
        /// Updates the selected row's permission column (sub-item 1) and image, then the ACL. Users
        /// go through SetACLOrThrow by account. Groups have their entity's Permission set directly.
        /// BEFORE_SIGNED throws before anything in the ACL changes.
        /// </summary>
        private void setPermission(SandboxACL.SandboxPermission p)
        {
            ListViewItem item =
                this.listView1.SelectedItems[0];

            switch (p)
            {
                case SandboxACL.SandboxPermission.OWNER:
                    item.SubItems[1].Text = LocalizedResources.MANAGER;
                    item.ImageIndex = 2;
                    break;
                case SandboxACL.SandboxPermission.READ_WRITE:
                    item.SubItems[1].Text = LocalizedResources.READ_WRITE;
                    item.ImageIndex = 2;
                    break;
                case SandboxACL.SandboxPermission.READ_ONLY:
                    item.SubItems[1].Text = LocalizedResources.READONLY;
                    item.ImageIndex = 0;
                    break;
                case SandboxACL.SandboxPermission.WRITE_ONLY:
                    item.SubItems[1].Text = LocalizedResources.WRITEONLY;
                    item.ImageIndex = 1;
                    break;
                case SandboxACL.SandboxPermission.PREVIEW_ONLY:
                    item.SubItems[1].Text = LocalizedResources.PREVIEW_ONLY;
                    item.ImageIndex = 0;
                    break;
                case SandboxACL.SandboxPermission.BEFORE_SIGNED:
                    throw new FatalException(GlobalConst.AUTHORIZATION_INVALID);
            }
            if (item.Tag is UserPermissionEntry)
            {
                var invitee = (UserPermissionEntry)item.Tag;
                this._originalSandboxACL.SetACLOrThrow(invitee.Account, p);
            }
            else
            {
                ((GroupEntity)item.Tag).Permission = p;
            }
        }

        /// <summary>
        /// Returns true when no real address is pending. Yes runs the invite click and returns true
        /// only if the add cleared the box; an invalid or duplicate address leaves text, so it
        /// returns false. No discards the text and returns true. Cancel returns false.
        /// </summary>
        public bool CheckInputBox()
        {
            if (!this.shouldAddDefaultText && !string.IsNullOrEmpty(this.textBox1.Text))
            {
                DialogResult dr = MessageBox.Show(string.Format(
                    LocalizedResources.HAS_INPUT_EMAIL.Replace(
                        StringTable.DecodeString(4694), StringTable.DecodeString(4699))
                    , this.textBox1.Text), LocalizedResources.TIPS_TITLE, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                switch (dr)
                {
                    case DialogResult.Yes:
                        this.createFolderSharingInviteButton.PerformClick();
                        break;
                    case DialogResult.No:
                        this.textBox1.Clear();
                        break;
                    case DialogResult.Cancel:
                        return false;
                }
                return string.IsNullOrEmpty(this.textBox1.Text);
            }
            return true;
        }

        /// <summary>
        /// The same ACL object given to LoadACL, with all edits made in this control.
        /// </summary>
        public SandboxACL SandboxACL
        {
            get { return this._originalSandboxACL; }
        }

        public bool HasNewInvitees
        {
            get { return this.hasNewInvitees; }
        }

        public bool IsEmailShare
        {
            get { return _isEmailShared; }
        } 

        /// <summary>
        /// CheckedChanged also fires on the button being unchecked, so only the newly checked
        /// button writes Signed. The same holds for the three handlers below.
        /// </summary>
        private void readOnlyRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (readOnlyRadioButton.Checked)
                this._originalSandboxACL.Signed = SandboxACL.SandboxPermission.READ_ONLY;
        }

        private void writeOnlyRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (writeOnlyRadioButton.Checked)
                this._originalSandboxACL.Signed = SandboxACL.SandboxPermission.WRITE_ONLY;
        }

        private void readwriteRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (readwriteRadioButton.Checked)
                this._originalSandboxACL.Signed = SandboxACL.SandboxPermission.READ_WRITE;
        }

        private void previewRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (previewRadioButton.Checked)
                this._originalSandboxACL.Signed = SandboxACL.SandboxPermission.PREVIEW_ONLY;
        }

        /// <summary>
        /// Move HIDE ALL and SHOW ALL RaidoButton to as user what they want <br/>
        /// </summary>
        /// <param name="isEmailShared">True if is email shared, False if file sharing</param>
        private void MoveGUIRaidoButtonToWorkableMode(bool isEmailShared)
        {
            // Exactly one panel is visible: the invite panel for BEFORE_SIGNED ACLs, and the radio
            // panel otherwise.
            this._isEmailShared = isEmailShared;
            if (isEmailShared)
            {
                this.groupBoxEmailShared.Show();
                this.groupBoxFileShared.Hide();
            }
            else
            {
                this.groupBoxEmailShared.Hide();
                this.groupBoxFileShared.Show();
            }
        }

        /// <summary>
        /// For an email share it sets the lowercase signed member to BEFORE_SIGNED and returns
        /// CheckInputBox's answer, so false means the user cancelled or text is still pending.
        /// Otherwise it empties Users and returns true.
        /// </summary>
        public bool FinishSetup()
        {
            if (IsEmailShare)
            {
                _originalSandboxACL.signed = SandboxACL.SandboxPermission.BEFORE_SIGNED;
                return this.CheckInputBox();
            }
            this._originalSandboxACL.Users.Clear();
            return true;
        }

        /// <summary>
        /// 添加联系人
        /// </summary>
        private void addCollabBtn_Click(object sender, EventArgs e)
        {
            // On OK, each chosen user goes through AddContact's full checks and may show its own
            // warning. Each chosen group goes through AddGroup.
            var selectForm = new ContactSelectForm(this.localContacts);
            if (selectForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                listView1.BeginUpdate();
                foreach (var item in selectForm.SelectedUsers)
                {
                    this.AddContact(item.Key, item.Value);
                }
                foreach (var item in selectForm.SelectedGroups)
                {
                    this.AddGroup(item.Key, item.Value);
                }
                listView1.EndUpdate();
            }
        }

        /// <summary>
        /// Carries a row's account, nick and permission in the row's Tag. Its values are fixed at
        /// construction.
        /// </summary>
        private struct UserPermissionEntry
        {
            private string account;
            private string nick;
            private SandboxACL.SandboxPermission permission;

            public UserPermissionEntry(string account, string nick, SandboxACL.SandboxPermission permission)
            {
                this.account = account;
                this.nick = nick;
                this.permission = permission;
            }

            public string Account
            {
                get { return this.account; }
            }

            public string Nick
            {
                get { return this.nick; }
            }

            public SandboxACL.SandboxPermission Permission
            {
                get { return this.permission; }
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Holds the image list and context menu, so Dispose releases them with the control.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TextBox textBox1;
        private ListView listView1;
        private ColumnHeader columnHeaderName;
        private ColumnHeader columnHeaderPermission;
        private ColumnHeader columnHeaderChange;
        private ImageList permissionImageList;
        private ContextMenuStrip changePermissionContextMenu;
        private ToolStripMenuItem permissionToolStripMenuItem;
        private ToolStripMenuItem readWriteToolStripMenuItem;
        private ToolStripMenuItem readOnlyToolStripMenuItem;
        private ToolStripMenuItem writeOnlyToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private Panel groupBoxEmailShared;
        private Panel groupBoxFileShared;
        private Label signedLabel;
        private RadioButton readwriteRadioButton;
        private RadioButton writeOnlyRadioButton;
        private RadioButton readOnlyRadioButton;
        private Button createFolderSharingInviteButton;
        private Button addCollabBtn;
        private ToolStripMenuItem previewToolStripMenuItem;
        private RadioButton previewRadioButton;
        private ToolStripMenuItem ownerToolStripMenuItem;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and wires the controls. textBox1 Enter, TextChanged and KeyDown go to the
        /// placeholder, search and Enter-key handlers; the list's MouseDown and MouseMove go to the
        /// menu and hover handlers. Columns are name, permission and change, matching sub-item
        /// indexes 0 to 2. The image list holds the images at indexes 0 to 2 that rows pick by
        /// permission.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyncFolderACLControl));
            this.textBox1 = new TextBox();
            this.listView1 = new ListView();
            this.columnHeaderName = new ColumnHeader();
            this.columnHeaderPermission = new ColumnHeader();
            this.columnHeaderChange = new ColumnHeader();
            this.permissionImageList = new ImageList(this.components);
            this.changePermissionContextMenu = new ContextMenuStrip(this.components);
            this.permissionToolStripMenuItem = new ToolStripMenuItem();
            this.readWriteToolStripMenuItem = new ToolStripMenuItem();
            this.readOnlyToolStripMenuItem = new ToolStripMenuItem();
            this.writeOnlyToolStripMenuItem = new ToolStripMenuItem();
            this.previewToolStripMenuItem = new ToolStripMenuItem();
            this.ownerToolStripMenuItem = new ToolStripMenuItem();
            this.deleteToolStripMenuItem = new ToolStripMenuItem();
            this.groupBoxEmailShared = new Panel();
            this.addCollabBtn = new Button();
            this.createFolderSharingInviteButton = new Button();
            this.groupBoxFileShared = new Panel();
            this.previewRadioButton = new RadioButton();
            this.readwriteRadioButton = new RadioButton();
            this.writeOnlyRadioButton = new RadioButton();
            this.readOnlyRadioButton = new RadioButton();
            this.signedLabel = new Label();
            this.changePermissionContextMenu.SuspendLayout();
            this.groupBoxEmailShared.SuspendLayout();
            this.groupBoxFileShared.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, StringTable.DecodeString(102037));
            this.textBox1.ForeColor = Color.Gray;
            this.textBox1.Name = StringTable.DecodeString(102037);
            this.textBox1.TextChanged += new EventHandler(this.textBoxAccount_TextChanged);
            this.textBox1.Enter += new EventHandler(this.autoSuggestTextBox_TextChanged);
            this.textBox1.KeyDown += new KeyEventHandler(this.textBoxAccount_PreviewKeyDown);
            // 
            // listView1
            // 
            resources.ApplyResources(this.listView1, StringTable.DecodeString(102062));
            this.listView1.Columns.AddRange(new ColumnHeader[] {
                this.columnHeaderName,
                this.columnHeaderPermission,
                this.columnHeaderChange});
            this.listView1.FullRowSelect = true;
            this.listView1.HeaderStyle = ColumnHeaderStyle.None;
            this.listView1.MultiSelect = false;
            this.listView1.Name = StringTable.DecodeString(102062);
            this.listView1.SmallImageList = this.permissionImageList;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = View.Details;
            this.listView1.MouseDown += new MouseEventHandler(this.deleteInviteeButton_ListClick);
            this.listView1.MouseMove += new MouseEventHandler(this.listView1_MouseMove);
            // 
            // columnHeaderName
            // 
            resources.ApplyResources(this.columnHeaderName, StringTable.DecodeString(102087));
            // 
            // columnHeaderPermission
            // 
            resources.ApplyResources(this.columnHeaderPermission, StringTable.DecodeString(102128));
            // 
            // columnHeaderChange
            // 
            resources.ApplyResources(this.columnHeaderChange, StringTable.DecodeString(102175));
            // 
            // permissionImageList
            // 
            this.permissionImageList.ImageStream = (ImageListStreamer)resources.GetObject(StringTable.DecodeString(102208));
            this.permissionImageList.TransparentColor = Color.Transparent;
            this.permissionImageList.Images.SetKeyName(0, StringTable.DecodeString(102261));
            this.permissionImageList.Images.SetKeyName(1, StringTable.DecodeString(102288));
            this.permissionImageList.Images.SetKeyName(2, StringTable.DecodeString(102317));
            // 
            // changePermissionContextMenu
            // 
            this.changePermissionContextMenu.Items.AddRange(new ToolStripItem[] {
                this.permissionToolStripMenuItem,
                this.deleteToolStripMenuItem});
            this.changePermissionContextMenu.Name = StringTable.DecodeString(102340);
            resources.ApplyResources(this.changePermissionContextMenu, StringTable.DecodeString(102340));
            // 
            // permissionToolStripMenuItem
            // 
            this.permissionToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.readWriteToolStripMenuItem,
                this.readOnlyToolStripMenuItem,
                this.writeOnlyToolStripMenuItem,
                this.previewToolStripMenuItem,
                this.ownerToolStripMenuItem});
            this.permissionToolStripMenuItem.Name = StringTable.DecodeString(102395);
            resources.ApplyResources(this.permissionToolStripMenuItem, StringTable.DecodeString(102395));
            // 
            // readWriteToolStripMenuItem
            // 
            this.readWriteToolStripMenuItem.Name = StringTable.DecodeString(102452);
            resources.ApplyResources(this.readWriteToolStripMenuItem, StringTable.DecodeString(102452));
            this.readWriteToolStripMenuItem.Click += new EventHandler(this.permissionToolStripMenuItem_manage_Click);
            // 
            // readOnlyToolStripMenuItem
            // 
            this.readOnlyToolStripMenuItem.Name = StringTable.DecodeString(102507);
            resources.ApplyResources(this.readOnlyToolStripMenuItem, StringTable.DecodeString(102507));
            this.readOnlyToolStripMenuItem.Click += new EventHandler(this.permissionToolStripMenuItem1_readOnly_Click);
            // 
            // writeOnlyToolStripMenuItem
            // 
            this.writeOnlyToolStripMenuItem.Name = StringTable.DecodeString(102560);
            resources.ApplyResources(this.writeOnlyToolStripMenuItem, StringTable.DecodeString(102560));
            this.writeOnlyToolStripMenuItem.Click += new EventHandler(this.permissionToolStripMenuItem_writeonly_Click);
            // 
            // previewToolStripMenuItem
            // 
            this.previewToolStripMenuItem.Name = StringTable.DecodeString(102615);
            resources.ApplyResources(this.previewToolStripMenuItem, StringTable.DecodeString(102615));
            this.previewToolStripMenuItem.Click += new EventHandler(this.permissionToolStripMenuItem_manual_Click);
            // 
            // ownerToolStripMenuItem
            // 
            this.ownerToolStripMenuItem.Name = StringTable.DecodeString(102666);
            resources.ApplyResources(this.ownerToolStripMenuItem, StringTable.DecodeString(102666));
            this.ownerToolStripMenuItem.Click += new EventHandler(this.OwnerToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = StringTable.DecodeString(102715);
            resources.ApplyResources(this.deleteToolStripMenuItem, StringTable.DecodeString(102715));
            this.deleteToolStripMenuItem.Click += new EventHandler(this.deleteInvitee_Click);
            // 
            // groupBoxEmailShared
            // 
            this.groupBoxEmailShared.Controls.Add(this.addCollabBtn);
            this.groupBoxEmailShared.Controls.Add(this.createFolderSharingInviteButton);
            this.groupBoxEmailShared.Controls.Add(this.textBox1);
            this.groupBoxEmailShared.Controls.Add(this.listView1);
            resources.ApplyResources(this.groupBoxEmailShared, StringTable.DecodeString(102764));
            this.groupBoxEmailShared.Name = StringTable.DecodeString(102764);
            // 
            // addCollabBtn
            // 
            resources.ApplyResources(this.addCollabBtn, StringTable.DecodeString(102801));
            this.addCollabBtn.Image = LocalizedResources.contacts_list;
            this.addCollabBtn.Name = StringTable.DecodeString(102801);
            this.addCollabBtn.UseVisualStyleBackColor = true;
            this.addCollabBtn.Click += new EventHandler(this.addCollabBtn_Click);
            // 
            // createFolderSharingInviteButton
            // 
            resources.ApplyResources(this.createFolderSharingInviteButton, StringTable.DecodeString(102824));
            this.createFolderSharingInviteButton.Name = StringTable.DecodeString(102824);
            this.createFolderSharingInviteButton.UseVisualStyleBackColor = true;
            this.createFolderSharingInviteButton.Click += new EventHandler(this.createFolderSharingInviteButton_Click);
            // 
            // groupBoxFileShared
            // 
            this.groupBoxFileShared.Controls.Add(this.previewRadioButton);
            this.groupBoxFileShared.Controls.Add(this.readwriteRadioButton);
            this.groupBoxFileShared.Controls.Add(this.writeOnlyRadioButton);
            this.groupBoxFileShared.Controls.Add(this.readOnlyRadioButton);
            this.groupBoxFileShared.Controls.Add(this.signedLabel);
            resources.ApplyResources(this.groupBoxFileShared, StringTable.DecodeString(102847));
            this.groupBoxFileShared.Name = StringTable.DecodeString(102847);
            // 
            // previewRadioButton
            // 
            resources.ApplyResources(this.previewRadioButton, StringTable.DecodeString(102874));
            this.previewRadioButton.Name = StringTable.DecodeString(102874);
            this.previewRadioButton.TabStop = true;
            this.previewRadioButton.UseVisualStyleBackColor = true;
            this.previewRadioButton.CheckedChanged += new EventHandler(this.previewRadioButton_CheckedChanged);
            // 
            // readwriteRadioButton
            // 
            resources.ApplyResources(this.readwriteRadioButton, StringTable.DecodeString(102921));
            this.readwriteRadioButton.Name = StringTable.DecodeString(102921);
            this.readwriteRadioButton.TabStop = true;
            this.readwriteRadioButton.UseVisualStyleBackColor = true;
            this.readwriteRadioButton.CheckedChanged += new EventHandler(this.readwriteRadioButton_CheckedChanged);
            // 
            // writeOnlyRadioButton
            // 
            resources.ApplyResources(this.writeOnlyRadioButton, StringTable.DecodeString(102970));
            this.writeOnlyRadioButton.Name = StringTable.DecodeString(102970);
            this.writeOnlyRadioButton.TabStop = true;
            this.writeOnlyRadioButton.UseVisualStyleBackColor = true;
            this.writeOnlyRadioButton.CheckedChanged += new EventHandler(this.writeOnlyRadioButton_CheckedChanged);
            // 
            // readOnlyRadioButton
            // 
            resources.ApplyResources(this.readOnlyRadioButton, StringTable.DecodeString(103019));
            this.readOnlyRadioButton.Name = StringTable.DecodeString(103019);
            this.readOnlyRadioButton.TabStop = true;
            this.readOnlyRadioButton.UseVisualStyleBackColor = true;
            this.readOnlyRadioButton.CheckedChanged += new EventHandler(this.readOnlyRadioButton_CheckedChanged);
            // 
            // signedLabel
            // 
            resources.ApplyResources(this.signedLabel, StringTable.DecodeString(103066));
            this.signedLabel.Name = StringTable.DecodeString(103066);
            // 
            // SyncFolderACLControl
            // 
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.groupBoxEmailShared);
            this.Controls.Add(this.groupBoxFileShared);
            this.Name = StringTable.DecodeString(103095);
            this.Load += new EventHandler(this.SyncFolderACLControl_Load);
            this.changePermissionContextMenu.ResumeLayout(false);
            this.groupBoxEmailShared.ResumeLayout(false);
            this.groupBoxEmailShared.PerformLayout();
            this.groupBoxFileShared.ResumeLayout(false);
            this.groupBoxFileShared.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
