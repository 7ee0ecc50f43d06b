/*
 * Lets the user pick an upload destination folder from a tree of sandboxes whose subfolders are
 * loaded only when a node is expanded. Each time the form is shown, the tree is rebuilt: the
 * default sync folder comes first, then the other sandboxes sorted by name. Every node carries a
 * NodeData tag and a placeholder child so it can be expanded. Expanding a node not yet in
 * mQueryHistory starts a BackgroundWorker that fetches the listing off the UI thread; the
 * completion handler then swaps the placeholder for real children. OK closes the dialog only after
 * the selection passes its checks, and callers then read SelectedNode.
 */
namespace SolsaTec.GUI {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using log4net;
    using SyvoNor.Utils;
    using SolsaTec.Common;
    using SolsaTec.Shared;
    using SolsaTec.Helpers;
    using SolsaTec.Connection;
    using App.Resources;
    public partial class UploadDestSelectForm : Form {
        public UploadDestSelectForm() {
            InitializeComponent();
            Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
        }
        /// <summary>
        /// Payload stored in each TreeNode.Tag. Caps are computed from the sandbox's PathPerms when
        /// the node is created, and are later used both for graying the node and for the OK check.
        /// </summary>
        public class NodeData {
            public NodeData(SandboxInfo sandbox, string path, SandboxACL.Caps caps) {
                this.sandbox = sandbox;
                this.path = path;
                this.caps = caps;
            }
            public SandboxInfo sandbox;
            public string path;
            public SandboxACL.Caps caps;
        }

        /// <summary>
        /// Argument for RunWorkerAsync. It carries the expanded node so the finished listing can be
        /// attached back to that same node.
        /// </summary>
        private class ListRequest {
            private readonly string mPath;
            private readonly SandboxInfo mSandbox;
            private readonly TreeNode mNode;

            public ListRequest(string path, SandboxInfo sandbox, TreeNode node) {
                mPath = path;
                mSandbox = sandbox;
                mNode = node;
            }

            public string Path {
                get {
                    return mPath;
                }
            }

            public TreeNode Node {
                get {
                    return mNode;
                }
            }

            public SandboxInfo Sandbox {
                get {
                    return mSandbox;
                }
            }
        }

        /// <summary>
        /// Result of OnDoWork, returned to the UI thread through e.Result; Paths holds no
        /// duplicates and is sorted.
        /// </summary>
        private class DirectoryListing {
            private readonly List<string> mPaths;
            private readonly TreeNode mNode;
            private readonly SandboxInfo mSandbox;

            public DirectoryListing(List<string> paths, SandboxInfo sandbox, TreeNode node) {
                mPaths = paths;
                mSandbox = sandbox;
                mNode = node;
            }

            public List<string> Paths {
                get {
                    return mPaths;
                }
            }

            public TreeNode Node {
                get {
                    return mNode;
                }
            }

            public SandboxInfo Sandbox {
                get {
                    return mSandbox;
                }
            }
        }

        /// <summary>
        /// Null until a node is selected, and reset each time the form becomes visible.
        /// </summary>
        public NodeData SelectedNode {
            get {
                return mSelectedNodeData;
            }
        }

        private static ILog LOG = LogManager.GetLogger(typeof(UploadDestSelectForm));
        /// <summary>
        /// Used as a set of nodes whose children have already been loaded; the stored values are
        /// always null.
        /// </summary>
        private readonly Dictionary<TreeNode, Object> mQueryHistory 
            = new Dictionary<TreeNode, Object>();
        private NodeData mSelectedNodeData;
        /// <summary>
        /// A new worker is created for each request, and only one listing can be in flight at a
        /// time.
        /// </summary>
        private BackgroundWorker mFileWorker;

        private bool IsInHistory(TreeNode node) {
            lock (mQueryHistory) {
                Object tmp;
                return mQueryHistory.TryGetValue(node, out tmp);
            }
        }

        private void AddToHistory(TreeNode node) {
            lock (mQueryHistory) {
                mQueryHistory[node] = null;
            }
        }

