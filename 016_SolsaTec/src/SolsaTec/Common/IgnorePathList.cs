using System;
using System.Collections.Generic;
using SolsaTec.DAO;
using SyvoNor.Utils;
using System.Collections.ObjectModel;

namespace SolsaTec.Common
{
    /// <summary>
    /// Holds the sorted, read-only set of paths excluded from syncing for one sandbox; the whole
    /// collection is swapped on update rather than edited in place.
    /// </summary>
    public class IgnorePathList
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(IgnorePathList));
        private NSSandbox sandboxName;

        private ReadOnlyCollection<RenleniaPath> ignorePathList;

        /// <summary>
        /// Each JSON string is turned into a sandbox path; an empty JSON array gives an empty list.
        /// </summary>
        public static IgnorePathList FromJsonString(NSSandbox sandboxName, String js)
        {
            List<String> list = SyvoNor.Utils.JsonUtils.DeserializeObject<List<String>>(js);
            List<RenleniaPath> nsList = new List<RenleniaPath>(list.Count);
            foreach (String path in list)
            {
                RenleniaPath nsPath = RenleniaPath.FromRenleniaPath(sandboxName, path);
                nsList.Add(nsPath);
            }
            return new IgnorePathList(sandboxName, nsList);
        }

        public static IgnorePathList LoadFromDB(NSSandbox sandboxName)
        {
            Property p = PropertyDAO.Get(RenleniaDb.Instance, NSSandboxDAO.GetConfigTableName(sandboxName), "ignore_list");
            // A missing property or an empty value both give an empty list, so a sandbox with no
            // stored setting ignores nothing.
            if (p != null && !String.IsNullOrEmpty(p.Value))
            {
                return FromJsonString(sandboxName, p.Value);
            }
            else
            {
                return new IgnorePathList(sandboxName);
            }
        }

        public IgnorePathList(NSSandbox sandboxName)
            : this(sandboxName, new List<RenleniaPath>(0))
        {

        }

        public IgnorePathList(NSSandbox sandboxName, List<RenleniaPath> list)
        {
            this.sandboxName = sandboxName;
            /*
             * For an ordered collection, the sort methods results are undefined
             * if the collection has no way to alter its order.
             * We sort the list based on its natural order.
             */
            list.Sort();
            // IsPathIgnored stops scanning early, which relies on this list staying sorted; the
            // caller's list is sorted in place and wrapped, not copied.
            this.Paths = new ReadOnlyCollection<RenleniaPath>(list);
        }

        /// <summary>
        /// The clone shares the same read-only collection, which is never modified; Save replaces
        /// the reference instead.
        /// </summary>
        private IgnorePathList(IgnorePathList ignoreList)
        {
            this.sandboxName = ignoreList.sandboxName;
            this.Paths = ignoreList.Paths;
        }

        public string ToJsonString()
        {
            ReadOnlyCollection<RenleniaPath> list = this.Paths;
            List<String> jsList = new List<String>(list.Count);
            foreach (RenleniaPath p in list)
            {
                jsList.Add(p.ToRenleniaPath());
            }
            return SyvoNor.Utils.JsonUtils.SerializeObject(jsList);
        }

        /// <summary>
        /// Update this instance with list and save.
        /// </summary>
        /// <param name="list"></param>
        public void Save(IgnorePathList list)
        {
            // Only the reference is taken from the other list, so both instances then share one
            // read-only collection.
            this.Paths = list.Paths;
            this.Save();
        }

        public void Save()
        {
            String js = this.ToJsonString();
            if (log.IsDebugEnabled)
            {
                log.Debug("The updated ignore path list is " + js);
            }
            // The list is written under the same "ignore_list" key that LoadFromDB reads.
            PropertyDAO.Save(RenleniaDb.Instance, NSSandboxDAO.GetConfigTableName(sandboxName), new Property("ignore_list", js));
        }

        public ReadOnlyCollection<RenleniaPath> Paths
        {
            get
            {
                //we have to sycnhornize the read since it may not be int old memory architecture (< 64bit)
                lock (this)
                {
                    return this.ignorePathList;
                }
            }
            private set
            {
                //we have to sycnhornize the write since it may not be int old memory architecture (< 64bit)
                lock (this)
                {
                    this.ignorePathList = value;
                }
            }
        }

        public NSSandbox Sandbox
        {
            get
            {
                return this.sandboxName;
            }
        }

        /// <summary>
        /// Returns true if the path is in the list.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsPathIgnored(RenleniaPath path)
        {
            // Reads the reference once, so a concurrent Save cannot swap the list partway through
            // the scan.
            ReadOnlyCollection<RenleniaPath> list = this.Paths;

            foreach (RenleniaPath p in list)
            {
                if (p.IsAncestorOf(path))
                {
                    return true;
                }
                // The list is sorted, so once the path sorts before an entry, no later entry can
                // come before it either and the scan ends.
                if (path.CompareTo(p) < 0)
                {
                    break;
                }
            }
            return false;
        }

        public IgnorePathList Clone()
        {
            return new IgnorePathList(this);
        }
    }
}
