/*
 * Applies downstream commands that either bind a sandbox or reconcile a local object with a
 * changed server object. SandboxBindProcessor looks up any context with the same sandbox id. It
 * then skips the command, deletes a local folder, or swaps out the old context before creating the
 * folder, checking it, storing it in the DAO and registering it. ObjectChangeProcessor.Dispatch
 * sends commands that are not deletions to a file path or a directory path. Depending on the case,
 * these rename items on disk and rewrite the stored record, or drop the record and have the writer
 * fetch the object again. Server errors whose code matches selected string-table codes are logged
 * and tolerated, and any other code is rethrown.
 */
using Renlenia.Common.Exceptions;
using System;
using System.Windows.Forms;
using SolsaTec.Common;
using SyvoNor.Utils;
using SolsaTec.Commands;
using log4net;
using SolsaTec.Connection;
using SolsaTec.Context;
using Pri.LongPath;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SyvoNor;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SolsaTec.Exe.Downstream;

namespace App.Resources
{
    /// <summary>
    /// Binds a sandbox sent by the server, settling any clash with a context already registered
    /// under the same sandbox id.
    /// </summary>
    internal class SandboxBindProcessor : DownstreamProcessor
    {
        /// <summary>
        /// Passed to SandboxManager.RemoveSandboxContext when an existing context is replaced by
        /// the incoming one.
        /// </summary>
        private readonly WatchCoordinator _watchCoordinator;

        public SandboxBindProcessor(WatchCoordinator watchCoordinator)
        {
            Preconditions.CheckNotNull(watchCoordinator);
            this._watchCoordinator = watchCoordinator;
        }

        //------------------下控-接口实现-------------------//
        private static readonly ILog LOG = LogManager.GetLogger(typeof(SandboxBindProcessor));

        /// <summary>
        /// Never throws. Any failure, including a FatalException from DownstreamBindSanbox, becomes
        /// a warning balloon naming the sandbox plus a log entry.
        /// </summary>
        public void BindSandbox(DownstreamBindSandboxCommand cmd)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("[Downstream] conflict cmd: " + cmd);
            }

