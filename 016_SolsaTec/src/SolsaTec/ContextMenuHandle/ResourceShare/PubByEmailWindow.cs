/*
 * Shows a dialog that shares one path by email. Recipients are typed into a text box, with
 * suggestions for the segment after the last ASCII or full-width comma, or picked from a contact
 * picker. On send, the text is parsed into deduplicated addresses and group ids and validated. The
 * request is then sent through AccountApi on a LoadingForm worker. A local contact list is loaded
 * at construction and replaced by the server list once a background fetch completes. The window
 * size and the checkbox state are read back at startup and saved on close only when they changed.
 */
namespace SolsaTec.ContextMenuHandle.ResourceShare {
    using App.Resources;
    using SolsaTec.DAO;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    
    
    public class PubByEmailWindow : System.Windows.Forms.Form {
        
        /// <summary>
        /// 可分享的邮件主题内容的字数限制
        /// </summary>
        private const int MAX_CONTENT_SIZE = 2000;

        /// <summary>
        /// 联系人查询结果显示的最大条数
        /// </summary>
        private const int MAX_DISPLAY_COUNT = 10;

        /// <summary>
        /// The cache recent size.
        /// </summary>
        private System.Drawing.Size cached_recent_size;

        /// <summary>
        /// The contacts.
        /// </summary>
        private SolsaTec.Common.ContactList contacts;

        /// <summary>
        /// Contact index box controller
        /// </summary>
        private SuggestionListBox contactIndexBox;

        /// <summary>
        /// If <see cref="cb_isPuberOnly"/> is checked.
        /// </summary>
        private bool cachedIsPuberOnly;
        
        /// <summary>
        /// Full contacts' email addr - id dict.
        /// </summary>
        private Dictionary<string, int> fullContactToId;
        
        /// <summary>
        /// The path.
        /// </summary>
        private readonly SolsaTec.Common.RenleniaPath path;

        /// <summary>
        /// Designer container, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lb_recipient;
        private System.Windows.Forms.TextBox tb_recipient;
        private System.Windows.Forms.CheckBox cb_isPuberOnly;
        private System.Windows.Forms.Label lb_note;
        private System.Windows.Forms.RichTextBox tb_note;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_send;
        private System.Windows.Forms.Label lb_pub_link;
        private System.Windows.Forms.Button btn_my_contacts;

        /// <summary>
        /// InitializeComponent must run first, because the later steps use tb_recipient and
        /// cb_isPuberOnly and read the resource-defined Size. Local contacts are loaded here so
        /// suggestions work before the server fetch started in PubByEmailWindow_Load returns.
        /// </summary>
        public PubByEmailWindow(SolsaTec.Common.RenleniaPath renleniaPath) {
            SyvoNor.Utils.Preconditions.CheckNotNull(renleniaPath);
            this.path = renleniaPath;
            fullContactToId = new Dictionary<string, int>();
            InitializeComponent();
            Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            contactIndexBox = new SuggestionListBox(tb_recipient);
            contactIndexBox.IndexSelected += new SuggestionListBox.ItemActionHandler<int, bool>(ContactIndexBox_IndexSelected);
            // The restored value is also kept in cachedIsPuberOnly, so that Form_FormClosed writes
            // the flag back to EventDb only when the user changed it.
            if (PropertyDAO.GetBool(EventDb.Instance, StringTable.DecodeString(41862), StringTable.DecodeString(175883), false)) {
                cachedIsPuberOnly = true;
                cb_isPuberOnly.Checked = true;
            }
            // Runs after InitializeComponent so the resource-defined Size exists as the fallback.
            readCachedSize();
            // 载入本地保存的联系人
            contacts = new SolsaTec.Common.ContactList();
            contacts.LoadLocalSavedContacts();
            // Send stays disabled until TB_recipient_TextChanged finds its required substring in
            // the recipient text.
            btn_send.Enabled = false;
            tb_recipient.Select();
        }

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(PubByEmailWindow));

        /// <summary>
        /// The string suffix for groups
        /// </summary>
        private static readonly string GROUP_SUFFIX = String.Format(StringTable.DecodeString(176102), LocalizedResources.GROUP);
        
