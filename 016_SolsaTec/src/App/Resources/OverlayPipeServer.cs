/*
 * Answers a shell icon-overlay client over a named pipe. ProcessRequest validates each frame and
 * dispatches on its code byte. Status queries decode a UTF-16 local path, resolve its sandbox, and
 * walk an ordered chain of checks that returns the first matching status byte. List requests
 * return every active sandbox root. Each response echoes the request's magic number. Separate
 * helpers limit an NTFS partition check to once per ten seconds, and a balloon click plus a yes/no
 * dialog queue an ACL reset and a root rescan on a pool thread.
 */
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Extensions;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace App.Resources
{
	internal class OverlayPipeServer : AbstractNamedPipeServer
	{
		public OverlayPipeServer() : base(PipeName, 5)
		{
		}

		/// <summary>
		/// Throws ArgumentException for a frame that fails IsValid or carries an unknown code.
		/// Codes 1 and 3 run the same QueryStatus and differ only in the version passed.
		/// </summary>
		protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
		{
			if (OverlayPipeServer.Log.IsDebugEnabled)
			{
				OverlayPipeServer.Log.Debug("Request " + request);
			}
			if (!request.IsValid())
			{
				throw new ArgumentException("Invalid nampedpipe frame");
			}
			NamedPipeFrame result;
			switch (request.Code)
			{
			case RequestQueryStatus:
				result = this.QueryStatus(request, 1);
				break;
			case RequestListSandboxes:
				result = NamedPipeFrame.NewFrameWithBody(request.MagicNumber, ResponseSandboxList, this.BuildSandboxList());
				break;
			case RequestQueryStatusWithOwner:
				result = this.QueryStatus(request, 2);
				break;
			default:
				throw new ArgumentException("Unknown request code");
			}
			return result;
		}

		/// <summary>
		/// The order of the checks is the priority: the first match wins, so a locked path that is
		/// also ignored reports Locked. Version 2 adds the lock owner's name and a distinct
		/// ReadOnly reply. An unknown path, or a sandbox whose init has not finished, gets
		/// NotInSandbox with the sandbox list as its body.
		/// </summary>
		private NamedPipeFrame QueryStatus(NamedPipeFrame request, int version)
		{
			// The body holds the path as UTF-16 little-endian bytes with no length prefix.
			string localPath = Encoding.Unicode.GetString(request.Body);
			NSSandboxContext sandbox = SandboxRegistry.Instance.FindContextByPath(localPath);
			if (sandbox != null && sandbox.InitFinished)
			{
				RenleniaPath path = RenleniaPath.FromAbsolutePath(sandbox.Name, localPath);
				ICommand currentCommand = SyncSession.GetInstance().CurrentCommand;
				// The item the sync command is working on right now reports Syncing before any
				// lock state is consulted.
				if (currentCommand != null && currentCommand.RenleniaPath.Equals(path))
				{
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseSyncing);
				}
				LockInfo lockInfo = sandbox.GetLockInfo(path);
				if (lockInfo != null)
				{
					if (version >= 2)
					{
						// A lock held by this machine shows the localized self label; otherwise
						// the friendly account name is sent as UTF-16.
						string ownerName = lockInfo.IsLockedByThisMachine() ? LocalizedResources.MYSELF : StringUtils.GetFriendlyAccoutName(lockInfo.UserName, lockInfo.NickName);
						return NamedPipeFrame.NewFrameWithBody(request.MagicNumber, ResponseLockedBy, Encoding.Unicode.GetBytes(ownerName));
					}
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseLocked);
				}
				// A folder with locked descendants reports Locked even when the folder itself is
				// unlocked.
				if (sandbox.HasSubLockedFiles(path))
				{
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseLocked);
				}
				if (RenleniaPathHelper.IsIgnoredFSObject(sandbox, path))
				{
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseIgnored);
				}
				if (SyncSession.GetInstance().IsPathInDownloadSet(path))
				{
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseLocked);
				}
				if (SyncSession.GetInstance().IsPathInUploadSet(path))
				{
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseSyncing);
				}
				if (EvroTorShortcut.IsShortcut(localPath))
				{
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseSyncing);
				}
				// Without read-write caps, version 1 clients receive Ignored because they have no
				// ReadOnly code.
				if (!SandboxACL.HasReadWriteCap(sandbox.GetPathCaps(path)))
				{
					if (version < 2)
					{
						return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseIgnored);
					}
					return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseReadOnly);
				}
				// Inside a mirror, an unpinned directory or a placeholder file reports OnlineOnly;
				// anything else falls through to Synced.
				if (MirrorHelper.IsPathInMirror(localPath))
				{
					if (Directory.Exists(localPath))
					{
						if (!ItemPinHelper.IsDataPinned(path))
						{
							return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseOnlineOnly);
						}
					}
					else if (EvroTorPlaceholder.IsPlaceholder(localPath))
					{
						return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseOnlineOnly);
					}
				}
				return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, ResponseSynced);
			}
			return NamedPipeFrame.NewFrameWithBody(request.MagicNumber, ResponseNotInSandbox, this.BuildSandboxList());
		}

		/// <summary>
		/// Concatenates each root path as UTF-16 followed by a two-byte zero terminator. For
		/// example, "C:\A" (8 bytes) and "D:\" (6 bytes) give 8 + 6 + 2*2 = 18 bytes. No active
		/// sandboxes gives an empty array.
		/// </summary>
		private byte[] BuildSandboxList()
		{
			List<NSSandbox> sandboxes = SandboxRegistry.Instance.ActiveSandboxes;
			List<byte[]> paths = new List<byte[]>(sandboxes.Count);
			int totalLength = 0;
			foreach (NSSandbox sandbox in sandboxes)
			{
				if (OverlayPipeServer.Log.IsDebugEnabled)
				{
					OverlayPipeServer.Log.Debug("Sandbox: " + sandbox);
				}
				byte[] bytes = Encoding.Unicode.GetBytes(sandbox.LocalAbsPath);
				paths.Add(bytes);
				totalLength += bytes.Length;
			}
			// Two bytes per path reserve room for each UTF-16 null terminator.
			totalLength += 2 * paths.Count;
			byte[] buffer = new byte[totalLength];
			int offset = 0;
			byte[] terminator = new byte[2];
			foreach (byte[] pathBytes in paths)
			{
				pathBytes.CopyTo(buffer, offset);
				offset += pathBytes.Length;
				terminator.CopyTo(buffer, offset);
				offset += terminator.Length;
			}
			return buffer;
		}

		/// <summary>
		/// Returns the partition result only when more than NtfsCheckInterval has passed since the
		/// last check; otherwise returns false without checking. The timestamp advances whatever
		/// the result.
		/// </summary>
		private bool ShouldCheckNtfs(string localPath)
		{
			long nowTicks = BasicUtils.GetNowTicks();
			if (nowTicks - this.lastNtfsCheckTicks > OverlayPipeServer.NtfsCheckInterval)
			{
				this.lastNtfsCheckTicks = nowTicks;
				return DirectoryUtils.IsOnNTFSPartition(localPath, true);
			}
			return false;
		}

		private void ShowAccessDeniedBalloon(string localPath, NSSandboxContext sandbox)
		{
			// Clicking the balloon opens the confirmation dialog in ConfirmAclReset.
			RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Warning, LocalizedResources.NTFS_ACCESS_DENIED, string.Format(LocalizedResources.PLEASE_RESET_SYNC_FOLDER_PERM_FOR_NTFS.Replace(StringTable.DecodeString(4694), StringTable.DecodeString(4699)), new object[0]), delegate(object sender, EventArgs e)
			{
				this.ConfirmAclReset(localPath, sandbox);
			});
		}

		private void ConfirmAclReset(string localPath, NSSandboxContext sandbox)
		{
			if (MessageBox.Show(string.Format(LocalizedResources.YOUR_DISK_HAS_A_FOLDER_THAT_ACL_MISTAKE_SYSTEM, localPath), LocalizedResources.TIPS_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// The ACL work runs on a pool thread so the dialog's thread is not held.
				// Afterwards a scan of the sandbox root is queued at the tail of the execution
				// queue.
				ThreadPool.QueueUserWorkItem(delegate(object state)
				{
					NTFSUtils.TryAddSystemToAclAndResetSubDir(localPath);
					sandbox.UpstreamQ.Enqueue(new UpstreamScanCommand(RenleniaPath.GetRoot(sandbox.Name), UpstreamCommandDestination.ExecutionQueueTail));
				});
			}
		}

		/// <summary>
		/// Ten seconds expressed in ticks, compared against BasicUtils.GetNowTicks differences.
		/// </summary>
		private static readonly long NtfsCheckInterval = TimeSpan.FromSeconds(10.0).Ticks;

		/// <summary>
		/// Starts at zero, so the first ShouldCheckNtfs call always performs the check.
		/// </summary>
		private long lastNtfsCheckTicks;

		private const byte RequestQueryStatus = 1;

		private const byte RequestListSandboxes = 2;

		private const byte RequestQueryStatusWithOwner = 3;

		/// <summary>
		/// Codes 16 to 23 are single-status replies; only 16, 21 and 160 carry a body.
		/// </summary>
		private const byte ResponseNotInSandbox = 16;

		private const byte ResponseSyncing = 17;

		private const byte ResponseSynced = 18;

		private const byte ResponseLocked = 19;

		private const byte ResponseIgnored = 20;

		private const byte ResponseLockedBy = 21;

		private const byte ResponseReadOnly = 22;

		private const byte ResponseOnlineOnly = 23;

		private const byte ResponseSandboxList = 160;

		public const string PipeName = "\\\\.\\pipe\\ShellExtIconOverlayPipe";

		private static log4net.ILog Log = LogManager.GetLogger(typeof(OverlayPipeServer));
	}
}
