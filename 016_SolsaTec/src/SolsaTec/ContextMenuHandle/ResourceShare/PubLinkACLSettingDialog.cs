/*
 * Shows and edits the sharing settings of one published link: who may open it, when it expires, an
 * optional password, and the download and upload switches. The constructor copies the given
 * PublishedObjectInfo into the controls, and each control's change handler writes straight back
 * into that same object. The Load handler fetches the contact list in the background. On OK, the
 * authorized-user text is first parsed by ProcessContacts, then AccountApi.Publish sends the
 * object from a LoadingForm worker. The returned info becomes PubObjInfo and the dialog closes
 * with OK; server errors are shown in a message box and the dialog stays open.
 */
using Renlenia.Common.Exceptions;
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SolsaTec.GUI.UI;
using SolsaTec.Shared;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
namespace SolsaTec.ContextMenuHandle.ResourceShare
{
    public class PubLinkACLSettingDialog : Form
    {
        /// <summary>
        /// Used only when the background contact-list fetch fails.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(PubLinkACLSettingDialog));
        /// <summary>
        /// Cap on distinct user addresses in the authorized list; ProcessContacts does not count
        /// group lines toward it.
        /// </summary>
        private const int MaxUserCount = 100;
        /// <summary>
        /// Suffix appended to a group name on its own line in textContacts; it embeds
        /// LocalizedResources.GROUP, which ProcessContacts compares against to recognise group
        /// lines.
        /// </summary>
        private static readonly String DELIMITER = StringTable.DecodeString(177515) + LocalizedResources.GROUP + StringTable.DecodeString(177518);
        private ContactList _contactList;
        private readonly RenleniaPath _renleniaPath;
        private SolsaTec.Common.PublishedObjectInfo _pubObjInfo;
        /// <summary>
        /// Group name to group id, filled from the existing ACL and from contact selection;
        /// ProcessContacts rejects any group line whose name is not a key here.
        /// </summary>
        private readonly Dictionary<String, int> _groups;

        public PubLinkACLSettingDialog(RenleniaPath renleniaPath, SolsaTec.Common.PublishedObjectInfo pubObjInfo)
        {
            // Both arguments are required because InitializeAfterComponent reads them right after
            // the designer controls exist.
            Preconditions.CheckNotNull(renleniaPath);
            Preconditions.CheckNotNull(pubObjInfo);
            this._renleniaPath = renleniaPath;
            this._pubObjInfo = pubObjInfo;
            this._groups = new Dictionary<string, int>();
            InitializeComponent();
            // Must run after InitializeComponent, since it fills and configures the
            // designer-created controls.
            InitializeAfterComponent();
        }

        private void InitializeAfterComponent()
        {
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));

            _contactList = new ContactList();
            _contactList.LoadLocalSavedContacts();

            // The combo holds two or three items depending on team policy, and
            // comboBoxACL_SelectedIndexChanged maps indexes 0, 1 and 2 to SIGNIN_USER, AUTHORIZED
            // and PUBLIC in both layouts.
            if (_pubObjInfo.ShareOutOfTeamDisabled)
            {
                comboBoxACL.Items.Clear();
                comboBoxACL.Items.Add(LocalizedResources.SHARE_SCOPE_ALL_TEAM_MEMBERS);
                comboBoxACL.Items.Add(LocalizedResources.SHARE_SCOPE_AUTHORIZED_USER);
            }
            else {
                comboBoxACL.Items.Clear();
                comboBoxACL.Items.Add(LocalizedResources.SHARE_SCOPE_ALL_RENLENIA_USER);
                comboBoxACL.Items.Add(LocalizedResources.SHARE_SCOPE_AUTHORIZED_USER);
                comboBoxACL.Items.Add(LocalizedResources.SHARE_SCOPE_ANYONE);
            }

            // Places panel1 10 pixels inside panelACLControl's corner so it occupies the same area
            // when that panel is hidden.
            this.panel1.Location = new Point(this.panelACLControl.Location.X + 10,
                this.panelACLControl.Location.Y + 10);

