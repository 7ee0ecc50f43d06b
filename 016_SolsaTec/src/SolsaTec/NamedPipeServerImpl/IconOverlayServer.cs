/*
 * Answers icon-overlay queries from the shell extension over a named pipe served by
 * AbstractNamedPipeServer, which passes each frame to ProcessRequest. A frame either lists every
 * sync-folder root or asks for one path's state in protocol version 1 or 2. A state lookup decodes
 * the UTF-16 path, finds its sandbox and walks an ordered chain of checks, answering with the
 * first matching state byte. Version 2 adds a lock-owner name and a read-only state. If a parent
 * folder's ACL lacks SYSTEM, a rate-limited warning balloon can lead the user to repair the ACL in
 * the background and rescan the sandbox.
 */
using SolsaTec.Properties;
using System;
using log4net;
using System.Text;
using SolsaTec.Common;
using log4net.Config;
using System.Collections.Generic;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.DAO;
using SyvoNor.Utils;
using System.IO;
using System.Threading;
using SolsaTec.GUI;
using System.Windows.Forms;

namespace SolsaTec.NamedPipeServerImpl
{
    class IconOverlayServer : AbstractNamedPipeServer
    {
        /// <summary>
        /// Ten seconds expressed in TimeSpan ticks, compared with differences of
        /// BasicUtils.GetNowTicks().
        /// </summary>
        static readonly long MIN_NTFS_BALLOON_MSG_INTERVAL = TimeSpan.FromSeconds(10).Ticks;

        /// <summary>
        /// Request codes read from NamedPipeFrame.Code. Below them are the state and list codes
        /// sent back as the response code.
        /// </summary>
        const byte SHELLEXT_REQUEST_CODE_GET_STATE_V1 = 0x01;
        const byte SHELLEXT_REQUEST_CODE_LIST_ROOTS = 0x02;
        const byte SHELLEXT_REQUEST_CODE_GET_STATE_V2 = 0x03;

        const byte RENLENIA_STATE_WRONG_PATH = 0x10;
        const byte RENLENIA_STATE_SYNCING = 0x11;
        const byte RENLENIA_STATE_UPTODATE = 0x12;
        const byte RENLENIA_STATE_PENDING = 0x13;
        const byte RENLENIA_STATE_IGNORED = 0x14;
        const byte RENLENIA_STATE_LOCKED = 0x15;
        const byte RENLENIA_STATE_READONLY = 0x16;

        const byte RENLENIA_LIST_OK = 0xA0;

        public const string SHELL_EXT_PIPE_NAME = @"\\.\pipe\ShellExtIconOverlayPipe";

        private static ILog log = LogManager.GetLogger(typeof(IconOverlayServer));

        /// <summary>
        /// Time of the last accepted balloon check. It starts at zero, so the first qualifying
        /// check passes the interval test.
        /// </summary>
        private long lastShownTime;

        public IconOverlayServer()
            : base(SHELL_EXT_PIPE_NAME)
        {
        }

        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Get shell request: " + request);
            }

