/*
 * Builds a lazily loaded folder tree for a WPF tree view. Each folder node shows a shared loading
 * placeholder until it is first expanded. It then lists its sub-paths on a background thread and
 * swaps the placeholder for child nodes. Expanding a node also expands its ancestors through
 * Parent. A listing failure becomes one error child that carries the reload command, so the user
 * can retry in the tree.
 */
using log4net;
using SolsaTec.Wpf.Infrastructure.Commands;
using SolsaTec.Wpf.Languages;
using SolsaTec.Wpf.Models;
using Renlenia.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SolsaTec.Application;
using static Renlenia.Common.PathHelper;

namespace SolsaTec.Wpf.ViewModels.Dialogs.Transferring
{

    
    [System.Diagnostics.DebuggerDisplay("Node: {Content}")]
    public class LazyFolderTreeNode : BindableBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LazyFolderTreeNode));
        /// <summary>
        /// One placeholder instance is shared by all nodes; its content is not a FolderItem, which
        /// is what NeedToReload looks for.
        /// </summary>
        private static readonly LazyFolderTreeNode LoadingNode = new LazyFolderTreeNode(new EmptyFolderItem());

        private readonly ICommand _reloadCommand;

        public EmptyFolderItem Content { get; }
        public LazyFolderTreeNode Parent { get; private set; }
        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                var changed = SetProperty(ref _isExpanded, value);


                // Only a change to expanded does any work; collapsing is ignored.
                if (!changed || !_isExpanded) return;

                // expand recursively to parent node
                if (Parent != null)
                {
                    // Setting the parent runs this same setter, so expansion climbs until it
                    // reaches a node that is already expanded, or the root.
                    Parent.IsExpanded = true;
                }

                // reload if children are empty
                if (NeedToReload())
                {
                    // The continuation runs on the UI context because ErrorChildren changes the
                    // bound collection; GetBaseException gives the innermost cause of the
                    // exception Reload wraps and rethrows.
                    Reload().ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            ErrorChildren(t.Exception.GetBaseException().Message);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }


        public ObservableCollection<LazyFolderTreeNode> ChildrenCache { get; } =
            new ObservableCollection<LazyFolderTreeNode>();

        public LazyFolderTreeNode(EmptyFolderItem content)
        {
            Content = content;
            // The command stays disabled unless the node still shows only a single non-folder
            // child, such as the placeholder.
            _reloadCommand = new RelayCommandAsync(Reload, NeedToReload);

            if (content is FolderItem)
            {
                // Only folders get the placeholder, which gives the tree an expander before any
                // listing is done.
                ChildrenCache.Add(LoadingNode);
            }
            
            
        }

        /// <summary>
        /// An empty listed folder (zero children) or a folder with listed children never matches,
        /// so it is not reloaded by expansion.
        /// </summary>
        private bool NeedToReload() =>
            ChildrenCache.Count == 1 && ChildrenCache[0].Content is not FolderItem;

        /// <summary>
        /// 重载当前节点的信息
        /// 此方法请保证在UI线程中执行
        /// </summary>
        /// <returns></returns>
        private async Task Reload()
        {
            // Prevents overlapping reloads, for example from expansion and the retry command
            // together.
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                ChildrenCache.Clear();
                ChildrenCache.Add(LoadingNode);
                if (Content is FolderItem folderItem)
                {
                    // Listing runs off the UI thread; the await resumes on the caller's context,
                    // where the collection is updated.
                    var childrenList = await Task.Run(() => ListChildren(folderItem));
                    // Select is lazy, so the child nodes are created when AddRange enumerates
                    // them; a null list leaves the node with no children.
                    var children = childrenList?.Select(c => new LazyFolderTreeNode(c) {Parent = this});
                    ChildrenCache.Clear();
                    if (children != null)
                    {
                        ChildrenCache.AddRange(children);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Info("Failed to reload node", e);
                switch (e)
                {
                    case RequestException ex:
                        // Auth failures and 5xx responses (e.g. 503) become error children. Any
                        // other request error is wrapped and rethrown, so IsExpanded's
                        // continuation shows its message instead.
                        if (RenleniaExceptions.ERROR_CODE_REALM_AUTH_FAILURE.Equals(ex.ErrorCode))
                        {
                            ErrorChildren(UiStringResource.LazyFolderTreeNode_FailedToAuth);
                        }
                        else if (ex.ReturnCode >= 500)
                        {
                            ErrorChildren(UiStringResource.LazyFolderTreeNode_FailedToConnectToServer);
                        }
                        else
                        {
                            throw new Exception("", ex);
                        }

                        break;
                    case RemoteException: // renlenia ws api 返回了异常
                        ErrorChildren(UiStringResource.LazyFolderTreeNode_FailedToConnectToServer);
                        break;
                    default:
                        throw new Exception("", e);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private static IEnumerable<FolderItem> ListChildren(FolderItem folderItem)
        {
            var path = folderItem.Path;
            var info = folderItem.SandboxInfo;

            if (!SandboxACL.HasWriteCap(info.Caps))
            {
                // 因为访问权限原因，返回空列表
                return null;
            }

            var identifier = new SandboxIdentifier(info.SandboxId, info.SandboxMagic);
            // Drops duplicate paths, then sorts the rest with the default string comparer, e.g. b,
            // a, b becomes a, b.
            var uniquePaths = new HashSet<string>();
            foreach (var sandboxPath in RenleniaSandbox.SandboxPathList(identifier, path))
            {
                uniquePaths.Add(sandboxPath);
            }
            var sortedPaths = new List<string>(uniquePaths.Count);
            foreach (string item in uniquePaths)
            {
                sortedPaths.Add(item);
            }
            sortedPaths.Sort();

            // Evaluated lazily; each FolderItem shares the parent's sandbox info.
            var folderItems = sortedPaths.Select(p => new FolderItem(info, p));
            return folderItems;
        }

        private void ErrorChildren(string messageInfo)
        {
            ChildrenCache.Clear();
            // Replaces all children with one error node whose item carries the reload command for
            // retry.
            ChildrenCache.Add(new LazyFolderTreeNode(new ErrorFolderItem(messageInfo, _reloadCommand)));
        }
    }
}
