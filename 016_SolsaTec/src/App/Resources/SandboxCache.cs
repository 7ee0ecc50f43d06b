/*
 * Keeps a lazily created, process-wide list of sandboxes. The first read loads it from a stored
 * JSON property, or from the account API when nothing is stored, and saves that result. Each read
 * returns a new list of cloned items, so callers cannot change the cached entries. The setter
 * replaces the cache and writes it back only when its JSON differs from what is stored. The
 * lookups search a fresh cloned list on every call.
 */
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.DAO;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace App.Resources
{
    internal class SandboxCache
    {
        private static readonly Lazy<SandboxCache> instance = new Lazy<SandboxCache>(() => new SandboxCache());

        /// <summary>
        /// Null until the first read or set; after that it holds the current list, wrapped
        /// read-only.
        /// </summary>
        private ReadOnlyCollection<SandboxInfo> sandboxes;

        private readonly object syncRoot = new object();

        public static SandboxCache Instance
        {
            get
            {
                return instance.Value;
            }
        }

        public List<SandboxInfo> Sandboxes
        {
            get
            {
                ReadOnlyCollection<SandboxInfo> readOnlyCollection;
                lock (syncRoot)
                {
                    if (sandboxes == null)
                    {
                        // Loading inside the lock means concurrent first reads trigger a single
                        // load.
                        sandboxes = LoadSandboxes().AsReadOnly();
                    }
                    readOnlyCollection = sandboxes;
                }
                // Cloning runs outside the lock on the captured reference, so a concurrent set
                // does not affect this read.
                return readOnlyCollection.Select((SandboxInfo sandbox) => sandbox.Clone()).ToList();
            }
            set
            {
                lock (syncRoot)
                {
                    Preconditions.CheckNotNull(value, "ListSandboxes should not be null!");
                    sandboxes = value.AsReadOnly();
                    SaveSandboxes(value);
                }
            }
        }

        public SandboxInfo GetDefaultSandbox()
        {
            // Each access to Sandboxes clones the whole list, so the returned item is a copy and
            // edits to it are not cached.
            foreach (SandboxInfo item in Sandboxes)
            {
                if (item.IsDefaultSyncFolder)
                {
                    return item;
                }
            }
            // Reached when no sandbox is flagged as default, including when the list is empty.
            throw new ApplicationException("In Sandboxs there's no IsDefaultSyncFolder, you never should got here.");
        }

        public SandboxInfo FindSandboxById(long sandboxId)
        {
            foreach (SandboxInfo item in Sandboxes)
            {
                if (item.SandboxId == sandboxId)
                {
                    return item;
                }
            }
            // Null when no sandbox has this id.
            return null;
        }

        private void SaveSandboxes(List<SandboxInfo> list)
        {
            string json = JsonUtils.SerializeObject(list);
            string storedJson = PropertyDAO.GetString(RenleniaDb.Instance, "SANDBOX", "SANDBOXS", null);
            // Skips the write when nothing changed; when nothing is stored, storedJson is null, so
            // Equals is false and the list is saved.
            if (!json.Equals(storedJson))
            {
                PropertyDAO.Save(RenleniaDb.Instance, "SANDBOX", "SANDBOXS", json);
            }
        }

        private List<SandboxInfo> ReadStoredSandboxes()
        {
            string json = PropertyDAO.GetString(RenleniaDb.Instance, "SANDBOX", "SANDBOXS", null);
            // A missing or empty value means nothing is cached, so LoadSandboxes falls back to the
            // account API.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonUtils.DeserializeObject<List<SandboxInfo>>(json);
        }

        private List<SandboxInfo> LoadSandboxes()
        {
            List<SandboxInfo> list = ReadStoredSandboxes();
            if (list == null)
            {
                // Saving the fetched list lets later loads read it locally instead of calling the
                // API again.
                list = AccountApi.GetAccountInfo().sandboxes;
                SaveSandboxes(list);
            }
            return list;
        }

        private SandboxCache()
        {
        }
    }
}