            string sbxName = cmd.SanboxInfo.Name;
            try
            {
                // A null result means no sandbox is bound under this id, so the code goes straight
                // to binding.
                NSSandboxContext exSbxCtx = SandboxRegistry.Instance.FindContextById(cmd.SanboxInfo.SandboxId);
                if (exSbxCtx != null)
                {
                    // The existing context's name is compared with the command's sandbox; if they
                    // are equal, the command counts as already applied.
                    if (exSbxCtx.Name.Equals(cmd.SanboxInfo.Sandbox))
                    {
                        LOG.InfoFormat("[Downstream] the conflict sandbox: {0} already synced, skiped.", exSbxCtx.Name);
                        return;
                    }
                    else
                    {
                        bool isExSbxMirrorSbx = MirrorHelper.IsMirrorSandbox(exSbxCtx.Name);
                        bool isConflictSbxMirrorSbx = MirrorHelper.IsMirrorSandbox(cmd.SanboxInfo.Sandbox);

                        // If both are mirror sandboxes, the command's local folder is deleted and
                        // nothing is bound. If neither is, both are left alone. If exactly one is,
                        // control falls through to replace the old context.
                        if (isExSbxMirrorSbx && isConflictSbxMirrorSbx)
                        {
                            LOG.Info($"[Downstream] delete the conflict sandbox {exSbxCtx.Name}, because this is the mirror directory that is no longer supported since v4.0.");
                            try
                            {
                                // A failed delete is only logged, and the method still returns
                                // without binding.
                                Directory.Delete(cmd.SanboxInfo.Sandbox.LocalAbsPath);
                                LOG.Info("[Downstream] the sandbox local directory removed:" + cmd.SanboxInfo.Sandbox.LocalAbsPath);
                            }
                            catch (Exception ex)
                            {
                                LOG.Info("[Downstream] failed to remove the sandbox local directory:" + cmd.SanboxInfo.Sandbox.LocalAbsPath, ex);
                            }
                            return;
                        }
                        else if (!isExSbxMirrorSbx && !isConflictSbxMirrorSbx)
                        {
                            LOG.InfoFormat("[Downstream] the conflict sandbox: {0} is not deleted because they match different regex pattern and not bound as mirror.", exSbxCtx.Name);
                            return;
                        }
                    }

                    // The old context is removed first, so the context added by
                    // DownstreamBindSanbox takes its place rather than sitting next to it.
                    SandboxManager.RemoveSandboxContext(exSbxCtx, this._watchCoordinator);
                }

                DownstreamBindSanbox(cmd.SanboxInfo);
            }
            catch (Exception ex)
            {
                RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Warning, LocalizedResources.FAILED_TO_BIND_SANDBOX_BALLOON_MSG_TITLE,
                                 string.Format(LocalizedResources.FAILED_TO_BIND_SANDBOX_BALLOON_MSG_TEXT, sbxName), null);
                LOG.Warn("[Downstream] failed to bind the conflict sandbox:" + cmd, ex);
            }
        }

        /// <summary>
        /// The steps run in a fixed order: create the folder, check it, fix its ACL, initialise the
        /// DAO record, register the context, queue capabilities, register with the session, then
        /// refresh the shell and GUI.
        /// </summary>
        private static void DownstreamBindSanbox(SandboxInfo sbxInfo)
        {
            NSSandbox sandbox = sbxInfo.Sandbox;
            Preconditions.CheckNotNull(sandbox, "sandbox");

            string diskPath = sandbox.LocalAbsPath;
            try
            {
                // CreateDirectory does nothing if the folder already exists. That lets an existing
                // folder pass through to the checks below.
                Directory.CreateDirectory(diskPath);
            }
            catch (System.IO.IOException ex)
            {
                // Only an IOException is wrapped as a FatalException; other exception types
                // propagate unchanged to BindSandbox's catch.
                throw new FatalException("Failed to init sandbox folder", ex);
            }

            // precondition: the path is not a reparse point
            NTFSUtils.NTFSAttr sbxDirAttr = NTFSUtils.GetNTFSAttr(diskPath);
            // The check runs after creation, so it also catches a reparse point that was already
            // at the path before this call.
            if (sbxDirAttr.IsReparsePoint)
            {
                throw new FatalException("found the path already exists and is a reparse point:" + diskPath);
            }

            // puts up the directories permissions
            if (!sbxDirAttr.IsAclAllowSystem)
            {
                // The ACL is changed only when SYSTEM is not yet allowed on the folder.
                NTFSUtils.TryAddSystemToAclAndResetSubDir(diskPath);
            }

            NSSandboxDAO.InitSandbox(sandbox, sbxInfo.PathPerms);

            NSSandboxContext sbxCtx = new NSSandboxContext(sandbox);
            sbxCtx.SetInfo(sbxInfo);
            SandboxRegistry.Instance.AddContext(sbxCtx);

            // Enqueue the sandbox
            SyncSession.GetInstance().DownstreamQueue.Enqueue(new SetPathCapsCommand(sandbox));

            // The session is told about the sandbox only after its capabilities command is queued.
            SyncSession.GetInstance().RegisterSandbox(sbxCtx);
            SandboxManager.RefreshShellAndGui();
        }
    }

    /// <summary>
    /// Reconciles a local object with a downstream object command, renaming it on disk, rewriting
    /// its record, or re-fetching it through the writer.
    /// </summary>
    internal class ObjectChangeProcessor : DownstreamProcessor
    {
        /// <summary>
        /// ProcessObject(cmd, null, true) is the fallback whenever the local record is dropped and
        /// the object must be fetched again.
        /// </summary>
        private readonly DownstreamWriter _writer;

        public ObjectChangeProcessor(DownstreamWriter writer)
        {
            this._writer = writer;
        }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(ObjectChangeProcessor));

        /// <summary>
        /// Runs for DIRECTORY commands whatever localObj holds: a local directory is moved or
        /// re-fetched, and anything else is removed remotely and fetched again.
        /// </summary>
        private void DownstreamProcess(DownstreamObjectCommand cmd, RenleniaObject localObj)
        {
            if (localObj.Dir)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.DebugFormat("[Downstream] binder dir at {0} for {1}", localObj.NsPath, cmd.RenleniaPath);
                }
                string curLocalAbsPath = localObj.NsPath.ToAbsolutePath();
                if (Directory.Exists(curLocalAbsPath))
                {
                    string newLocalPath = cmd.RenleniaPath.ToAbsolutePath();
                    // Only the last path segment is compared. A change in the parent alone leaves
                    // the disk untouched but still rewrites the record.
                    if (!(Path.GetFileName(curLocalAbsPath).Equals(Path.GetFileName(newLocalPath))))
                    {
                        // Moving through a random sibling name turns a rename into two distinct
                        // moves, so a case-only change such as Docs to docs also goes through.
                        string tmpSubPath = Path.Combine(Path.GetDirectoryName(curLocalAbsPath), Path.GetRandomFileName());
                        Directory.Move(curLocalAbsPath, tmpSubPath);
                        Directory.Move(tmpSubPath, newLocalPath);
                        if (LOG.IsDebugEnabled)
                        {
                            LOG.Debug("[Downstream] Directoy moved: " + newLocalPath);
                        }
                        // #1259 文件夹移动到本地回收站后无法生效，但远程显示正常
                        // 目录移动后，将其中所有子项记录的 info 都更新
                        UpdateDirMetaDataRecuually(newLocalPath);
                    }

                    // The record is rebuilt with the command's path and version, replacing the one
                    // stored under the old path.
                    RenleniaObject.Builder builder = RenleniaObject.Builder.DirectoryBuilder(cmd.RenleniaPath, cmd.Version);
                    AccountApi.SaveOrUpdate(localObj, builder.Build());
                    return;
                }
                else
                {
                    //
                    // 下控文件夹的时候，如果文件夹不存在，则下载文件夹
                    //
                    AccountApi.Delete(localObj);
                    // The local record is deleted before the writer runs, so the object is handled
                    // as if it had never been stored locally.
                    this._writer.ProcessObject(cmd, null, true);
                    return;
                }
            }
            else
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug("[Downstream] deleting disk file " + localObj.NsPath?.ToString() + " for downstream conflict command:" + cmd + StringTable.DecodeString(128163));
                }

                try
                {
                    // With the two tolerated error codes, the local disk item is deleted or
                    // renamed instead. Any other code is rethrown, which skips the record delete
                    // and the re-fetch.
                    AccountApi.DeleteRemoteObject(localObj);
                }
                catch (RequestException ex)
                {
                    if (StringTable.DecodeString(83436).Equals(ex.ErrorCode))
                    {
                        LOG.Debug("[Downstream] skip delete local object.", ex);
                        RenleniaPath localConflictPath = TryToDeleteOrRenameDiskItem(localObj, localObj.NsPath);
                    }
                    else if (StringTable.DecodeString(97795).Equals(ex.ErrorCode))
                    {
                        LOG.Debug("[Downstream] skip reading the server's renlenia object.", ex);
                        RenleniaPath localConflictPath = TryToDeleteOrRenameDiskItem(localObj, localObj.NsPath);
                    }
                    else
                    {
                        throw;
                    }
                }

                AccountApi.Delete(localObj);
                this._writer.ProcessObject(cmd, null, true);
            }
        }

        /// <summary>
        /// Works depth-first: children get their origin stream before their parent. A missing
        /// folder returns at once, and reparse points are neither descended into nor stamped.
        /// </summary>
        private static void UpdateDirMetaDataRecuually(string subDir)
        {
            if (!Directory.Exists(subDir))
            {
                return;
            }
            string[] subdirs = Directory.GetDirectories(subDir);

            foreach (string subsubdir in subdirs)
            {
                System.IO.FileAttributes subdirAttr = File.GetAttributes(subsubdir);
                if (!NTFSUtils.IsReparsePoint(subdirAttr))
                {
                    UpdateDirMetaDataRecuually(subsubdir);
                }
            }

            try
            {
                SolsaTec.Helpers.OriginalDirAdsHelper.SetOriginDir(subDir);
            }
            catch (Exception ex)
            {
                // A failed stamp is logged and ignored, so one bad folder does not stop the rest
                // of the walk.
                LOG.Info("[Downstream] deleting cause set send to recyle bin failed, but it's fine. Path: '" + subDir + "'.", ex);
            }
        }

        /// <summary>
        /// Deleting commands are ignored. Object types other than FILE and DIRECTORY match no case
        /// and do nothing.
        /// </summary>
        public void Dispatch(DownstreamObjectCommand cmd, RenleniaObject localObj)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.DebugFormat("[Downstream] binder file at {0}, for {1}", localObj.NsPath, cmd.RenleniaPath);
            }
            if (cmd.Deleted)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.DebugFormat("[Downstream] the cmd is deleting, so there is no need to try process a conflict: {0}", cmd);
                }
                return;
            }

            switch (cmd.ObjectType)
            {
                case ObjectType.FILE:
                    DownstreamProcess_File(cmd, localObj);
                    break;
                case ObjectType.DIRECTORY:
                    DownstreamProcess(cmd, localObj);
                    break;
            }

        }

        private void DownstreamProcess_File(DownstreamObjectCommand cmd, RenleniaObject localObj)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.DebugFormat("[Downstream] binder file for {0}", cmd);
            }

            // A local directory never counts as the same file, even when the command matches it in
            // other ways.
            if (!localObj.Dir && cmd.IsSameFile(localObj))
            {
                // Local and Remote file are the same file

                if (LOG.IsDebugEnabled)
                {
                    LOG.DebugFormat("[Downstream] binder local file {0} is same as the remote file cmd:{1}", localObj, cmd);
                }


                string localFullPath = localObj.NsPath.ToAbsolutePath();
                string fullPath = cmd.RenleniaPath.ToAbsolutePath();

                //本地文件存在
                if (File.Exists(localFullPath))
                {
                    if (!(Path.GetFileName(localFullPath).Equals(Path.GetFileName(fullPath))))
                    {
                        // The file is moved only when its last segment differs, for example a.txt
                        // to b.txt in the same folder.
                        File.Move(localFullPath, fullPath);
                    }
                    /*更新数据库*/
                    RenleniaObject.Builder builder2 = RenleniaObject.Builder.FileBuilder(cmd.RenleniaPath,
                        localObj.ModifiedTime, localObj.CreateTime, localObj.Size, cmd.Version, localObj.SHA256HashBase64);
                    // When the command matches the extended attribute, its size and hash are
                    // stored as the local attribute; otherwise the signature file path and CRC32
                    // are carried over.
                    if (cmd.IsSameFileAsExAttr(localObj))
                    {
                        builder2.LocalExAttr(new LocalNSExAttribute(cmd.Size, cmd.SHA256HashBase64));
                    }
                    else
                    {
                        builder2.SigFilePath(localObj.SigFileAbsolutePath).SigFileCRC32(localObj.SigFileCRC32);
                    }
                    AccountApi.SaveOrUpdate(localObj, builder2.Build());
                    return;
                }
                else
                {
                    // Request Server status.
                    if (LOG.IsDebugEnabled)
                    {
                        LOG.DebugFormat("[Downstream] Local file {0} not exists, try to read server's object meta info for ensure server available: {1}", localObj.NsPath, cmd.RenleniaPath);
                    }
                    try
                    {
                        // The two tolerated codes are logged at debug level, after which the
                        // record is dropped and the file is fetched again. Other codes are
                        // rethrown before that happens.
                        AccountApi.DeleteRemoteObject(localObj);
                    }
                    catch (RequestException ex)
                    {
                        if (StringTable.DecodeString(83436).Equals(ex.ErrorCode))
                        {
                            LOG.Debug("[Downstream] skip delete local object.", ex);
                        }
                        else if (StringTable.DecodeString(97795).Equals(ex.ErrorCode))
                        {
                            LOG.Debug("[Downstream] skip reading the server's renlenia object.", ex);
                        }
                        else
                        {
                            throw;
                        }
                    }

                    AccountApi.Delete(localObj);
                    this._writer.ProcessObject(cmd, null, true);
                    return;
                }
            }
            else //Local And Remote file are not same 
            {
                string pendingSetting = SyncSession.GetInstance().PendingSetting;
                // The conflict path is built from the command's path, the case-conflict type and
                // the session's pending setting.
                RenleniaPath conflictPath = RenleniaPathHelper.ToConflictPath(cmd.RenleniaPath, RenleniaPathHelper.EConflictType.CASE_CONFLICT, pendingSetting);
                try
                {
                    // Ticks count 100-nanosecond intervals from year 1 in UTC, and the same value
                    // is used for both the modified time and the creation time.
                    long now = DateTime.Now.ToUniversalTime().Ticks;
                    RenleniaObject remoteObj = RenleniaObject.Builder.FileBuilder(cmd.RenleniaPath, now, now, cmd.Size, cmd.Version, cmd.SHA256HashBase64).Build();
                    UpdateMetaDataResult result = AccountApi.UpdateMetaData(conflictPath, remoteObj);
                }
                catch (RequestException ex)
                {
                    // Two codes are ignored, one becomes an IOException, and one is logged at
                    // Info; any other code is rethrown. In every case this branch leaves the local
                    // record alone and does not call the writer.
                    if (StringTable.DecodeString(83436).Equals(ex.ErrorCode) || StringTable.DecodeString(126261).Equals(ex.ErrorCode))
                    {
                        LOG.Debug("[Downstream] skip delete local object." + ex?.ToString());
                    }
                    else if (StringTable.DecodeString(108847).Equals(ex.ErrorCode))
                    {
                        LOG.Debug("[Downstream] local file too large to updoad, path=" + cmd.RenleniaPath?.ToString());
                        throw new System.IO.IOException("local file too large to updoad.");
                    }
                    else if (StringTable.DecodeString(97795).Equals(ex.ErrorCode))
                    {
                        if (LOG.IsInfoEnabled)
                        {
                            LOG.Info("[Downstream] skip upload local file '" + cmd.RenleniaPath?.ToString() + "'.", ex);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
    }
}