        private void OnVisibleChanged(object sender, EventArgs e) {
            // Runs on every show, so listings are fetched fresh instead of reusing the previous
            // tree.
            if (Visible == true) {
                TreeNodeCollection nodeCollection = mTreeView.Nodes;
                nodeCollection.Clear();
                List <SandboxInfo> sandboxList = SandboxCache.Instance.Sandboxes;
                // Only the first default sync folder is added, and it is added before the sort so
                // it stays at the top.
                foreach (SandboxInfo sandbox in sandboxList) {
                    if (sandbox.IsDefaultSyncFolder) {
                        nodeCollection.Add(CreateRootNode(sandbox, Constants.ROOT_PATH));
                        break;
                    }
                } 
                // Logical comparison orders embedded numbers by value, so "Folder2" sorts before
                // "Folder10".
                sandboxList.Sort((x, y) => StringUtils.StrCmpLogicalW(x.Name, y.Name));

                foreach(SandboxInfo sandbox in sandboxList) {
                    // The default sync folder is skipped here because it was already added above.
                    if (!sandbox.IsDefaultSyncFolder) {
                        TreeNode node = CreateRootNode(sandbox, Constants.ROOT_PATH);
                        if (node != null) {
                            nodeCollection.Add(node);
                        }
                    }
                }

                ShowSelector();
                mInputFolderTextBox.Text = "";
                mTreeView.SelectedNode = null;
                mSelectedNodeData = null;
            }
        }

        /// <summary>
        /// The status label is shown and the tree hidden before the busy check. A dropped request
        /// is not recorded in history, so expanding the node again retries it.
        /// </summary>
        private void FillNodeChildren(SandboxInfo sandbox, string path, TreeNode node) {
            SetStatusLabel(LocalizedResources.DIR_SELECTOR_CONNECT_SERVER, SystemColors.ControlText);
            if(mFileWorker != null && mFileWorker.IsBusy) {
                return;
            }
            mFileWorker = new BackgroundWorker();
            mFileWorker.DoWork += new DoWorkEventHandler(OnDoWork);
            mFileWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnRunWorkerCompleted);
            var data = new ListRequest(path, sandbox, node);
            mFileWorker.RunWorkerAsync(data);
        }

        /// <summary>
        /// Runs on a worker thread and touches no controls. Duplicate entries are removed through
        /// the dictionary keys before sorting; for example, a listing of b, a, b becomes a, b.
        /// </summary>
        private void OnDoWork(object sender, DoWorkEventArgs e) {
            var data = (ListRequest)e.Argument;
            String path = data.Path;
            var sandboxInfo = data.Sandbox;
            SandboxIdentifier sandbox = new SandboxIdentifier(sandboxInfo.SandboxId, sandboxInfo.SandboxMagic);
           
            Dictionary<string, Object> unique = new Dictionary<string, Object>();
            foreach (string p in AccountApi.GetFolderListing(sandbox, path, StringTable.DecodeString(67170))) {
                string value = p;
                if (!unique.ContainsKey(value)) {
                    unique.Add(value, null);
                }
            }
            var childrenPath = new List<string>(unique.Count);
            foreach (String child in unique.Keys) {
                childrenPath.Add(child);
            }
            childrenPath.Sort();
            e.Result = new DirectoryListing(childrenPath, sandboxInfo, data.Node);
        }

