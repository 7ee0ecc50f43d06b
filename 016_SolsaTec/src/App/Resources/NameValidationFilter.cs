/*
 * Drops sync commands whose paths cannot be synced by returning null, which ends a FilterChain
 * pass; commands of any other kind pass unchanged. An upstream command is dropped when its sandbox
 * has no context, its path is ignored, or a path segment is illegal. A downstream command is also
 * dropped when its absolute path exceeds 32000 characters, its name exceeds 255 characters, or an
 * object command's extension is ignored. The illegal-segment check records a sync error for the
 * path before rejecting it.
 */
using System;
using log4net;
using SolsaTec.Helpers;
using SolsaTec.Commands;
using SolsaTec.Common;
using Pri.LongPath;
using SolsaTec.Context;

namespace App.Resources
{
    internal class NameValidationFilter : ICommandProcessor<ICommand>
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(NameValidationFilter));

        public NameValidationFilter()
        { }

        /// <summary>
        /// Chooses the check by runtime type; a command that is neither upstream nor downstream is
        /// returned as is.
        /// </summary>
        public ICommand Process(ICommand command)
        {
            if (command is UpstreamCommand)
            {
                UpstreamCommand c = (UpstreamCommand)command;
                return validateUpstream(c);
            }
            else if (command is DownstreamCommand)
            {
                DownstreamCommand c = (DownstreamCommand)command;
                return validateDownstream(c);
            }
            else
            {
                return command;
            }
        }

        /// <summary>
        /// 检查路径是否被忽略或存在非法字符
        /// </summary>
        private ICommand validateUpstream(UpstreamCommand command)
        {
            NSSandboxContext sc = SandboxRegistry.Instance.FindContext(command.RenleniaPath.Sandbox);
            // Without a registered context for the sandbox the path cannot be checked, so the
            // command is dropped.
            if (sc == null)
            {
                return null;
            }

            // Ignored paths are dropped without recording a sync error; only the illegal-path
            // check records one.
            if (RenleniaPathHelper.IsIgnoredFSObject(sc, command.RenleniaPath, out _))
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(command.RenleniaPath + StringTable.DecodeString(53584));
                }
                return null;
            }

            // Runs after the ignore check, so ignored paths never reach the error log.
            if (IsIllegalPath(command))
            {
                return null;
            }

            return command;
        }

        /// <summary>
        /// 检查路径是否存在非法字符
        /// </summary>
        private ICommand validateDownstream(DownstreamCommand command)
        {
            NSSandboxContext sc = SandboxRegistry.Instance.FindContext(command.RenleniaPath.Sandbox);
            if (sc == null)
            {
                // Only bind commands survive a missing context; any other downstream command is
                // dropped.
                DownstreamBindSandboxCommand bc = command as DownstreamBindSandboxCommand;
                if (bc != null)
                {
                    // 沙盒绑定命令的沙盒上下文必然为空
                    return command;
                }
                return null;
            }

            // 处理路径长度长于32000
            string absPath = command.RenleniaPath.ToAbsolutePath(); 
            // The limit applies to the full absolute path string, so the sandbox's own location
            // counts toward the 32000 characters.
            if(absPath.Length > 32000)
            {
                logger.Warn( absPath + ":由于路径长于32000字符不予同步");
                return null;
            }
            // 服务器处理单一路径长于255
            string name = command.RenleniaPath.GetName();
            // A null or empty name skips the 255-character check.
            if (!String.IsNullOrEmpty(name))
            {
                if (name.Length > 255)
                {
                    logger.Warn("单一路径长于255字符" + absPath + ":由于路径长于32000字符不予同步");
                    return null;
                }
            }
                 
            // Extension rules are checked only for object commands; other downstream types go
            // straight to the character check.
            DownstreamObjectCommand c = command as DownstreamObjectCommand;
            if (c != null)
            {
                if (RenleniaPathHelper.IsIgnoredByExtRule(c))
                {
                    logger.InfoFormat("路径 {0} 通过后缀名被忽略。", c.RenleniaPath);
                    return null;
                }
            }

            // Runs last, so a sync error is recorded only for paths that passed every earlier
            // check.
            if (IsIllegalPath(command))
            {
                return null;
            }

            return command;
        }

        /// <summary>
        /// Walks the path segments and returns true at the first bad one, after recording a sync
        /// error with the reason. A segment is bad if it ends in a space or a period, or if its
        /// part before the first period, with trailing spaces removed, is a reserved device name.
        /// If no segment is bad, it returns false.
        /// </summary>
        private bool IsIllegalPath(ICommand command)
        {
            foreach (string ss in command.RenleniaPath.SplitRenleniaPath())
            {
                char laseChar = ss[ss.Length - 1];
                if (laseChar == ' ' || laseChar == '.')
                {
                    SyncErrorMgr.Instance.RecordSyncError(command.RenleniaPath, SyncErrorsReason.ILLEGAL_CHARACTER);
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(command.RenleniaPath + ':' + "路径在服务器上存在非法字符");
                    }
                    return true;
                }
                //判断windows下常见非法路径名:System PRN AUX NUL COM1 LPT1
                //预判有时存疑，比如Systems其有别于System，而lpt1直接被认作Windows下的非法路径名
                string fileNameNoExtention = ss.Split('.')[0].TrimEnd();
                if (fileNameNoExtention.Length == 3)
                {
                    string expectedIllegalName = fileNameNoExtention.ToUpperInvariant();
                    if (expectedIllegalName.Equals("PRN")
                        || expectedIllegalName.Equals("AUX")
                        || expectedIllegalName.Equals("NUL")
                        || expectedIllegalName.Equals("SYSTEM"))
                    {
                        SyncErrorMgr.Instance.RecordSyncError(command.RenleniaPath, SyncErrorsReason.RESERVED_NAME);
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug(command.RenleniaPath + ':' + "Windows保留路径名");
                        }
                        return true;
                    }
                }
                // Four-character stems starting with COM or LPT in any case are reserved when the
                // fourth character is a digit. For example, "lpt3.txt" gives "LPT3" and is
                // rejected, while "comx.txt" passes.
                if (fileNameNoExtention.Length == 4)
                {
                    string expectedIllegalName = fileNameNoExtention.ToUpperInvariant();
                    if (expectedIllegalName.StartsWith("COM") || expectedIllegalName.StartsWith("LPT"))
                    {
                        laseChar = expectedIllegalName[expectedIllegalName.Length - 1];
                        if (laseChar >= '0' && laseChar <= '9')
                        {
                            SyncErrorMgr.Instance.RecordSyncError(command.RenleniaPath, SyncErrorsReason.RESERVED_NAME);
                            if (logger.IsDebugEnabled)
                            {
                                logger.Debug(command.RenleniaPath + ':' + "Windows保留路径名");
                            }
                            return true;
                        }
                    }

                }
            }
            return false;
        }
    }
}
