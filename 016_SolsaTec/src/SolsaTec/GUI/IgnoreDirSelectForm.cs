/*
 * Lets the user pick a directory under the sandbox from a tree that is filled lazily, one level at
 * a time. Showing the form loads the root level and expanding a node loads its children; both
 * first check the dirPaths cache and otherwise start a BackgroundWorker. The worker merges the
 * server's directory listing with local subfolders, caches the sorted result and passes it with
 * the target node collection to the completion handler, which builds the nodes on the UI thread.
 * nodesInited records which node collections are already filled so each level is loaded once.
 * Choosing a node fills the path box, and the add button validates that text before closing with
 * OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using Resources = App.Resources.LocalizedResources;
using SolsaTec.Context;
using SolsaTec.Commands;

namespace SolsaTec.GUI {
    public partial class IgnoreDirSelectForm : Form {
        private static ILog log = LogManager.GetLogger(typeof(IgnoreDirSelectForm));
        /// <summary>
        /// Cache of loaded child directories keyed by parent path. It is written by the worker
        /// thread and read on the UI thread, so every access goes through the lock in GetSubDirs or
        /// PutSubDirs.
        /// </summary>
        private readonly Dictionary<RenleniaPath, List<RenleniaPath>> dirPaths = new Dictionary<RenleniaPath, List<RenleniaPath>>();
        /// <summary>
        /// Used as a set of node collections that already hold real children. The stored values are
        /// always null, and only the presence of a key matters.
        /// </summary>
        private readonly Dictionary<TreeNodeCollection, Object> nodesInited = new Dictionary<TreeNodeCollection, object>();
        private readonly NSSandbox sandbox;

        public IgnoreDirSelectForm(NSSandbox sandbox) {
            this.InitializeComponent();
            this.Icon = CustomResourcesManager.Instance.GetIcon(CustomResourcesName.CustomIconName.Logo);
            this.sandbox = sandbox;
        }

       
        /// <summary>
        /// Returns null, not an empty list, when the directory was never listed. Callers rely on
        /// this to tell "not loaded" apart from "loaded but empty".
        /// </summary>
        private List<RenleniaPath> GetSubDirs(RenleniaPath dirPath) {
            lock (this.dirPaths) {
                List<RenleniaPath> val;
                if (this.dirPaths.TryGetValue(dirPath, out val)) {
                    return val;
                }
                else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. Storing again for the same path replaces the earlier list.
        /// </summary>
        private void PutSubDirs(RenleniaPath dirPath, List<RenleniaPath> subDirs) {
            lock (this.dirPaths) {
                this.dirPaths[dirPath] = subDirs;
            }
        }

        /// <summary>
        /// True only once AddDirPathAsTreeNodes has filled this exact collection.
        /// </summary>
        private bool IsNodeInited(TreeNodeCollection nodes) {
            lock (this.nodesInited) {
                Object dummy;
                return this.nodesInited.TryGetValue(nodes, out dummy);
            }
        }

        private void SetNodeAsInited(TreeNodeCollection nodes) {
            lock (this.nodesInited) {
                this.nodesInited[nodes] = null;
            }
        }

        /// <summary>
        /// Runs on every show, but only the first load of the root level fetches data. Later shows
        /// just clear the path box and the selection, so a previous choice is not carried over.
        /// </summary>
        private void RenleniaDirSelectForm_VisibleChanged(object sender, EventArgs e) {
            if (this.Visible) {
                TreeNodeCollection nodes = this.treeView_RenleniaPath.Nodes;
                if (!this.IsNodeInited(nodes)) {
                    RenleniaPath renleniaPath = RenleniaPath.GetRoot(sandbox);
                    List<RenleniaPath> subDirs = this.GetSubDirs(renleniaPath);
                    if (subDirs != null) {
                        this.AddDirPathAsTreeNodes(nodes, subDirs);
                    } else {
                        this.GetAndDisplayRemoteDir(renleniaPath, nodes);
                    }
                }

                this.txt_DirsPath.Text = "";
                this.treeView_RenleniaPath.SelectedNode = null;
            }
        }

        /// <summary>
        /// The connecting notice hides the tree and disables input until AddDirPathAsTreeNodes or
        /// an error message replaces it. If a worker is still busy, the request is dropped and no
        /// second listing starts.
        /// </summary>
        private void GetAndDisplayRemoteDir(RenleniaPath dir, TreeNodeCollection nodes) {
            this.ShowNotification(Resources.DIR_SELECTOR_CONNECT_SERVER, SystemColors.ControlText);
            if (bgWorker != null && bgWorker.IsBusy) {
                return;
            }
            bgWorker = new BackgroundWorker();
            bgWorker.DoWork += new DoWorkEventHandler(renleniaDirWorker_DoWork);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(renleniaDirWorker_RunWorkerCompleted);
            ListDirRequest req = new ListDirRequest(dir, nodes);
            bgWorker.RunWorkerAsync(req);
        }

        /// <summary>
        /// Runs on a pool thread, so it touches no controls and only uses the thread-safe cache.
        /// Entries are de-duplicated by their string path: server entries come first, then local
        /// folders that the server did not list.
        /// </summary>
        private void renleniaDirWorker_DoWork(object sender, DoWorkEventArgs e) {
            ListDirRequest req = (ListDirRequest)e.Argument;
            RenleniaPath dirRenleniaPath = req.DirPath;
            List<RenleniaPath> subDirs = new List<RenleniaPath>();
            Dictionary<String, Object> dirs = new Dictionary<String, Object>();
            foreach (DownstreamCommand c in RenleniaRequestHelper.ListDir(dirRenleniaPath, "directory")) {
                RenleniaPath path = c.RenleniaPath;
                if (!dirs.ContainsKey(path.ToRenleniaPath())) {
                    subDirs.Add(path);
                    dirs.Add(path.ToRenleniaPath(), null);
                }
            }

            {
                // Local subfolders are included only when the matching absolute path exists on
                // disk. A missing folder adds nothing and raises no error.
                String localPath = dirRenleniaPath.ToAbsolutePath();
                if (System.IO.Directory.Exists(localPath)) {
                    String[] dsp = System.IO.Directory.GetDirectories(localPath);
                    foreach (String dp in dsp) {
                        RenleniaPath d = RenleniaPath.FromAbsolutePath(sandbox, dp);
                        if (!dirs.ContainsKey(d.ToRenleniaPath())) {
                            dirs.Add(d.ToRenleniaPath(), null);
                            subDirs.Add(d);
                        }
                    }
                }
            }
            // Sorting before caching means that both cached and fresh results build the tree in
            // the same order.
            subDirs.Sort();
            this.PutSubDirs(dirRenleniaPath, subDirs);
            e.Result = new ListDirResult(subDirs, req.Nodes);
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread, so the
        /// nodes can be changed directly. A form closed during the listing is skipped.
        /// </summary>
        private void renleniaDirWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (this.IsDisposed) {
                return;
            }
            if (e.Error != null) {
                this.DisplayErrorNotification(e.Error);
                return;
            }
            ListDirResult result = (ListDirResult)e.Result;
            this.AddDirPathAsTreeNodes(result.Nodes, result.SubDirs);
        }

        /// <summary>
        /// Notification mode replaces the tree with the message label and blocks adding.
        /// </summary>
        private void DisplayNotification() {
            this.lbl_Notify.Visible = true;
            this.txt_DirsPath.Enabled = false;
            this.btn_AddSelected.Enabled = false;
            this.treeView_RenleniaPath.Visible = false;
        }

        private void DisplayTreeView() {
            this.lbl_Notify.Visible = false;
            this.txt_DirsPath.Enabled = true;
            this.btn_AddSelected.Enabled = true;
            this.treeView_RenleniaPath.Visible = true;
        }

        /// <summary>
        /// Any existing children, including the placeholder, are removed first. Each directory gets
        /// one dummy child so it shows an expand sign and later raises BeforeExpand. The collection
        /// is then marked as loaded.
        /// </summary>
        private void AddDirPathAsTreeNodes(TreeNodeCollection nodes, List<RenleniaPath> subDirs) {
            nodes.Clear();
            foreach (RenleniaPath subDir in subDirs) {
                String name = subDir.GetName();
                TreeNode node = new TreeNode(name);
                nodes.Add(node);
                TreeNode ph = new TreeNode("PlaceHolder");
                node.Nodes.Add(ph);
            }
            this.SetNodeAsInited(nodes);
            this.DisplayTreeView();
        }

        /// <summary>
        /// Authentication failures, server responses with status 500 or higher, and RemoteException
        /// are shown as red messages. Any other exception, including a RequestException with a
        /// lower status, is thrown again wrapped in a new Exception.
        /// </summary>
        private void DisplayErrorNotification(Exception e) {
            log.Info("Exception occurs", e);
            if (this.IsDisposed) {
                return;
            }
            if (e is RequestException) {
                RequestException re = (RequestException)e;
                if ("UnAuthorized".Equals(re.ErrorCode)) {
                    this.ShowNotification(Resources.DIR_SELECTOR_AUTH_FAILED, Color.Red);
                    return;
                }
                else if (re.ReturnCode >= System.Net.HttpStatusCode.InternalServerError) {
                    this.ShowNotification(Resources.FAILED_TO_CONNECT_TO_SERVER, Color.Red);
                    return;
                }
            }
            else if (e is RemoteException) {
                this.ShowNotification(Resources.FAILED_TO_CONNECT_TO_SERVER, Color.Red);
                return;
            }
            throw new Exception("", e);
        }

        /// <summary>
        /// Turns a tree FullPath into a slash path with a leading slash. For example, "a\b" becomes
        /// "/a/b" when the directory separator is a backslash.
        /// </summary>
        private String ToRenleniaPath(String nodeFullPath) {
            String p = nodeFullPath.Replace(System.IO.Path.DirectorySeparatorChar, '/');
            p = "/" + p;
            return p;
        }

        private void ShowNotification(String text, Color color) {
            this.lbl_Notify.Text = text;
            this.lbl_Notify.ForeColor = color;
            DisplayNotification();
        }

        /// <summary>
        /// The box holds the node's FullPath in tree form; the add button converts it later.
        /// </summary>
        private void treeView_RenleniaPath_AfterSelect(object sender, TreeViewEventArgs e) {
            this.txt_DirsPath.Text = e.Node.FullPath;
        }

        private void btn_Cancel_Click(object sender, EventArgs e) {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Uses the box text, which may be typed by hand, rather than the selected node.
        /// </summary>
        private void btn_AddSelected_Click(object sender, EventArgs e) {
            RenleniaPath selected = null;
            String path = this.txt_DirsPath.Text;
            // An empty box only shows a warning and leaves the dialog open.
            if (path.Length == 0) {
                MessageBox.Show(Resources.DIR_SELECTOR_EMPTY_PATH_TEXT,
                                     Resources.DIR_SELECTOR_EMPTY_PATH_TITLE,
                                     MessageBoxButtons.OK,
                                     MessageBoxIcon.Warning);
                return;
            }
            path = ToRenleniaPath(path);
            selected = RenleniaPath.FromRenleniaPath(this.sandbox, path);
            // A path the server does not accept shows a warning, and nothing is selected.
            if (!selected.IsServerAcceptable()) {
                MessageBox.Show(Resources.DIR_SELECTOR_WRONG_PATH_TEXT,
                                     Resources.DIR_SELECTOR_WRONG_PATH_TITLE,
                                     MessageBoxButtons.OK,
                                     MessageBoxIcon.Warning);
                return;
            }
            // Setting DialogResult closes the modal dialog; SelectedRenleniaPath is set only on
            // this path and stays null after Cancel.
            selectedRenleniaPath = new RenleniaPathDisplayItem(selected); this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        public RenleniaPathDisplayItem SelectedRenleniaPath {
            get { return this.selectedRenleniaPath; }
        }

        /// <summary>
        /// A node whose children are already loaded expands without doing any work. Otherwise the
        /// children come from the cache or from a background listing, with the result targeted at
        /// this node's collection.
        /// </summary>
        private void treeView_RenleniaPath_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
            TreeNode node = e.Node;
            if (this.IsNodeInited(node.Nodes)) {
                return;
            }
            // The node's FullPath is built from the names of the node and its ancestors, so it is
            // the same tree path that ToRenleniaPath converts for the add button.
            RenleniaPath dirRenleniaPath = RenleniaPath.FromRenleniaPath(this.sandbox, (this.ToRenleniaPath(node.FullPath)));
            List<RenleniaPath> subDirs = this.GetSubDirs(dirRenleniaPath);
            if (subDirs != null) {
                this.AddDirPathAsTreeNodes(treeView_RenleniaPath.Nodes, subDirs);
                return;
            }
            this.GetAndDisplayRemoteDir(dirRenleniaPath, node.Nodes);
        }

        /// <summary>
        /// Carries the sorted listing and the node collection to fill from the worker back to the
        /// UI thread.
        /// </summary>
        private class ListDirResult {
            private readonly List<RenleniaPath> subDirs;
            private readonly TreeNodeCollection nodes;

            public ListDirResult(List<RenleniaPath> subDirs, TreeNodeCollection nodes) {
                this.subDirs = subDirs;
                this.nodes = nodes;
            }

            public List<RenleniaPath> SubDirs {
                get { return this.subDirs; }
            }

            public TreeNodeCollection Nodes {
                get { return this.nodes; }
            }
        }

        /// <summary>
        /// Worker argument pairing the directory to list with the node collection that will receive
        /// its children.
        /// </summary>
        private class ListDirRequest {
            private readonly RenleniaPath dirPath;
            private readonly TreeNodeCollection nodes;

            public ListDirRequest(RenleniaPath dirPath, TreeNodeCollection nodes) {
                this.dirPath = dirPath;
                this.nodes = nodes;
            }

            public RenleniaPath DirPath {
                get { return this.dirPath; }
            }

            public TreeNodeCollection Nodes {
                get { return this.nodes; }
            }
        }
    }
}
