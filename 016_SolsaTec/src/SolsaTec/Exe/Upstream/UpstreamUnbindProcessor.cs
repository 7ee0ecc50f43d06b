/*
 * Carries out upstream unbind commands for a sandbox. A whole sandbox is detached once its local
 * root folder is gone. A single path that the sandbox ACL no longer lets the user read is removed
 * from disk and from the object database, as far as possible. Disk removal is tentative: a file
 * goes only if it is garbage, or if it is unreadable and still matches its synced database record,
 * and a directory only if everything inside it could be removed. Database records are then deleted
 * recursively for the paths the ACL marks unreadable.
 */
using System.Collections.Concurrent;
using System.IO;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Disk;
using SolsaTec.NamedPipeClient.NTFSWatcher;
using SolsaTec.GUI;
using SyvoNor.Utils;
using log4net;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using System;

namespace SolsaTec.Exe.Upstream
{
    class UpstreamUnbindProcessor
    {
        private static ILog log = LogManager.GetLogger(typeof(UpstreamUnbindProcessor));
        /// <summary>
        /// Listener handed to NSSandboxHelper.UnbindSandbox when a whole sandbox is detached.
        /// </summary>
        private FileSystemListener generator;

        public UpstreamUnbindProcessor(FileSystemListener generator)
        {
            Preconditions.CheckNotNull(generator, "File system listener cannot be null");
            this.generator = generator;
        }

        private void UnbindSandbox(Common.NSSandbox sandbox)
        {
            // A local root that still exists makes this a no-op; unbinding happens only after the
            // root directory is gone.
            if (Directory.Exists(sandbox.LocalAbsPath))
                return;

            log.InfoFormat("{0} is going to be unbind with the directory as the root directory is deleted", sandbox);
            NSSandboxHelper.UnbindSandbox(sandbox, generator);
            RenleniaGUI.Instance.AsyncShowFolderMovedDetailDialog(sandbox);
        }

        /// <summary>
        /// Returns true when the directory is gone afterwards. A file or subtree is kept when it is
        /// readable, has no record or differs from its record, and any kept child also keeps this
        /// directory.
        /// </summary>
        private bool TentativeDeleteDirectory(RenleniaPath path)
        {
            bool dirExists = true;
            Common.NSSandbox sandbox = path.Sandbox;
            NSSandboxContext ctx = NSSandboxContainer.Instance.Get(sandbox);

            // delete files not readable for current user
            foreach (String f in
                    Directory.GetFiles(path.ToAbsolutePath()))
            {
                RenleniaPath pp = RenleniaPath.FromAbsolutePath(sandbox, f);
                // Garbage file system objects skip the record and permission checks and go
                // straight to deletion.
                if (!RenleniaPathHelper.IsGarbageFSObject(pp))
                {
                    RenleniaObject o = RenleniaObjectDAO.GetObject(pp);
                    if (o == null)
                    {
                        log.InfoFormat("{0} can not be deleted as it does not synced to server, so {1} can not be deleted either", pp, path);
                        dirExists = false;
                        continue;
                    }

                    if (SandboxACL.IsPermissionReadable(
                            ctx.GetPathPerm(o.Path))
                            || !o.IsSame(pp.ToAbsolutePath()))
                    {
                        log.InfoFormat("{0} can not be deleted as it readable or file was not synced to server,  so {1} can not be deleted either", pp, path);
                        dirExists = false;
                        continue;
                    }
                }

                // FileNotFoundException derives from IOException, so it must be caught first; a
                // file that is already gone counts as deleted.
                try
                {
                    File.Delete(pp.ToAbsolutePath());
                } catch (FileNotFoundException)
                {

                } catch (IOException e)
                {
                    log.Warn("Exception when delete file", e);
                    dirExists = false;
                }
            }

            foreach (var subDir in
                    Directory.GetDirectories(path.ToAbsolutePath()))
            {
                RenleniaPath pp = RenleniaPath.FromAbsolutePath(sandbox, subDir);
                var dbObj = RenleniaObjectDAO.GetObject(pp);
                // A subdirectory whose recorded path is readable is kept whole; one without a
                // record is still recursed into.
                if (dbObj != null)
                {
                    if (SandboxACL.IsPermissionReadable(
                            ctx.GetPathPerm(dbObj.Path)))
                    {
                        dirExists = false;
                        continue;
                    }
                }

                if (!TentativeDeleteDirectory(pp))
                {
                    log.InfoFormat("{0} can not be deleted , so {1} can not be deleted either", pp, path);
                    dirExists = false;
                }
            }

            // Directory.Delete here is not recursive, so it relies on the loops above having
            // emptied the directory; an IOException from it turns the result to false.
            if (dirExists)
            {
                try
                {
                    // ignore the other case that permission denied by file system
                    Directory.Delete(path.ToAbsolutePath());
                }
                catch (DirectoryNotFoundException)
                {

                }
                catch (IOException e)
                {
                    log.Warn("Exception when delete dir", e);
                    dirExists = false;
                }
            }
            return dirExists;
        }

        private void TentativeDeleteFile(RenleniaPath path)
        {
            Common.NSSandbox sandbox = path.Sandbox;
            NSSandboxContext ctx = NSSandboxContainer.Instance.Get(sandbox);
            String loc = path.ToAbsolutePath();
            // Garbage objects are deleted without checks; other files only when they have a
            // record, are unreadable and still match that record on disk.
            if (!RenleniaPathHelper.IsGarbageFSObject(path))
            {
                RenleniaObject o = RenleniaObjectDAO.GetObject(path);
                if (o != null
                        && SandboxACL.IsPermissionReadable(ctx.GetPathPerm(o.Path)))
                {
                    return;
                }

                if (o == null || !o.IsSame(loc))
                {
                    return;
                }
            }

            try
            {
                File.Delete(loc);
            }
            catch (IOException e)
            {
                log.Warn("Exception when delete file", e);
            }
        }

        private void UnbindObject(RenleniaPath path)
        {
            var ctx = NSSandboxContainer.Instance.Get(path.Sandbox);
            if (ctx == null)
                return;

            var pathPerm = ctx.GetPathPerm(path);
            // Readable paths need no unbinding, so nothing is changed for them.
            if (!SandboxACL.IsPermissionReadable(pathPerm))
            {
                log.InfoFormat("Unbind {0} as the acl does not allow it to be synced to disk", path);
                /*
                 * NOTE unbind a not readable subdirectory, user will still see it in explorer,
                 * delete it; will get access denied
                 */

                String loc = path.ToAbsolutePath();
                if (Directory.Exists(loc))
                {
                    TentativeDeleteDirectory(path);
                }
                else if (File.Exists(loc))
                {
                    TentativeDeleteFile(path);
                }

                // The predicate selects each unreadable path whether or not its local copy could
                // be deleted; the isDir argument is not used.
                RenleniaObjectDAO.DeleteRecursively(path,
                        (p, isDir) =>
                        {
                            return !SandboxACL.IsPermissionReadable(
                                    ctx.GetPathPerm(p));
                        });
            }
        }

        public void Process(UpstreamCommand command)
        {
            // The cast throws InvalidCastException for any command that is not an
            // UpstreamUnbindCommand.
            var c = (UpstreamUnbindCommand) command;
            var nspath = command.RenleniaPath;
            if (c.UnbindWholeSandbox)
            {
                UnbindSandbox(nspath.Sandbox);
            }
            else
            {
                UnbindObject(nspath);
            }
        }
    }
}