            // Invalid frames and unknown request codes throw instead of returning a response,
            // leaving the outcome to the base class.
            if (!request.IsValid())
            {
                throw new ArgumentException("Invalid shell extension request");
            }
            switch (request.Code)
            {
                case SHELLEXT_REQUEST_CODE_GET_STATE_V1:
                    return this.GetStateResponse(request, 1);
                case SHELLEXT_REQUEST_CODE_GET_STATE_V2:
                    return this.GetStateResponse(request, 2);
                case SHELLEXT_REQUEST_CODE_LIST_ROOTS:
                    return NamedPipeFrame.NewResponseWithBody(
                        RENLENIA_LIST_OK,
                        this.GetAllSyncFolderRootRespBody());
                default:
                    throw new ArgumentException("Invalid request code");
            }
        }

        NamedPipeFrame GetStateResponse(NamedPipeFrame request, int reqVer)
        {
            // The body is a UTF-16 absolute path, and the container returns the sandbox that
            // contains it, or null.
            string path = Encoding.Unicode.GetString(request.Body);
            NSSandboxContext ctx = NSSandboxContainer.Instance.Get(path);

            if (null == ctx)
            {
                // A path outside every sync folder gets WRONG_PATH together with the current root
                // list, in the same format as a LIST_ROOTS reply.
                return NamedPipeFrame.NewResponseWithBody(
                    RENLENIA_STATE_WRONG_PATH,
                    this.GetAllSyncFolderRootRespBody());
            }
            RenleniaPath renleniaPath = RenleniaPath.FromAbsolutePath(ctx.Name, path);

            // Check whether certain path are processing.
            ICommand currentCommand = RuntimeContext.GetContext().CurrentCommand;
            // Checks run in a fixed order and the first match wins: current command, lock,
            // ignored, pending, syncing, permissions, parent folder. Only a path passing all of
            // them is up to date.
            if (null != currentCommand &&
                currentCommand.RenleniaPath.Equals(renleniaPath))
            {
                return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_SYNCING);
            }

            LockInfo lockInfo = ctx.GetLockInfo(renleniaPath);
            if (lockInfo != null)
            {
                // Version 2 gets LOCKED with the owner's name in UTF-16, or the MYSELF resource
                // when this machine holds the lock. Version 1 has no lock state and gets PENDING.
                if (reqVer >= 2)
                {
                    string userName = lockInfo.IsLockedByThisMachine ?
                        Resources.MYSELF :
                        StringUtils.GetFriendlyAccout(
                            lockInfo.UserName,
                            lockInfo.NickName);
                    return NamedPipeFrame.NewResponseWithBody(RENLENIA_STATE_LOCKED,
                        Encoding.Unicode.GetBytes(userName));
                }
                else
                {
                    return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_PENDING);
                }
            }

            if (RenleniaPathHelper.IsIgnoredFSObject(ctx, renleniaPath))
            {
                return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_IGNORED);
            }

            if( RuntimeContext.GetContext().HasPendingPath(renleniaPath) ) 
            {
                return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_PENDING);
            }

            // Check whether it's processing
            if (RuntimeContext.GetContext().HasSyncingPath(renleniaPath))
            {
                return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_SYNCING);
            }

            SandboxACL.SandboxPermission perm = ctx.GetPathPerm(renleniaPath);
            if (!SandboxACL.IsPermissionReadable(perm))
            {
                // For an unreadable path, version 2 answers READONLY when the path is an ancestor
                // of some readable path and IGNORED otherwise. Version 1 always gets IGNORED.
                if (reqVer >= 2)
                {
                    if (!ctx.IsAcestorOfReadablePath(renleniaPath))
                    {
                        return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_IGNORED);
                    }
                    else
                    {
                        return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_READONLY);
                    }
                }
                else
                {
                    return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_IGNORED);
                }
            }
            else if (!SandboxACL.IsPermissionWritable(perm))
            {
                // A readable but not writable path shows PENDING to version 1 and READONLY to
                // version 2.
                if (reqVer < 2)
                {
                    return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_PENDING);
                }
                else
                {
                    return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_READONLY);
                }
            }

            // Check the reparse point attribute and ACL of parent folder.
            string absPath = renleniaPath.ToAbsolutePath();
            string dirPath = Path.GetDirectoryName(absPath);
            // Skipped when there is no parent directory or the parent is the volume root.
            // C:\Sync\a.txt checks C:\Sync, while C:\a.txt skips the check.
            if (!string.IsNullOrEmpty(dirPath) && !dirPath.Equals(Path.GetPathRoot(absPath)))
            {
                NTFSUtils.NTFSAttr ntfsAttr = NTFSUtils.GetNTFSAttr(dirPath);
                if (ntfsAttr.IsReparsePoint)
                {
                    return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_IGNORED);
                }
                else if (!ntfsAttr.IsAclAllowSystem)
                {
                    // A parent lacking SYSTEM in its ACL is always reported as IGNORED. The
                    // balloon appears at most once per interval.
                    if (this.shouldShowBalloon(dirPath))
                    {
                        this.showFixNTFSPermBalloon(dirPath, ctx);
                    }
                    return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_IGNORED);
                }
            }

            return NamedPipeFrame.NewEmptyResponse(RENLENIA_STATE_UPTODATE);
        }

        /// <summary>
        /// Builds each sandbox's LocalAbsPath in UTF-16, each followed by two zero bytes. Two paths
        /// of 4 characters give 8+2+8+2 = 20 bytes, and no sandboxes give an empty array. The first
        /// pass sizes the buffer and the second fills it.
        /// </summary>
        byte[] GetAllSyncFolderRootRespBody()
        {
            List<NSSandbox> sandboxNames = NSSandboxContainer.Instance.AllSandboxNames;
            List<byte[]> encodedPathsList = new List<byte[]>(sandboxNames.Count);
            int len = 0;

            foreach (NSSandbox nsSandbox in sandboxNames)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Return sync folder list: " + nsSandbox);
                }
                byte[] encoded = Encoding.Unicode.GetBytes(nsSandbox.LocalAbsPath);
                encodedPathsList.Add(encoded);
                len += encoded.Length;
            }
            len += 2 * encodedPathsList.Count; // Null terminators

            byte[] result = new byte[len];
            int idx = 0;
            byte[] nullTerminators = new byte[2] { 0, 0 };
            foreach (byte[] multibytes in encodedPathsList)
            {
                multibytes.CopyTo(result, idx);
                idx += multibytes.Length;
                nullTerminators.CopyTo(result, idx);
                idx += nullTerminators.Length;

            }

            return result;
        }

        bool shouldShowBalloon(string path)
        {
            long now = BasicUtils.GetNowTicks();
            // lastShownTime is updated whenever the interval has passed, even when the partition
            // turns out not to be NTFS, so that case also uses up the window.
            if (now - lastShownTime <= MIN_NTFS_BALLOON_MSG_INTERVAL)
            {
                return false;
            }
            lastShownTime = now;
            return DirectoryUtils.IsNTFSPartition(path);
        }

        void showFixNTFSPermBalloon(string path, NSSandboxContext context)
        {
            // The balloon is shown asynchronously. Clicking it opens a Yes/No dialog naming the
            // folder.
            RenleniaGUI.Instance.AsyncShowBalloonMsg(
                ToolTipIcon.Warning, Resources.NTFS_ACCESS_DENIED,
                String.Format(Resources.PLEASE_RESET_SYNC_FOLDER_PERM_FOR_NTFS.Replace("\\n", "\n")),
                (object obj, EventArgs ev) =>
                {
                    this.showFixNTFSPermMsg(path, context);
                }
            );
        }

        void showFixNTFSPermMsg(string path, NSSandboxContext context)
        {
            if (MessageBox.Show(
                String.Format(Resources.YOUR_DISK_HAS_A_FOLDER_THAT_ACL_MISTAKE_SYSTEM, path),
                Resources.TIPS_TITLE,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question)
                == DialogResult.Yes)
            {
                // The ACL reset runs on a thread-pool thread. The rescan of the whole sandbox from
                // its root is queued only after the reset returns.
                ThreadPool.QueueUserWorkItem(
                delegate
                {
                    NTFSUtils.AddSystemToAclAndResetSubDir(path);
                    context.UpstreamQ.Enqueue(new UpstreamScanCommand(RenleniaPath.GetRoot(context.Name), UpstreamCommandDestination.ExecutionQueueTail));
                });
            }
        }
    }
}
