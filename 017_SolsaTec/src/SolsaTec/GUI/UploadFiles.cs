/*
 * Keeps a persisted list of pending uploads, each pairing a source file path with a sandbox
 * destination, stored as one JSON string in the general/upload_files property. A single shared
 * instance loads the list once. Add and Remove each lock that instance, load the list if that
 * hasn't happened yet, edit it in memory and write the whole list back.
 */
using Newtonsoft.Json;
using log4net;
using SolsaTec.DAO;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Renlenia.Common;
using Renlenia.Common.DAO;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Only members marked JsonProperty are serialized, under the short lowercase names that the
    /// stored JSON uses.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UploadFileInfo
    {
        public UploadFileInfo(SandboxIdentifier sndId, string destDirPath, string srcAbsPath,
            string sandboxName)
        {
            SndId = sndId;
            DestDirPath = destDirPath;
            SrcAbsPath = srcAbsPath;
            SandboxName = sandboxName;
        }

        [JsonProperty("sndId")]
        public SandboxIdentifier SndId { get; set; }

        [JsonProperty("destDirPath")]
        public string DestDirPath { get; set; }

        [JsonProperty("srcAbsPath")]
        public string SrcAbsPath { get; set; }

        [JsonProperty("sandboxName")]
        public string SandboxName { get; set; }
    }

    public class UploadFiles
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(UploadFiles));
        private readonly List<UploadFileInfo> _files;
        /// <summary>
        /// Set only after a successful read, so a failed load is retried by the next Add or Remove.
        /// </summary>
        private bool _loaded;

        private UploadFiles()
        {
            _files = new List<UploadFileInfo>();
            try
            {
                EnsureLoaded();
            }
            catch (SQLiteException ex)
            {
                var innerException = ex.InnerException as SQLiteException;
                // Only a can't-open error carried as the inner exception is tolerated: json stays
                // null and the list starts empty until the stored list is read again before the
                // next change. Any other error escapes the static constructor
                // as a TypeInitializationException.
                if (innerException != null && innerException.ResultCode == SQLiteErrorCode.CantOpen) //可能是备份程序打开了文件
                {
                    LOG.Debug(innerException);
                }
                else
                {
                    throw;
                }
            }
        }

        public List<UploadFileInfo> All
        {
            get
            {
                lock (this)
                {
                    // Returns a copy so callers can iterate without holding the lock; it does not
                    // trigger a load, so it may be empty if the first load failed.
                    return new List<UploadFileInfo>(_files);
                }
            }
        }

        public void Add(UploadFileInfo info)
        {
            lock (this)
            {
                // Loading before editing keeps Save from replacing the stored list with only the
                // new entries.
                EnsureLoaded();
                // Replaces any earlier entry for the same source path, compared ignoring case.
                RemoveInternal(info.SrcAbsPath);
                _files.Add(info);
                Save();
            }
        }

        private void EnsureLoaded()
        {
            if (_loaded) return;
            var json = PropertyDAO.GetString(RenleniaDb.Instance, "general", "upload_files");
            if (!string.IsNullOrEmpty(json))
                _files.AddRange(JsonUtils.DeserializeObject<List<UploadFileInfo>>(json));
            _loaded = true;
        }

        private void Save()
        {
            var json = JsonUtils.SerializeObject(_files);
            PropertyDAO.Save(RenleniaDb.Instance, "general", "upload_files", json);
        }

        private void RemoveInternal(string srcPath)
        {
            for (var i = 0; i < _files.Count; i++)
            {
                // Stops at the first match, so only one entry per path is removed.
                if (_files[i].SrcAbsPath.Equals(srcPath, StringComparison.OrdinalIgnoreCase))
                {
                    _files.RemoveAt(i);
                    break;
                }
            }
        }

        public void Remove(string srcPath)
        {
            lock (this)
            {
                EnsureLoaded();
                RemoveInternal(srcPath);
                Save();
            }
        }

        private static readonly UploadFiles _instance;

        public static UploadFiles Instance => _instance;

        /// <summary>
        /// The runtime runs this once, before first use, so one instance is shared by all threads.
        /// </summary>
        static UploadFiles()
        {
            _instance = new UploadFiles();
        }
    }
}
