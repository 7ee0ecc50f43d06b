/*
 * Passes or drops sync commands according to sandbox permissions; commands of other kinds pass
 * unchanged. Upstream commands are first re-spelled to the letter case stored in the database or
 * found on existing ancestors. If the path then lacks read-write capability the command is
 * dropped, and for a directory moved away from a writable place a revert-move command is queued at
 * the head of the sandbox's upstream queue. Downstream commands pass when the path is readable, or
 * when a directory is an ancestor of a readable path.
 */
using SolsaTec.Commands;
using System;
using log4net;
using SolsaTec.Common;
using Pri.LongPath;
using SolsaTec.Helpers;
using SolsaTec.DAO;
using SolsaTec.Context;
using SolsaTec.Shared;
using SyvoNor.Utils;

namespace App.Resources
{
    internal class SandboxSyncFilter : ICommandProcessor<ICommand>
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SandboxSyncFilter));

        public SandboxSyncFilter()
        { }

        public ICommand Process(ICommand command)
        {
            if (command is UpstreamCommand)
            {
                UpstreamCommand c = (UpstreamCommand)command;
                return ValidateUpstream(c);
            }
            else if (command is DownstreamCommand)
            {
                DownstreamCommand c = (DownstreamCommand)command;
                return ValidateDownstream(c);
            }
            else
            {
                return command;
            }
        }

        private ICommand ValidateUpstream(UpstreamCommand c)
        {
            NSSandboxContext sc = SandboxRegistry.Instance.FindContext(c.RenleniaPath.Sandbox);
            // A command for a sandbox with no context is dropped.
            if (sc == null)
            {
                return null;
            }

            // The sandbox root passes without case correction or permission checks.
            if (c.RenleniaPath.IsRoot)
            {
                return c;
            }

            if (c.Type == UpstreamCommandType.Unbind)
            {
                // 解绑时不需要对路径进行检查
                return c;
            }

            // Case is corrected before the capability check, so the check and any revert use the
            // corrected path. Revert-move commands then pass with no permission check.
            c = validateUpstreamPathLetterCase(c);
            if (c.Type == UpstreamCommandType.RevertMove)
            {
                return c;
            }

            if (!SandboxACL.HasReadWriteCap(sc.GetPathCaps(c.RenleniaPath)))
            {
                // 回滚
                RenleniaObject no = RenleniaObjectDAO.GetObject(c.RenleniaPath);
                // A file known to the database whose on-disk copy is unchanged passes even without
                // write capability. Directories and unknown paths go on to the revert check.
                if (no != null && !no.Dir)
                {
                    // 上行目录没有权限，不能修改文件，验证文件内容是否相同，以解决闪存盘强制推送文件闪退问题
                    if (no.IsSameWithOnDiskFile())
                    {
                        return c;
                    }
                }
                UpstreamRevertMoveCommand revertMoveCmd = validateUpstreamDirRevertMove(c);
                if (revertMoveCmd != null)
                {
                    logger.Info(String.Format("修正路径 {0} -> {1} ", revertMoveCmd, c));
                    // Guards that the queued revert differs from the command being dropped.
                    Preconditions.CheckState(!revertMoveCmd.Equals(c),
                        String.Format("回滚应该不会导致原命令与回滚命令相同！ {0} {1}", revertMoveCmd, c));
                    // The revert is cloned with the head-of-queue destination before it is
                    // enqueued, while the original command is still dropped below.
                    sc.UpstreamQ.Enqueue(revertMoveCmd.CloneWithNewDest(UpstreamCommandDestination.ExecutionQueueHead));
                }

                if (logger.IsDebugEnabled)
                {
                    logger.Debug(String.Format("路径({0})上行抛弃，原因：非法", c.RenleniaPath));
                }
                return null;
            }

            return c;
        }

        /// <summary>
        /// 检查上行目录移动命令，如因为权限问题无法同步给服务器，返回需要回滚的命令。
        /// 该命令的语义应该是：将本地回滚到与服务器上一文件系统状态一致。
        /// </summary>
        private UpstreamRevertMoveCommand validateUpstreamDirRevertMove(UpstreamCommand c)
        {
            RenleniaPath np = c.RenleniaPath;
            String path = np.ToAbsolutePath();
            // 确认它曾经是一个目录
            if (!Pri.LongPath.Directory.Exists(path))
            {
                return null;
            }
            String originalDirPath;
            if (!OriginalDirAdsHelper.TryGetOrginalDir(np, out originalDirPath))
            {
                return null;
            }
            // An unchanged location means no move happened, so there is nothing to revert.
            if (path.Equals(originalDirPath))
            {
                return null;
            }
            NSSandboxContext osc = SandboxRegistry.Instance.FindContextByPath(originalDirPath);
            if (osc == null)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("原本应在沙盒 " + originalDirPath + " 中，但没有这个沙盒。");
                }
                // Each branch that gives up after finding a recorded original location removes
                // that record from the current directory.
                OriginalDirAdsHelper.RemoveOriginalDirAds(path);
                return null;
            }
            // 确认原本的那个目录也与现在这个目录在同一个沙盒里面
            // 在实现的过程中确实出现过这样的情形 （120530） 
            if (!osc.Name.Equals(np.Sandbox))
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("原本与它现在不在一个沙盒里");
                }
                OriginalDirAdsHelper.RemoveOriginalDirAds(path);
                return null;
            }
            // 确认原本的那个目录还不存在
            if (Pri.LongPath.Directory.Exists(originalDirPath))
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("原本的目录已经存在，不能回滚");
                }
                OriginalDirAdsHelper.RemoveOriginalDirAds(path);
                return null;
            }
            else
            {
                // Built in the original sandbox, which the name check above has matched to
                // np.Sandbox.
                RenleniaPath originalDirRenleniaPath = RenleniaPath.FromAbsolutePath(osc.Name, originalDirPath);
                // 变更后的目录没有写权限，而变更前的目录有写权限。需要回滚
                if (!SandboxACL.HasReadWriteCap(osc.GetPathCaps(np)))
                {
                    if (SandboxACL.HasReadWriteCap(osc.GetPathCaps(originalDirRenleniaPath)))
                    {
                        // 应该回滚
                        return new UpstreamRevertMoveCommand(originalDirRenleniaPath, np);
                    }
                }
            }
            // 已经没有权限了，不再需要回滚了
            // 或者 发生了回滚之外的其他情形
            return null;
        }

        /// <summary>
        /// 若路径的大小写与数据库记录或已有的祖先路径不一致，
        /// 返回使用正确大小写路径的命令。
        /// </summary>
        private UpstreamCommand validateUpstreamPathLetterCase(UpstreamCommand c)
        {
            // A path known to the database takes its stored spelling; otherwise MapAncestorPath
            // supplies the spelling of existing ancestors. A clone is returned only when the
            // comparison reports a difference, otherwise the same instance.
            RenleniaObject dbObject = RenleniaObjectDAO.GetObject(c.RenleniaPath);
            if (dbObject != null)
            {
                if (!dbObject.NsPath.Equals(c.RenleniaPath, true))
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(String.Format("路径大小写不正确，修正前路径:{0} 修正后路径:{1}", c.RenleniaPath, dbObject.NsPath));
                    }
                    return c.CloneWithNewPath(dbObject.NsPath);
                }
            }
            else
            {
                RenleniaPath mappedPath = RenleniaPathHelper.MapAncestorPath(c.RenleniaPath);
                if (!mappedPath.Equals(c.RenleniaPath, true))
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(String.Format("路径大小写不正确，修正前路径:{0} 修正后路径:{1}", c.RenleniaPath, mappedPath));
                    }
                    return c.CloneWithNewPath(mappedPath);
                }
            }
            return c;
        }

        private ICommand ValidateDownstream(DownstreamCommand c)
        {
            NSSandboxContext sc = SandboxRegistry.Instance.FindContext(c.RenleniaPath.Sandbox);
            if (sc == null)
            {
                // Same bind-command exception as in the name check: only bind commands pass
                // without a context.
                DownstreamBindSandboxCommand bc = c as DownstreamBindSandboxCommand;
                if (bc != null)
                {
                    // 沙盒绑定命令的沙盒上下文必然为空
                    return c;
                }
                return null;
            }

            if (c.RenleniaPath.IsRoot)
            {
                return c;
            }

            // 处在一个有读权限的沙箱里，则直接通过
            if (SandboxACL.HasReadCap(sc.GetPathCaps(c.RenleniaPath)))
            {
                return c;
            }

            // 没有读权限的沙盒共三种情况
            // 1：沙盒根
            // 2：存在根沙盒
            // 3：存在子沙盒
            // 但在这个位置上我们只有情况3
            if ((c is DownstreamObjectCommand) && ((DownstreamObjectCommand)c).ObjectType == ObjectType.DIRECTORY)
            {
                // 如果一个目录没有读权限，并且它是一个可读目录的祖先，则通过。这里不对参数进行检查。
                if (sc.IsAcestorOfReadablePath(c.RenleniaPath))
                {
                    return c;
                }
            }

            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("路径({0})下行抛弃，原因：非法", c.RenleniaPath);
            }
            return null;
        }
    }
}
