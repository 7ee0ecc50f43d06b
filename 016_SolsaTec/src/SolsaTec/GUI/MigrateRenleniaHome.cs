/*
 * Runs in the background to copy a sandbox's local home folder to a new location, then records the
 * new home in the database and reloads the sandbox container from it. The copy recurses through
 * directories and files, keeps each file's last write time and skips anything already present at
 * the destination. migrationTarget holds the normalized new home so the recursion does not descend
 * into it when it lies inside the old home.
 */
using System;
using System.Linq;
using log4net;
using System.IO;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;

namespace SolsaTec.GUI
{
    class MigrateRenleniaHome : System.ComponentModel.BackgroundWorker
    {
        private static ILog log = LogManager.GetLogger(typeof(SyncFolderMngForm));
        /// <summary>
        /// Full path of the new home with trailing separators removed, compared against each child
        /// directory during the copy.
        /// </summary>
        private String migrationTarget;
        public MigrateRenleniaHome()
        {
            DoWork += new System.ComponentModel.DoWorkEventHandler(MigrateRenleniaHome_DoWork);
        }

        private void MigrateRenleniaHome_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                Helpers.StartParamsHelper.HomeMigrationParam p = (Helpers.StartParamsHelper.HomeMigrationParam)e.Argument;
                NSSandbox sandbox = p.Sandbox;
                String newHome = p.NewRootDir;
                String oldHome = sandbox.LocalAbsPath;

                // The comparison is exact, so paths differing only in case or a trailing separator
                // still go through the migration.
                if (oldHome.Equals(newHome))
                {
                    return;
                }
                if (log.IsInfoEnabled)
                    log.InfoFormat("User migrates renlenia home from {0} to {1} ", oldHome, newHome);

                if(!Directory.Exists(newHome))
                {
                    Directory.CreateDirectory(newHome);
                }
                migrationTarget = Path.GetFullPath(newHome).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // Files are copied, not moved, so the old home keeps its contents.
                MigrateRenleniaObject(oldHome, newHome);

                // The database is changed only after the copy returns, and the container is
                // reloaded afterwards so it picks up the new path.
                NSSandboxDAO.MigrateHome(sandbox, newHome);

                NSSandboxContainer.Instance.LoadFromDB();
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed here, so the worker completes without an
                // error result even when migration stops partway.
                log.Error(ex);
            }
        }

        private void MigrateRenleniaObject(String oldPath, String newPath)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("Try to migrate {0} to {1}", oldPath, newPath);

            // An existing file at the destination skips this object and, if it is a directory, its
            // whole subtree.
            if (File.Exists(newPath))
            {
                if (log.IsDebugEnabled)
                    log.DebugFormat("{0} already exits as a file, ignore it", newPath);
                return;
            }

            try
            {
                if (Directory.Exists(oldPath))
                {
                    Directory.CreateDirectory(newPath);
                    // migrate child directories
                    String[] dirs = Directory.GetDirectories(oldPath);
                    foreach (String dir in dirs)
                    {
                        // Example: old home C:\Home and new home C:\Home\Sub; while listing
                        // C:\Home, Sub matches the target case-insensitively and is skipped
                        // instead of being copied into itself.
                        if (migrationTarget != null && String.Equals(Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), migrationTarget, StringComparison.OrdinalIgnoreCase))
                            continue;
                        String d = Path.GetFileName(dir);
                        MigrateRenleniaObject(dir, Path.Combine(newPath, d));
                    }

                    // migrate child files
                    String[] files = Directory.GetFiles(oldPath);
                    foreach (String f in files)
                    {
                        String fileName = Path.GetFileName(f);
                        MigrateRenleniaObject(f, Path.Combine(newPath, fileName));
                    }
                }
                else if (File.Exists(oldPath))
                {
                    if (Directory.Exists(newPath))
                    {
                        if (log.IsDebugEnabled)
                            log.DebugFormat("{0} already exists as a directory. We do not overwrite it", newPath);
                        return;
                    }

                    // The source timestamp is read before copying so it can be written onto the
                    // new file afterwards.
                    long traceLastWriteTimeTicks = File.GetLastWriteTimeUtc(oldPath).Ticks;

                    try
                    {
                        // File.Copy without overwrite throws IOException when the target exists,
                        // so existing files are left untouched and logged.
                        File.Copy(oldPath, newPath);
                        File.SetLastWriteTimeUtc(newPath, new DateTime(traceLastWriteTimeTicks, DateTimeKind.Utc));
                    }
                    catch (IOException)
                    {
                        if (log.IsInfoEnabled)
                            log.Info("can not copy the file from " + oldPath + " to " + newPath
                                + " we have to ignore it");
                    }
                }
                else
                {
                    if (log.IsDebugEnabled)
                        log.DebugFormat("{0} does not exist", oldPath);
                }
            }
            catch (IOException e)
            {
                // Only IOException is handled here; other errors such as
                // UnauthorizedAccessException propagate to DoWork and end the migration before the
                // database update.
                if (log.IsInfoEnabled)
                    log.InfoFormat("Can not move object {0} to {1} because of {2}", oldPath, newPath, e);
            }
        }
    }
}