        /// <summary>
        /// 读取保存的窗口大小
        /// </summary>
        private void readCachedSize() {
            // The size is stored as JSON in RenleniaDb; a null result means nothing was saved yet.
            string str = PropertyDAO.GetString(RenleniaDb.Instance, StringTable.DecodeString(41862), StringTable.DecodeString(175676), null);
            if (str != null) {
                try {
                    cached_recent_size = SyvoNor.Utils.JsonUtils.DeserializeObject<System.Drawing.Size>(str);
                } catch (System.Exception e) {
                    // A malformed stored value is only logged, and the method continues.
                    log.Warn(StringTable.DecodeString(175711), e);
                }
                if (cached_recent_size != null) {
                    // initialize size
                    this.Size = cached_recent_size;
                }
                // Returns here so the restored size is not overwritten as the baseline below.
                return;
            }
            // save the default size as cached recent size
            cached_recent_size = this.Size;
        }
        
        private void PubByEmailWindow_Load(object sender, System.EventArgs e) {
            // Appends the file name of the shared path to the resource-defined title.
            this.Text = this.Text + Pri.LongPath.Path.GetFileName(path.ToAbsolutePath());
            // Fetching the contact list from the server blocks, so it runs on a BackgroundWorker
            // to keep the UI thread responsive.
            System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorker_DoWork);
            backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BackgroundWorker_RunWorkerCompleted);
            backgroundWorker.RunWorkerAsync();
        }

        private void Dialog_Shown(object sender, System.EventArgs e) {
            SolsaTec.GUI.RenleniaGUI.ForceTopAndStealFocus(this);
        }

        /// <summary>
        /// Backgrounds the worker_ do work.
        /// </summary>
        /// <param name="sender">The oj.</param>
        /// <param name="e">The event.</param>
        private void BackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            // Runs on a worker thread; any exception from the call is delivered as e.Error in the
            // completion handler.
            e.Result = AccountApi.GetContactList();
        }
        
        /// <summary>
        /// Backgrounds the worker_ run worker completed.
        /// </summary>
        /// <param name="sender">The oj.</param>
        /// <param name="e">The event.</param>
        private void BackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            // On failure the local-only list loaded in the constructor stays in use.
            if (e.Error != null) {
                log.Warn(StringTable.DecodeString(175774), e.Error);
                return;
            }
            // Replaces the list with the server result and then loads the locally saved contacts
            // into it, as the constructor did for its own list.
            this.contacts = (SolsaTec.Common.ContactList)e.Result;
            this.contacts.LoadLocalSavedContacts();
        }
        
        private void TB_recipient_TextChanged(object sender, System.EventArgs e) {
            // Send is enabled only while the text contains a specific substring; the suggestion
            // list is refreshed on every edit.
            btn_send.Enabled = tb_recipient.Text.Contains(StringTable.DecodeString(175869));
            updateContactIndexBox();
        }
        
        /// <summary>
        /// Tab with no suggestion list showing jumps to the note field. Enter while the list is
        /// showing accepts the first suggestion (index 0).
        /// </summary>
        private void TB_recipient_KeyDown(object sender, KeyEventArgs e) {
            if (!this.contactIndexBox.Visible) {
                if (e.KeyCode == Keys.Tab) {
                    this.tb_note.Focus();
                    e.Handled = true;
                }
            }
            if (this.contactIndexBox.Visible) {
                if (e.KeyCode == Keys.Enter) {
                    this.ContactIndexBox_IndexSelected(0, false);
                    e.Handled = true;
                }
            }
        }
        
        /// <summary>
        /// Updates the contact index box.
        /// </summary>
        private void updateContactIndexBox() {
            if (contacts != null) {
                // the sub string behind the last , or ，
                string queryStr;
                int commaIndex = last_comma_index;
                if (commaIndex < 0) {
                    queryStr = tb_recipient.Text.Trim();
                }
                else if (tb_recipient.Text.Length == commaIndex + 1) {
                    queryStr = "";
                }
                else {
                    queryStr = tb_recipient.Text.Substring(commaIndex + 1).Trim();
                }
                //only query string with length >= 1
                if (string.IsNullOrEmpty(queryStr)) {
                    this.contactIndexBox.HideList();
                    return;
                }
                // At most MAX_DISPLAY_COUNT (10) matches are fetched. The list is also stored in
                // Tag so ContactIndexBox_IndexSelected can map an index back to its Contact.
                List<SolsaTec.Common.Contact> contacts = this.contacts.GetContacts(queryStr, MAX_DISPLAY_COUNT);
                this.contactIndexBox.SetItems(contacts.ToArray());
                this.contactIndexBox.Tag = contacts;
                if (contacts.Count >= 0) {
                    this.contactIndexBox.ShowIfAny();
                }
                else {
                    this.contactIndexBox.HideList();
                }
            }
        }

        private void ContactIndexBox_IndexSelected(int clicked_index, bool is_clicking) {
            List<SolsaTec.Common.Contact> tag = this.contactIndexBox.Tag as List<SolsaTec.Common.Contact>;
            if (tag == null || tag.Count <= 0) {
                return;
            }
            SolsaTec.Common.Contact contact = tag[clicked_index];
            int commaIndex = last_comma_index;
            string prestr = "";
            if (commaIndex > 0) {
                prestr = tb_recipient.Text.Substring(0, last_comma_index + 1);
            }
            tb_recipient.Text = prestr + (prestr.Length == 0 ? "" : StringTable.DecodeString(7175)) + contact.ToString() + StringTable.DecodeString(161412);
            tb_recipient.Focus();
            // 将光标脱战到最后一个
            this.tb_recipient.Select(tb_recipient.Text.Length, 0);
        }

        /// <summary>
        /// last coma(,@，) index
        /// </summary>
        int last_comma_index {
            get {
                // Treats both ',' and the full-width '，' as separators; returns -1 when neither is
                // present.
                return this.tb_recipient.Text.LastIndexOfAny(new char[] { ',', '，' }); ;
            }
        }
        
        private void Btn_cancel_Click(object sender, System.EventArgs e) {
            Close();
        }
        
        private void Btn_send_Click(object sender, System.EventArgs e) {
            sendEmail();
        }

        private void sendEmail() {
            SendRequest request = new SendRequest();
            request.Path = this.path;

            // Only a fully empty box is rejected here; other unusable text is caught by the
            // per-item checks below.
            if (String.IsNullOrEmpty(tb_recipient.Text)) {
                System.Windows.Forms.MessageBox.Show(LocalizedResources.DID_NOT_SPECIFIE_RECIPIENT, LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // get recipients string array
            string[] rs = this.tb_recipient.Text.Split(new char[] { ',', '，' });
            Dictionary<string, string> contacts = new Dictionary<string, string>();
            Dictionary<string, int> groups = new Dictionary<string, int>();
            List<string> illegalAddress = new List<string>();
            bool illegalGroup = false;
            foreach (string item in rs) {
                string trimmed = item.Trim();
                if (String.IsNullOrEmpty(trimmed)) {
                    // do not pass
                    continue;
                }
                // CheckState requires the regex to match every non-empty item. Group 1 is the
                // display name and group 2 the address; group 2 is absent for a bare entry.
                Match match = SyvoNor.Utils.StringUtils.EmailListRegex.Match(trimmed);
                SyvoNor.Utils.Preconditions.CheckState(match.Success);
                string displayName = match.Groups[1].Value.Trim();
                string email = match.Groups[2].Value;
                bool hasTrueEmail = match.Groups[2].Success;

                if (hasTrueEmail) {
                    // An item whose address part equals LocalizedResources.GROUP is handled as a
                    // group and never falls through to the address checks.
                    if (email.Equals(LocalizedResources.GROUP)) {
                        // full mailed group
                        string groupName = displayName;
                        int groupId;
                        // fullContactToId is filled only by LB_my_contacts_Click. A group name
                        // that was not picked in this window is reported as illegal, and
                        // illegalGroup switches the warning text.
                        if (!fullContactToId.TryGetValue(groupName, out groupId)) {
                            // group cached but not exist
                            illegalAddress.Add(trimmed);
                            illegalGroup = true;
                        }
                        else if (groups.ContainsKey(groupName)) {
                            continue;
                        }
                        else {
                            groups.Add(groupName, groupId);
                        }
                        continue;
                    }
                }
                if (hasTrueEmail && SyvoNor.Utils.StringUtils.IsEmailAddr(email)) {
                    // full mailed contact
                    string realEmail = email;
                    // Addresses are deduplicated; the first display name seen for an address is
                    // the one kept.
                    if (!contacts.ContainsKey(realEmail)) {
                        contacts.Add(realEmail, displayName);
                    }
                }
                else if (!hasTrueEmail && SyvoNor.Utils.StringUtils.IsEmailAddr(displayName)) {
                    string onlyEmail = displayName;
                    if (!contacts.ContainsKey(onlyEmail)) {
                        contacts.Add(onlyEmail, null);
                    }
                }
                else {
                    illegalAddress.Add(trimmed);
                }
            }
            // Any illegal item aborts the send. The box is rewritten with only the valid groups
            // followed by the valid contacts, so the illegal items disappear and the order can
            // change, letting the user review and resend.
            if (illegalAddress.Count > 0) {
                string addresses = string.Join(LocalizedResources.COMMA, illegalAddress.ToArray());
                System.Windows.Forms.MessageBox.Show(String.Format(illegalGroup ? LocalizedResources.INVALID_GROUP_NAME_PLEASE_SELECT_FROM_CONTACTS : LocalizedResources.INPUT_IS_MAILFORMED, addresses), LocalizedResources.TIPS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                StringBuilder text = new StringBuilder();
                foreach (KeyValuePair<string, int> group in groups) {
                    text.AppendFormat(StringTable.DecodeString(175872), group.Key + GROUP_SUFFIX);

                }
                foreach (KeyValuePair<string, string> contact in contacts) {
                    text.AppendFormat(StringTable.DecodeString(175872), SyvoNor.Utils.StringUtils.GetFriendlyAccoutName(contact.Key, contact.Value));
                }
                this.tb_recipient.Text = text.ToString();
                return;
            }
            // The keys are the deduplicated addresses, and the values are the resolved group ids.
            request.Recipients = contacts.Keys;
            request.GroupIds = groups.Values;
            request.DontShowAgain = cb_isPuberOnly.Checked;
            // Body length is checked only after the recipients pass; over 2000 characters, the
            // send aborts with the recipient text unchanged.
            if (tb_note.Text.Length > MAX_CONTENT_SIZE) {
                System.Windows.Forms.MessageBox.Show(LocalizedResources.EMAIL_BODY_TOO_LONG, LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            request.Body = tb_note.Text;
            // New recipients are saved locally before sending, so they are kept even if the send
            // later fails.
            this.contacts.SaveNewContactsToLocal(request.Recipients);

            //path, recipients, is_pubber_only, email_body, contact_ids

            SolsaTec.GUI.LoadingForm loadingForm = new SolsaTec.GUI.LoadingForm(LocalizedResources.SENDING_EMAIL_PLEASE_WAIT);
            loadingForm.DoWork += new DoWorkEventHandler(this.SendEmail_DoWork);
            loadingForm.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.SendEmail_RunWorkerCompleted);
            // The LoadingForm runs SendEmail_DoWork with the request as its argument and calls
            // SendEmail_RunWorkerCompleted when it finishes.
            loadingForm.Run(request);
        }

        private void SendEmail_DoWork(object sender, DoWorkEventArgs args) {
            SendRequest request = (SendRequest)args.Argument;
            // Runs off the UI thread; a thrown exception, such as a RequestException, arrives as
            // args.Error.
            AccountApi.SendShareEmail(request.Path, request.Recipients, request.DontShowAgain, request.Body, request.GroupIds);
        }

        private void SendEmail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args) {
            // The form can be closed while the send is in progress, so results for a disposed form
            // are ignored.
            if (this.IsDisposed) {
                // this form already closed
                return;
            }
            if (args.Error != null) {
                log.Info(args.Error);
                String message = null;
                // Known RequestException error codes map to specific messages; the group-denial
                // message includes e.Payload. Unknown codes and other exception types fall back to
                // FAILED_TO_CONNECT_TO_SERVER below.
                if (args.Error is SolsaTec.Connection.RequestException) {
                    SolsaTec.Connection.RequestException e = (SolsaTec.Connection.RequestException)args.Error;
                    //free user
                    if (e.ErrorCode.Equals(StringTable.DecodeString(6623)))
                        message = LocalizedResources.DISABLED_FOR_FREE_USER;
                    else if (e.ErrorCode.Equals(StringTable.DecodeString(107848))) {
                        message = String.Format(LocalizedResources.GROUP_SHARING_DENIED, e.Payload);
                    } else if (e.ErrorCode.Equals(StringTable.DecodeString(84632))) {
                        message = String.Format(LocalizedResources.TOO_MANY_RECIPIENTS);
                    } else if (e.ErrorCode.Equals(StringTable.DecodeString(103583))) {
                        //this domain does not allow sharing to other number
                        //这个域设定不允许外部用户
                        message = LocalizedResources.ADMIN_DISABLE_SHAREING_TO_NON_TEAM_NUMBERS;
                    }
                }
                message = message ?? LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                // error dialog
                System.Windows.Forms.MessageBox.Show(message, LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Error);
            } else {
                // On success the form closes first. The success dialog is shown unless its
                // suppression flag is set in RenleniaDb.
                Close();
                // dialog
                if (!PropertyDAO.GetBool(RenleniaDb.Instance, StringTable.DecodeString(41862), StringTable.DecodeString(175504), false)) {
                    PubEmailSendSuccessDialog dialog = new PubEmailSendSuccessDialog();
                    dialog.Show();
                }
            }
        }

        /// <summary>
        /// Checks the link status of the sandbox.
        /// </summary>
        private void LB_pub_link_Click(object sender, System.EventArgs e) {
            SolsaTec.Common.NSSandbox sandbox = this.path.Sandbox;
            // Asks WebLinks whether the link of the path's sandbox is signed, passing the sandbox
            // ID and Magic.
            bool result = WebLinks.IsSandboxLinkSigned(sandbox.ID, sandbox.Magic);
        }

        /// <summary>
        /// Size is saved to RenleniaDb and the checkbox to EventDb, the same stores the constructor
        /// and readCachedSize read from. Each is written only when it differs from its start value.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e) {
            if (!this.Size.Equals(cached_recent_size)) {
                string windowSize = SyvoNor.Utils.JsonUtils.SerializeObject(this.Size);
                PropertyDAO.Save(RenleniaDb.Instance, StringTable.DecodeString(41862), StringTable.DecodeString(175676), windowSize);
            }
            // 如果用勾选状态和刚开始时状态不同时，则用新状态覆盖旧状态
            if (this.cb_isPuberOnly.Checked != cachedIsPuberOnly) {
                PropertyDAO.Save(EventDb.Instance, StringTable.DecodeString(41862), StringTable.DecodeString(175883), cb_isPuberOnly.Checked);
            }
        }

        /// <summary>
        /// 打开联系人选择窗口
        /// </summary>
        private void LB_my_contacts_Click(object sender, System.EventArgs e) {
            // The picker receives the current contact list; nothing changes unless it returns OK.
            SolsaTec.GUI.ContactSelectForm f = new SolsaTec.GUI.ContactSelectForm(this.contacts);
            if (f.ShowDialog() == DialogResult.OK) {
                string textBack = this.tb_recipient.Text;
                System.Text.StringBuilder sb = new StringBuilder(textBack);

                if (!String.IsNullOrEmpty(textBack)) {
                    int backEnd = textBack.LastIndexOfAny(new char[] { ',', ' ' });
                    if (backEnd + 1 != textBack.Length)
                        sb.Append(StringTable.DecodeString(161412));
                }

                Dictionary<string, string> contacts = f.SelectedUsers;
                foreach (KeyValuePair<int, string> group in f.SelectedGroups) {
                    // Records the group name-to-id mapping that sendEmail uses; picking the same
                    // name again overwrites the id.
                    fullContactToId[group.Value] = group.Key;
                    // Groups are written as their name plus GROUP_SUFFIX, and users as friendly
                    // account names, in the same forms that sendEmail parses and rewrites.
                    sb.AppendFormat(StringTable.DecodeString(175872), group.Value + GROUP_SUFFIX);
                }

                foreach (KeyValuePair<string, string> contact in contacts) {
                    sb.AppendFormat(StringTable.DecodeString(175872), SyvoNor.Utils.StringUtils.GetFriendlyAccoutName(contact.Key, contact.Value));
                }
                this.tb_recipient.Text = sb.ToString();
            }
        }

        /// <summary>
        /// Ctrl+Enter triggers a send from any control, even while btn_send is disabled. Returning
        /// true keeps the key from reaching the focused control, such as a new line in the note
        /// box.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            if (keyData == (Keys.Control | Keys.Enter)) {
                // 输入框重载了快捷方式
                this.sendEmail();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout and texts come from the form's resources. KeyPreview is on, and the Load, Shown
        /// and FormClosed handlers are wired here.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PubByEmailWindow));
            this.lb_recipient = new System.Windows.Forms.Label();
            this.tb_recipient = new System.Windows.Forms.TextBox();
            this.cb_isPuberOnly = new System.Windows.Forms.CheckBox();
            this.lb_note = new System.Windows.Forms.Label();
            this.tb_note = new System.Windows.Forms.RichTextBox();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_send = new System.Windows.Forms.Button();
            this.lb_pub_link = new System.Windows.Forms.Label();
            this.btn_my_contacts = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lb_recipient
            // 
            resources.ApplyResources(this.lb_recipient, StringTable.DecodeString(175900));
            this.lb_recipient.Name = StringTable.DecodeString(175900);
            // 
            // tb_recipient
            // 
            resources.ApplyResources(this.tb_recipient, StringTable.DecodeString(175927));
            this.tb_recipient.ForeColor = System.Drawing.SystemColors.WindowText;
            this.tb_recipient.Name = StringTable.DecodeString(175927);
            this.tb_recipient.TextChanged += new System.EventHandler(this.TB_recipient_TextChanged);
            this.tb_recipient.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TB_recipient_KeyDown);
            // 
            // cb_isPuberOnly
            // 
            resources.ApplyResources(this.cb_isPuberOnly, StringTable.DecodeString(175954));
            this.cb_isPuberOnly.Name = StringTable.DecodeString(175954);
            this.cb_isPuberOnly.TabStop = false;
            this.cb_isPuberOnly.UseVisualStyleBackColor = true;
            // 
            // lb_note
            // 
            resources.ApplyResources(this.lb_note, StringTable.DecodeString(175993));
            this.lb_note.Name = StringTable.DecodeString(175993);
            // 
            // tb_note
            // 
            resources.ApplyResources(this.tb_note, StringTable.DecodeString(176010));
            this.tb_note.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tb_note.ForeColor = System.Drawing.SystemColors.WindowText;
            this.tb_note.Name = StringTable.DecodeString(176010);
            // 
            // btn_cancel
            // 
            resources.ApplyResources(this.btn_cancel, StringTable.DecodeString(83794));
            this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_cancel.Name = StringTable.DecodeString(83794);
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.Btn_cancel_Click);
            // 
            // btn_send
            // 
            resources.ApplyResources(this.btn_send, StringTable.DecodeString(176027));
            this.btn_send.Name = StringTable.DecodeString(176027);
            this.btn_send.UseVisualStyleBackColor = true;
            this.btn_send.Click += new System.EventHandler(this.Btn_send_Click);
            // 
            // lb_pub_link
            // 
            resources.ApplyResources(this.lb_pub_link, StringTable.DecodeString(176044));
            this.lb_pub_link.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lb_pub_link.ForeColor = System.Drawing.Color.Blue;
            this.lb_pub_link.Name = StringTable.DecodeString(176044);
            this.lb_pub_link.Click += new System.EventHandler(this.LB_pub_link_Click);
            // 
            // btn_my_contacts
            // 
            resources.ApplyResources(this.btn_my_contacts, StringTable.DecodeString(102801));
            this.btn_my_contacts.Image = LocalizedResources.contacts_list;
            this.btn_my_contacts.Name = StringTable.DecodeString(102801);
            this.btn_my_contacts.UseVisualStyleBackColor = true;
            this.btn_my_contacts.Click += new System.EventHandler(this.LB_my_contacts_Click);
            // 
            // PubByEmailWindow
            // 
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btn_cancel;
            this.Controls.Add(this.btn_my_contacts);
            this.Controls.Add(this.lb_pub_link);
            this.Controls.Add(this.btn_send);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.tb_note);
            this.Controls.Add(this.lb_note);
            this.Controls.Add(this.cb_isPuberOnly);
            this.Controls.Add(this.tb_recipient);
            this.Controls.Add(this.lb_recipient);
            this.KeyPreview = true;
            this.Name = StringTable.DecodeString(176069);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_FormClosed);
            this.Load += new System.EventHandler(this.PubByEmailWindow_Load);
            this.Shown += new System.EventHandler(this.Dialog_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Carries everything the worker thread needs, so SendEmail_DoWork does not read any
        /// controls.
        /// </summary>
        private struct SendRequest {
            public SolsaTec.Common.RenleniaPath Path;
            public ICollection<string> Recipients;
            public bool DontShowAgain;
            public string Body;
            public ICollection<int> GroupIds;
        }
    }
}
