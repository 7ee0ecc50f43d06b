/*
 * Buffers downstream commands in three queues under the instance lock: file-object commands in a
 * sorted queue, other commands in an ordered queue, and deferred commands in a delayed queue.
 * Enqueueing a non-file command first moves all buffered file commands ahead of it. Dequeue serves
 * ready deferred commands first, then ordered ones, then leftover file ones, and it parks any
 * command related to a deferred one. The last event id from EnqueueEvents is exposed as a
 * checkpoint only once all three queues are empty.
 */
using App.Resources;
using SolsaTec.Commands;
using SolsaTec.Exe.Downstream;
using SolsaTec.Shared;
using System;
using System.Collections.Generic;
namespace SolsaTec.Context
{
	public class DownstreamCommandQueue
	{
		private readonly DownstreamCommandQueue2 fileCommands;

		private readonly CommandQueue<DownstreamCommand> orderedCommands;

		private readonly DelayedCommandQueue<DownstreamCommand> pendingCommands;

		/// <summary>
		/// Highest event id recorded by CheckPointEventId; it may only stay equal or grow.
		/// </summary>
		private long latestEventId;

		public DownstreamCommandQueue()
		{
			fileCommands = new DownstreamCommandQueue2();
			orderedCommands = new CommandQueue<DownstreamCommand>();
			pendingCommands = new DelayedCommandQueue<DownstreamCommand>();
		}

