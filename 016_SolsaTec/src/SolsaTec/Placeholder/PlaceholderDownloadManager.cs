/*
 * Holds at most one open PlaceholderDownloadForm per key, where the key is a file path, a folder
 * path or a data model's hash code. A repeated request for the same key brings the existing form
 * to the front instead of opening another one. Compressed-model entries remove themselves when
 * their download finishes. Path entries leave the map only through RemoveItemFromMap.
 */
using Renlenia.Common.Models.ShellNamespace;
using log4net;
using SolsaTec.GUI;
using SolsaTec.Shared;
using System;
using System.Collections.Concurrent;
using System.Windows.Forms;

namespace SolsaTec.Placeholder
{
    public sealed class PlaceholderDownloadManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PlaceholderDownloadManager));

        private static readonly PlaceholderDownloadManager instance = new PlaceholderDownloadManager();
        private readonly ConcurrentDictionary<string, PlaceholderDownloadForm> items = new ConcurrentDictionary<string, PlaceholderDownloadForm>();

        /// <summary>
        /// The explicit static constructor keeps the type from being marked beforefieldinit, so
        /// instance is created when the class is first used.
        /// </summary>
        static PlaceholderDownloadManager()
        {
        }
        private PlaceholderDownloadManager()
        {
        }

        public static PlaceholderDownloadManager Instance
        {
            get
            {
                return instance;
            }
        }

        public void AddNewPlaceholderFileToDownload(string filePath, FileOpenType openType, bool pinToDisk)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            if (this.items.ContainsKey(filePath))
            {
                // A path already present reuses its form, and the new openType and pinToDisk are
                // ignored.
                RenleniaGUI.ForceTopAndStealFocus(this.items[filePath]);
                return;
            }
            PlaceholderDownloadForm form = new PlaceholderDownloadForm(filePath, openType, pinToDisk);
            this.items.TryAdd(filePath, form);
            form.Show();
            RenleniaGUI.ForceTopAndStealFocus(form);
        }

        public void AddNewFolderToDownload(string folderPath, bool pinToDisk)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                return;
            }
            if (this.items.ContainsKey(folderPath))
            {
                RenleniaGUI.ForceTopAndStealFocus(this.items[folderPath]);
                return;
            }
            PlaceholderDownloadForm form = new PlaceholderDownloadForm(folderPath, pinToDisk);
            this.items.TryAdd(folderPath, form);
            form.Show();
            RenleniaGUI.ForceTopAndStealFocus(form);
        }

        public PlaceholderDownloadForm AddNewCompressDataModelToDownload(CompressDataModel model, Action<bool> downloadFinishAction)
        {
            // Models with equal hash codes share one form: a hash of 12345 gives the key "12345".
            string key = model.GetHashCode().ToString();
            PlaceholderDownloadForm downloadForm;
            if (this.items.TryGetValue(key, out downloadForm))
            {
                RenleniaGUI.ForceTopAndStealFocus(downloadForm);
                // An existing form is returned as is, and the downloadFinishAction passed here is
                // not attached to it.
                return downloadForm;
            }
            downloadForm = new PlaceholderDownloadForm(model);
            items.TryAdd(key, downloadForm);
            downloadForm.DownloadFinished += (sender, e) =>
            {
                // The key is removed before the callback runs, so a callback that requests the
                // same model again opens a new form. A null callback only removes the key.
                this.RemoveItemFromMap(key);
                var action = downloadFinishAction;
                if (action == null) return;
                action(e.DownloadSuccess);
            };
            downloadForm.Show();
            RenleniaGUI.ForceTopAndStealFocus(downloadForm);
            return downloadForm;
        }

        /// <summary>
        /// A path that is not in the map is ignored.
        /// </summary>
        public void RemoveItemFromMap(string path)
        {
            PlaceholderDownloadForm form;
            this.items.TryRemove(path, out form);
        }
    }
}
