/*
 * Keeps one process-wide list of UploadFileInfo entries, saved as a single JSON property in
 * RenleniaDb. The stored list is read once, lazily, and each Add or Remove changes the in-memory
 * list and then rewrites the whole JSON. Entries are unique by srcPath, compared ignoring case.
 * Every access holds the instance lock, and All returns a copy.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using log4net;
using App.Resources;
using SolsaTec.DAO;
using SolsaTec.Shared;
using SolsaTec.Shared.DAO;
using SyvoNor.Utils;

namespace SolsaTec.GUI {
    /// <summary>
    /// 记录上传离线文件的合集, 使用时请务必注意同步
    /// eg.
    /// var list = UploadFiles.Instance.All
    /// </summary>
    public class UploadFiles {
        private static readonly ILog logger = LogManager.GetLogger(typeof(UploadFiles));

        public static UploadFiles Instance { get { return instance; } }

        private static readonly UploadFiles instance = new UploadFiles();

        private List<UploadFileInfo> list;

        private bool loaded;

        /// <summary>
        /// A settings database that cannot be opened leaves the queue empty until the stored list
        /// is read again before the next change; any other SQLite failure is rethrown.
        /// </summary>
        private UploadFiles() {
            this.list = new List<UploadFileInfo>();
            try {
                // A stored JSON list fills the empty default.
                EnsureLoaded();
            } catch (SQLiteException e) {
                var inner = e.InnerException as SQLiteException;
                if (inner != null && inner.ResultCode == SQLiteErrorCode.CantOpen) {
                    logger.Debug(inner);
                }
                else {
                    throw;
                }
            }
        }

        /// <summary>
        /// Later Add or Remove calls do not change the snapshot a caller already holds.
        /// </summary>
        public List<UploadFileInfo> All { 
            get { 
                lock(this) {
                    return new List<UploadFileInfo>(this.list);
                }
            }
        }

        public void Add(UploadFileInfo info) {
            lock(this) {
                EnsureLoaded();
                // Add replaces any entry with the same srcPath: adding C:\a.txt while c:\A.TXT is
                // queued leaves one entry, the new one, at the end.
                RemoveInner(info.srcPath);
                this.list.Add(info);
                Save();
            }
        }

        /// <summary>
        /// Runs only under the lock and overwrites the stored property with the entire list.
        /// </summary>
        private void Save() {
            var json = JsonUtils.SerializeObject(this.list);
            PropertyDAO.Save(RenleniaDb.Instance, StringTable.DecodeString(41862), StringTable.DecodeString(109512), json);
        }

        private void RemoveInner(string srcPath) {
            // Removes at most the first match.
            for (int i = 0; i < this.list.Count; i++) {
                if (this.list[i].srcPath.Equals(srcPath, StringComparison.OrdinalIgnoreCase)) {
                    this.list.RemoveAt(i);
                    return;
                }
            }
        }

        public void Remove(string srcPath) {
            lock(this) {
                EnsureLoaded();
                RemoveInner(srcPath);
                Save();
            }
        }

        private void EnsureLoaded() {
            if (loaded) {
                return;
            }
            // Stored entries are added to what the list already holds. The flag is set only after
            // a successful read, so a failed read is tried again on the next call.
            var json = PropertyDAO.GetString(RenleniaDb.Instance, StringTable.DecodeString(41862), StringTable.DecodeString(109512), null);
            if (!string.IsNullOrEmpty(json)) {
                this.list.AddRange(SyvoNor.Utils.JsonUtils.DeserializeObject<List<UploadFileInfo>>(json));
            }
            loaded = true;
        }
    }
}