            // Setting SelectedIndex here also fires comboBoxACL_SelectedIndexChanged, which writes
            // the matching ACL back to _pubObjInfo and sets panel visibility again.
            switch (_pubObjInfo.ACL)
            {
                case WebACL.ACL.SIGNIN_USER:
                    this.comboBoxACL.SelectedIndex = 0;
                    this.panelACLControl.Visible = true;
                    this.panelACLControl.Enabled = false;
                    this.panel1.Visible = false;
                    break;
                // Existing groups are registered in _groups and listed first with DELIMITER, then
                // plain ACL entries one per line, so ProcessContacts can parse the same text back.
                case WebACL.ACL.AUTHORIZED:
                    this.comboBoxACL.SelectedIndex = 1;
                    this.panelACLControl.Visible = true;
                    this.panelACLControl.Enabled = true;
                    this.panel1.Visible = false;
                    var sb = new StringBuilder();
                    if (_pubObjInfo.Groups != null)
                    {
                        foreach (var g in _pubObjInfo.Groups)
                        {
                            _groups.Add(g.name, g.gid);
                            sb.AppendLine(g.name + DELIMITER);
                        }
                    }

                    if (_pubObjInfo.Aclist != null)
                    {
                        foreach (var a in _pubObjInfo.Aclist)
                        {
                            sb.AppendLine(a);
                        }
                    }

                    this.textContacts.Text = sb.ToString();
                    break;
                // Index 2 exists only when out-of-team sharing is allowed; otherwise nothing is
                // selected in this branch.
                case WebACL.ACL.PUBLIC:
                    if (!_pubObjInfo.ShareOutOfTeamDisabled) {
                        this.comboBoxACL.SelectedIndex = 2;
                        this.panelACLControl.Visible = false;
                        if (!SyncSession.GetInstance().IsOnline)
                        {
                            this.panel1.Show();
                        }
                    }
                    break;
                default:
                    // Any ACL value outside the three handled ones stops the dialog with a
                    // FatalException.
                    throw new FatalException(StringTable.DecodeString(176699));
            }

            // A positive expiry moves the form to the custom-expiry choice;
            // radioButtonChooseExpire_CheckedChanged is what copies that expiry into the picker.
            if (_pubObjInfo.ExpireMillsSinceEpoch > 0)
            {
                radioButtonChooseExpire.Select();
            }

            if (!string.IsNullOrEmpty(_pubObjInfo.Password))
            {
                this.buttonGen.Visible = false;
                this.textBoxPassword.Visible = true;
                this.textBoxPassword.Text = _pubObjInfo.Password;
                this.linkChangePassword.Text = LocalizedResources.REMOVE_PASSWORD;
            }

            // The switch is inverted relative to the flag: ON means downloads are disabled.
            this.switchDownload.ToggleState =
                _pubObjInfo.DownloadDisabled ? ToogleSwitch.ToggleButtonState.ON :
                    ToogleSwitch.ToggleButtonState.OFF;

            this.switchUpload.ToggleState =
                _pubObjInfo.EnableUpload ? ToogleSwitch.ToggleButtonState.ON :
                    ToogleSwitch.ToggleButtonState.OFF;

            // Upload is offered only when the sandbox grants write capability on this path;
            // otherwise its label and switch are hidden.
            if (!SandboxACL.HasWriteCap(SandboxRegistry.Instance.GetContext(_renleniaPath.Sandbox).GetPathCaps(_renleniaPath)))
            {
                this.label6.Visible = false;
                this.switchUpload.Visible = false;
            }

