/*
 * Handles an upstream scan command by walking the local directory tree under its path and queuing
 * a change command for every file and folder found. It then queues change commands for every
 * object the database records under that path, so entries missing on disk are examined too. Both
 * passes apply the command's NeedScan test and the sandbox's ignore list. Every command goes to
 * the sandbox context's UpstreamQ with the ExecutionQueueHead destination. Listing errors are
 * swallowed, except invalid path characters, which propagate.
 */
using InvalidPathCharsException = SolsaTec.Exceptions.InvalidPathCharsException;
using SolsaTec.Context;
using SolsaTec.DAO;
using SyvoNor.DataStructure;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using log4net;
using System.IO;
using SolsaTec.Common;
namespace SolsaTec.Exe.Upstream
{
    class UpstreamScanProcessor
    {
        private static ILog log = LogManager.GetLogger(typeof(UpstreamScanProcessor));

        /// <summary>
        /// A path present both on disk and in the database gets one command from each pass; obj.Dir
        /// picks the folder or file command.
        /// </summary>
        private void EnqueueCommandsByDBRecords(UpstreamScanCommand command, NSSandboxContext context,
            List<RenleniaObject> objectList)
        {
            foreach (RenleniaObject obj in objectList)
            {
                if (command.NeedScan(obj.Path) && !context.IgnorePathList.IsPathIgnored(obj.Path))
                {
                    UpstreamCommand newCommand = null;
                    if (!obj.Dir)
                    {
                        newCommand = new UpstreamFileChangeCommand(obj.Path,
                        UpstreamCommandDestination.ExecutionQueueHead);
                    }
                    else
                    {
                        newCommand = new UpstreamFolderChangeCommand(obj.Path,
                        UpstreamCommandDestination.ExecutionQueueHead);
                    }
                    context.UpstreamQ.Enqueue(newCommand);
                }
            }
        }

        public virtual void Process(UpstreamCommand command)
        {
            log.DebugFormat("Process upstream scan directory command on {0}", command.RenleniaPath);
            NSSandbox sandbox = command.RenleniaPath.Sandbox;
            // GetOrThrow runs before the type check, so an unknown sandbox fails first.
            NSSandboxContext context = NSSandboxContainer.Instance.GetOrThrow(sandbox);
            //遍历本地文件系统，主要是找出没有对应文件夹的文件
            Preconditions.CheckArgument(command is UpstreamScanCommand);
            ScanAndAddCommandRecursively((UpstreamScanCommand)command, command.RenleniaPath, context);

            // The scan queues commands only for entries below the path, so the path's own folder
            // command is added here; the root gets none.
            if (!command.RenleniaPath.IsRoot)
            {
                //the parent folder of scanned path should be checked too 
                UpstreamCommand ucommand = new UpstreamFolderChangeCommand(command.RenleniaPath,
                    UpstreamCommandDestination.ExecutionQueueHead);
                context.UpstreamQ.Enqueue(ucommand);
            }
            //find all subfolders and subfiles in db to check each path exists locally or not.
            List<RenleniaObject> objectList = RenleniaObjectDAO.GetSubRenleniaObjects(command.RenleniaPath);
            if (objectList != null)
            {
                EnqueueCommandsByDBRecords((UpstreamScanCommand)command, context, objectList);
            }
        }

        /// <summary>
        /// 递归扫描path下的所有文件夹和文件，如果是命令指定的扫描路径，则将扫描到的文件加入
        /// 操作队列中；
        /// 如果不是指定的路径，则让这些子目录也参与扫描过程（递归）。
        /// </summary>
        /// <param name="command">扫描命令</param>
        /// <param name="path">被扫描的绝对路径</param>
        private void ScanAndAddCommandRecursively(UpstreamScanCommand command, RenleniaPath path, NSSandboxContext context)
        {
            // A path rejected here is pruned with its whole subtree, since recursion never reaches
            // its children.
            if (!command.NeedScan(path))
            {
                return;
            }
            if (context.IgnorePathList.IsPathIgnored(path))
            {
                return;
            }

            string absPath = path.ToAbsolutePath();

            // A DirectoryNotFoundException or IOException raised here, such as for a directory
            // removed mid-scan, silently ends this subtree while already queued commands stay.
            // InvalidPathCharsException has its own rethrowing clause ahead of the IOException
            // one, so it still propagates.
            try
            {
                string[] entries;
                try
                {
                    entries = Directory.GetFileSystemEntries(absPath);
                }
                catch (ArgumentException ex)
                {
                    UpstreamScanProcessor.log.Warn("invalid path chars on: " + absPath);
                    //if the path contains some invalid chars such as ':', and then we can
                    //not create a file representing the path correctly. lead to a endless
                    //loop in while true loop
                    throw new InvalidPathCharsException(ex);
                }

                // Subdirectories are handled depth-first, and a folder's command is queued after
                // those of its contents: scanning /a holding b/f.txt queues f.txt, then b.
                foreach (string entry in entries)
                {
                    RenleniaPath np = RenleniaPath.FromAbsolutePath(context.Name, entry);
                    // An entry that is neither a directory nor a file any more, such as one
                    // deleted after listing, is skipped.
                    if (Directory.Exists(entry))
                    {
                        ScanAndAddCommandRecursively(command, np, context);
                        UpstreamCommand ucommand =
                            new UpstreamFolderChangeCommand(np,
                                UpstreamCommandDestination.ExecutionQueueHead);
                        context.UpstreamQ.Enqueue(ucommand);
                    }
                    else if (File.Exists(entry))
                    {
                        // 文件上传，放到FRONT去，不然可能出现离线模式编辑的问题
                        UpstreamCommand ucommand = new UpstreamFileChangeCommand(np,
                            UpstreamCommandDestination.ExecutionQueueHead);
                        context.UpstreamQ.Enqueue(ucommand);
                    }
                }
            }
            catch (InvalidPathCharsException)
            {
                // pass this case up
                throw;
            }
            catch (DirectoryNotFoundException)
            {
                //ignore deleted local directory
            }
            catch (IOException) { }
        }

    }
}
