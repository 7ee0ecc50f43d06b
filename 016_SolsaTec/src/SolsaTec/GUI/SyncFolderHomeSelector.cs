/*
 * Lets the user pick a parent folder for the sync folder through a folder browser dialog and
 * returns the chosen path. The dialog opens at the given path, or at the default sync path if none
 * is given.
 */
using System;
using System.Windows.Forms;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using SolsaTec.Common;
using SolsaTec.Context;
using log4net;
using Resources = App.Resources.LocalizedResources;
using SolsaTec.Commands;
using SolsaTec.Disk;

namespace SolsaTec.GUI
{
    class SyncFolderHomeSelector
    {
        public SyncFolderHomeSelector() : this(null) { }

        public SyncFolderHomeSelector(String defaultHome)
        {
          folderBrowserDialog = new FolderBrowserDialog();
          folderBrowserDialog.Description = Resources.RENLENIA_PATH_SELECTOR_BAND;
          // Null and empty both fall back to the default sync path, so the parameterless
          // constructor gets it too.
          if (String.IsNullOrEmpty(defaultHome))
          {
            defaultHome = DirectoryUtils.GetDefaultSyncPath();
          }
          folderBrowserDialog.SelectedPath = defaultHome;
        }

        public DialogResult SelectSyncFolderParent(out String selectedDir)
        {
          DialogResult result = folderBrowserDialog.ShowDialog();
          if (result == System.Windows.Forms.DialogResult.OK)
          {
            selectedDir = folderBrowserDialog.SelectedPath;
          }
          else
          {
            // On Cancel or any non-OK result the out value is an empty string, not null, so
            // callers should check the returned DialogResult rather than the string.
            selectedDir = "";
          }
          return result;
        }


        private readonly FolderBrowserDialog folderBrowserDialog;
    }
}
