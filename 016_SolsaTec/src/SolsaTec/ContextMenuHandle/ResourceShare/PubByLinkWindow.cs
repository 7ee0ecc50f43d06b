/*
 * Publishes a path as a share link and shows the result. Loading first runs a phone verification
 * dialog unless the host is foreign or the session's IsCompactView flag is set; a non-OK result
 * closes the window. Once shown, a BackgroundWorker makes the publish request off the UI thread
 * while copySettingPanel covers the result panel. On completion either a localized error is shown
 * and the window closes, or _pubObjInfo is stored and the URL, password and access scope are
 * filled in. Later clicks use that stored info to copy the link, change the ACL or switch to email
 * sharing.
 */
using Renlenia.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;

namespace SolsaTec.ContextMenuHandle.ResourceShare {
    public partial class PubByLinkWindow : Form {

        /// <summary>
        /// Fails fast on a null path, before any control is built.
        /// </summary>
        public PubByLinkWindow(RenleniaPath renleniaPath) {
            Preconditions.CheckNotNull(renleniaPath);
            this.InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon("app_icon");
            // Indexed by the integer value of a WebACL.ACL, so the entry order must match the enum
            // order: an ACL whose value is 1 shows the second entry.
            this._acls = new List<string> {
                LocalizedResources.SHARE_SCOPE_ANYONE,
                LocalizedResources.SHARE_SCOPE_ALL_RENLENIA_USER,
                LocalizedResources.SHARE_SCOPE_AUTHORIZED_USER
            };
            // A path with no stored object falls back to its mapped ancestor, so every later
            // request uses the resolved namespace path rather than the one passed in.
            var renleniaObject = RenleniaObjectDAO.GetObject(renleniaPath);
            this._renleniaPath = renleniaObject == null
                ? RenleniaPathHelper.MapAncestorPath(renleniaPath)
                : renleniaObject.NsPath;
            // The loading panel takes the result panel's place so the two can be swapped by
            // visibility alone.
            this.copySettingPanel.Location = this.panel1.Location;
            // Appends the file name to the designer title text rather than replacing it.
            this.Text = string.Format("{0}{1}", this.Text, Path.GetFileName(renleniaPath.ToAbsolutePath()));
            RenleniaGUI.ForceTopAndStealFocus(this);
        }

        private static ILog Log = LogManager.GetLogger(typeof(PubByLinkWindow));

        private List<string> _acls;
        /// <summary>
        /// Resolved path used for publishing, ACL changes and email sharing.
        /// </summary>
        private RenleniaPath _renleniaPath;
        private BackgroundWorker worker;
        /// <summary>
        /// Stays null until a publish request succeeds; Modify_Click depends on it being set.
        /// </summary>
        private SolsaTec.Common.PublishedObjectInfo _pubObjInfo;

