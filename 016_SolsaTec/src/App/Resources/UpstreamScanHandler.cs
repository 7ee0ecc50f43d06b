/*
 * Finds entries under a sandbox path whose database record is missing or differs from the file on
 * disk, and enqueues a file or folder change command for each on the context's upstream queue with
 * destination ExecutionQueueHead. ProcessScan first walks the local disk recursively through
 * ScanFolder, then checks the scanned folder itself unless it is the root, and finally passes the
 * database child records of that path to loop. ScanFolder skips reparse points and entries the
 * scan command rejects, and records illegal-character paths as sync errors. Missing folders and
 * other IO errors end that folder's scan quietly.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace App.Resources
{
    /// <summary>
    /// 找到sandbox根目录下的所有文件, 根据renlenia_object仓库生成对应的上行任务
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class UpstreamScanHandler
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(UpstreamScanHandler));

        /// <summary>
        /// 循环核心函数, 遍历db中的子对象
        /// </summary>
        private void loop(UpstreamScanCommand cmd, NSSandboxContext ctx, List<RenleniaObject> subObjs)
        {
            // Catches database records that differ from disk, including ones the disk walk did not
            // reach; o.Dir decides whether a folder or a file change command is built.
            foreach (var o in subObjs)
            {
                // Entries the scan command rejects produce no command, even when they differ from
                // disk.
                if (cmd.NeedScan(o.NsPath))
                {
                    if (!o.IsSameWithOnDiskFile())
                    {
                        UpstreamCommand dummyUpCmd;
                        if (!o.Dir)
                        {
                            dummyUpCmd = new UpstreamFileChangeCommand(o.NsPath,
                            UpstreamCommandDestination.ExecutionQueueHead);
                        }
                        else //its a folder
                        {
                            dummyUpCmd = new UpstreamFolderChangeCommand(o.NsPath,
                            UpstreamCommandDestination.ExecutionQueueHead);
                        }

                        ctx.UpstreamQ.Enqueue(dummyUpCmd);
                    }
                }
            }
        }

        /// <summary>
        /// 开始扫描
        /// </summary>
        public virtual void ProcessScan(UpstreamCommand cmd)
        {
            LOG.DebugFormat("Repair local dummy files in {0}", cmd.RenleniaPath);

            // The context is resolved from the path's sandbox, so every command from this scan
            // goes into that sandbox's upstream queue.
            NSSandbox sb = cmd.RenleniaPath.Sandbox;
            NSSandboxContext ctx = SandboxRegistry.Instance.GetContext(sb);

            // This check guards the casts to UpstreamScanCommand below; any other command type
            // fails here before anything is scanned.
            SyvoNor.Utils.Preconditions.CheckArgument(
                cmd is UpstreamScanCommand);
            ScanFolder((UpstreamScanCommand)cmd, cmd.RenleniaPath, ctx);

            // The root has no database record of its own, so only a non-root folder is checked. A
            // missing record counts as out of sync.
            if (!cmd.RenleniaPath.IsRoot)
            {
                RenleniaObject dirInDb = RenleniaObjectDAO.GetObject(cmd.RenleniaPath);
                if (dirInDb == null || !dirInDb.IsSameWithOnDiskFile())
                {
                    UpstreamCommand dummyUpCmd
                        = new UpstreamFolderChangeCommand(cmd.RenleniaPath,
                            UpstreamCommandDestination.ExecutionQueueHead);
                    ctx.UpstreamQ.Enqueue(dummyUpCmd);
                }
            }

            List<RenleniaObject> subObjs
                = RenleniaObjectDAO.GetSubRenleniaObjects(cmd.RenleniaPath);
            if (subObjs != null)
            {
                loop((UpstreamScanCommand)cmd, ctx, subObjs);
            }
        }

        //扫描本地文件系统，对db里没有的生成任务
        private void ScanFolder(UpstreamScanCommand cmdScan,
            RenleniaPath nsPath, NSSandboxContext ctx)
        {
            if (!cmdScan.NeedScan(nsPath))
            {
                return;
            }

            string localPath = nsPath.ToAbsolutePath();
            try
            {
                // A folder that no longer exists on disk is skipped without a command or an error.
                if (!Pri.LongPath.Directory.Exists(localPath))
                {
                    return;
                }
                var dir = new List<string>();
                try
                {
                    // A reparse point as the scanned folder stops the walk, so junctions and links
                    // are never followed into other trees.
                    if (NTFSUtils.IsReparsePoint(Pri.LongPath.File.GetAttributes(localPath)))
                    {
                        return;
                    }
                    dir.AddRange(Pri.LongPath.Directory.GetFileSystemEntries(localPath));
                }
                catch (System.ArgumentException aex)
                {
                    LOG.Warn("Windows peculiar path cannot be here " + localPath, aex);
                    // Rethrown so the outer handler records the sync error against this folder's
                    // path and drops the rest of its scan.
                    throw new SolsaTec.Exceptions.InvalidPathCharsException(aex);
                }

                foreach (string p in dir)
                {
                    try
                    {
                        if (NTFSUtils.IsReparsePoint(Pri.LongPath.File.GetAttributes(p)))
                        {
                            continue;
                        }
                    }
                    catch (System.ArgumentException aex)
                    {
                        // A bad entry name is recorded against that entry alone, and the loop goes
                        // on to its siblings.
                        LOG.Warn("Windows peculiar path cannot be here " + p, aex);
                        SyncErrorMgr.Instance.RecordSyncError(p,
                            SyncErrorsReason.ILLEGAL_CHARACTER);
                        continue;
                    }
                    RenleniaPath subNsPath
                        = RenleniaPath.FromAbsolutePath(ctx.Name, p);
                    // A null record means the entry was never stored, which always leads to a
                    // change command below.
                    RenleniaObject obj = RenleniaObjectDAO.GetObject(subNsPath);

                    // The subfolder is scanned before its own command is enqueued, so commands for
                    // its contents are enqueued first.
                    if (Pri.LongPath.Directory.Exists(p))
                    {
                        //Look into subdirectory
                        ScanFolder(cmdScan, subNsPath, ctx);
                        if (obj == null || !obj.IsSameWithOnDiskFile())
                        {
                            UpstreamCommand dummyUpCmd
                                = new UpstreamFolderChangeCommand(subNsPath,
                                    UpstreamCommandDestination.ExecutionQueueHead);
                            ctx.UpstreamQ.Enqueue(dummyUpCmd);
                        }
                    }
                    else if (Pri.LongPath.File.Exists(p))
                    {//文件类型: Normal, 更新时间或者大小不一致的都要修复
                        if (obj == null || !obj.IsSameWithOnDiskFile())
                        {
                            UpstreamCommand dummyUpCmd
                                = new UpstreamFileChangeCommand(subNsPath,
                                    UpstreamCommandDestination.ExecutionQueueHead);
                            ctx.UpstreamQ.Enqueue(dummyUpCmd);
                        }
                    }
                    //忽略: 不存在的或者类型无法识别的文件
                }
            }
            catch (SolsaTec.Exceptions.InvalidPathCharsException)
            {
                // Reached from the rethrow above: the whole folder is reported as having illegal
                // characters.
                SyncErrorMgr.Instance.RecordSyncError(localPath,
                    SyncErrorsReason.ILLEGAL_CHARACTER);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                //Right we are not going to do anything if it no longer existed.
                // because we are resolving the conflict.
                // It is perfectly normal.
            }
            catch (System.IO.IOException)
            {//走到这里说明是文件名非法, 很可能发生在文件名过长的情况
            }
        }
    }
}
