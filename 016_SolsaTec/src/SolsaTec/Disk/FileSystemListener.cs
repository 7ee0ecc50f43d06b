/*
 * Turns file-system change events into upstream commands. Two watchers report events: the NTFS
 * journal watcher first, and a backup watcher for roots the NTFS one does not accept. Each event
 * becomes a PreambleTask handed to a FIFOExecutor. A task resolves the long path and finds the
 * owning sandbox context. It then records journal state for NOOP events, queues an unbind for a
 * root event, or builds a scan or file-change command. That command is filtered by interceptors,
 * queued, and followed by a journal update.
 */
using SyvoNor.DataStructure;
using SolsaTec.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using SolsaTec.Context;
using SolsaTec.Common;
using SolsaTec.Interceptor;
using SyvoNor.Utils;

namespace SolsaTec.Disk
{
	internal class PreambleTask : IRunnable
	{
		private static ILog log = LogManager.GetLogger(typeof(PreambleTask));

		/// <summary>
		/// Built once in the static constructor and shared by all tasks. Process may return a
		/// different command or null, and null means the event is dropped.
		/// </summary>
		private static readonly Interceptors<ICommand> commandInterceptors;

		private readonly String path;

		private readonly EventType eventType;

		private readonly ImmutableNTFSJournalInfo journalInfo;

