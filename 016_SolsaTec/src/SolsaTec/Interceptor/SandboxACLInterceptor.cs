using SolsaTec.Commands;
using System;
using System.Linq;
using SolsaTec.Common;
using SolsaTec.Context;
using log4net;
using SolsaTec.DAO;
using SyvoNor.Utils;

namespace SolsaTec.Interceptor
{
    class SandboxACLInterceptor : IInterceptor<ICommand>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SandboxACLInterceptor));

        /// <summary>
        /// Map the path to the first ancestor path which is in the database and return that path. 
        /// For example: if user rename the folder from "A\B.txt\C" to "A\B.txt\C.doc", we will get 
        /// path 'A\B.txt' here to map path "A\B.txt\C.doc" to "A\B.doc\C.doc'.
        /// 
        /// If we can't get any ancestor path, just return the original path.
        /// </summary>
        private RenleniaPath MapAncestorPath(RenleniaPath path)
        {
            Preconditions.CheckArgument(!(path.IsRoot), "Why root path needs to be mapped?");
            for (RenleniaPath parent = path.GetParent(); !parent.IsRoot; parent = parent.GetParent())
            {
                RenleniaObject ancestorObject = RenleniaObjectDAO.GetObject(parent);
                if (ancestorObject != null)
                {
                    // Taking the suffix by the parent's length keeps the leading separator and
                    // every deeper segment unchanged.
                    string suffix = path.ToRenleniaPath().Substring(parent.ToRenleniaPath().Length);
                    return RenleniaPath.FromRenleniaPath(path.Sandbox, ancestorObject.Path.ToRenleniaPath() + suffix);
                }
            }

            return path;
        }
        
        /// <summary>
        /// Rewrites the command to the path the database currently holds. If the object itself is
        /// missing, it rewrites to a path under a mapped ancestor. The comparison passes true, so
        /// paths that differ only in that compared way are left alone.
        /// </summary>
        private UpstreamCommand MapPath(UpstreamCommand command)
        {
            var toUpdateObject = DAO.RenleniaObjectDAO.GetObject(command.RenleniaPath);
            if (toUpdateObject != null)
            {
                // If the expected downstream command path is different with the path in the database, we map it to the correct path
                // Possible reason: 1) user renamed the file from B to C, and he modified the file "C". However, we might receive a delay event
                // that modify the file "B" after 2) user renamed the folder it lives in. 
                if (!toUpdateObject.Path.Equals(command.RenleniaPath, true))
                {
                    return command.CloneWithNewPath(toUpdateObject.Path);
                }
            }
            else
            {
                // Path is not found in the database. Probably the parent folder is renamed. We need to map the path
                // with its ancestor path
                RenleniaPath mappedPath = MapAncestorPath(command.RenleniaPath);
                if (!mappedPath.Equals(command.RenleniaPath, true))
                {
                    return command.CloneWithNewPath(mappedPath);
                }
            }

            return command;
        }

        public ICommand Process(ICommand command)
        {
            if (command is UpstreamCommand)
            {
                var upstreamCommand = (UpstreamCommand)command;
                return ProcessUpstreamCommand(upstreamCommand);
            }
            else if (command is DownstreamCommand)
            {
                var downstreamCommand = (DownstreamCommand)command;
                return ProcessDownstreamCommand(downstreamCommand);
            }

            return command;
        }

        /// <summary>
        /// The steps run in this order: sandbox lookup, root, unbind, path mapping, unknown path,
        /// write permission. A null return drops the command.
        /// </summary>
        private ICommand ProcessUpstreamCommand(UpstreamCommand command)
        {
            NSSandboxContext ctx = NSSandboxContainer.Instance.Get(command.RenleniaPath.Sandbox);
            if (ctx == null)
            {
                return null;
            }

            if (command.RenleniaPath.IsRoot)
            {
                return command;// command is always valid when it operated on root
            }

            // Some times the user doesn't site in online explicitly, so some command like unbind may still
            // be queued. We need to let download task find out "sandbox not found on server" error and stop
            // uploading subsequent events
            if (command.Type == UpstreamCommandType.Unbind)
            {
                return command;
            }

            // Mapping happens before the permission check so that permission is checked on the
            // current path, not a stale one.
            command = MapPath(command);

            // A path on neither side of the disk (the older command type UnknownPath).
            string absPath = command.RenleniaPath.ToAbsolutePath();
            if (!System.IO.File.Exists(absPath) && !System.IO.Directory.Exists(absPath))
            {
                // user may deleted the file after NTFSWatcher put the event
                // into the q. We need to deliver the event to the download task 
                // so that it can handle the command
                return command;
            }

            if (!SandboxACL.IsPermissionWritable(ctx.GetPathPerm(command.RenleniaPath)))
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("{0} is skipped as we can not upload it to server", command.RenleniaPath);
                }
                return null;
            }

            return command;
        }

        /// <summary>
        /// A path that is not readable can still go through when it is a directory that is an
        /// ancestor of a readable path. This lets the folders leading to readable content be
        /// created.
        /// </summary>
        private ICommand ProcessDownstreamCommand(DownstreamCommand command)
        {
            NSSandboxContext ctx = NSSandboxContainer.Instance.Get(command.RenleniaPath.Sandbox);
            if (ctx == null)
            {
                return null;
            }

            if (command.RenleniaPath.IsRoot)
            {
                return command;// command is always valid when it operated on root
            }
            
            if (SandboxACL.IsPermissionReadable(ctx.GetPathPerm(command.RenleniaPath)))
            {
                return command;
            }

            if (command is DownstreamObjectCommand)
            {
                var downstreamObjectCommand = (DownstreamObjectCommand)command;
                if (downstreamObjectCommand.ObjectType == ObjectType.DIRECTORY)
                {
                    if (ctx.IsAcestorOfReadablePath(command.RenleniaPath))
                    {
                        return command;
                    }
                }
            }
            
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("{0} is skipped as we can not download it from server", command.RenleniaPath);
            }

            return null;
        }
    }
}
