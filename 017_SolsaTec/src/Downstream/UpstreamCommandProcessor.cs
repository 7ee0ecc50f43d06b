/*
 * Takes each upstream command and sends it to the handler for its kind. Process is the entry
 * point. Unbind goes straight to its handler. Scan, revert move and revert delete first check that
 * the sandbox root folder exists. Every other command is routed by what is on disk at the path: a
 * file, a directory or nothing. When that handler returns true, any lock this machine holds on the
 * path is released. A command that cannot finish on its first pass is cloned with the DeleteQueue
 * destination onto the sandbox's upstream queue and reports false, so the unlock waits for the
 * second pass. Lock state lives in the sandbox context from SandboxRegistry, and the server lock
 * is changed before the local record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Renlenia.Common;
using SolsaTec;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Exceptions;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using SolsaTec.DAO;
using Renlenia.Common.Exceptions;

namespace Downstream;


internal class UpstreamCommandProcessor
{
	/// <summary>
	/// Used for paths that have no stored object, including a file that replaces a stored folder.
	/// </summary>
	private readonly FileUploader2 newFileUploader;

	private readonly DeleteQueue2 deleteQueue;

	private readonly UpstreamDeleteHandler deleteHandler;

	/// <summary>
	/// Used to upload a file over an existing stored file object.
	/// </summary>
	private readonly FileUploader fileUploader;

	private readonly UpstreamScanner scanner;

	private readonly UpstreamUnbindHandler unbindHandler;

	private readonly ShortcutSynchronizer shortcutSynchronizer;

	private readonly UpstreamFileChangeHandler fileChangeHandler;

	private readonly UpstreamFileSyncer fileSyncer;

	private static readonly ILog Log = LogManager.GetLogger(typeof(UpstreamCommandProcessor));

	private readonly RevertMoveHandler revertMoveHandler = new RevertMoveHandler();

	private readonly RevertDeleteHandler revertDeleteHandler = new RevertDeleteHandler();

	/// <summary>
	/// fileChangeHandler gets the same deleteHandler instance that this class uses directly.
	/// </summary>
	public UpstreamCommandProcessor(JournalWatchCoordinator journalWatchCoordinator)
	{
		newFileUploader = new FileUploader2();
		deleteQueue = new DeleteQueue2();
		deleteHandler = new UpstreamDeleteHandler();
		fileUploader = new FileUploader();
		scanner = new UpstreamScanner();
		unbindHandler = new UpstreamUnbindHandler(journalWatchCoordinator);
		shortcutSynchronizer = new ShortcutSynchronizer();
		fileChangeHandler = new UpstreamFileChangeHandler(deleteHandler);
		fileSyncer = new UpstreamFileSyncer();
	}

	/// <summary>
	/// Returns true when the command already targets DeleteQueue, so the caller may act on it now.
	/// Otherwise it enqueues the clone from CloneWithNewDest on the sandbox's upstream queue and
	/// returns false, and the caller must stop and return false too.
	/// </summary>
	private bool EnsureInDeleteQueue(UpstreamCommand command)
	{
		bool inDeleteQueue = true;
		NSSandboxContext srcSbCtx;
		if (command.Destination != UpstreamCommandDestination.DeleteQueue)
		{
			inDeleteQueue = false;
			UpstreamCommand value = command.CloneWithNewDest(UpstreamCommandDestination.DeleteQueue);
			srcSbCtx = SandboxRegistry.SandboxRegistry.Instance.GetContext(command.RenleniaPath.Sandbox);
			srcSbCtx.UpstreamQ.Enqueue(value);
		}
		return inDeleteQueue;
	}

	/// <summary>
	/// If the sandbox's local root folder is gone, queues an unbind of the whole sandbox at the
	/// execution queue tail and throws IOException, so no handler runs against a missing root.
	/// </summary>
	private void EnsureSandboxRootExists(RenleniaPath path)
	{
		NSSandbox sandbox = path.Sandbox;
		if (!Pri.LongPath.Directory.Exists(sandbox.LocalAbsPath))
		{
			UpstreamUnbindCommand value = new UpstreamUnbindCommand(sandbox, UpstreamCommandDestination.ExecutionQueueTail, false);
			UserSession.GetDefault().UpstreamRootQueue.Enqueue(value);
			throw new IOException(string.Format(StringPool.GetString(123648), sandbox));
		}
	}

	private void CheckSandbox(RenleniaPath path)
	{
		EnsureSandboxRootExists(path);
	}

	public void Process(UpstreamCommand command)
	{
		if (Log.IsDebugEnabled)
		{
			Log.DebugFormat(StringPool.GetString(123860), command);
		}
		// Unbind is the only case that runs without CheckSandbox.
		switch (command.Type)
		{
		case UpstreamCommandType.Unbind:
			unbindHandler.Execute(command);
			break;
		case UpstreamCommandType.Scan:
			CheckSandbox(command.RenleniaPath);
			scanner.Execute(command);
			break;
		case UpstreamCommandType.RevertMove:
			CheckSandbox(command.RenleniaPath);
			revertMoveHandler.HandleUpstreamCommand(command);
			break;
		case UpstreamCommandType.RevertDelete:
			CheckSandbox(command.RenleniaPath);
			revertDeleteHandler.HandleUpstreamCommand(command);
			break;
		default:
		{
			CheckSandbox(command.RenleniaPath);
			string absolutePath = command.RenleniaPath.ToAbsolutePath();
			bool handled;
			// A file is checked before a directory; a path that is neither goes to
			// HandleMissingPath.
			if (Pri.LongPath.File.Exists(absolutePath))
			{
				handled = HandleExistingFile(command);
			}
			else if (Pri.LongPath.Directory.Exists(absolutePath))
			{
				handled = HandleExistingDirectory(command);
			}
			else
			{
				handled = HandleMissingPath(command);
			}
			// Handlers return false for a command they requeued or do not handle. Only true
			// releases this machine's lock.
			if (handled)
			{
				UnlockIfLockedHere(command.RenleniaPath);
			}
			break;
		}
		}
	}

	/// <summary>
	/// Only FolderChange is acted on here. With no stored object, the command goes to deleteQueue.
	/// A stored folder just logs. A stored file means a folder now sits where a file was, so the
	/// file object is deleted first and then the command goes to deleteQueue.
	/// </summary>
	private bool HandleExistingDirectory(UpstreamCommand command)
	{
		if (command.Type != UpstreamCommandType.FolderChange)
		{
			return false;
		}
		EnsureWritable(command);
		RenleniaObject @object = RenleniaObjectDAO.GetObject(command.RenleniaPath);
		if (@object == null)
		{
			deleteQueue.ProcessCommand(command);
		}
		else if (@object.Dir)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(string.Format(StringPool.GetString(123937), command.RenleniaPath));
			}
		}
		else
		{
			deleteHandler.ProcessObjectCommand(command, @object);
			deleteQueue.ProcessCommand(command);
		}
		return true;
	}

	private void EnsureWritable(UpstreamCommand command)
	{
		RenleniaPath path = command.RenleniaPath;
		// Throws InvalidOperationException when the path's caps lack read-write.
		// GetExistingContext is used here, whereas the other methods call GetContext.
		if (!SandboxACL.HasReadWriteCap(SandboxRegistry.SandboxRegistry.Instance.GetExistingContext(path.Sandbox).GetPathCaps(path)))
		{
			throw new InvalidOperationException(string.Format(StringPool.GetString(124026), command));
		}
	}

	/// <summary>
	/// Enqueues one change command, targeting DeleteQueue, for every stored descendant of the path.
	/// Folders get a folder command and files get a file command; with no descendants nothing is
	/// queued.
	/// </summary>
	private void EnqueueChildrenForDelete(UpstreamCommand command)
	{
		NSSandboxContext nSSandboxContext = SandboxRegistry.SandboxRegistry.Instance.GetContext(command.RenleniaPath.Sandbox);
		List<RenleniaObject> subRenleniaObjects = RenleniaObjectDAO.GetSubRenleniaObjects(command.RenleniaPath);
		if (subRenleniaObjects.Count <= 0)
		{
			return;
		}
		// Sorts descending by NsPath.CompareTo before enqueuing.
		subRenleniaObjects.Sort((RenleniaObject x, RenleniaObject y) => y.NsPath.CompareTo(x.NsPath));
		using List<RenleniaObject>.Enumerator enumerator = subRenleniaObjects.GetEnumerator();
		while (enumerator.MoveNext())
		{
			RenleniaObject current = enumerator.Current;
			if (current.Dir)
			{
				nSSandboxContext.UpstreamQ.Enqueue(new UpstreamFolderChangeCommand(current.NsPath, UpstreamCommandDestination.DeleteQueue));
			}
			else
			{
				nSSandboxContext.UpstreamQ.Enqueue(new UpstreamFileChangeCommand(current.NsPath, UpstreamCommandDestination.DeleteQueue));
			}
		}
	}

	/// <summary>
	/// Handles a path that exists neither as a file nor as a directory. A shortcut path, or one
	/// with no stored object, needs no work and returns true.
	/// </summary>
	private bool HandleMissingPath(UpstreamCommand command)
	{
		if (EvroTorShortcut.IsShortcut(command.RenleniaPath))
		{
			return true;
		}
		RenleniaObject @object = RenleniaObjectDAO.GetObject(command.RenleniaPath);
		if (@object == null)
		{
			return true;
		}
		EnsureWritable(command);
		// For a stored folder on its first pass, the descendants are queued first and then the
		// folder itself is requeued after them. The folder is returned false; on its DeleteQueue
		// pass its own object is deleted.
		if (command.Type == UpstreamCommandType.FolderChange)
		{
			if (@object.Dir)
			{
				if (command.Destination != UpstreamCommandDestination.DeleteQueue)
				{
					EnqueueChildrenForDelete(command);
					EnsureInDeleteQueue(command);
					return false;
				}
				deleteHandler.ProcessObjectCommand(command, @object);
			}
		}
		// A stored file is requeued on the first pass and deleted on the second. A FolderChange
		// for a file object, or a FileChange for a folder object, ends at true without action.
		if (command.Type == UpstreamCommandType.FileChange && !@object.Dir)
		{
			if (!EnsureInDeleteQueue(command))
			{
				return false;
			}
			deleteHandler.ProcessObjectCommand(command, @object);
		}
		return true;
	}

	/// <summary>
	/// Uploads the file from a temporary snapshot, never from the live file. The finally block
	/// removes the snapshot on every exit, and does nothing while snapshotPath is still null.
	/// </summary>
	private bool HandleExistingFile(UpstreamCommand command)
	{
		string absolutePath = command.RenleniaPath.ToAbsolutePath();
		string snapshotPath = null;
		try
		{
			// The fingerprint is read before any other check, and its size and times are what get
			// uploaded.
			FileFingerprint fileFingerprint = new FileFingerprint(absolutePath);
			if (command.Type != UpstreamCommandType.FileChange)
			{
				return false;
			}
			UpstreamFileChangeCommand upstreamFileChangeCommand = (UpstreamFileChangeCommand)command;
			RenleniaObject existingObject = RenleniaObjectDAO.GetObject(command.RenleniaPath);
			// When the stored object already matches the disk file, nothing is uploaded.
			// fileSyncer runs only for mirror paths or when cloud files are enabled.
			if (existingObject != null && existingObject.IsSameWithOnDiskFile())
			{
				if (MirrorHelper.IsPathInMirror(absolutePath) || CloudFileUtils.IsCloudFileEnabled)
				{
					fileSyncer.HandleUpstream(command, existingObject, fileFingerprint);
				}
				else if (Log.IsDebugEnabled)
				{
					Log.Debug(StringPool.GetString(124156) + command.RenleniaPath?.ToString() + StringPool.GetString(124167));
				}
				// An editable, unlocked, writable file that is in use gets a lock attempt. Unless
				// the server reports a conflict, IOException is thrown, so Process skips the
				// unlock and the new lock stays.
				if (CanAutoLock(existingObject.NsPath))
				{
					if (RenleniaPathHelper.IsFileInUse(existingObject.NsPath) && TryLock(existingObject) != LockOutcome.Conflicted)
					{
						throw new IOException(StringPool.GetString(124242));
					}
				}
				else if (IsLockedByThisMachine(existingObject.NsPath) && RenleniaPathHelper.IsFileInUse(existingObject.NsPath))
				{
					throw new IOException(StringPool.GetString(124242));
				}
				return true;
			}
			EnsureWritable(command);
			EnsureNotLockedByOthers(command.RenleniaPath);
			if (EvroTorPlaceholder.IsPlaceholder(absolutePath))
			{
				fileChangeHandler.HandleUpstreamCommand(command);
				return true;
			}
			if (EvroTorShortcut.IsShortcut(absolutePath))
			{
				shortcutSynchronizer.ProcessFileChange(command);
				return true;
			}
			bool uploadedWhileLocked = false;
			try
			{
				// The open with FileShare.None fails with IOException if another handle has the
				// file open. The handle is closed at once.
				using (Pri.LongPath.File.Open(absolutePath, FileMode.Open, FileAccess.Read, FileShare.None))
				{
				}
			}
			catch (IOException ex)
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug(StringPool.GetString(124347) + command.RenleniaPath?.ToString(), ex);
				}
				// For an editable file that another holder has locked on the server, the upload is
				// skipped and true is returned.
				if (SolsaTec.Disk.EditableFilesList.IsEditableFile(command.RenleniaPath) && TryLock(existingObject) == LockOutcome.Conflicted)
				{
					return true;
				}
				long ticks = TimeSpan.FromSeconds(1.0).Ticks;
				// The exception is rethrown unless auto-upload of locked files is on and the
				// command allows it for this write time and the configured interval.
				if (!UserSession.GetDefault().IsAutoUploadLockedFile || !upstreamFileChangeCommand.ShouldUploadWhenLocked(fileFingerprint.LastWriteTimeUTCTicks, TimeSpan.FromMinutes(UserSession.GetDefault().LockedFilePeriodicalUploadIntervalMinutes)))
				{
					throw;
				}
				// ticks is one second, 10,000,000. A last write of T is uploaded as T −
				// 10,000,000, and a value below 10,000,000 throws rather than going negative.
				if (fileFingerprint.LastWriteTimeUTCTicks < ticks)
				{
					throw new IOException(StringPool.GetString(124398), ex);
				}
				uploadedWhileLocked = true;
				fileFingerprint = new FileFingerprint(fileFingerprint.CreateTimeUTCTicks, fileFingerprint.LastWriteTimeUTCTicks - ticks, fileFingerprint.Size);
			}
			// The snapshot is a temp file sized from the fingerprint and filled through an oplock.
			// The finally block deletes it on every exit.
			snapshotPath = UserDataPathHelper.GetNewTempFileName(fileFingerprint.Size);
			OplockUtils.SnapshotFileByOpLock(absolutePath, snapshotPath);
			if (existingObject == null)
			{
				newFileUploader.UploadFile(command.RenleniaPath, snapshotPath, fileFingerprint);
			}
			else
			{
				// A stored folder at a file path follows the two-pass pattern: requeue first, then
				// on the DeleteQueue pass delete the folder object and upload the file as new.
				if (existingObject.Dir)
				{
					if (EnsureInDeleteQueue(command))
					{
						deleteHandler.ProcessObjectCommand(command, existingObject);
						newFileUploader.UploadFile(command.RenleniaPath, snapshotPath, fileFingerprint);
					}
					else
					{
						return false;
					}
				}
				else
				{
					fileUploader.UploadFile(snapshotPath, fileFingerprint, existingObject);
				}
				if (Log.IsDebugEnabled)
				{
					Log.Debug(StringPool.GetString(124626) + absolutePath);
				}
			}
			// An upload taken while the file was open still ends in IOException, so the command is
			// reported failed and the lock is not released.
			if (uploadedWhileLocked)
			{
				throw new IOException(StringPool.GetString(124723));
			}
			return true;
		}
		finally
		{
			IOUtils.DeleteFileQuietly(snapshotPath);
		}
	}

	/// <summary>
	/// True only for an editable file that has no lock record and whose caps allow read-write.
	/// </summary>
	private static bool CanAutoLock(RenleniaPath path)
	{
		if (!SolsaTec.Disk.EditableFilesList.IsEditableFile(path))
		{
			return false;
		}
		NSSandboxContext nSSandboxContext = SandboxRegistry.SandboxRegistry.Instance.GetContext(path.Sandbox);
		if (nSSandboxContext.GetLockInfo(path) != null)
		{
			return false;
		}
		return SandboxACL.HasReadWriteCap(nSSandboxContext.GetPathCaps(path));
	}

	/// <summary>
	/// A path with no lock record counts as not locked here.
	/// </summary>
	private bool IsLockedByThisMachine(RenleniaPath path)
	{
		LockInfo lockInfo = SandboxRegistry.SandboxRegistry.Instance.GetContext(path.Sandbox).GetLockInfo(path);
		if (lockInfo != null)
		{
			return lockInfo.IsLockedByThisMachine();
		}
		return false;
	}

	/// <summary>
	/// Throws IOException carrying the lock details when another machine holds the lock. No lock,
	/// or our own lock, passes.
	/// </summary>
	private void EnsureNotLockedByOthers(RenleniaPath path)
	{
		LockInfo lockInfo = SandboxRegistry.SandboxRegistry.Instance.GetContext(path.Sandbox).GetLockInfo(path);
		if (lockInfo != null && !lockInfo.IsLockedByThisMachine())
		{
			string message = StringPool.GetString(124909) + lockInfo;
			throw new IOException(message);
		}
	}

	/// <summary>
	/// Releases the server lock first, then clears the local lock with the server's order stamp.
	/// Without read-write caps, the lock is left in place.
	/// </summary>
	private void UnlockIfLockedHere(RenleniaPath path)
	{
		NSSandboxContext nSSandboxContext = SandboxRegistry.SandboxRegistry.Instance.GetContext(path.Sandbox);
		LockInfo lockInfo = nSSandboxContext.GetLockInfo(path);
		if (lockInfo == null || !lockInfo.IsLockedByThisMachine())
		{
			return;
		}
		if (SandboxACL.HasReadWriteCap(nSSandboxContext.GetPathCaps(path)))
		{
			ServerLockResult serverLockResult = ApiEndpoints.UpdateFileLock(path, false, false);
			nSSandboxContext.UpstreamUnlock(path, serverLockResult.OperationOrderStamp);
		}
	}

	/// <summary>
	/// Returns Skipped for null, for folders, for a path already locked, and also after a lock is
	/// taken. Conflicted comes only from the two server error codes checked below.
	/// </summary>
	private LockOutcome TryLock(RenleniaObject renleniaObject)
	{
		if (renleniaObject == null || renleniaObject.Dir)
		{
			return LockOutcome.Skipped;
		}
		RenleniaPath nsPath = renleniaObject.NsPath;
		NSSandboxContext nSSandboxContext = SandboxRegistry.SandboxRegistry.Instance.GetContext(nsPath.Sandbox);
		if (nSSandboxContext.GetLockInfo(nsPath) != null)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(string.Format(StringPool.GetString(124954), nsPath));
			}
			return LockOutcome.Skipped;
		}
		try
		{
			// The server lock is taken first. The local record holds the user name, nickname,
			// current time in Unix seconds, machine name and the server's order stamp. If the
			// server call throws, local state is unchanged.
			ServerLockResult serverLockResult = ApiEndpoints.UpdateFileLock(nsPath, true, false);
			UserSession @default = UserSession.GetDefault();
			LockInfo lockInfo = new LockInfo(@default.UserName, @default.NickName, DateTimeUtils.UtcTicksToUnixEpochSeconds(DateTime.UtcNow.Ticks), @default.MachineName, serverLockResult.OperationOrderStamp);
			nSSandboxContext.Lock(renleniaObject.NsPath, lockInfo);
		}
		catch (RequestException ex)
		{
			// Two codes mean the lock is held elsewhere. Another code becomes
			// TooManyLockedFilesException for the sandbox, a further one becomes FatalException,
			// and any other code is rethrown.
			if (ex.ErrorCode.Equals(StringPool.GetString(125017)) || ex.ErrorCode.Equals(StringPool.GetString(52534)))
			{
				Log.Info(string.Format(StringPool.GetString(125046), nsPath));
				return LockOutcome.Conflicted;
			}
			if (ex.ErrorCode.Equals(StringPool.GetString(125113)))
			{
				Log.Info(StringPool.GetString(125142));
				throw new TooManyLockedFilesException(nsPath.Sandbox);
			}
			if (ex.ErrorCode.Equals(StringPool.GetString(121146)))
			{
				throw new FatalException(StringPool.GetString(125320));
			}
			throw;
		}
		if (Log.IsDebugEnabled)
		{
			Log.Debug(string.Format(StringPool.GetString(125427), nsPath));
		}
		// A successful lock also returns Skipped, so callers can only tell Conflicted from
		// everything else.
		return LockOutcome.Skipped;
	}

	private enum LockOutcome
	{
		Skipped = 0,
		Conflicted = 1
	}
}