		private static log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DownstreamCommandQueue));

		public void Enqueue(DownstreamCommand command)
		{
			lock (this)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug(StringTable.DecodeString(169377) + command);
				}
				EnqueueInternal(command);
			}
		}

		/// <summary>
		/// Callers must hold the lock. Example: FILE commands F1 and F2 arrive, then a non-file X;
		/// F1 and F2 leave the sorted queue in its order and reach the ordered tail before X.
		/// </summary>
		private void EnqueueInternal(DownstreamCommand command)
		{
			if (command is DownstreamObjectCommand)
			{
				DownstreamObjectCommand downstreamObjectCommand = (DownstreamObjectCommand)command;
				DownstreamObjectType objectType = downstreamObjectCommand.ObjectType;
				if (objectType == DownstreamObjectType.FILE)
				{
					fileCommands.InsertSorted(command as DownstreamObjectCommand);
					return;
				}
			}
			while (!fileCommands.IsEmpty)
			{
				DownstreamCommand fileCommand = fileCommands.DequeueHead();
				orderedCommands.EnqueueTail(fileCommand);
			}
			orderedCommands.EnqueueTail(command);
		}

		/// <summary>
		/// Goes into the delayed queue through RequeueDelayed, so DequeueReady returns it only once
		/// that queue reports it ready.
		/// </summary>
		public void EnqueuePendingCommand(DownstreamCommand command)
		{
			lock (this)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug(StringTable.DecodeString(169434) + command);
				}
				pendingCommands.RequeueDelayed(command);
			}
		}

		public void EnqueueEvents(DownstreamEventsResponse response)
		{
			lock (this)
			{
				using (List<DownstreamObjectCommand>.Enumerator enumerator = response.Commands.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						DownstreamObjectCommand command = enumerator.Current;
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug(StringTable.DecodeString(169377) + command);
						}
						EnqueueInternal(command);
					}
				}
				// Recorded only after all of the response's commands are queued, inside the same
				// lock.
				CheckPointEventId(response.RequestId);
			}
		}

		public void CheckPointEventId(long latestEventID)
		{
			lock (this)
			{
				// An older id throws ArgumentException and an equal one is accepted: with current
				// 10, passing 10 keeps 10 and passing 9 throws.
				if (latestEventId > latestEventID)
				{
					throw new ArgumentException(string.Format(StringTable.DecodeString(169517), latestEventId, latestEventID));
				}
				latestEventId = latestEventID;
			}
		}

		public DownstreamCommand Dequeue()
		{
			return DequeueInternal();
		}

		private DownstreamCommand DequeueInternal()
		{
			DownstreamCommand downstreamCommand = null;
			lock (this)
			{
				// Ready deferred commands take priority over everything in the other two queues.
				downstreamCommand = pendingCommands.DequeueReady();
				if (downstreamCommand != null)
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug(StringTable.DecodeString(169642) + downstreamCommand);
					}
					return downstreamCommand;
				}
				while (true)
				{
					if (!orderedCommands.IsEmpty)
					{
						downstreamCommand = orderedCommands.DequeueHead();
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug(StringTable.DecodeString(169737) + downstreamCommand);
						}
					}
					else if (!fileCommands.IsEmpty)
					{
						downstreamCommand = fileCommands.DequeueHead();
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug(StringTable.DecodeString(169822) + downstreamCommand);
						}
					}
					else
					{
						DownstreamCommand result = null;
						return result;
					}
					// A related command is moved into the delayed queue instead of being returned,
					// and the loop takes the next candidate; once both queues run dry the method
					// returns null.
					if (!pendingCommands.ContainsRelated(downstreamCommand))
					{
						break;
					}
					pendingCommands.Enqueue(downstreamCommand);
				}
				return downstreamCommand;
			}
		}

		public DownstreamCheckPoint EventIdCheckPoint
		{
			get
			{
				lock (this)
				{
					// Any queued or deferred command yields a checkpoint built without an id, so
					// the recorded id is reported only when nothing is left.
					if (pendingCommands.IsEmpty)
					{
						if (fileCommands.IsEmpty)
						{
							if (orderedCommands.IsEmpty)
							{
								DownstreamCheckPoint result = new DownstreamCheckPoint(latestEventId);
								return result;
							}
						}
					}
					return new DownstreamCheckPoint();
				}
			}
		}

		public long Count
		{
			get
			{
				lock (this)
				{
					return fileCommands.Count + orderedCommands.Count + pendingCommands.Count;
				}
			}
		}

		public long PendingCount
		{
			get
			{
				lock (this)
				{
					return pendingCommands.Count;
				}
			}
		}

		public void Clear()
		{
			lock (this)
			{
				fileCommands.Flush();
				orderedCommands.Flush();
				pendingCommands.ClearAll();
			}
		}

		public bool HasPendingBindCommand(SandboxIdentifier sndId)
		{
			// Copies all three queues into one list under the lock, then scans the copy outside
			// it, so the answer can be stale once the lock is released.
			List<DownstreamCommand> list = new List<DownstreamCommand>();
			lock (this)
			{
				pendingCommands.CopyCommandsTo(list);
				orderedCommands.CopyItemsTo(list);
				List<DownstreamObjectCommand> fileCommandList = new List<DownstreamObjectCommand>();
				fileCommands.CopyItemsTo(fileCommandList);
				using (List<DownstreamObjectCommand>.Enumerator enumerator = fileCommandList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						DownstreamObjectCommand downstreamObjectCommand = enumerator.Current;
						list.Add(downstreamObjectCommand);
					}
				}
			}
			using (List<DownstreamCommand>.Enumerator commandEnumerator = list.GetEnumerator())
			{
				while (commandEnumerator.MoveNext())
				{
					DownstreamCommand downstreamCommand = commandEnumerator.Current;
					if (downstreamCommand is DownstreamBindSandboxCommand && ((DownstreamBindSandboxCommand)downstreamCommand).SanboxInfo.ToIdentifier().Equals(sndId))
					{
						return true;
					}
				}
			}
			return false;
		}

		public void DiscardDuplicateAndEnqueue(DownstreamBindSandboxCommand command)
		{
			lock (this)
			{
				// The check and the enqueue share one lock, and C# locks are reentrant, so no
				// other enqueue can run between them.
				if (HasPendingBindCommand(command.SanboxInfo.ToIdentifier()))
				{
					return;
				}
				Enqueue(command);
			}
		}
	}
}
