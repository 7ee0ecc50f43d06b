/*
 * Keeps one shared list of files being edited through the web, stored as JSON under the
 * "web_edit_files" key of the "config" section. The static constructor builds the single instance,
 * which loads the list once. Add and Remove change the list in memory and then write the whole
 * list back. Both run under a lock on the instance, which All also takes to hand out a copy.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SolsaTec.Helpers;
using SolsaTec.DAO;
using Newtonsoft.Json;
using SyvoNor.Utils;
using log4net;
using System.Data.SQLite;

namespace SolsaTec.GUI
{
    public class WebEditFiles
    {
        private static readonly ILog log;
        static WebEditFiles()
        {
            // The logger is assigned before the instance is built because the instance constructor
            // logs when the database cannot be opened.
            log = LogManager.GetLogger(typeof(WebEditFiles));
            instance = new WebEditFiles();
        }

        private static WebEditFiles instance;
        private List<WebEditFileInfo> files;
        private WebEditFiles()
        {
            string filesJson = null;
            try
            {
                filesJson = PropertyDAO.GetString(RenleniaDb.Instance, "config", "web_edit_files", null);
            }
            catch (SQLiteException ex)
            {
                // A CantOpen error wrapped as the inner exception is tolerated: it is logged and
                // the list starts empty. Any other SQLite error propagates out of the constructor.
                SQLiteException inner = ex.InnerException as SQLiteException;
                if (inner == null || inner.ReturnCode != SQLiteErrorCode.CantOpen)
                {
                    throw ex;
                }
                log.Debug(inner);
            }

            // A missing or empty stored value gives an empty list rather than a deserialization
            // attempt.
            if (String.IsNullOrEmpty(filesJson))
            {
                files = new List<WebEditFileInfo>();
            }
            else
            {
                files = JsonUtils.DeserializeObject<List<WebEditFileInfo>>(filesJson);
            }
        }

        public static WebEditFiles Instance
        {
            get
            {
                return instance;
            }
        }

        public List<WebEditFileInfo> All
        {
            get
            {
                lock (this)
                    return new List<WebEditFileInfo>(files);
            }
        }

        public void Add(string localPath, WebEditInfo info)
        {
            lock (this)
            {
                RemoveFileInList(localPath);
                files.Add(new WebEditFileInfo(localPath, info));
                SaveToDb();
            }
        }

        private void SaveToDb()
        {
            string filesJson = JsonUtils.SerializeObject(files);
            PropertyDAO.Save(RenleniaDb.Instance, "config", "web_edit_files", filesJson);
        }

        private void RemoveFileInList(string localPath)
        {
            for (int i = 0; i < files.Count; i++)
            {
                var file = files[i];
                // Only the first entry matching case-insensitively is removed. Add relies on this
                // to replace an existing entry for the same path instead of adding a second one.
                if (file.localPath.Equals(localPath, StringComparison.OrdinalIgnoreCase))
                {
                    files.RemoveAt(i);
                    return;
                }
            }
        }

        public void Remove(string localPath)
        {
            lock (this)
            {
                RemoveFileInList(localPath);
                SaveToDb();
            }
        }

        public bool HasEditingFiles()
        {
            lock (this)
                return files.Count > 0;
        }
    }
}
