/*
 * Runs a modal picker that gathers users and team groups from two tree views and reports them
 * through SelectedUsers and SelectedGroups after OK. The contacts tab is built at once from the
 * ContactList and can be filtered by a search box. The groups tab loads lazily: one
 * BackgroundWorker fetches a group's data by groupId, starting with 0 for the root. Each result
 * goes through the swappable updateTreeView delegate, first to UpdateRootTreeNodes and then to
 * UpdateGroupNode. Check events on both trees keep three selection dictionaries in step with the
 * checkboxes. When a whole group is checked, it stands in for its descendants, which are dropped
 * from the selections.
 */
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using SolsaTec.GUI.UI;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaTec.GUI {

    public class ContactSelectForm : Form {
        #region Ui Event
        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ContactSelectForm));
        const int TAB_CONTACTS = 0;
        /// <summary>
        /// Set while treeView_AfterCheck changes other nodes' Checked. Those changes raise
        /// AfterCheck again, and the flag makes those nested calls return at once.
        /// </summary>
        private bool _isChecking = false;
        private readonly ContactList contactList;
        TreeNode selectedNode = null;
        readonly BackgroundWorker treeNodeWorker;
        /// <summary>
        /// Holds whichever handler should take the next worker result. Load sets it to
        /// UpdateRootTreeNodes. After a non-null root result it becomes UpdateGroupNode only; after
        /// a null one it ends up empty.
        /// </summary>
        Action<TeamGroupsBean> updateTreeView;
        /// <summary>
        /// The selection dictionaries and the worker are created here, before Load starts the first
        /// fetch.
        /// </summary>
        public ContactSelectForm(ContactList contactList) {
            InitializeComponent();
            Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            this.contactList = contactList;
            selectedAccounts = new Dictionary<string, string>();
            selectedContacts = new Dictionary<string, string>();
            selectedGroupsId = new Dictionary<int, string>();
            treeNodeWorker = new BackgroundWorker();
            treeNodeWorker.DoWork += new DoWorkEventHandler(treeNodeWorker_DoWork);
            treeNodeWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(treeNodeWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs off the UI thread. The argument is a groupId, and 0 asks for the root level, so
        /// only the API call happens here and no control is touched.
        /// </summary>
        void treeNodeWorker_DoWork(object sender, DoWorkEventArgs e) {
            var groupId = (int)e.Argument;
            e.Result = AccountApi.GetTeamGroupInfo(groupId);
        }

        /// <summary>
        /// Runs on the UI thread after each fetch. Recognised server errors either pass null to the
        /// current updateTreeView handler or undo the expand state. Any other error is logged and
        /// rethrown.
        /// </summary>
        private void treeNodeWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // The worker can finish after the dialog has been closed, and touching its controls
            // then would fail.
            if(IsDisposed)
                return;
            TeamGroupsBean teamGroup;
            if(e.Error != null) {
                if(e.Error is RequestException) {
                    RequestException reqE = (RequestException)e.Error;
                    //群组不存在或者已被删除
                    if(reqE.ReturnCode == System.Net.HttpStatusCode.NotFound
                            && reqE.ErrorCode.Equals(RequestErrorCode.TEAM_NOT_EXIST)) {
                        if(logger.IsDebugEnabled) {
                            logger.Debug(STR.KEYWORD_CAUGHT_EXCEPTION, e.Error);
                        }
                        // Null makes UpdateRootTreeNodes show the network panel, or makes
                        // UpdateGroupNode mark the node as loaded with no children.
                        updateTreeView(null);
                        return;
                    }
                    //群组被锁定
                    else if(reqE.ReturnCode == System.Net.HttpStatusCode.Conflict
                            && reqE.ErrorCode.Equals(RequestErrorCode.SHARE_FOLDER_LOCKED)) {
                        if(logger.IsDebugEnabled) {
                            logger.Debug(STR.KEYWORD_CAUGHT_EXCEPTION, e.Error);
                        }
                        MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER);
                        // A null selectedNode means the failed request was the root load started
                        // by Load, so nothing usable remains and the dialog closes.
                        if(selectedNode == null || ((GroupNode)selectedNode.Tag).Group.groupId == 0) {
                            this.Close();
                        }
                        otherGroupsTreeView.Enabled = true;
                        selectedNode = null;
                        return;
                    }
                    //查看者无权限
                    else if(reqE.ReturnCode == System.Net.HttpStatusCode.Unauthorized
                            && reqE.ErrorCode.Equals(RequestErrorCode.NO_PERMISSION_MANAGE_GROUP)) {
                        if(logger.IsDebugEnabled) {
                            logger.Debug(STR.KEYWORD_CAUGHT_EXCEPTION, e.Error);
                        }
                        updateTreeView(null);
                        return;
                    }
                }
                else if(e.Error is RemoteException) {
                    if(logger.IsDebugEnabled) {
                        logger.Debug(STR.KEYWORD_CAUGHT_EXCEPTION, e.Error);
                    }
                    MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER);
                    feedback_info_tb.Text = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                    otherGroupsTreeView.Enabled = true;
                    selectedNode = null;
                    return;
                }
                logger.Error("发生未关联的错误", e.Error);
                // Errors not matched above, including a RequestException with another code, reach
                // this line.
                throw e.Error;
            }
            teamGroup = e.Result as TeamGroupsBean;
            updateTreeView(teamGroup);
        }

        /// <summary>
        /// The root fetch is started here and not in the constructor, so the result cannot arrive
        /// before the form's controls exist.
        /// </summary>
        void ContactSelecetForm_Load(object sender, EventArgs e) {
            updateTreeView += UpdateRootTreeNodes;
            treeNodeWorker.RunWorkerAsync(0);
            if(contactList != null) {
                UpdateContactListTreeView();
            }
        }

        /// <summary>
        /// Handles only the root result. It adds the top-level groups, then removes itself from
        /// updateTreeView so later results go to UpdateGroupNode.
        /// </summary>
        void UpdateRootTreeNodes(TeamGroupsBean teamGroup) {
            if(teamGroup != null) {
                otherGroupsTreeView.Show();
                FillGroupTreeView(teamGroup);
                updateTreeView += UpdateGroupNode;
                if(EndPointManager.Instance.IsForeignHost) {
                    // Index 1 is groupsTabPage, the second page added in InitializeComponent.
                    tabControl.SelectedIndex = 1;
                }
            }
            else {
                networkErrPanel.Show();
            }
            feedback_info_tb.Hide();
            updateTreeView -= UpdateRootTreeNodes;
        }

        /// <summary>
        /// Builds a new merged dictionary on each call. Group-tab members overwrite contact-tab
        /// accounts with the same key; for example, accounts {x: "A"} and contacts {x: "B"} give
        /// {x: "B"}.
        /// </summary>
        public Dictionary<string, string> SelectedUsers {
            get {
                var sum = new Dictionary<string, string>(selectedAccounts.Count + selectedContacts.Count);
                foreach(var item in selectedAccounts) {
                    sum.Add(item.Key, item.Value);
                }
                foreach(var item in selectedContacts) {
                    sum[item.Key] = item.Value;
                }
                return sum;
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, and treeView_AfterCheck edits selectedGroupsId
        /// through this property.
        /// </summary>
        public Dictionary<int, string> SelectedGroups {
            get {
                return selectedGroupsId;
            }
        }

        void ok_btn_Click(object sender, EventArgs e) {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        void cancel_btn_Click(object sender, EventArgs e) {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Every group except groupId 0 gets a placeholder child. The placeholder makes the tree
        /// draw an expand glyph, so BeforeExpand fires and the real children can be fetched. Its
        /// Tag stays null, which SelectedChildren handles.
        /// </summary>
        private TreeNode InitTreeNode(TeamGroupsBean.Group group) {
            var rootNode = new TreeNode(group.name);
            if(group.groupId != 0) {
                //add dummy node
                var dummyNode = rootNode.Nodes.Add(LocalizedResources.LOADING);
            }
            rootNode.Tag = new GroupNode(group);

            if(!group.canShare) {
                rootNode.ForeColor = Color.Gray;
            }

            return rootNode;
        }

        /// <summary>
        /// The Member itself is the tag, which is how the check handlers tell members from
        /// GroupNode-tagged groups.
        /// </summary>
        private TreeNode InitTreeNode(TeamGroupsBean.Member group) {
            var rootNode = new TreeNode(StringUtils.GetFriendlyAccoutName(group.email, group.nickName)) {
                Tag = group
            };

            return rootNode;
        }

        /// <summary>
        /// Children load lazily: the first expand of an unloaded group starts one fetch for its
        /// groupId. The tree is disabled until the result or a handled error enables it again, which keeps a
        /// second expand from reaching the busy worker or replacing selectedNode.
        /// </summary>
        void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
            var node = e.Node;
            GroupNode tag = (GroupNode)node.Tag;
            if(tag.isLoaded) {
                return;
            }
            Preconditions.CheckState(!treeNodeWorker.IsBusy, "工作线程正忙");
            Preconditions.CheckState(selectedNode == null, "如果获取该节点的子节点未完成，但是该节点又被再次展开的话，主界面会崩");
            node.TreeView.Enabled = false;
            int groupId = tag.Group.groupId;
            // selectedNode records which node the pending result belongs to. UpdateGroupNode
            // clears it, and the RunWorkerCompleted error paths read and clear it.
            selectedNode = node;
            treeNodeWorker.RunWorkerAsync(groupId);
        }

        /// <summary>
        /// Only the root's subGroups become top-level nodes, and each one is unloaded until it is
        /// first expanded.
        /// </summary>
        private void FillGroupTreeView(TeamGroupsBean teamGroup) {
            otherGroupsTreeView.BeginUpdate();

            if(teamGroup != null) {
                foreach(var g in teamGroup.subGroups) {
                    var node = InitTreeNode(g);
                    var index = otherGroupsTreeView.Nodes.Add(node);
                }
            }

            otherGroupsTreeView.EndUpdate();
        }

        /// <summary>
        /// Fills the node saved in selectedNode with its fetched subgroups and members, and a null
        /// result leaves it empty. Both preconditions throw if that node was lost or already filled
        /// in the meantime.
        /// </summary>
        void UpdateGroupNode(TeamGroupsBean teamGroup) {
            Preconditions.CheckState(selectedNode != null, "请求数据完成, 但是被展开的节点真是空指针, 整个事件循环过程期间发生了什么");

            GroupNode tag = (GroupNode)selectedNode.Tag;

            Preconditions.CheckState(!tag.isLoaded, "请求数据完成, 但是被展开的节点已被读取, 整个事件循环过程期间发生了什么");

            otherGroupsTreeView.BeginUpdate();
            // Removes the placeholder added by InitTreeNode before the real children go in.
            selectedNode.Nodes.Clear();

            if(teamGroup != null) {
                var subGroups = teamGroup.subGroups;
                var groupUsers = teamGroup.members;
                foreach(var g in subGroups) {
                    var node = InitTreeNode(g);
                    // A group checked before its children were loaded stands for all of them, so
                    // new subgroups and members start checked as well.
                    if(selectedNode.Checked) {
                        node.Checked = true;
                    }
                    var index = selectedNode.Nodes.Add(node);
                }
                if(groupUsers != null) {
                    foreach(var user in groupUsers) {
                        TreeNode node = InitTreeNode(user);

                        GroupNode parentGroup = selectedNode.Tag as GroupNode;
                        if(parentGroup != null) {
                            if(!parentGroup.Group.canShare) {
                                node.ForeColor = Color.Gray;
                            }
                        }
                        if(selectedNode.Checked) {
                            node.Checked = true;
                        }
                        var index = selectedNode.Nodes.Add(node);
                    }
                }
            }
            // Re-enables the tree that treeView_BeforeExpand disabled. Together with clearing
            // selectedNode below, this allows the next expand.
            otherGroupsTreeView.Enabled = true;

            otherGroupsTreeView.EndUpdate();

            tag.isLoaded = true;
            selectedNode.Tag = tag;
            selectedNode = null;
        }

        /// <summary>
        /// Keeps the group-tab selections consistent with the checkboxes. A checked group is
        /// recorded alone, without its descendants. Unchecking any node under a checked group
        /// breaks that group into its still-checked parts.
        /// </summary>
        void treeView_AfterCheck(Object sender, TreeViewEventArgs e) {
            if(_isChecking) {
                return;
            }
            var thisNode = e.Node;
            var thisNodeTag = thisNode.Tag;
            _isChecking = true;
            otherGroupsTreeView.BeginUpdate();
            // A member's tag is a Member, and the code relies on its parent being a GroupNode.
            if(thisNodeTag is TeamGroupsBean.Member) {
                var thisMember = (TeamGroupsBean.Member)thisNodeTag;
                var parentGroup=thisNode.Parent.Tag as GroupNode;
                if(parentGroup != null && parentGroup.Group.canShare) {
                    if(thisNode.Checked) {
                        if(!selectedContacts.ContainsKey(thisMember.email)) {
                            selectedContacts.Add(thisMember.email, thisMember.nickName);
                        }
                    }
                    else {
                        // Example: group G is checked with members m1 and m2 both checked.
                        // Unchecking m1 unchecks G and drops it from the groups. Re-scanning G's
                        // children adds m2 to selectedContacts, and then m1 is removed.
                        SelectedParentsAndSelf(thisNode);
                        if(selectedContacts.ContainsKey(thisMember.email)) {
                            var b = selectedContacts.Remove(thisMember.email);
                        }
                    }
                }
                else {
                    // Under a group that cannot share, the change is reversed. The AfterCheck this
                    // raises returns early because _isChecking is set.
                    thisNode.Checked = !thisNode.Checked;
                }
            }
            else {
                var thisGroup = ((GroupNode)thisNodeTag).Group;
                if(thisGroup.canShare) {
                    if(thisNode.Checked) {
                        // Descendants are checked and removed from the selections first, so that
                        // only the group itself is recorded.
                        SelectedChildren(thisNode, true);
                        if(!SelectedGroups.ContainsKey(thisGroup.groupId)) {
                            SelectedGroups.Add(thisGroup.groupId, thisGroup.name);
                        }
                    }
                    else {
                        // The upward pass records the children that are still checked, then
                        // SelectedChildren unchecks them and removes those same entries. That
                        // leaves nothing below this group selected.
                        SelectedParentsAndSelf(thisNode);
                        SelectedChildren(thisNode, false);

                        if(SelectedGroups.ContainsKey(thisGroup.groupId)) {
                            SelectedGroups.Remove(thisGroup.groupId);
                        }
                    }
                }
                else {
                    thisNode.Checked = !thisNode.Checked;
                }
            }
            _isChecking = false;
            otherGroupsTreeView.EndUpdate();
        }

        /// <summary>
        /// Sets every descendant to status and always removes descendant groups and members from
        /// the selections, whether status is true or false. It recurses into subgroups, but not
        /// into placeholder nodes with null tags.
        /// </summary>
        void SelectedChildren(TreeNode node, bool status) {
            foreach(TreeNode childNode in node.Nodes) {
                var childNodeTag = childNode.Tag;
                if(childNodeTag == null) {
                    childNode.Checked = status;
                }
                else {
                    if(childNodeTag is TeamGroupsBean.Member) {
                        var m = (TeamGroupsBean.Member)childNodeTag;
                        childNode.Checked = status;
                        if(selectedContacts.ContainsKey(m.email)) {
                            var b = selectedContacts.Remove(m.email);
                        }
                    }
                    else {
                        var g = childNodeTag as GroupNode;
                        if(g != null) {
                            int groupId = g.Group.groupId;
                            if(SelectedGroups.ContainsKey(groupId)) {
                                SelectedGroups.Remove(groupId);
                            }
                        }
                        childNode.Checked = status;
                        SelectedChildren(childNode, status);
                    }
                }
            }
        }

        /// <summary>
        /// First copies each direct child's checkbox state into the selections. Then, if the parent
        /// is checked, it unchecks the parent, drops it from the groups and repeats one level up.
        /// This stops at the first unchecked ancestor or at the root.
        /// </summary>
        void SelectedParentsAndSelf(TreeNode node) {
            foreach(TreeNode childNode in node.Nodes) {
                var childNodeTag = childNode.Tag;
                if(childNodeTag != null) {
                    if(childNodeTag is GroupNode) {
                        var group = ((GroupNode)childNodeTag).Group;
                        if(childNode.Checked) {
                            if(!SelectedGroups.ContainsKey(group.groupId)) {
                                SelectedGroups.Add(group.groupId, group.name);
                            }
                        }
                        else {
                            if(SelectedGroups.ContainsKey(group.groupId)) {
                                SelectedGroups.Remove(group.groupId);
                            }
                        }
                    }
                    else {
                        var member = (TeamGroupsBean.Member)childNodeTag;
                        if(childNode.Checked) {
                            if(!selectedContacts.ContainsKey(member.email)) {
                                selectedContacts.Add(member.email, member.nickName);
                            }
                        }
                        else {
                            if(selectedContacts.ContainsKey(member.email)) {
                                var b = selectedContacts.Remove(member.email);
                            }
                        }
                    }
                }
            }

            var parentNode = node.Parent;
            if(parentNode != null) {
                if(parentNode.Checked) {
                    parentNode.Checked = false;
                    var parentTag = parentNode.Tag as GroupNode;
                    if(parentTag != null) {
                        if(SelectedGroups.ContainsKey(parentTag.Group.groupId)) {
                            var b = SelectedGroups.Remove(parentTag.Group.groupId);
                        }
                    }
                    SelectedParentsAndSelf(parentNode);
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the contacts tab from the grouped contact list. Each key becomes a parent node
        /// with its contacts beneath it. Checks come from selectedAccounts, so picks survive a
        /// search and then clearing it.
        /// </summary>
        void UpdateContactListTreeView() {
            var contacts = contactList.GetContacts();
            contactTreeView.BeginUpdate();
            contactTreeView.Nodes.Clear();
            foreach(var item in contacts) {
                var group = item;
                var key = group.Key;
                var value = group.Value;
                if(value != null) {
                    // The parent's tag is a made-up Contact whose account ends in
                    // NUTSTRO_GroupERNAME. This lets contactTreeView_AfterCheck treat it as a
                    // whole group and not as a person.
                    TreeNode virtualNode = new TreeNode(key) {
                        Tag = GetVirtualContact(key),
                    };
                    contactTreeView.Nodes.Add(virtualNode);
                    foreach(var c in value) {
                        TreeNode contactNode = new TreeNode(c.ToString()) {
                            Checked = selectedAccounts.ContainsKey(c.Account),
                            Tag = c
                        };
                        virtualNode.Nodes.Add(contactNode);
                    }
                }
            }

            contactTreeView.EndUpdate();
        }

        /// <summary>
        /// Does nothing without a contact list. Blank text after trimming restores the grouped
        /// view. Otherwise it shows a flat list of matches.
        /// </summary>
        void searchContactTextBox_TextChanged(object sender, EventArgs e) {
            if(contactList == null) {
                return;
            }

            string s = searchContactTextBox.Text.Trim();
            if(string.IsNullOrEmpty(s)) {
                UpdateContactListTreeView();
                return;
            }

            // Search results are added without parent nodes, and they start unchecked whatever
            // selectedAccounts holds.
            List<Contact> clist = contactList.GetContacts(s, -1);
            contactTreeView.BeginUpdate();
            contactTreeView.Nodes.Clear();
            foreach(var c in clist) {
                TreeNode contactNode = new TreeNode() {
                    Text = c.ToString(),
                    Tag = c,
                    Checked = false
                };
                contactTreeView.Nodes.Add(contactNode);
            }
            contactTreeView.EndUpdate();
        }

        void helpLinkLabel_Click(object sender, EventArgs e) {
            bool opened = WebLinks.OpenHelpLinkE();
        }

        /// <summary>
        /// Accounts checked on the contacts tab, keyed by Contact.Account, with the nickname as
        /// value.
        /// </summary>
        readonly Dictionary<string, string> selectedAccounts;
        /// <summary>
        /// Members checked individually on the groups tab, keyed by email, with the nickname as
        /// value.
        /// </summary>
        readonly Dictionary<string, string> selectedContacts;
        /// <summary>
        /// Groups checked as a whole, keyed by groupId, with the group name as value.
        /// </summary>
        readonly Dictionary<int, string> selectedGroupsId;
        const String NUTSTRO_GroupERNAME = "@renlenia_group.com";

        /// <summary>
        /// True for the parent nodes made by GetVirtualContact, because their accounts end in this
        /// suffix.
        /// </summary>
        private bool IsEnterprise(Contact contact) {
            return contact.Account.EndsWith(NUTSTRO_GroupERNAME);
        }

        private Contact GetVirtualContact(string email) {
            return new Contact(email, email + NUTSTRO_GroupERNAME);
        }

        /// <summary>
        /// The ContainsKey checks make this idempotent, so the repeated calls caused by cascading
        /// AfterCheck events add or remove an account only once.
        /// </summary>
        private void SelectedContact(Contact c, bool status) {
            if(status) {
                if(!selectedAccounts.ContainsKey(c.Account)) {
                    selectedAccounts.Add(c.Account, c.NickName);
                }
            }
            else {
                if(selectedAccounts.ContainsKey(c.Account)) {
                    selectedAccounts.Remove(c.Account);
                }
            }
        }

        /// <summary>
        /// A parent node is never stored itself, only its children. A plain contact updates
        /// selectedAccounts directly. Nodes without a Contact tag are ignored.
        /// </summary>
        void contactTreeView_AfterCheck(object sender, TreeViewEventArgs e) {
            var thisNode = e.Node;
            Contact c = e.Node.Tag as Contact;
            if(c != null) {
                if(IsEnterprise(c)) {
                    // Setting each child's Checked raises AfterCheck for that child as well, which
                    // calls SelectedContact again with the same status.
                    foreach(TreeNode tn in thisNode.Nodes) {
                        tn.Checked = thisNode.Checked;
                        var contact = tn.Tag as Contact;
                        SelectedContact(contact, thisNode.Checked);
                    }
                }
                else {
                    SelectedContact(c, thisNode.Checked);
                }
            }
        }

        private IContainer components;
        private Button ok_btn;
        private Button cancel_btn;
        private TabControl tabControl;
        private TabPage contactsTabPage;
        private PicButton searchPicButton;
        private TextBox searchContactTextBox;
        private TabPage groupsTabPage;
        private Label feedback_info_tb;
        private Panel networkErrPanel;
        private Label helpLinkLabel;
        private Label networkErrTipLabel;
        private ExLabel networkErrExLabel;
        private SingleClickTreeView otherGroupsTreeView;
        private SingleClickTreeView contactTreeView;

        /// <summary>
        /// Frees the designer container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires every handler, including Load, which starts the root
        /// fetch. Control names and resource keys come from StringTable ids, and contactsTabPage is
        /// added before groupsTabPage, which fixes the tab indexes.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ContactSelectForm));
            this.ok_btn = new Button();
            this.cancel_btn = new Button();
            this.tabControl = new TabControl();
            this.contactsTabPage = new TabPage();
            this.contactTreeView = new SingleClickTreeView();
            this.searchPicButton = new PicButton();
            this.searchContactTextBox = new TextBox();
            this.groupsTabPage = new TabPage();
            this.feedback_info_tb = new Label();
            this.networkErrPanel = new Panel();
            this.helpLinkLabel = new Label();
            this.networkErrTipLabel = new Label();
            this.networkErrExLabel = new ExLabel();
            this.otherGroupsTreeView = new SingleClickTreeView();
            this.tabControl.SuspendLayout();
            this.contactsTabPage.SuspendLayout();
            this.groupsTabPage.SuspendLayout();
            this.networkErrPanel.SuspendLayout();
            this.SuspendLayout();

            resources.ApplyResources(this.ok_btn, StringTable.DecodeString(83781));
            this.ok_btn.Name = StringTable.DecodeString(83781);
            this.ok_btn.UseVisualStyleBackColor = true;
            this.ok_btn.Click += new EventHandler(this.ok_btn_Click);

            resources.ApplyResources(this.cancel_btn, StringTable.DecodeString(83794));
            this.cancel_btn.Name = StringTable.DecodeString(83794);
            this.cancel_btn.UseVisualStyleBackColor = true;
            this.cancel_btn.Click += new EventHandler(this.cancel_btn_Click);

            resources.ApplyResources(this.tabControl, StringTable.DecodeString(83815));
            this.tabControl.Controls.Add(this.contactsTabPage);
            this.tabControl.Controls.Add(this.groupsTabPage);
            this.tabControl.Name = StringTable.DecodeString(83815);
            this.tabControl.SelectedIndex = 0;

            this.contactsTabPage.Controls.Add(this.contactTreeView);
            this.contactsTabPage.Controls.Add(this.searchPicButton);
            this.contactsTabPage.Controls.Add(this.searchContactTextBox);
            resources.ApplyResources(this.contactsTabPage, StringTable.DecodeString(83836));
            this.contactsTabPage.Name = StringTable.DecodeString(83836);
            this.contactsTabPage.UseVisualStyleBackColor = true;

            this.contactTreeView.CheckBoxes = true;
            resources.ApplyResources(this.contactTreeView, StringTable.DecodeString(83859));
            this.contactTreeView.Name = StringTable.DecodeString(83859);
            this.contactTreeView.AfterCheck += new TreeViewEventHandler(this.contactTreeView_AfterCheck);

            resources.ApplyResources(this.searchPicButton, StringTable.DecodeString(83886));
            this.searchPicButton.BackColor = Color.Transparent;
            this.searchPicButton.BackgroundImage = LocalizedResources.search_icon;
            this.searchPicButton.FlatAppearance.BorderSize = 0;
            this.searchPicButton.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.searchPicButton.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.searchPicButton.HoverImage = null;
            this.searchPicButton.Name = StringTable.DecodeString(83886);
            this.searchPicButton.NormalImage = LocalizedResources.search_icon;
            this.searchPicButton.PressImage = null;
            this.searchPicButton.UseVisualStyleBackColor = true;

            resources.ApplyResources(this.searchContactTextBox, StringTable.DecodeString(83907));
            this.searchContactTextBox.Name = StringTable.DecodeString(83907);
            this.searchContactTextBox.TextChanged += new EventHandler(this.searchContactTextBox_TextChanged);

            this.groupsTabPage.Controls.Add(this.feedback_info_tb);
            this.groupsTabPage.Controls.Add(this.networkErrPanel);
            this.groupsTabPage.Controls.Add(this.otherGroupsTreeView);
            resources.ApplyResources(this.groupsTabPage, StringTable.DecodeString(83928));
            this.groupsTabPage.Name = StringTable.DecodeString(83928);
            this.groupsTabPage.UseVisualStyleBackColor = true;

            resources.ApplyResources(this.feedback_info_tb, StringTable.DecodeString(83947));
            this.feedback_info_tb.Name = StringTable.DecodeString(83947);

            this.networkErrPanel.Controls.Add(this.helpLinkLabel);
            this.networkErrPanel.Controls.Add(this.networkErrTipLabel);
            this.networkErrPanel.Controls.Add(this.networkErrExLabel);
            resources.ApplyResources(this.networkErrPanel, StringTable.DecodeString(83970));
            this.networkErrPanel.Name = StringTable.DecodeString(83970);

            resources.ApplyResources(this.helpLinkLabel, StringTable.DecodeString(83995));
            this.helpLinkLabel.Cursor = Cursors.Hand;
            this.helpLinkLabel.ForeColor = Color.Blue;
            this.helpLinkLabel.Name = StringTable.DecodeString(83995);
            this.helpLinkLabel.Click += new EventHandler(this.helpLinkLabel_Click);

            resources.ApplyResources(this.networkErrTipLabel, StringTable.DecodeString(84024));
            this.networkErrTipLabel.Name = StringTable.DecodeString(84024);

            resources.ApplyResources(this.networkErrExLabel, StringTable.DecodeString(82486));
            this.networkErrExLabel.Name = StringTable.DecodeString(82486);

            resources.ApplyResources(this.otherGroupsTreeView, StringTable.DecodeString(84037));
            this.otherGroupsTreeView.CheckBoxes = true;
            this.otherGroupsTreeView.Name = StringTable.DecodeString(84037);
            this.otherGroupsTreeView.PathSeparator = StringTable.DecodeString(6023);
            this.otherGroupsTreeView.AfterCheck += new TreeViewEventHandler(this.treeView_AfterCheck);
            this.otherGroupsTreeView.BeforeExpand += new TreeViewCancelEventHandler(this.treeView_BeforeExpand);

            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.cancel_btn);
            this.Controls.Add(this.ok_btn);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Name = StringTable.DecodeString(84058);
            this.Load += new EventHandler(this.ContactSelecetForm_Load);
            this.tabControl.ResumeLayout(false);
            this.contactsTabPage.ResumeLayout(false);
            this.contactsTabPage.PerformLayout();
            this.groupsTabPage.ResumeLayout(false);
            this.networkErrPanel.ResumeLayout(false);
            this.networkErrPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The tag of each group node. isLoaded is set to true only by UpdateGroupNode, after the
        /// node's children are in place, so later expands skip the fetch.
        /// </summary>
        private class GroupNode {
            public bool isLoaded;
            public readonly TeamGroupsBean.Group Group;

            public GroupNode(TeamGroupsBean.Group group) {
                isLoaded = false;
                Group = group;
            }
        }
    }
}
