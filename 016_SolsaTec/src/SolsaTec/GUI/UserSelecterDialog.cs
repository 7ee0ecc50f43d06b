/*
 * Shows a dialog that lists saved user accounts and lets the person switch to one, delete one, or
 * ask for a new one, then reports that choice through UserChoice. LayoutUsers builds one table row
 * per entry in the shared list. Clicks on a row start a BackgroundWorker, with _actionType set
 * first to say whether it switches or deletes. OnSwitchCompleted does that work off the UI thread,
 * and OnWorkerCompleted then either closes the dialog or rebuilds the rows after a deletion. The
 * dialog starts with the Cancel choice, so closing it any other way reports Cancel.
 */
namespace SolsaTec.GUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using App.Resources;

    using SolsaTec.Common;
    using static SolsaTec.Common.SignedInUsers;
    using SolsaTec.GUI.UI;
    using SolsaTec.Helpers;

    using SyvoNor.Utils;

    using log4net;

    using Renlenia.Common.Exceptions;

    public class UserSelecterDialog : Form
    {
        public UserSelecterDialog(List<UserDataPath> userDataPaths)
        {
            this.InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));

            // The notice panel with the loading picture is pinned to a fixed vertical position and
            // hidden. Only RemoveAccountClick shows it, and OnWorkerCompleted hides it again.
            this._LabelNotice.Location = new Point(this._LabelNotice.Location.X, 182);
            this._LabelNotice.Visible = false;

            // One worker serves both actions. DoWork reads _actionType to pick the operation, so
            // that field must be set before RunWorkerAsync. Cancellation and progress reporting
            // are off, so once an action starts it runs to the end.
            this._Worker = new BackgroundWorker();
            this._Worker.DoWork += this.OnSwitchCompleted;
            this._Worker.RunWorkerCompleted += this.OnWorkerCompleted;
            this._Worker.WorkerSupportsCancellation = false;
            this._Worker.WorkerReportsProgress = false;

            this._userDataPathList = userDataPaths;
            this.LayoutUsers();

            this._UserChoice = Choice.Cancel;

            // Setting TopMost on and then off again raises the dialog above other windows when it
            // first shows, without leaving it pinned on top.
            this.Shown+=(o,e)=>
                {
                    this.TopMost = true;
                    this.TopMost = false;
                    this.Activate();
                };
        }

        private void LayoutUsers()
        {

            // Throws if the list is empty. That is why OnWorkerCompleted closes the dialog,
            // instead of calling this method, once the last account is deleted.
            Preconditions.CheckState(this._userDataPathList.Count > 0);

            // Existing rows are cleared so that a rebuild after a deletion leaves no stale
            // controls behind.
            this._TableLayoutRoot.Controls.Clear();
            this._TableLayoutRoot.RowStyles.Clear();
            // One row per account plus one extra, so two accounts give RowCount 3.
            this._TableLayoutRoot.RowCount = this._userDataPathList.Count + 1;

            var uname = SignedInUsers.Instance.ActiveUser;
            for (var i = 0; i < this._userDataPathList.Count; i++)
            {
                // Row i always shows list entry i. The click handlers depend on this, because they
                // map the row returned by GetRow straight back to a list index.
                var userDataPath = this._userDataPathList[i];
                this._TableLayoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                //Active icon
                if (uname == userDataPath.AccountName)
                {
                    var pbox = new PictureBox
                    {
                        Image = LocalizedResources.check_icon,
                        Height = 20,
                        Width = 20,
                        Margin = new Padding(0, 10, 0, 10),
                        Anchor = AnchorStyles.Bottom,
                        SizeMode = PictureBoxSizeMode.Normal
                    };
                    pbox.MouseEnter += this.OnUserNameMouseEnter;
                    pbox.MouseLeave += this.OnUserNameMouseLeave;
                    pbox.MouseClick += this.OnUserClick;
                    this._TableLayoutRoot.Controls.Add(pbox, 0, i);
                }
                //Type icon
                {
                    var pbox = new PictureBox();
                    pbox.Image = this._userDataPathList[i].IsEnterprise
                        ? LocalizedResources.ep_user_icon
                        : LocalizedResources.user_head_icon;
                    pbox.Height = 20;
                    pbox.Width = 20;
                    pbox.Margin = new Padding(0, 10, 0, 10);
                    pbox.Anchor = AnchorStyles.Bottom;
                    pbox.SizeMode = PictureBoxSizeMode.Normal;
                    pbox.MouseEnter += this.OnUserNameMouseEnter;
                    pbox.MouseLeave += this.OnUserNameMouseLeave;
                    pbox.MouseClick += this.OnUserClick;
                    this._TableLayoutRoot.Controls.Add(pbox, 1, i);
                }
                //username
                {
                    var label = new Label
                    {
                        Text = this._userDataPathList[i].AccountName,
                        Margin = new Padding(5, 10, 0, 10),
                        Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                        AutoSize = true,
                        Font = new Font("微软雅黑", 12, FontStyle.Regular),
                    };
                    label.MouseEnter += this.OnUserNameMouseEnter;
                    label.MouseLeave += this.OnUserNameMouseLeave;
                    label.MouseClick += this.OnUserClick;
                    this._TableLayoutRoot.Controls.Add(label, 2, i);
                }
                //remove button
                {
                    var pbox = new PictureBox();
                    pbox.Image = LocalizedResources.trash_icon;
                    pbox.Height = 20;
                    pbox.Width = 20;
                    pbox.Margin = new Padding(0, 10, 0, 10);
                    pbox.Anchor = AnchorStyles.Bottom;
                    pbox.SizeMode = PictureBoxSizeMode.Normal;
                    pbox.MouseEnter += this.OnUserNameMouseEnter;
                    pbox.MouseLeave += this.OnUserNameMouseLeave;
                    // The trash icon has its own handler, while the other cells in the row trigger
                    // a switch.
                    pbox.MouseClick += this.RemoveAccountClick;
                    this._TableLayoutRoot.Controls.Add(pbox, 3, i);

                }
            }
            this._TableLayoutRoot.Update();
            this._TableLayoutRoot.ResumeLayout(false);
            this._TableLayoutRoot.PerformLayout();
        }

        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this._LabelNotice.Visible = false;
            // e.Error is set when the DoWork handler throws. The list is left as it was and the
            // table is re-enabled so the person can retry after closing the files the message
            // refers to.
            if (e.Error != null)
            {
                Log.Warn("Action failed due to ", e.Error);
                var ret = MessageBox.Show(_actionType == ActionType.Delete
                                              ? LocalizedResources.DELETE_ACCOUNT_FAILED_CLOSE_OPENING_FILE_AND_RETRY
                                              : LocalizedResources.SWITCH_ACCOUNT_FAILED_CLOSE_OPENING_FILE_AND_RETRY,
                                          LocalizedResources.TIPS_TITLE,
                                          MessageBoxButtons.OK,
                                          MessageBoxIcon.Error);

                this._TableLayoutRoot.Enabled = true;
                return;
            }

            // The result is the same UserDataPath object that was passed to RunWorkerAsync,
            // because DoWork returns its argument unchanged.
            var switchedUserDataPath = (UserDataPath)e.Result;
            

            if (_actionType == ActionType.Delete)
            {
                //remove user
                var index = -1;
                var count = this._userDataPathList.Count;
                for (var i = 0; i < count; i++)
                {
                    if (this._userDataPathList[i].IsEquals(switchedUserDataPath))
                    {
                        index = i;
                        break;
                    }
                }

                // If the deleted entry cannot be found in the list, a FatalException is thrown on
                // the UI thread instead of the list being left silently out of sync.
                if (index < 0) throw new FatalException("Remove invalid user." + switchedUserDataPath);
                {
                    this._userDataPathList.RemoveAt(index);
                }
                this._TableLayoutRoot.Enabled = true;
                // Deleting the last account sets the New choice and closes the dialog. Otherwise
                // the remaining rows are rebuilt, so with two accounts deleting one leaves a
                // single row.
                if (this._userDataPathList.Count == 0)
                {
                    this._UserChoice = Choice.New;
                    this.Close();
                }
                else this.LayoutUsers();

            }
            else
            {
                this._UserChoice = Choice.Selected;
                this.Close();
            }
        }

        /// <summary>
        /// Runs on the worker thread, so it touches no controls. It only reads _actionType and
        /// calls the data helpers.
        /// </summary>
        private void OnSwitchCompleted(object sender, DoWorkEventArgs e)
        {
            var userDataPath = (UserDataPath)e.Argument;
            if (_actionType == ActionType.SwitchTo)
            {
                UserDataPathHelper.SwitchToUser(userDataPath);
            } else if (_actionType == ActionType.Delete)
            {

                // The driver removal comes before the user data is deleted. UninstallDriver logs
                // and swallows its own failures, so deletion still goes ahead even if the driver
                // step fails.
                this.UninstallDriver();
                UserDataPathHelper.DeleteUserData(userDataPath);
            }
            e.Result = userDataPath;
        }

        private void UninstallDriver()
        {
            try
            {
                if (DriverUtils.IsDriverInstalled())
                {
                    DriverUtils.UninstallDriver();
                    var result = DriverUtils.DisableDriverService();
                }
            } catch (Exception ex)
            {
                Log.Warn("try to uninstall driver failed.", ex);
            }
            
        }

        private void OnUserClick(object sender, MouseEventArgs e)
        {
            // The sender's table row is the list index, as LayoutUsers placed entry i in row i.
            var row = this._TableLayoutRoot.GetRow((Control)sender);
            var dataPath = this._userDataPathList[row];
            this.OnUserClick(dataPath);
            
        }

        private void RemoveAccountClick(object sender, MouseEventArgs e)
        {
            var row = this._TableLayoutRoot.GetRow((Control)sender);
            var dataPath = this._userDataPathList[row];
            this.RemoveAccountClick(dataPath);
        }

        private void OnUserNameMouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
            ((Control)sender).ForeColor = Color.Black;
        }

        private void OnUserNameMouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
            ((Control)sender).ForeColor = _colorActive;
        }

        private void OnUserClick(UserDataPath userDataPath)
        {
            // Clicks are ignored while an action is running. The table is also disabled until
            // OnWorkerCompleted re-enables it or closes the dialog.
            if (this._Worker.IsBusy) return;
            {
                _actionType = ActionType.SwitchTo;
                this._Worker.RunWorkerAsync(userDataPath);
                this._TableLayoutRoot.Enabled = false;
            }
        }

        private void RemoveAccountClick(UserDataPath udp)
        {
            // The message resource holds a literal backslash-r-backslash-n, which is turned into
            // real line breaks before the account name fills its format placeholder. Declining the
            // prompt does nothing.
            if (MessageBox.Show
                    (string.Format(
                        LocalizedResources.CONFIRM_USER_MSG.Replace(@"\r\n", Environment.NewLine), udp.AccountName),
                     LocalizedResources.CONFIRM_USER_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) !=
                DialogResult.OK) return;

            // The busy check comes after the prompt, so a confirmed delete is silently dropped if
            // a switch is still running.
            if (this._Worker.IsBusy) return;
            {
                this._LabelNotice.Visible = true;
                _actionType = ActionType.Delete;
                this._Worker.RunWorkerAsync(udp);
                this._TableLayoutRoot.Enabled = false;
            }
        }

        private void OnSwitchUser(object sender, EventArgs e)
        {
            // With MAX_USER at 2, a list that already holds two accounts shows a message and keeps
            // the dialog open. Otherwise the dialog closes with the New choice.
            if (this._userDataPathList.Count >= MAX_USER)
            {
                var ret =
                    MessageBox.Show(string.Format(LocalizedResources.TOO_MANY_ACCOUNT, MAX_USER), LocalizedResources.TIPS_TITLE);
                return;
            }
            this._UserChoice = Choice.New;
            this.Close();
        }

        /// <summary>
        /// Read by the caller after the dialog closes. It is Selected after a successful switch,
        /// New after the add button or after deleting every account, and Cancel in every other
        /// case.
        /// </summary>
        public Choice UserChoice
        {
            get { return this._UserChoice; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(UserSelecterDialog));
            this._LabelTitle = new Label();
            this._TableLayoutRoot = new TableLayoutPanel();
            this._LabelMessage = new Label();
            this._LabelNotice = new Panel();
            this._PictureLoading = new PictureBox();
            this._ButtonSwitchUser = new PicButton();
            this._LabelNotice.SuspendLayout();
            ((ISupportInitialize)this._PictureLoading).BeginInit();
            this.SuspendLayout();

            resources.ApplyResources(this._LabelTitle, StringTable.DecodeString(84024));
            this._LabelTitle.Name = StringTable.DecodeString(84024);

            resources.ApplyResources(this._TableLayoutRoot, StringTable.DecodeString(109793));
            this._TableLayoutRoot.Name = StringTable.DecodeString(109793);

            resources.ApplyResources(this._LabelMessage, StringTable.DecodeString(84364));
            this._LabelMessage.Name = StringTable.DecodeString(84364);

            resources.ApplyResources(this._LabelNotice, StringTable.DecodeString(109826));
            this._LabelNotice.Controls.Add(this._PictureLoading);
            this._LabelNotice.Controls.Add(this._LabelMessage);
            this._LabelNotice.Name = StringTable.DecodeString(109826);

            resources.ApplyResources(this._PictureLoading, StringTable.DecodeString(82463));
            this._PictureLoading.Name = StringTable.DecodeString(82463);
            this._PictureLoading.TabStop = false;

            resources.ApplyResources(this._ButtonSwitchUser, StringTable.DecodeString(109855));
            this._ButtonSwitchUser.BackColor = Color.Transparent;
            this._ButtonSwitchUser.BackgroundImage = LocalizedResources.SwitchUser_Normal;
            this._ButtonSwitchUser.FlatAppearance.BorderSize = 0;
            this._ButtonSwitchUser.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this._ButtonSwitchUser.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this._ButtonSwitchUser.HoverImage = LocalizedResources.SwitchUser_Hover;
            this._ButtonSwitchUser.Name = StringTable.DecodeString(109855);
            this._ButtonSwitchUser.NormalImage = LocalizedResources.SwitchUser_Normal;
            this._ButtonSwitchUser.PressImage = LocalizedResources.SwitchUser_Press;
            this._ButtonSwitchUser.UseVisualStyleBackColor = true;
            this._ButtonSwitchUser.Click += this.OnSwitchUser;

            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this._LabelNotice);
            this.Controls.Add(this._TableLayoutRoot);
            this.Controls.Add(this._ButtonSwitchUser);
            this.Controls.Add(this._LabelTitle);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.DecodeString(109878);
            this._LabelNotice.ResumeLayout(false);
            this._LabelNotice.PerformLayout();
            ((ISupportInitialize)this._PictureLoading).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public enum Choice
        {
            Selected,
            New,
            Cancel
        }

        public enum ActionType
        {
            SwitchTo,
            Delete
        }

        private const int MAX_USER = 2; 
        /// <summary>
        /// Written on the UI thread before each RunWorkerAsync call, then read by both the worker
        /// and the completion handler, which picks the failure message and the follow-up steps from
        /// it.
        /// </summary>
        private ActionType _actionType;
        private readonly BackgroundWorker _Worker;
        /// <summary>
        /// The caller's own list instance is kept here, so deletions made in this dialog change
        /// that list directly.
        /// </summary>
        private readonly List<UserDataPath> _userDataPathList;
        private Choice _UserChoice;
        private IContainer components;
        private Label _LabelTitle;
        private PicButton _ButtonSwitchUser;
        private TableLayoutPanel _TableLayoutRoot;
        private Label _LabelMessage;
        private Panel _LabelNotice;
        private PictureBox _PictureLoading;
        private static readonly ILog Log = LogManager.GetLogger(typeof(UserSelecterDialog));
        private static readonly Color _colorBackGround = Color.FromArgb(239, 250, 255);
        private static readonly Color _colorBorder = Color.FromArgb(114, 201, 244);
        private static readonly Color _colorNormal = Color.FromArgb(208, 239, 255);
        private static readonly Color _colorHover = Color.FromArgb(58, 161, 213);
        /// <summary>
        /// Text colour applied to a row cell while the mouse is over it. OnUserNameMouseLeave
        /// resets the colour to black.
        /// </summary>
        private static readonly Color _colorActive = Color.FromArgb(28, 134, 216);
    }

}