        private void OnShown(object sender, EventArgs e)
        {
            // A new worker replaces the field on each call, so a request that is still running
            // must not be overlapped.
            if (this.worker != null)
            {
                if (this.worker.IsBusy)
                {
                    Log.Warn("User trys to share but the previous share request is still pending, abort this request.");
                    return;
                }
            }
            this.worker = new BackgroundWorker();
            this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
            this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            this.worker.RunWorkerAsync();
            RenleniaGUI.ForceTopAndStealFocus(this);
        }

        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Runs on a worker thread; the result or exception reaches
                // worker_RunWorkerCompleted through the event args.
                e.Result = AccountApi.Publish(_renleniaPath);
            }
            catch (RequestException ce)
            {
                // This code means the path is already shared by email; the link is created through
                // SetPubObject instead of Publish.
                if ("fs.invalid_publish_acl_combination".Equals(ce.ErrorCode))
                {
                    Log.DebugFormat("{0} has already been shared via email, share it via link but remain the old ACL",
                        _renleniaPath);
                    // The stored setting picks a public or signed-in-user ACL; when absent, the
                    // default is whether the host is foreign.
                    var acl = PropertyDAO.GetBool(RenleniaDb.Instance, "settings",
                                "default_link_share_acl_when_transform_from_email_share_to_link_share",
                                EndPointManager.Instance.IsForeignHost)
                        ? WebACL.PublicWebACL
                        : WebACL.SigninUserWebACL;
                    e.Result = AccountApi.SetPubObject(_renleniaPath, new SolsaTec.Common.PublishedObjectInfo(acl));
                }
                else
                {
                    // Any other request error goes on to the completion handler as e.Error.
                    throw;
                }
            }
        }

        private string ACLToHumanReadableText(WebACL.ACL acl)
        {
            return this._acls[(int)acl];
        }

        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The window can be closed while the request is pending, and its controls must not be
            // touched after disposal.
            if (this.IsDisposed)
            {
                return;
            }

            if (e.Error != null)
            {
                Log.Info("RequestException happens when trying to share a link", e.Error);

                // Server error codes map to localized text, unknown codes fall back to the
                // server's detail message, and connection failures get a generic message.
                var ce = e.Error as RequestException;
                string knownError;
                if (ce != null)
                {
                    switch (ce.ErrorCode)
                    {
                        case "auth.failed":
                            knownError = LocalizedResources.AUTH_FAILED;
                            break;
                        case "group.exceed_visit_bound":
                            knownError = string.Format(LocalizedResources.GROUP_SHARING_DENIED, ce.Payload);
                            break;
                        case "group.not_admin_reject":
                            knownError =
                                LocalizedResources.ADMIN_DISABLE_SHAREING_TO_NON_TEAM_NUMBERS;
                            break;
                        case "fs.unauthorized_action_reject":
                            knownError =
                                LocalizedResources.ONLY_PAID_USER_CAN_ACCESS_THE_FEATURE;
                            break;
                        case "fs.acl_restrict":
                            knownError = LocalizedResources.NO_LONGER_HAVE_READ_ACCESS;
                            break;
                        default:
                            knownError = ce.DetailMsg;
                            break;
                    }
                }
                else if (e.Error is RemoteException)
                {
                    knownError = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                }
                else
                {
                    // Errors that are neither request nor remote failures are rethrown as fatal
                    // instead of being shown.
                    throw new FatalException("", e.Error);
                }

                MessageBox.Show(knownError, LocalizedResources.FAILED_TO_SHARE,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);

                this.Close();
                return;
            }
            else
            {
                // Runs on the UI thread, so the controls can be updated directly.
                this._pubObjInfo = (SolsaTec.Common.PublishedObjectInfo)e.Result;
                this.copySettingPanel.Visible = false;
                this.panel1.Visible = true;
                this.textBox1.Text = this._pubObjInfo.Url;
                this.accessPerson.Text = this.ACLToHumanReadableText(this._pubObjInfo.ACL);

                // A URL U with password P displays as "U (label: P)", where label is the localized
                // access password text, so the password is copied together with the link.
                if (!string.IsNullOrEmpty(this._pubObjInfo.Password))
                {
                    this.textBox1.Text +=
                        " (" +
                        LocalizedResources.ACCESS_PASSWORD +
                        ": " +
                        this._pubObjInfo.Password +
                        ")";
                }

            }
        }

        private void OnCopyShareLinkButtonClick(object sender, EventArgs e)
        {
            // The clipboard can be held by another process; each failure waits 300 ms and tries
            // again, up to three tries.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    Clipboard.SetText(this.textBox1.Text);
                    // A successful copy closes the window and returns at once; only three failures
                    // reach the message box.
                    this.Close();
                }
                catch (ExternalException ee)
                {
                    if (Log.IsInfoEnabled)
                    {
                        Log.Info("Failed on setting clipboard", ee);
                    }
                    Thread.Sleep(300);
                    continue;
                }
                return;
            }

            DialogResult result = MessageBox.Show(LocalizedResources.FAILED_TO_COPY_THE_LINK, LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void Modify_Click(object sender, EventArgs e)
        {
            // Throws if the link has not been published yet.
            var pubObjInfo = Preconditions.CheckNotNull(this._pubObjInfo, "Publist Obj Not Created");
            PubLinkACLSettingDialog dialog = new PubLinkACLSettingDialog(this._renleniaPath, this._pubObjInfo);
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // Only an OK result replaces the stored info; the text is rebuilt in the same
                // format as after publishing.
                this._pubObjInfo = dialog.PubObjInfo;
                this.accessPerson.Text = ACLToHumanReadableText(this._pubObjInfo.ACL);
                if (this._pubObjInfo != null)
                {
                    this.textBox1.Text = this._pubObjInfo.Url;
                    if (!string.IsNullOrEmpty(this._pubObjInfo.Password))
                    {
                        this.textBox1.Text = string.Format("{0} ({1}: {2})",
                            this.textBox1.Text,
                            LocalizedResources.ACCESS_PASSWORD,
                            this._pubObjInfo.Password);
                    }
                }
            }
        }

        private void DoSkipVerification(object sender, EventArgs e) {
            var sandbox = this._renleniaPath.Sandbox;
            var signed = WebLinks.IsSandboxLinkSigned(sandbox.ID, sandbox.Magic);
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // On a foreign host with a native email client preferred, the path goes to that client
            // and this window stays open.
            if (EndPointManager.Instance.IsForeignHost) {
                if (ClientConfigurator.Instance.PreferNativeEmailClient) {
                    RenleniaGUI.Instance.ShareFilesWithNativeEmailClient(this._renleniaPath.ToAbsolutePath());
                    return;
                }
            }

            // Otherwise email sharing replaces this window with a new email share window for the
            // same path.
            this.Close();
            new PubByEmailWindow(this._renleniaPath).Show();
        }

        private void PubByLink_Load(object sender, EventArgs e) {
            if (EndPointManager.Instance.IsForeignHost)
                return;
            if (SyncSession.GetInstance().IsCompactView)
                return;
            var dialog = new PhoneVerifyDialog();
            dialog.ShowDialog();
            // Setting IsCompactView on success makes later loads in the session skip the
            // verification dialog.
            if (dialog.DialogResult == DialogResult.OK) {
                SyncSession.GetInstance().IsCompactView = true;
                return;
            }
            // Any result other than OK closes the window, so no publish request is made.
            this.Close();
        }
    }
}