		/// <summary>
		/// Win32 call that expands short 8.3 path components into their long names.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		static extern int GetLongPathName(
		    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string lpszShortPath, 
		    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] System.Text.StringBuilder lpszLongPath, 
		    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int cchBuffer);

		/// <summary>
		/// The API returns the copied length when the buffer fits, the required size when it is too
		/// small, and 0 on failure. Starting at 260, a result of 300 triggers a retry with capacity
		/// 300. A result of 0 returns the input unchanged.
		/// </summary>
		private static string GetLongPathName(string path)
		{
			if (string.IsNullOrEmpty(path)) {
				return path;
			}
			System.Text.StringBuilder largePath = new System.Text.StringBuilder(260);
			while (true) {
				int result = GetLongPathName(path, largePath, largePath.Capacity);
				if (result > 0 && result < largePath.Capacity) {
					return largePath.ToString(0, result);
				} else if (result > 0) {
					largePath = new System.Text.StringBuilder(result);
				} else {
					break;
				}
			}
			return path;
		}

		static PreambleTask()
		{
			commandInterceptors = new Interceptors<ICommand>();
			commandInterceptors.AddInterceptor(new IgnoredObjectInterceptor());
			commandInterceptors.AddInterceptor(new FakeFileCommandInterceptor());
		}

		public PreambleTask(String path, EventType eventType, ImmutableNTFSJournalInfo journalInfo)
		{
			Preconditions.CheckNotNull(path);
			Preconditions.CheckNotNull(journalInfo);
			this.path = path;
			this.eventType = eventType;
			this.journalInfo = journalInfo;
		}

		/// <summary>
		/// Only valid journal info is stored on the sandbox's upstream queue.
		/// </summary>
		private void SetJournalInfo(NSSandboxContext context)
		{
			if (journalInfo.IsValid) {
				context.UpstreamQ.SetLatestJournalInfo(journalInfo);
			}
		}

		/// <summary>
		/// The journal info is recorded after the command is queued, so the stored position moves
		/// only once the command it covers is in the queue.
		/// </summary>
		private void Enqueue(NSSandboxContext context, UpstreamCommand command)
		{
			Preconditions.CheckState(eventType != EventType.NOOP, "Noop type event does not have any valid command");
			context.UpstreamQ.Enqueue(command);
			SetJournalInfo(context);
		}

		public void Run()
		{
			// The long form is used so a path given with short names still matches the context's
			// name.
			String longPathName = GetLongPathName(path);
			NSSandboxContext context = NSSandboxContainer.Instance.Get(longPathName);
			// Events under no sandbox are discarded.
			if (context == null) {
				if (log.IsDebugEnabled) {
					log.Debug("No matched context of " + longPathName);
				}
				return;
			}
			// NOOP events carry no file change; they only move the journal position forward and
			// must carry valid info.
			if (eventType == EventType.NOOP) {
				log.DebugFormat("Noop task is received, refresh the NTFS journal info of {0} to {1}", context.Name, journalInfo);
				Preconditions.CheckState(journalInfo.IsValid, "For noop type event, journal info should always be true");
				SetJournalInfo(context);
				return;
			}
			RenleniaPath nsPath = RenleniaPath.FromAbsolutePath(context.Name, longPathName);
			UpstreamCommand command;
			// A root event queues an unbind on the global root queue. It skips the interceptors
			// and does not record journal info.
			if (nsPath.IsRoot) {
				if (log.IsDebugEnabled) {
					log.Debug("Receive root directory event " + this.path);
				}
				command = new UpstreamUnbindCommand(nsPath.Sandbox, UpstreamCommandDestination.ExecutionQueueTail);
				RuntimeContext.GetContext().UpstreamRootQueue.Enqueue(command);
			} else {
				// DIR_CHANGE becomes a scan; every other non-NOOP type becomes a file-change
				// command.
				if (eventType == EventType.DIR_CHANGE) {
					command = new UpstreamScanCommand(nsPath, UpstreamCommandDestination.ExecutionQueueTail);
				} else {
					command = new UpstreamFileChangeCommand(nsPath, UpstreamCommandDestination.ExecutionQueueTail);
				}
				command = (UpstreamCommand)commandInterceptors.Process(command);
				if (command == null) {
					if (log.IsDebugEnabled) {
						log.Debug(nsPath + " is filtered out");
					}
					return;
				}
				Enqueue(context, command);
			}
		}
	}

	partial class FileSystemListener
	{
		private static ILog log = LogManager.GetLogger(typeof(FileSystemListener));

		private readonly NTFSEventWatcher preferredNTFSWatcher = new NTFSEventWatcher();

		private readonly UserActionWatcher backupWatcher = new UserActionWatcher();

		private readonly FIFOExecutor preambleWorker = new FIFOExecutor();

		public FileSystemListener()
		{
			preferredNTFSWatcher.OnNTFSAction += new NTFSEventWatcher.NTFSActionHandler(OnNTFSAction);
			backupWatcher.OnUserAction += new UserActionWatcher.ModifyActionHander(OnUserAction);
		}

		/// <summary>
		/// The backup watcher takes a root only when the NTFS watcher returns false for it; removal
		/// follows the same rule.
		/// </summary>
		public void RootReadyToWatch(String root)
		{
			if (!preferredNTFSWatcher.RootReadyToWatch(root)) {
				backupWatcher.RootReadyToWatch(root);
			}
		}

		public void RemoveWatchRoot(String root)
		{
			if (!preferredNTFSWatcher.RemoveWatchedRoot(root)) {
				backupWatcher.RemoveWatchedRoot(root);
			}
		}

		/// <summary>
		/// UNKNOWN is treated like YES, so a scan runs whenever the watcher cannot say that none is
		/// needed.
		/// </summary>
		public bool NeedUpstreamRootScan(String rootPath)
		{
			NTFSEventWatcher.RootPathNeedScan need = preferredNTFSWatcher.NeedsUpstreamScan(rootPath);
			switch (need) {
				case NTFSEventWatcher.RootPathNeedScan.NO:
					return false;

				case NTFSEventWatcher.RootPathNeedScan.YES:
					return true;

				case NTFSEventWatcher.RootPathNeedScan.UNKNOWN:
					return true;
				default:
					throw new ApplicationException("Unknown value " + need);
			}
		}

		public void StartWithInitialRoots(Dictionary<String, ImmutableNTFSJournalInfo> pathToJournalInfo)
		{
			// Roots reported as incompatible are only logged here; they reach the backup watcher
			// only through a later RootReadyToWatch call.
			List<String> notCompatible = preferredNTFSWatcher.StartWithInitialRoots(pathToJournalInfo);
			if (notCompatible.Count > 0) {
				log.DebugFormat("{0} can not be monitored by NTFS change journal watcher.  It is monitored by backup watcher when it is ready", notCompatible);
			}
		}

		public void Stop()
		{
			if (log.IsDebugEnabled) {
				log.Debug("Stop watching user's actions");
			}
			backupWatcher.Stop();
			preferredNTFSWatcher.Stop();
		}

		/// <summary>
		/// A rename queues tasks for both the old and the new path. Other actions queue only
		/// oldPath.
		/// </summary>
		private void OnUserAction(String oldPath, String path, WatcherChangeTypes actionType, EventType eventType)
		{
			if (log.IsDebugEnabled) {
				log.Debug("Get user action: oldpath = " + oldPath + ", path = " + path + ", actionType = " + actionType + ", eventType = " + eventType);
			}
			PushToPreamble(oldPath, eventType);
			if (actionType.Equals(WatcherChangeTypes.Renamed)) {
				PushToPreamble(path, eventType);
			}
		}

		private void OnNTFSAction(String path, ImmutableNTFSJournalInfo journalInfo, EventType eventType)
		{
			PushToPreamble(path, eventType, journalInfo);
		}

		/// <summary>
		/// Backup-watcher events get a freshly constructed journal info.
		/// </summary>
		private void PushToPreamble(String path, EventType eventType)
		{
			PushToPreamble(path, eventType, new ImmutableNTFSJournalInfo());
		}

		private void PushToPreamble(String path, EventType eventType, ImmutableNTFSJournalInfo journalUpdateInfo)
		{
			preambleWorker.Execute(new PreambleTask(path, eventType, journalUpdateInfo));
		}
	}
}
