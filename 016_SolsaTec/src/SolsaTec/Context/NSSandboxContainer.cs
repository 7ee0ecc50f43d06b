using System.Collections.Generic;
using System.Text;
using log4net;
using SolsaTec.Common;
using SolsaTec.DAO;
using System.Collections.ObjectModel;
using SyvoNor.Utils;

using Renlenia.Common.Exceptions;
namespace SolsaTec.Context {
    /// <summary>
    /// A entity encapsulater for NSSandboxContext.
    /// <remarks>
    /// When added to collection, it will be sorted by
    /// <code>NSSandboxContext.Name.LocalAbsPath</code>.
    /// </remarks>
    /// </summary>
    internal class NSSandboxContainer {
        /// <summary>
        /// Process-wide registry of sandbox contexts. The map and the sorted snapshot are both
        /// replaced under lock(this).
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(NSSandboxContainer));

        /// <summary>
        /// Singleton
        /// </summary>
        private static readonly NSSandboxContainer instance = new NSSandboxContainer();

        public static NSSandboxContainer Instance {
            get { return instance; }
        }

        private readonly Dictionary<NSSandbox, NSSandboxContext> map = new Dictionary<NSSandbox, NSSandboxContext>();
        /// <summary>
        /// volatile: when map is modified, sortList should be invalidated or updated.  
        /// This is not a deep copy. So any modification to contexts in sortList
        /// instantly leads to modification to context in map.
        /// </summary>
        private ReadOnlyCollection<NSSandboxContext> sortList;

        /// <summary>
        /// The database is read when the singleton is created, so the first access to Instance
        /// touches the database.
        /// </summary>
        private NSSandboxContainer() {
            LoadFromDB();
        }

        /// <summary>
        /// Sandboxes are read outside the lock. The map and the sorted list are then rebuilt
        /// together inside it, so readers never see one without the other.
        /// </summary>
        public void LoadFromDB() {
            var sandboxes = NSSandboxDAO.ReadAllSandboxes();
            lock (this) {
                map.Clear();
                foreach (var sandbox in sandboxes) {
                    map[sandbox] = new NSSandboxContext(sandbox);
                }
                sortList = NewSortList(map.Values);
            }
        }

        /// <summary>
        /// The sorted list is a fresh read-only copy. Readers that already hold an older snapshot
        /// keep iterating it without locking, even after later changes.
        /// </summary>
        private ReadOnlyCollection<NSSandboxContext> NewSortList(Dictionary<NSSandbox, NSSandboxContext>.ValueCollection contexts) {
            List<NSSandboxContext> sorting = new List<NSSandboxContext>(contexts);
            sorting.Sort(new NSSandboxContextComprarer());
            return new ReadOnlyCollection<NSSandboxContext>(sorting);
        }

        /// <param name="sandbox">name of the sandbox</param>
        /// <returns>null if sandbox of sandbox name <code>name</code> is not
        /// found </returns>
        public NSSandboxContext Get(NSSandbox sandbox) {
            lock (this) {
                NSSandboxContext context;
                if (map.TryGetValue(sandbox, out context)) {
                    return context;
                }
            }
            return null;
        }

        public NSSandboxContext GetOrThrow(NSSandbox sandbox) {
            NSSandboxContext ret;
            lock (this) {
                if (!map.TryGetValue(sandbox, out ret)) {
                    throw new FatalException(string.Format(
                        "Sandbox context not exists: {0}, all sandbox: {1}",
                        sandbox, logAllSandbox()));
                }
            }
            return ret;
        }

        /// <summary>
        /// Get a sandbox, the path of witch is the closet ancestors of
        /// <code>absPath</code>.
        /// </summary>
        /// <param name="absPath">absolute path</param>
        /// <returns>null if no sandbox is matched</returns>
        public NSSandboxContext Get(string absPath) {
            // find the proper context by LocalAbsPath
            NSSandboxContext closest = null;
            foreach (NSSandboxContext context in ContextOrderByLocalPath) {
                // Snapshots are sorted ascending by lowercased path, so the loop can stop at the
                // first sandbox whose path sorts after absPath.
                NSSandbox curr = context.Name;
                string path = curr.LocalAbsPath;
                if (DirectoryUtils.IsDescendant(path, absPath, true)) {
                    closest = context;
                }
                // The ContextOrderByLocalPath guarantee that localAbsPath will be
                // encountered in ascending order. If we find absPath smaller than path,
                // then no later sandbox context will match, and an iterating on the order
                // collection is needless then is wont be needed.
                if (absPath.ToLowerInvariant().CompareTo(
                        path.ToLowerInvariant()) < 0) {
                    return closest;
                }
            }
            return closest;
        }

