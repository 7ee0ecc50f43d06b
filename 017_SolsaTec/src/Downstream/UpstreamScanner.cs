/*
 * Scans a sandbox folder on disk and queues an upstream change command for each entry that differs
 * from its stored record. Execute accepts only scan commands. It walks the directory tree with an
 * explicit stack through FindFirstFileEx and FindNextFile. It then compares the scanned folder
 * itself, unless it is the root, and finally checks every stored child record against disk. Every
 * command goes to the context's UpstreamQ at ExecutionQueueHead. The scan command's NeedScan
 * limits which paths are visited, and NeedRecursiveScan decides whether subfolders are descended.
 */
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SyvoNor.Interop;
using SyvoNor.Utils;

namespace Downstream
{
	internal class UpstreamScanner
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(UpstreamScanner));

		/// <summary>
		/// Runs after the walk and checks stored records against disk, so entries the enumeration
		/// never yields are still compared. A child that differs is queued by both passes.
		/// </summary>
		private void EnqueueChangedObjects(UpstreamScanCommand scanCommand, NSSandboxContext sandboxContext, List<RenleniaObject> objects)
		{
			List<RenleniaObject>.Enumerator enumerator = objects.GetEnumerator();
			while (enumerator.MoveNext())
			{
				RenleniaObject current = enumerator.Current;
				// A record is queued only if it passes the scan filter and no longer matches disk.
				// Directories get a folder command and everything else gets a file command.
				if (scanCommand.NeedScan(current.NsPath) && !current.IsSameWithOnDiskFile())
				{
					UpstreamCommand upstreamCommand;
					if (!current.Dir)
					{
						upstreamCommand = new UpstreamFileChangeCommand(current.NsPath, UpstreamCommandDestination.ExecutionQueueHead);
					}
					else
					{
						upstreamCommand = new UpstreamFolderChangeCommand(current.NsPath, UpstreamCommandDestination.ExecutionQueueHead);
					}
					UpstreamCommand changeCommand = upstreamCommand;
					sandboxContext.UpstreamQ.Enqueue(changeCommand);
				}
			}
		}

		public void Execute(UpstreamCommand command)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(string.Format(StringPool.GetString(136970), command.RenleniaPath));
			}
			NSSandbox sandbox = command.RenleniaPath.Sandbox;
			NSSandboxContext sandboxContext = SandboxRegistry.SandboxRegistry.Instance.GetContext(sandbox);
			// The type is checked before the casts below, so a non-scan command fails here before
			// anything is queued.
			Preconditions.CheckArgument(command is UpstreamScanCommand);
			ScanDirectory((UpstreamScanCommand)command, command.RenleniaPath, sandboxContext);
			// The root is never compared itself. For any other folder, a missing record counts as
			// a change and queues the folder.
			if (!command.RenleniaPath.IsRoot)
			{
				RenleniaObject @object = RenleniaObjectDAO.GetObject(command.RenleniaPath);
				if (@object == null || !@object.IsSameWithOnDiskFile())
				{
					UpstreamCommand folderCommand = new UpstreamFolderChangeCommand(command.RenleniaPath, UpstreamCommandDestination.ExecutionQueueHead);
					sandboxContext.UpstreamQ.Enqueue(folderCommand);
				}
			}
			List<RenleniaObject> subRenleniaObjects = RenleniaObjectDAO.GetSubRenleniaObjects(command.RenleniaPath);
			// A null list means there are no stored children to check.
			if (subRenleniaObjects != null)
			{
				EnqueueChangedObjects((UpstreamScanCommand)command, sandboxContext, subRenleniaObjects);
			}
		}

		private void ScanDirectory(UpstreamScanCommand scanCommand, RenleniaPath path, NSSandboxContext sandboxContext)
		{
			// A path the command filters out is skipped with no error recorded.
			if (!scanCommand.NeedScan(path))
			{
				return;
			}
			var absolutePath = path.ToAbsolutePath();
			SyncErrorReason syncErrorReason;
			// An invalid name is recorded as an upstream sync error and is not scanned.
			if (RenleniaPathHelper.IsNameInvalid(absolutePath, out syncErrorReason))
			{
				Log.Info(string.Format(StringPool.GetString(137063), absolutePath, syncErrorReason));
				SyncErrorManager.Instance.RecordSyncError(absolutePath, syncErrorReason, SyncErrorType.Upstream);
			}
			else
			{
				try
				{
					try
					{
						DirectoryInfo directoryInfo = new DirectoryInfo(absolutePath);
						// A missing folder, or one that is a reparse point with a target, returns
						// quietly so links are never followed.
						if (!directoryInfo.Exists)
						{
							return;
						}
						if (NTFSUtils.IsReparsePointWithTarget(directoryInfo))
						{
							return;
						}
					}
					catch (ArgumentException ex)
					{
						Log.Warn(StringPool.GetString(137184) + absolutePath, ex);
						// An ArgumentException from building DirectoryInfo is recorded as illegal
						// characters in the path.
						SyncErrorManager.Instance.RecordSyncError(absolutePath, SyncErrorReason.IllegalCharactersInPath, SyncErrorType.Upstream);
						return;
					}
					scanCommand.ScanningPath = path;
					// Depth-first walk with an explicit stack, so deep trees do not grow the call
					// stack.
					Stack<string> stack = new Stack<string>();
					stack.Push(absolutePath);
					while (stack.Count > 0)
					{
						var directory = stack.Pop();
						using (Kernel32.SafeFindFilesHandle safeFindFilesHandle = Kernel32.FindFirstFileEx(IOUtils.EnsureExtendedPrefixIfNeeded(directory) + StringPool.GetString(137231), FINDEX_INFO_LEVELS.FindExInfoBasic, out WIN32_FIND_DATA findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, IntPtr.Zero, 0))
						{
							if (safeFindFilesHandle.IsInvalid)
							{
								Log.Warn(string.Format(StringPool.GetString(137236), Marshal.GetLastWin32Error(), directory));
							}
							else
							{
								bool hasMore;
								do
								{
									// The two pool-string names are skipped, and so are reparse
									// points with targets, so they are neither queued nor
									// descended.
									if (!(findData.cFileName == StringPool.GetString(45308)) && !(findData.cFileName == StringPool.GetString(137341)) && !NTFSUtils.IsReparsePointWithTarget(findData))
									{
										var childPath = directory + StringPool.GetString(56725) + findData.cFileName;
										RenleniaPath renleniaPath = RenleniaPath.FromAbsolutePath(sandboxContext.Name, childPath);
										RenleniaObject @object = RenleniaObjectDAO.GetObject(renleniaPath);
										// 16 is the Win32 directory attribute bit.
										if ((findData.dwFileAttributes & 16u) > 0u)
										{
											scanCommand.ScanningPath = renleniaPath;
											if (scanCommand.NeedRecursiveScan)
											{
												stack.Push(childPath);
											}
											// The folder is compared even when recursion is off,
											// so its own change is still queued.
											if (@object == null || !@object.IsSameWithOnDiskFile())
											{
												UpstreamFolderChangeCommand folderCommand = new UpstreamFolderChangeCommand(renleniaPath, UpstreamCommandDestination.ExecutionQueueHead);
												sandboxContext.UpstreamQ.Enqueue(folderCommand);
											}
										}
										else if (@object == null || !@object.IsSameWithOnDiskFile())
										{
											UpstreamFileChangeCommand fileCommand = new UpstreamFileChangeCommand(renleniaPath, UpstreamCommandDestination.ExecutionQueueHead);
											sandboxContext.UpstreamQ.Enqueue(fileCommand);
										}
										else
										{
											// A file that matches disk is still queued when this
											// machine holds its lock.
											LockInfo lockInfo = sandboxContext.GetLockInfo(renleniaPath);
											if (lockInfo != null)
											{
												if (lockInfo.IsLockedByThisMachine())
												{
													UpstreamFileChangeCommand lockedFileCommand = new UpstreamFileChangeCommand(renleniaPath, UpstreamCommandDestination.ExecutionQueueHead);
													sandboxContext.UpstreamQ.Enqueue(lockedFileCommand);
												}
											}
										}
									}
									hasMore = Kernel32.FindNextFile(safeFindFilesHandle, out findData);
								}
								while (hasMore);
								int lastWin32Error = Marshal.GetLastWin32Error();
								// 18 is ERROR_NO_MORE_FILES, the normal end of enumeration. Any
								// other code is logged, and the walk goes on with the next stacked
								// folder.
								if (lastWin32Error != 18)
								{
									Log.Warn(string.Format(StringPool.GetString(137346), lastWin32Error, directory));
								}
							}
						}
					}
				}
				catch (System.IO.IOException ex)
				{
					// An IOException ends the rest of the walk, but commands already enqueued stay
					// queued.
					Log.Warn(StringPool.GetString(137449), ex);
				}
			}
		}
	}
}
