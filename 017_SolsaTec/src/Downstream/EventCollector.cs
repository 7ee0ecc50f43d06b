/*
 * Turns stored events for one user into a list of downstream events, reading them in batches of
 * 500 until a caller's limit is reached or a batch comes back empty. Each event is routed to a
 * cursor keyed by sandbox, editor account and machine name, and each batch runs every cursor
 * through Process, Export and Reset. The merged list is sorted newest first, repeated moves of a
 * path are dropped, and events are filtered by read capability as the result is enumerated.
 * CommandGrouper gathers commands that share a non-root ancestor and exports each directory
 * command as one event with counts of what lay under it.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using log4net;

using SolsaTec.Common;

using SolsaTec.Context;

using SolsaTec.DAO;

namespace Downstream

{

	internal class EventCollector

	{

		private const int BatchSize = 500;

		private readonly long userId;

		/// <summary>
		/// Row position for the next fetch. It is only ever increased, and every Get method shares
		/// it, so a later call on the same instance continues past the rows already read.
		/// </summary>
		private long offset;

		/// <summary>
		/// One cursor per sandbox, account and machine. The dictionary is never cleared, so cursors
		/// are reused across batches and calls.
		/// </summary>
		private readonly Dictionary<EventCursor.CursorKey, EventCursor> cursors;

		private readonly Dictionary<long, NSSandbox> sandboxes;

		private static readonly ILog Log = LogManager.GetLogger(typeof(EventCollector));

		public EventCollector(long userId, List<NSSandbox> sandboxList)

		{

			this.userId = userId;

			offset = 0L;

			cursors = new Dictionary<EventCursor.CursorKey, EventCursor>();

			// A duplicate sandbox ID in the list makes Add throw ArgumentException.
			sandboxes = new Dictionary<long, NSSandbox>(sandboxList.Count);

			using (List<NSSandbox>.Enumerator enumerator = sandboxList.GetEnumerator())

			{

				while (enumerator.MoveNext())

				{

					NSSandbox current = enumerator.Current;

					sandboxes.Add(current.ID, current);

				}

			}

		}

		private void ProcessEvents(List<EventDAO.Event> events, List<SolsaTec.Event.DownstreamEvent> result)

		{

			using (List<EventDAO.Event>.Enumerator enumerator = events.GetEnumerator())

			{

				while (enumerator.MoveNext())

				{

					EventDAO.Event current = enumerator.Current;

					SolsaTec.Commands.ServerAppCommand.EntityBean command = current.Command;

					// Events from a sandbox not passed to the constructor get a null cursor and
					// are dropped.
					GetCursor(current.SandboxId, command.editorAccount, command.srcMachineName)?.Add(current);

				}

			}

			using Dictionary<EventCursor.CursorKey, EventCursor>.ValueCollection.Enumerator cursorEnumerator = cursors.Values.GetEnumerator();

			// Runs over all cursors, including those created by earlier batches, not just those
			// this batch touched.
			while (cursorEnumerator.MoveNext())

			{

				EventCursor cursor = cursorEnumerator.Current;

				cursor.Process();

				result.AddRange(cursor.Export());

				cursor.Reset();

			}

		}

		private void FlushPending(List<SolsaTec.Event.DownstreamEvent> result)

		{

			using (Dictionary<EventCursor.CursorKey, EventCursor>.ValueCollection.Enumerator enumerator = cursors.Values.GetEnumerator())

			{

				while (enumerator.MoveNext())

				{

					EventCursor current = enumerator.Current;

					// Only cursors that still hold pending events are exported here; Process is
					// not called again.
					if (current.HasPending())

					{

						result.AddRange(current.Export());

						current.Reset();

					}

				}

			}

			SortEvents(result);

			RemoveDuplicateMoves(result);

		}

		private IEnumerable<SolsaTec.Event.DownstreamEvent> CollectEvents(int limit, Func<List<EventDAO.Event>> fetch)

		{

			List<SolsaTec.Event.DownstreamEvent> list = new List<SolsaTec.Event.DownstreamEvent>();

			// Whole batches are processed, so the list can pass the limit. With a limit of 600,
			// offset goes 0, 500, 1000 and the list may hold more than 600 before Take trims it.
			while (list.Count < limit)

			{

				// The lambda reads the offset field when it runs, so each pass fetches the next
				// batch after offset has been advanced.
				List<EventDAO.Event> events = fetch();

				int count = events.Count;

				if (count == 0)

				{

					break;

				}

				// Offset advances by the number of stored rows read, not by the number of events
				// produced.
				offset += count;

				ProcessEvents(events, list);

			}

			FlushPending(list);

			// Where and Take are deferred, so the capability checks run when the caller
			// enumerates. Filtering can leave fewer than limit events.
			return list.Where(delegate(SolsaTec.Event.DownstreamEvent downstreamEvent)

			{

				if (downstreamEvent.SrcPath?.Sandbox == null)

				{

					return true;

				}

				NSSandboxContext nSSandboxContext = SandboxRegistry.SandboxRegistry.Instance.GetContext(downstreamEvent.SrcPath.Sandbox);

				// Events whose sandbox context is missing or not yet initialised are kept rather
				// than filtered out.
				if (nSSandboxContext == null || !nSSandboxContext.InitFinished)

				{

					return true;

				}

				return Renlenia.Common.SandboxACL.HasReadCap(nSSandboxContext.GetPathCaps(downstreamEvent.SrcPath));

			}).Take(limit);

		}

		public IEnumerable<SolsaTec.Event.DownstreamEvent> GetSandboxEvents(int limit, NSSandbox sandbox)

		{

			// The sandbox only narrows the query. Events are still routed through the sandboxes
			// given to the constructor.
			SyvoNor.Utils.Preconditions.CheckNotNull(sandbox, StringPool.GetString(160085));

			return CollectEvents(limit, () => EventDAO.GetEventsBySandboxId(userId, offset, BatchSize, sandbox));

		}

		public IEnumerable<SolsaTec.Event.DownstreamEvent> GetEvents(int limit)

		{

			return CollectEvents(limit, () => EventDAO.GetEvents(userId, offset, BatchSize));

		}

		public IEnumerable<SolsaTec.Event.DownstreamEvent> GetPathEvents(int limit, SolsaTec.Common.RenleniaPath path)

		{

			SyvoNor.Utils.Preconditions.CheckNotNull(path, StringPool.GetString(160126));

			return CollectEvents(limit, () => EventDAO.GetEventsByNsPath(userId, offset, BatchSize, path));

		}

		/// <summary>
		/// 017's OperationType.MoveXip (a move across sync folders); the built enum has no such member
		/// yet, so it is matched by name and no event matches until the enum gains it.
		/// </summary>
		private static bool IsMoveXip(SolsaTec.Common.OperationType type)
		{
			return type.ToString() == "MoveXip";
		}

		/// <summary>
		/// Returns null for unknown sandboxes. Otherwise it returns the existing cursor for the
		/// key, creating and storing one on first use.
		/// </summary>
		private EventCursor GetCursor(long sandboxId, string editorAccount, string machineName)

		{

			NSSandbox nSSandbox = FindSandbox(sandboxId);

			if (nSSandbox == null)

			{

				return null;

			}

			EventCursor.CursorKey cursorKey = new EventCursor.CursorKey(sandboxId, editorAccount, machineName);

			if (!cursors.TryGetValue(cursorKey, out var value))

			{

				value = new EventCursor(cursorKey, nSSandbox);

				cursors.Add(cursorKey, value);

			}

			return value;

		}

		private NSSandbox FindSandbox(long sandboxId)

		{

			if (!sandboxes.TryGetValue(sandboxId, out NSSandbox value))

			{

				return null;

			}

			return value;

		}

		private void SortEvents(List<SolsaTec.Event.DownstreamEvent> events)

		{

			events.Sort(delegate(SolsaTec.Event.DownstreamEvent left, SolsaTec.Event.DownstreamEvent right)

			{

				long difference = 0L;

				// Event IDs are compared only within one sandbox. Events from different sandboxes
				// fall back to timestamp, then path.
				if (left.SrcPath.Sandbox.ID == right.SrcPath.Sandbox.ID)

				{

					difference = left.EventId - right.EventId;

					if (difference != 0L)

					{

						return Math.Sign(difference);

					}

				}

				difference = left.Timestamp - right.Timestamp;

				if (difference != 0L)

				{

					return Math.Sign(difference);

				}

				return left.SrcPath.CompareTo(right.SrcPath);

			});

			// Reversing the ascending order puts the newest first. For two events in one sandbox
			// with IDs 7 and 9, 9 ends up first.
			events.Reverse();

		}

		/// <summary>
		/// Relies on the newest-first order from SortEvents, so for each source path only the first
		/// (newest) move is kept.
		/// </summary>
		private void RemoveDuplicateMoves(List<SolsaTec.Event.DownstreamEvent> events)

		{

			Dictionary<SolsaTec.Common.RenleniaPath, object> movedPaths = new Dictionary<SolsaTec.Common.RenleniaPath, object>();

			int index = 0;

			while (index < events.Count)

			{

				SolsaTec.Event.DownstreamEvent downstreamEvent = events[index];

				if (downstreamEvent.Type != SolsaTec.Common.OperationType.Move && !IsMoveXip(downstreamEvent.Type))

				{

					index++;

				}

				else if (movedPaths.ContainsKey(downstreamEvent.SrcPath))

				{

					// No increment here: RemoveAt shifts the next element into the same index.
					events.RemoveAt(index);

				}

				else

				{

					movedPaths.Add(downstreamEvent.SrcPath, null);

					if (IsMoveXip(downstreamEvent.Type))

					{

						// A MoveXip is always removed, but its path was recorded first, so older
						// moves of that path are removed too.
						events.RemoveAt(index);

					}

					else

					{

						index++;

					}

				}

			}

		}

		public IEnumerable<SolsaTec.Event.DownstreamEvent> GetEventsFromTime(int limit, long timestamp)

		{

			return CollectEvents(limit, () => EventDAO.GetEventsByTime(userId, offset, BatchSize, timestamp));

		}

		public IEnumerable<SolsaTec.Event.DownstreamEvent> SearchEvents(int limit, string keyword)

		{

			SyvoNor.Utils.Preconditions.CheckArgument(!string.IsNullOrEmpty(keyword), StringPool.GetString(160161));

			return CollectEvents(limit, () => EventDAO.GetEventsByKeyword(userId, offset, BatchSize, keyword));

		}

	}

	/// <summary>
	/// Builds one group of commands. HandleEvent returns true when it takes the command and false
	/// when the caller must start a new group.
	/// </summary>
	internal class CommandGrouper : SolsaTec.Event.Handler.IEventHandler

	{

		private SolsaTec.Common.RenleniaPath commonParent;

		private readonly bool includeUpdates;

		private readonly List<SolsaTec.Commands.ServerAppCommand> commands = new List<SolsaTec.Commands.ServerAppCommand>();

		public CommandGrouper()

			: this(includeUpdates: false)

		{

		}

		public CommandGrouper(bool includeUpdates)

		{

			this.includeUpdates = includeUpdates;

		}

		public bool HandleEvent(SolsaTec.Commands.ServerAppCommand curCmd)

		{

			if (commands.Count == 0)

			{

				commands.Add(curCmd);

				SolsaTec.Common.RenleniaPath renleniaPath = curCmd.RenleniaPath;

				// Seeds the group root. A directory roots at itself and a file at its parent, so a
				// first file a/b/f gives a/b.
				commonParent = ((curCmd.ObjectType == SolsaTec.Common.ObjectType.DIRECTORY) ? renleniaPath : renleniaPath.GetParent());

				return true;

			}

			// Only creates, deletes and, when enabled, edits of non-deleted items can join. Other
			// types are refused without changing the group.
			if (curCmd.OpType == SolsaTec.Common.OperationType.Create || curCmd.OpType == SolsaTec.Common.OperationType.Delete || IsGroupableUpdate(curCmd))

			{

				// Widens the root as needed. With root a/b and a new path a/c/g, the search moves
				// up to a and the root becomes a.
				SolsaTec.Common.RenleniaPath commonAncestor = FindCommonAncestor(commonParent, curCmd.RenleniaPath);

				if (commonAncestor == null)

				{

					return false;

				}

				commands.Add(curCmd);

				commonParent = commonAncestor;

				return true;

			}

			return false;

		}

		private bool IsGroupableUpdate(SolsaTec.Commands.ServerAppCommand command)

		{

			if (includeUpdates)

			{

				if (command.OpType == SolsaTec.Common.OperationType.Edit)

				{

					return !command.Deleted;

				}

				return false;

			}

			return false;

		}

		/// <summary>
		/// Walks from the newest command back. A directory swallows the run of earlier commands
		/// beneath it, and the final Reverse restores oldest-first order.
		/// </summary>
		public List<SolsaTec.Event.DownstreamEvent> Export()

		{

			List<SolsaTec.Event.DownstreamEvent> list = new List<SolsaTec.Event.DownstreamEvent>();

			int index = commands.Count - 1;

			while (index >= 0)

			{

				if (commands[index].ObjectType == SolsaTec.Common.ObjectType.DIRECTORY)

				{

					ExportDirectory(ref index, out var directoryEvent);

					list.Add(directoryEvent);

				}

				else

				{

					list.Add(new SolsaTec.Event.DownstreamEvent(commands[index]));

					index--;

				}

			}

			list.Reverse();

			return list;

		}

		/// <summary>
		/// With commands [a/d/f1, a/d/f2, a/d] and index 2, the event for a/d gets FileCount raised
		/// by 2 and both sizes added. Index ends at -1.
		/// </summary>
		private void ExportDirectory(ref int index, out SolsaTec.Event.DownstreamEvent directoryEvent)

		{

			directoryEvent = new SolsaTec.Event.DownstreamEvent(commands[index--]);

			SolsaTec.Common.RenleniaPath sourcePath = directoryEvent.SrcPath;

			while (index >= 0)

			{

				SolsaTec.Commands.ServerAppCommand serverAppCommand = commands[index];

				if (!sourcePath.IsAncestorOf(serverAppCommand.RenleniaPath))

				{

					// Stops at the first command outside the directory, leaving index there so
					// Export resumes with it.
					break;

				}

				if (serverAppCommand.ObjectType == SolsaTec.Common.ObjectType.DIRECTORY)

				{

					directoryEvent.DirCount++;

				}

				else

				{

					directoryEvent.FileCount++;

					directoryEvent.Size += serverAppCommand.Size;

				}

				index = index - 1;

			}

		}

		/// <summary>
		/// Climbs from start toward the root and never returns the root itself. It returns null
		/// when only the root covers target or when start is the root.
		/// </summary>
		private static SolsaTec.Common.RenleniaPath FindCommonAncestor(SolsaTec.Common.RenleniaPath start, SolsaTec.Common.RenleniaPath target)

		{

			SolsaTec.Common.RenleniaPath renleniaPath = start;

			while (!renleniaPath.IsRoot)

			{

				if (renleniaPath.IsAncestorOf(target))

				{

					return renleniaPath;

				}

				renleniaPath = renleniaPath.GetParent();

			}

			return null;

		}

	}

}