        private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // The form may have been closed while the listing ran, so its controls must not be
            // touched.
            if(IsDisposed) {
                return;
            }
            // Exceptions thrown in OnDoWork arrive here through e.Error rather than being thrown
            // directly.
            if(e.Error != null) {
                OnFileWorkCompletedError(e.Error);
                return;
            }
            var data = (DirectoryListing)e.Result;
            OnFileWorkCompletedOk(data);
        }

        private void ShowLoadingImage() {
            mStatusLabel.Visible = true;
            mInputFolderTextBox.Enabled = false;
            mOKButton.Enabled = false;
            mTreeView.Visible = false;
        }

        private void ShowSelector() {
            mStatusLabel.Visible = false;
            mInputFolderTextBox.Enabled = true;
            mOKButton.Enabled = true;
            mTreeView.Visible = true;
        }

        /// <summary>
        /// Clearing removes the loading placeholder. Each child gets its own placeholder from
        /// CreateRootNode so it can be expanded too. An empty listing leaves the node with no
        /// children, and because the node is then in history, it is not queried again.
        /// </summary>
        private void OnFileWorkCompletedOk(DirectoryListing data) {
            var children = data.Node.Nodes;
            var childrenPath = data.Paths;
            var sandbox = data.Sandbox;
            children.Clear();
            foreach (string child in childrenPath) {
                string path = child;
                TreeNode node = CreateRootNode(sandbox, path);
                if (node != null) {
                    children.Add(node);
                }
            }
            AddToHistory(data.Node);
            ShowSelector();
        }

        /// <summary>
        /// Builds both root nodes and child nodes. A root path is labelled with the sandbox name;
        /// any other path is labelled with its last name segment. Nodes without write capability
        /// are grayed but can still be selected, because the OK handler is what rejects them.
        /// </summary>
        private static TreeNode CreateRootNode(SandboxInfo sandbox, string path) {
            String nodeName = RenleniaPathHelper.IsRootPath(path) ? sandbox.Name : RenleniaPathHelper.GetName(path);
            var caps = RenleniaPathHelper.GetPathCaps(path, sandbox.PathPerms);
            Preconditions.CheckState(!string.IsNullOrEmpty(nodeName), "node name should not be empty");
            var node = new TreeNode(nodeName);
            if (!SandboxACL.HasWriteCap(caps)) {
                node.ForeColor = Color.Gray;
            }
            node.Tag = new NodeData(sandbox, path, caps);
            var dummy = new TreeNode(LocalizedResources.LOADING);
            node.Nodes.Add(dummy);
            return node;
        }

        /// <summary>
        /// The checks run in order, so AUTH_FAILED wins over a return code of 500 or more. On any
        /// handled error the label stays visible and the tree stays hidden. Any other exception
        /// type is rethrown, wrapped, on the UI thread.
        /// </summary>
        private void OnFileWorkCompletedError(Exception e) {
            LOG.Info("Exception when getting folder information", e);
            if (!IsDisposed) {
                if (e is RequestException) {
                    var re = (RequestException)e;
                    if (RenleniaErrorCode.AUTH_FAILED.Equals(re.ErrorCode)) {
                        SetStatusLabel(LocalizedResources.DIR_SELECTOR_AUTH_FAILED, Color.Red);
                    } else if ((int)re.ReturnCode >= 500) {
                        SetStatusLabel(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, Color.Red);
                    } else if (RenleniaErrorCode.NO_PERMISSION.Equals(re.ErrorCode)) {
                        SetStatusLabel(LocalizedResources.DONT_HAVE_PERMISSION_TO_UPLOAD, Color.Red);
                    } else {
                        LOG.Error("Unknow error", re);
                        SetStatusLabel(re.ErrorCode + Environment.NewLine + re.DetailMsg, Color.Red);
                    }
                } else if (e is RemoteException) {
                    SetStatusLabel(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, Color.Red);
                } else {
                    throw new Exception("", e);
                }
            }
        }

        /// <summary>
        /// Assumes every node passed in was built by CreateRootNode; the placeholder node has no
        /// tag.
        /// </summary>
        private String GetNodePath(TreeNode node) {
            var data = node.Tag as NodeData;
            return data.path;
        }

        private void SetStatusLabel(String status, Color color) {
            mStatusLabel.Text = status;
            mStatusLabel.ForeColor = color;
            ShowLoadingImage();
        }

        /// <summary>
        /// FullPath joins the node texts, starting with the sandbox name, so it is for display
        /// only; the server path to use is kept in NodeData.path.
        /// </summary>
        private void OnMTreeViewAfterSelect(object sender, TreeViewEventArgs e) {
            mInputFolderTextBox.Text = e.Node.FullPath;
            mSelectedNodeData = e.Node.Tag as NodeData;
        }

        private void mCancelButton_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Each failed check shows a warning and leaves DialogResult unset, so the modal dialog
        /// stays open. Only the final branch closes it with OK.
        /// </summary>
        private void mOKbutton_Click(object sender, EventArgs e) {
            if(mSelectedNodeData == null) {
                DialogResult result = MessageBox.Show(
                   LocalizedResources.DIR_SELECTOR_EMPTY_PATH_TEXT, 
                   LocalizedResources.DIR_SELECTOR_EMPTY_PATH_TITLE, 
                   MessageBoxButtons.OK, 
                   MessageBoxIcon.Warning);
            } else if(!SandboxACL.HasWriteCap(mSelectedNodeData.caps)) {
                DialogResult result = MessageBox.Show(
                    LocalizedResources.DONT_HAVE_PERMISSION_TO_UPLOAD,
                    LocalizedResources.TIPS_TITLE,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            } else if(!RenleniaPathHelper.IsServerAcceptable(mSelectedNodeData.path)) {
                DialogResult result = MessageBox.Show(
                    LocalizedResources.DIR_SELECTOR_WRONG_PATH_TEXT,
                    LocalizedResources.DIR_SELECTOR_WRONG_PATH_TITLE,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            } else {
                this.DialogResult = DialogResult.OK;
            }
        }
        /// <summary>
        /// BeforeExpand fires on every expansion; the history check stops repeat fetches. The
        /// placeholder child is what makes an unloaded node expandable at all.
        /// </summary>
        private void OnMTreeViewBeforeExpand(object sender, TreeViewCancelEventArgs e) {
            var node = e.Node;
            if(IsInHistory(node)) {
                return;
            }
            String path = GetNodePath(node);
            var data = node.Tag as NodeData;
            FillNodeChildren(data.sandbox, path, node);
        }
    }
}