            // Evaluated once at setup, so the picker cannot go earlier than the moment the dialog
            // was built.
            this.datetimepickerExpire.MinDate = DateTime.Now;
        }

        /// <summary>
        /// Replaces the locally loaded contact list with the server's list plus local contacts. The
        /// completion handler runs on the UI thread, because the worker is started from it. On
        /// failure the list built in InitializeAfterComponent is kept.
        /// </summary>
        private void PubLinkACLSettingDialog_Load(object sender, EventArgs e)
        {
            var loaderWorker = new BackgroundWorker();
            loaderWorker.DoWork +=
                (asender, arg) =>
                {
                    arg.Result = AccountApi.GetContactList();
                };
            loaderWorker.RunWorkerCompleted +=
                (asender, arg) =>
                {
                    if (arg.Error != null)
                    {
                        logger.Warn("获取contactlist失败,直接使用空的contatlist.", arg.Error);
                        return;
                    }
                    _contactList = (ContactList)arg.Result;
                    _contactList.LoadLocalSavedContacts();
                };
            loaderWorker.RunWorkerAsync();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Only the authorized-user choice (index 1) needs its text parsed into Aclist and Groups;
        /// if validation fails the dialog stays open.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (this.comboBoxACL.SelectedIndex == 1)
            {
                if (!ProcessContacts())
                {
                    return;
                }
            }

            var loading = new LoadingForm(LocalizedResources.CONFIGURING_PLEASE_WAIT);
            loading.DoWork +=
                (asender, arg) =>
                {
                    arg.Result = AccountApi.Publish(_renleniaPath, _pubObjInfo);
                };
            loading.RunWorkerCompleted +=
                (asender, arg) =>
                {
                    // Known RequestException codes map to localized messages, and any other
                    // request error shows its DetailMsg. RemoteException means the server could
                    // not be reached. Any other exception is rethrown from the completion handler.
                    if (arg.Error != null)
                    {
                        string reason;
                        if (arg.Error is RequestException)
                        {
                            var exception = (RequestException)arg.Error;

                            if (StringTable.DecodeString(83469).Equals(exception.ErrorCode))
                            {
                                reason = LocalizedResources.AUTH_FAILED;
                            }
                            else if (StringTable.DecodeString(103583).Equals(exception.ErrorCode))
                            {
                                reason = LocalizedResources.ADMIN_DISABLE_SHAREING_TO_NON_TEAM_NUMBERS;
                            }
                            else if (StringTable.DecodeString(6623).Equals(exception.ErrorCode))
                            {
                                reason = LocalizedResources.ONLY_PAID_USER_CAN_ACCESS_THE_FEATURE;
                            }
                            else
                            {
                                reason = exception.DetailMsg;
                            }
                        }
                        else if (arg.Error is RemoteException)
                        {
                            reason = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                        }
                        else
                        {
                            throw arg.Error;
                        }
                        DialogResult dr = MessageBox.Show(reason, LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // Records whether the public choice (index 2) was published, as a stored
                    // property.
                    PropertyDAO.Save(RenleniaDb.Instance, StringTable.DecodeString(41862), StringTable.DecodeString(176206), (this.comboBoxACL.SelectedIndex == 2));
                    var newInfo = arg.Result as SolsaTec.Common.PublishedObjectInfo;
                    if (null != newInfo)
                    {
                        // The server's returned info replaces the local copy, so PubObjInfo
                        // reflects what was actually saved. If the result is not a
                        // SolsaTec.Common.PublishedObjectInfo, the edited local copy is kept.
                        _pubObjInfo = newInfo;
                    }
                    DialogResult = DialogResult.OK;

                };
            loading.Run();
        }

        /// <summary>
        /// Handlers modify the caller's object in place, so their edits remain in it whether the
        /// dialog ends with OK or Cancel. After a successful publish this returns the server's copy
        /// instead.
        /// </summary>
        public SolsaTec.Common.PublishedObjectInfo PubObjInfo
        {
            get { return this._pubObjInfo; }
        }

        /// <summary>
        /// Appends selected groups and users to whatever is already typed, starting on a fresh
        /// line. Each group is also recorded in _groups so that ProcessContacts accepts it;
        /// selecting an existing name again updates its id.
        /// </summary>
        private void addContactButton_Click(object sender, EventArgs e)
        {
            var selectForm = new ContactSelectForm(_contactList);
            if (selectForm.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            var contacts = selectForm.SelectedUsers;
            string str = textContacts.Text;
            var sb = new StringBuilder(str);

            if (!String.IsNullOrEmpty(str))
            {
                if (!str.EndsWith(Environment.NewLine))
                {
                    sb.AppendLine();
                }
            }

            foreach (var group in selectForm.SelectedGroups)
            {
                this._groups[group.Value] = group.Key;
                sb.AppendLine(group.Value + DELIMITER);
            }

            foreach (var user in contacts)
            {
                sb.AppendLine(StringUtils.GetFriendlyAccoutName(user.Key, user.Value));
            }
            this.textContacts.Text = sb.ToString();
        }

        /// <summary>
        /// Every index change immediately rewrites _pubObjInfo.ACL. Unknown indexes, including -1
        /// when the items are cleared, leave the settings untouched.
        /// </summary>
        private void comboBoxACL_SelectedIndexChanged(object sender, EventArgs e)
        {
            // combobox的index必须与值有序并且必须同步,否则无法正常发布
            switch (this.comboBoxACL.SelectedIndex)
            {
                case 0:
                    this.panelACLControl.Visible = true;
                    this.panelACLControl.Enabled = false;
                    this.panel1.Visible = false;
                    this._pubObjInfo.ACL = WebACL.ACL.SIGNIN_USER;
                    break;
                case 1:
                    this.panelACLControl.Visible = true;
                    this.panelACLControl.Enabled = true;
                    this.panel1.Visible = false;
                    this._pubObjInfo.ACL = WebACL.ACL.AUTHORIZED;
                    break;
                case 2:
                    this.panelACLControl.Visible = false;
                    this.panel1.Visible = true;
                    this._pubObjInfo.ACL = WebACL.ACL.PUBLIC;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// When custom expiry is chosen, an expiry still in the future is shown as is, and a past
        /// one is displayed as tomorrow. With no expiry, tomorrow is both shown and stored.
        /// Choosing never-expire stores 0, which InitializeAfterComponent treats as no expiry.
        /// </summary>
        private void radioButtonChooseExpire_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonChooseExpire.Checked)
            {
                this.datetimepickerExpire.Visible = true;

                if (_pubObjInfo.ExpireMillsSinceEpoch > 0)
                {
                    DateTime expire = DateTimeUtils.UnixEpochMillisToLocalTime(_pubObjInfo.ExpireMillsSinceEpoch);

                    // A past expiry changes only the picker here; the stored value is updated by
                    // datetimepickerExpire_ValueChanged if the picker value actually changes.
                    this.datetimepickerExpire.Value = expire > DateTime.Now ? expire : DateTime.Now.AddDays(1);
                }
                else
                {
                    this.datetimepickerExpire.Value = DateTime.Now.AddDays(1);
                    this._pubObjInfo.ExpireMillsSinceEpoch =
                        DateTimeUtils.UtcTimeToUnixEpochMillis(this.datetimepickerExpire.Value.ToUniversalTime());
                }
            }
            else
            {
                this.datetimepickerExpire.Visible = false;
                this._pubObjInfo.ExpireMillsSinceEpoch = 0;
            }
        }

        private void switchDownload_ToggleStateChanged(object sender, ToogleSwitch.ToggleButtonStateEventArgs e)
        {
            _pubObjInfo.DownloadDisabled = switchDownload.ToggleState.Equals(ToogleSwitch.ToggleButtonState.ON);
        }

        private void switchUpload_ToggleStateChanged(object sender, ToogleSwitch.ToggleButtonStateEventArgs e)
        {
            _pubObjInfo.EnableUpload = switchUpload.ToggleState.Equals(ToogleSwitch.ToggleButtonState.ON);
        }

        /// <summary>
        /// Converts the local picker time to UTC epoch milliseconds, but only while custom expiry
        /// is chosen, so picker changes made under never-expire do not store an expiry.
        /// </summary>
        private void datetimepickerExpire_ValueChanged(object sender, EventArgs e)
        {
            if (radioButtonChooseExpire.Checked)
            {
                DateTime localExpire = ((DateTimePicker)sender).Value;
                this._pubObjInfo.ExpireMillsSinceEpoch =
                    DateTimeUtils.UtcTimeToUnixEpochMillis(localExpire.ToUniversalTime());
            }
        }

        /// <summary>
        /// buttonGen's visibility tracks whether a password is active. Showing the box with a new
        /// 6-character string also stores it through textBoxPassword_TextChanged. Hiding it clears
        /// the stored password explicitly, because the box text is left in place.
        /// </summary>
        private void linkChangePassword_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (this.buttonGen.Visible)
            {
                this.textBoxPassword.Visible = true;
                this.textBoxPassword.Text = GenRandomString(6);
                this.buttonGen.Visible = false;
                this.linkChangePassword.Text = LocalizedResources.CANCEL_PASSWORD;
            }
            else
            {
                this.textBoxPassword.Visible = false;
                this.buttonGen.Visible = true;
                this.linkChangePassword.Text = LocalizedResources.GENERATE_PASSWORD;
                _pubObjInfo.Password = String.Empty;
            }
        }

        /// <summary>
        /// Draws 4 cryptographic random bytes per character and picks the character at index value
        /// % table length. For example, a drawn value of 1000 over a length of 7 gives 1000 % 7 =
        /// 6. A count of 0 or less yields an empty string.
        /// </summary>
        private string GenRandomString(int numberOfCharacters)
        {
            string chars = StringTable.DecodeString(176841);
            StringBuilder builder = new StringBuilder();
            using (var random = new RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[4];
                // The post-decrement makes the loop run exactly numberOfCharacters times.
                while (0 < numberOfCharacters--)
                {
                    random.GetBytes(buffer);
                    builder.Append(chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length)]);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Also fires when code sets Text, so generated or loaded passwords reach _pubObjInfo too.
        /// </summary>
        private void textBoxPassword_TextChanged(object sender, EventArgs e)
        {
            _pubObjInfo.Password = textBoxPassword.Text;
        }

        /// <summary>
        /// Parses textContacts line by line into distinct group and user entries and then writes
        /// them into _pubObjInfo as Aclist and Groups. It returns false, leaving _pubObjInfo
        /// unchanged, when any line is invalid or there are too many users.
        /// </summary>
        private bool ProcessContacts()
        {
            string[] lines = textContacts.Lines;
            var buffer = new Dictionary<string, string>();
            var groups = new Dictionary<string, WebACL.Group>();
            var invalidNames = new List<String>();
            bool isGroupNameInvalid = false;
            foreach (var line in lines)
            {
                var trimedLine = line.Trim();
                // Blank and whitespace-only lines are ignored.
                if (String.IsNullOrEmpty(trimedLine))
                {
                    continue;
                }
                var match = StringUtils.EmailListRegex.Match(trimedLine);
                // Every non-blank line must match EmailListRegex; a non-matching line throws here
                // instead of being listed as invalid.
                Preconditions.CheckState(match.Success);

                var value = match.Groups[1].Value.Trim();
                var name = match.Groups[2].Value;

                var hasType = match.Groups[2].Success;
                // A group line must name a group known in _groups, so only names typed to match an
                // existing or selected group pass. Repeats of the same group are dropped.
                if (hasType && name.Equals(LocalizedResources.GROUP))
                {
                    var gname = value;
                    int gid;
                    if (!_groups.TryGetValue(gname, out gid))
                    {
                        invalidNames.Add(trimedLine);
                        isGroupNameInvalid = true;
                        continue;
                    }
                    var group = new WebACL.Group(gid, gname);
                    if (groups.ContainsKey(gname))
                    {
                        continue;
                    }
                    groups.Add(gname, group);
                    continue;
                }

                // A typed entry whose second part is an address is keyed by that address, with the
                // first part kept as its display value. The first occurrence of an address wins.
                if (hasType && StringUtils.IsEmailAddr(name))
                {
                    var category = name;
                    if (buffer.ContainsKey(category))
                    {
                        continue;
                    }
                    buffer.Add(category, value);
                    continue;
                }

                if (!hasType && StringUtils.IsEmailAddr(value))
                {
                    var category = value;
                    if (buffer.ContainsKey(category))
                    {
                        continue;
                    }
                    buffer.Add(category, null);
                    continue;
                }
                invalidNames.Add(trimedLine);
            }

            // When any line is invalid, the user is warned (group wording if any group was
            // invalid), and the text is rewritten to keep only the accepted groups and users, so
            // invalid lines disappear.
            if (invalidNames.Count > 0)
            {
                var invalidInputs = string.Join(LocalizedResources.COMMA, invalidNames.ToArray());
                MessageBox.Show(string.Format(isGroupNameInvalid ? LocalizedResources.INVALID_GROUP_NAME_PLEASE_SELECT_FROM_CONTACTS : LocalizedResources.INPUT_IS_MAILFORMED, invalidInputs), LocalizedResources.TIPS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                var sb = new StringBuilder();
                foreach (var entry in groups)
                {
                    sb.AppendLine(entry.Key + DELIMITER);
                }
                foreach (var entry in buffer)
                {
                    sb.AppendLine(StringUtils.GetFriendlyAccoutName(entry.Key, entry.Value));
                }
                this.textContacts.Text = sb.ToString();
                return false;
            }

            // Counts distinct user addresses only; with 101 addresses the user is warned and
            // nothing is saved.
            if (buffer.Count > MaxUserCount)
            {
                MessageBox.Show(string.Format(LocalizedResources.WEBACL_TOO_MANY_USERS_MSG, MaxUserCount), LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // WebACL builds the final lists from the current ACL, the addresses and the groups;
            // copies are stored into _pubObjInfo.
            var acl = WebACL.getInstance(_pubObjInfo.ACL, buffer.Keys, groups.Values);
            _pubObjInfo.Aclist = new List<string>(acl.ACLList);
            _pubObjInfo.Groups = new List<WebACL.Group>(acl.Groups);
            return true;
        }

        /// <summary>
        /// Frees designer components when disposing is true, then lets the base Form release the
        /// rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: creates the controls, applies localized resources, sets the names and
        /// wires the event handlers used above. radioButtonNeverExpire starts checked and both
        /// switches start OFF, until InitializeAfterComponent overrides them.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PubLinkACLSettingDialog));
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.panelMain = new Panel();
            this.switchUpload = new ToogleSwitch();
            this.label6 = new Label();
            this.switchDownload = new ToogleSwitch();
            this.label5 = new Label();
            this.linkChangePassword = new LinkLabel();
            this.buttonGen = new Label();
            this.label4 = new Label();
            this.datetimepickerExpire = new DateTimePicker();
            this.radioButtonChooseExpire = new RadioButton();
            this.radioButtonNeverExpire = new RadioButton();
            this.label3 = new Label();
            this.comboBoxACL = new ComboBox();
            this.label1 = new Label();
            this.panelACLControl = new Panel();
            this.addContactButton = new Button();
            this.label2 = new Label();
            this.textContacts = new TextBox();
            this.textBoxPassword = new TextBox();
            this.panel1 = new Panel();
            this.label7 = new Label();
            this.label8 = new Label();
            this.panelMain.SuspendLayout();
            this.panelACLControl.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, StringTable.DecodeString(83781));
            this.buttonOK.Name = StringTable.DecodeString(83781);
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, StringTable.DecodeString(83794));
            this.buttonCancel.Name = StringTable.DecodeString(83794);
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // panelMain
            // 
            this.panelMain.BackColor = SystemColors.Window;
            this.panelMain.BorderStyle = BorderStyle.FixedSingle;
            this.panelMain.Controls.Add(this.switchUpload);
            this.panelMain.Controls.Add(this.label6);
            this.panelMain.Controls.Add(this.switchDownload);
            this.panelMain.Controls.Add(this.label5);
            this.panelMain.Controls.Add(this.linkChangePassword);
            this.panelMain.Controls.Add(this.buttonGen);
            this.panelMain.Controls.Add(this.label4);
            this.panelMain.Controls.Add(this.datetimepickerExpire);
            this.panelMain.Controls.Add(this.radioButtonChooseExpire);
            this.panelMain.Controls.Add(this.radioButtonNeverExpire);
            this.panelMain.Controls.Add(this.label3);
            this.panelMain.Controls.Add(this.comboBoxACL);
            this.panelMain.Controls.Add(this.label1);
            this.panelMain.Controls.Add(this.panelACLControl);
            this.panelMain.Controls.Add(this.textBoxPassword);
            resources.ApplyResources(this.panelMain, StringTable.DecodeString(84509));
            this.panelMain.Name = StringTable.DecodeString(84509);
            // 
            // switchUpload
            // 
            this.switchUpload.ActiveColor = Color.FromArgb(27, 161, 226);
            this.switchUpload.ActiveText = StringTable.DecodeString(117199);
            this.switchUpload.BackColor = Color.White;
            this.switchUpload.InActiveColor = Color.LightGray;
            this.switchUpload.InActiveText = StringTable.DecodeString(117204);
            resources.ApplyResources(this.switchUpload, StringTable.DecodeString(176914));
            this.switchUpload.Name = StringTable.DecodeString(176914);
            this.switchUpload.SliderColor = Color.DimGray;
            this.switchUpload.SlidingAngle = 5;
            this.switchUpload.TextColor = Color.White;
            this.switchUpload.ToggleState = ToogleSwitch.ToggleButtonState.OFF;
            this.switchUpload.ToggleStateChanged += new ToogleSwitch.ToggleButtonStateChanged(this.switchUpload_ToggleStateChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, StringTable.DecodeString(176965));
            this.label6.Name = StringTable.DecodeString(176965);
            // 
            // switchDownload
            // 
            this.switchDownload.ActiveColor = Color.FromArgb(27, 161, 226);
            this.switchDownload.ActiveText = StringTable.DecodeString(117199);
            this.switchDownload.BackColor = Color.White;
            this.switchDownload.ForeColor = SystemColors.ButtonShadow;
            this.switchDownload.InActiveColor = Color.LightGray;
            this.switchDownload.InActiveText = StringTable.DecodeString(117204);
            resources.ApplyResources(this.switchDownload, StringTable.DecodeString(177000));
            this.switchDownload.Name = StringTable.DecodeString(177000);
            this.switchDownload.SliderColor = Color.DimGray;
            this.switchDownload.SlidingAngle = 5;
            this.switchDownload.TextColor = Color.Black;
            this.switchDownload.ToggleState = ToogleSwitch.ToggleButtonState.OFF;
            this.switchDownload.ToggleStateChanged += new ToogleSwitch.ToggleButtonStateChanged(this.switchDownload_ToggleStateChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, StringTable.DecodeString(177057));
            this.label5.Name = StringTable.DecodeString(177057);
            // 
            // linkChangePassword
            // 
            resources.ApplyResources(this.linkChangePassword, StringTable.DecodeString(177098));
            this.linkChangePassword.Name = StringTable.DecodeString(177098);
            this.linkChangePassword.TabStop = true;
            this.linkChangePassword.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkChangePassword_LinkClicked);
            // 
            // buttonGen
            // 
            resources.ApplyResources(this.buttonGen, StringTable.DecodeString(177139));
            this.buttonGen.Name = StringTable.DecodeString(177139);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, StringTable.DecodeString(115144));
            this.label4.Name = StringTable.DecodeString(115144);
            // 
            // datetimepickerExpire
            // 
            resources.ApplyResources(this.datetimepickerExpire, StringTable.DecodeString(177170));
            this.datetimepickerExpire.Format = DateTimePickerFormat.Custom;
            this.datetimepickerExpire.Name = StringTable.DecodeString(177170);
            this.datetimepickerExpire.ValueChanged += new EventHandler(this.datetimepickerExpire_ValueChanged);
            // 
            // radioButtonChooseExpire
            // 
            resources.ApplyResources(this.radioButtonChooseExpire, StringTable.DecodeString(177199));
            this.radioButtonChooseExpire.Name = StringTable.DecodeString(177199);
            this.radioButtonChooseExpire.UseVisualStyleBackColor = true;
            this.radioButtonChooseExpire.CheckedChanged += new EventHandler(this.radioButtonChooseExpire_CheckedChanged);
            // 
            // radioButtonNeverExpire
            // 
            resources.ApplyResources(this.radioButtonNeverExpire, StringTable.DecodeString(177240));
            this.radioButtonNeverExpire.Checked = true;
            this.radioButtonNeverExpire.Name = StringTable.DecodeString(177240);
            this.radioButtonNeverExpire.TabStop = true;
            this.radioButtonNeverExpire.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, StringTable.DecodeString(177271));
            this.label3.Name = StringTable.DecodeString(177271);
            // 
            // comboBoxACL
            // 
            this.comboBoxACL.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxACL.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxACL, StringTable.DecodeString(177302));
            this.comboBoxACL.Name = StringTable.DecodeString(177302);
            this.comboBoxACL.SelectedIndexChanged += new EventHandler(this.comboBoxACL_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, StringTable.DecodeString(177329));
            this.label1.Name = StringTable.DecodeString(177329);
            // 
            // panelACLControl
            // 
            this.panelACLControl.Controls.Add(this.addContactButton);
            this.panelACLControl.Controls.Add(this.label2);
            this.panelACLControl.Controls.Add(this.textContacts);
            resources.ApplyResources(this.panelACLControl, StringTable.DecodeString(177350));
            this.panelACLControl.Name = StringTable.DecodeString(177350);
            // 
            // addContactButton
            // 
            resources.ApplyResources(this.addContactButton, StringTable.DecodeString(102801));
            this.addContactButton.Image = LocalizedResources.contacts_list;
            this.addContactButton.Name = StringTable.DecodeString(102801);
            this.addContactButton.UseVisualStyleBackColor = true;
            this.addContactButton.Click += new EventHandler(this.addContactButton_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, StringTable.DecodeString(81853));
            this.label2.Name = StringTable.DecodeString(81853);
            // 
            // textContacts
            // 
            resources.ApplyResources(this.textContacts, StringTable.DecodeString(177373));
            this.textContacts.Name = StringTable.DecodeString(177373);
            // 
            // textBoxPassword
            // 
            resources.ApplyResources(this.textBoxPassword, StringTable.DecodeString(115171));
            this.textBoxPassword.Name = StringTable.DecodeString(115171);
            this.textBoxPassword.TextChanged += new EventHandler(this.textBoxPassword_TextChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.label8);
            resources.ApplyResources(this.panel1, StringTable.DecodeString(177404));
            this.panel1.Name = StringTable.DecodeString(177404);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, StringTable.DecodeString(84024));
            this.label7.ForeColor = Color.Red;
            this.label7.Name = StringTable.DecodeString(84024);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, StringTable.DecodeString(177445));
            this.label8.ForeColor = Color.Red;
            this.label8.Name = StringTable.DecodeString(177445);
            this.label8.Tag = StringTable.DecodeString(7175);
            // 
            // PubLinkACLSettingDialog
            // 
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.panelMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.DecodeString(177468);
            this.Load += new EventHandler(this.PubLinkACLSettingDialog_Load);
            this.panelMain.ResumeLayout(false);
            this.panelMain.PerformLayout();
            this.panelACLControl.ResumeLayout(false);
            this.panelACLControl.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Designer-created controls; panelACLControl holds the contact editor, and panel1 takes
        /// its place for the public choice.
        /// </summary>
        private IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private Panel panelMain;
        private ToogleSwitch switchUpload;
        private Label label6;
        private ToogleSwitch switchDownload;
        private Label label5;
        private LinkLabel linkChangePassword;
        private Label buttonGen;
        private Label label4;
        private DateTimePicker datetimepickerExpire;
        private RadioButton radioButtonChooseExpire;
        private RadioButton radioButtonNeverExpire;
        private Label label3;
        private ComboBox comboBoxACL;
        private Label label1;
        private Panel panelACLControl;
        private Button addContactButton;
        private Label label2;
        private TextBox textContacts;
        private TextBox textBoxPassword;
        private Panel panel1;
        private Label label7;
        private Label label8;
    }
}