        public NSSandboxContext GetOrThrow(string absPath) {
            NSSandboxContext ret = Get(absPath);
            if (ret == null) {
                throw new FatalException(string.Format(
                    "No sandbox for absolute path: {0}, all sandbox: {1}",
                    absPath, logAllSandbox()));
            }
            return ret;
        }

        /// <summary>
        /// get the sandbox context by polling channel id.
        /// </summary>
        /// <param name="channelId">the polling channel id of sandbox</param>
        /// <returns>sandbox context</returns>
        public NSSandboxContext GetByPollingChannel(string channelId) {
            // This is a linear scan over the snapshot. A null channelId argument throws as soon as
            // any sandbox exists.
            foreach (NSSandboxContext context in ContextOrderByLocalPath) {
                string sandboxChannelId = context.ChannelId;
                if (sandboxChannelId != null
                    && channelId.Equals(sandboxChannelId)) {
                    return context;
                }
            }
            return null;
        }

        public NSSandboxContext GetByPollingChannelOrThrow(string channelId) {
            var ret = GetByPollingChannel(channelId);
            if (ret == null) {
                throw new FatalException("No sandbox for polling channel: " + channelId);
            }
            return ret;
        }

        public NSSandboxContext GetById(long sandboxId) {
            foreach (NSSandboxContext context in ContextOrderByLocalPath) {
                NSSandbox sandbox = context.Name;
                if (sandbox.ID == sandboxId) {
                    return context;
                }
            }
            return null;
        }

        /// <returns>sort by absolute path of local sandbox path</returns>
        public ReadOnlyCollection<NSSandboxContext> ContextOrderByLocalPath {
            get {
                lock (this) {
                    return sortList;
                }
            }
        }

        public List<NSSandbox> AllSandboxNames {
            get {
                var all = ContextOrderByLocalPath;
                List<NSSandbox> names = new List<NSSandbox>(all.Count);
                foreach (NSSandboxContext context in all) {
                    names.Add(context.Name);
                }
                return names;
            }
        }

        public void Add(NSSandboxContext sandboxContext) {
            lock (this) {
                NSSandbox sandbox = sandboxContext.Name;
                log.InfoFormat("try add sandbox, id: {0}, path: {1}",
                    sandbox.ID, sandbox.LocalAbsPath);
                // Adding a sandbox that is already present replaces its context and re-sorts.
                map[sandboxContext.Name] = sandboxContext;
                sortList = NewSortList(map.Values);
            }
        }

        public void Remove(NSSandbox sandbox) {
            lock (this) {
                log.InfoFormat("try remove sandbox, id: {0}, path: {1}",
                    sandbox.ID, sandbox.LocalAbsPath);
                // The list is re-sorted only when something was actually removed.
                if (map.Remove(sandbox)) {
                    sortList = NewSortList(map.Values);
                }
            }
        }

        private string logAllSandbox() {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine();
            // Reads sortList directly. It is called inside the lock from GetOrThrow(NSSandbox).
            foreach (NSSandboxContext context in sortList) {
                NSSandbox sandbox = context.Name;
                builder.AppendLine(string.Format("sandbox id: {0}, path: {1}\n",
                    sandbox.ID, sandbox.LocalAbsPath));
            }
            return builder.ToString();
        }

        public int Count {
            get { return ContextOrderByLocalPath.Count; }
        }

        /// <summary>
        /// Orders by ordinal comparison of lowercased local paths. The Get(string) early exit
        /// depends on this exact ordering.
        /// </summary>
        private class NSSandboxContextComprarer : IComparer<NSSandboxContext> {
            public int Compare(NSSandboxContext o1, NSSandboxContext o2) {
                string path1 = o1.Name.LocalAbsPath;
                string path2 = o2.Name.LocalAbsPath;
                return path1.ToLowerInvariant().CompareTo(path2.ToLowerInvariant());
            }
        }
    }
}
