/*
 * Reads a user's stored events page by page and sends each one to an EventCoordinator chosen by
 * sandbox, editor account and machine. It gathers the downstream events the coordinators produce.
 * The list is sorted newest-first and stale lock and unlock events are removed. Events on paths
 * the caller cannot read are filtered out. The offset and the coordinators survive between calls,
 * so each Get* call continues where the previous one stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaTec.Common;
using SolsaTec.Commands;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Event;
using SolsaTec.Shared;
using SyvoNor.Utils;
using log4net;

namespace App.Resources
{
	internal class SandboxEventCollector
	{
		private const int PageSize = 500;

		private readonly long userId;

		/// <summary>
		/// The offset grows by the number of rows fetched and is never reset. Events dropped as
		/// unknown or trimmed off still count as consumed.
		/// </summary>
		private long offset;

		/// <summary>
		/// Coordinators are created lazily and kept for the collector's lifetime. Reset is called
		/// after their output is taken.
		/// </summary>
		private readonly Dictionary<EventCoordinator.ResourceKey, EventCoordinator> coordinators;

		private readonly Dictionary<long, NSSandbox> sandboxes;

		private static readonly ILog Log = LogManager.GetLogger(typeof(SandboxEventCollector));

		public SandboxEventCollector(long userId, List<NSSandbox> sandboxList)
		{
			this.userId = userId;
			this.offset = 0L;
			this.coordinators = new Dictionary<EventCoordinator.ResourceKey, EventCoordinator>();
			// A duplicate sandbox ID in the list makes Dictionary.Add throw.
			this.sandboxes = new Dictionary<long, NSSandbox>(sandboxList.Count);
			foreach (NSSandbox sandbox in sandboxList)
			{
				this.sandboxes.Add(sandbox.ID, sandbox);
			}
		}

		private void ProcessEvents(List<EventDAO.Event> events, List<DownstreamEvent> result)
		{
			foreach (EventDAO.Event evt in events)
			{
				ServerAppCommand.EntityBean command = evt.Command;
				EventCoordinator coordinator = this.GetCoordinator(evt.SandboxId, command.editorAccount, command.srcMachineName);
				// Events whose sandbox is not among those given to the constructor are skipped.
				if (coordinator == null)
				{
					continue;
				}
				coordinator.InsertEventSorted(evt);
			}
			// After the whole page is inserted, every coordinator processes, emits and is reset.
			// Results for that page are complete before the next fetch.
			foreach (EventCoordinator coordinator in this.coordinators.Values)
			{
				coordinator.ProcessPendingEvents();
				result.AddRange(coordinator.GetDownstreamEvents());
				coordinator.Reset();
			}
		}

		private void FlushPending(List<DownstreamEvent> result)
		{
			foreach (EventCoordinator coordinator in this.coordinators.Values)
			{
				if (coordinator.HasDownstreamEvents())
				{
					result.AddRange(coordinator.GetDownstreamEvents());
					coordinator.Reset();
				}
			}
			this.SortEvents(result);
			this.RemoveRedundantLockEvents(result);
		}

		private List<DownstreamEvent> CollectEvents(int maxCount, Func<List<EventDAO.Event>> fetchEvents)
		{
			List<DownstreamEvent> list = new List<DownstreamEvent>();
			// A page can produce more than maxCount events. The final Take trims the excess.
			while (list.Count < maxCount)
			{
				List<EventDAO.Event> page = fetchEvents();
				int count = page.Count;
				if (count == 0)
				{
					break;
				}
				this.offset += (long)count;
				// The offset is advanced before processing. The next fetchEvents call, whose
				// lambda reads this.offset, asks for the following page.
				this.ProcessEvents(page, list);
			}
			// Flushing happens once after paging, then sorting and lock pruning run over the whole
			// list.
			this.FlushPending(list);
			return list.Where(delegate(DownstreamEvent downstreamEvent)
			{
				// Events with no path or sandbox, or whose context is missing or not yet
				// initialised, are kept. Only initialised contexts apply the read-capability
				// check.
				NSSandbox sandbox = (downstreamEvent.SrcPath == null) ? null : downstreamEvent.SrcPath.Sandbox;
				if (sandbox == null)
				{
					return true;
				}
				NSSandboxContext context = SandboxRegistry.Instance.FindContext(downstreamEvent.SrcPath.Sandbox);
				if (context == null || !context.InitFinished)
				{
					return true;
				}
				return SandboxACL.HasReadCap(context.GetPathCaps(downstreamEvent.SrcPath));
			}).Take(maxCount).ToList<DownstreamEvent>();
		}

		public List<DownstreamEvent> GetSandboxEvents(int maxCount, NSSandbox sandbox)
		{
			Preconditions.CheckNotNull<NSSandbox>(sandbox, StringTable.DecodeString(79690), new object[0]);
			return this.CollectEvents(maxCount, () => EventDAO.GetEventsBySandboxId(this.userId, this.offset, PageSize, sandbox));
		}

		public List<DownstreamEvent> GetEvents(int maxCount)
		{
			return this.CollectEvents(maxCount, () => this.FetchEvents());
		}

		public List<DownstreamEvent> GetPathEvents(int maxCount, RenleniaPath path)
		{
			Preconditions.CheckNotNull<RenleniaPath>(path, StringTable.DecodeString(79731), new object[0]);
			return this.CollectEvents(maxCount, () => EventDAO.GetEventsByNsPath(this.userId, this.offset, PageSize, path));
		}

		private EventCoordinator GetCoordinator(long sandboxId, string editorAccount, string machineName)
		{
			NSSandbox nSSandbox = this.FindSandbox(sandboxId);
			if (nSSandbox == null)
			{
				return null;
			}
			// One coordinator exists per distinct combination of sandbox, editor account and
			// machine name.
			EventCoordinator.ResourceKey key = new EventCoordinator.ResourceKey(sandboxId, editorAccount, machineName);
			EventCoordinator coordinator;
			if (!this.coordinators.TryGetValue(key, out coordinator))
			{
				coordinator = new EventCoordinator(key, nSSandbox);
				this.coordinators.Add(key, coordinator);
			}
			return coordinator;
		}

		private NSSandbox FindSandbox(long sandboxId)
		{
			NSSandbox result;
			if (!this.sandboxes.TryGetValue(sandboxId, out result))
			{
				return null;
			}
			return result;
		}

		private void SortEvents(List<DownstreamEvent> events)
		{
			events.Sort(delegate(DownstreamEvent first, DownstreamEvent second)
			{
				long comparison = 0L;
				if (first.SrcPath.Sandbox.ID == second.SrcPath.Sandbox.ID)
				{
					// Event ids are only compared within one sandbox; across sandboxes the
					// timestamp decides, then the path. Only the sign of the long comparison is
					// returned.
					comparison = first.EventId.CompareTo(second.EventId);
					if (comparison != 0L)
					{
						return (int)comparison;
					}
				}
				comparison = first.Timestamp.CompareTo(second.Timestamp);
				if (comparison != 0L)
				{
					return (int)comparison;
				}
				return first.SrcPath.CompareTo(second.SrcPath);
			});
			// The comparison sorts ascending, so this reversal leaves the largest ids and
			// timestamps first.
			events.Reverse();
		}

		private void RemoveRedundantLockEvents(List<DownstreamEvent> events)
		{
			// The list is newest-first. For each path, only the first lock or unlock seen counts:
			// a Lock is kept, an Unlock is dropped, and every older lock or unlock on that path is
			// removed. So [Unlock p, Lock p] leaves nothing.
			Dictionary<RenleniaPath, object> dictionary = new Dictionary<RenleniaPath, object>();
			for (int i = 0; i < events.Count; i++)
			{
				DownstreamEvent downstreamEvent = events[i];
				if (downstreamEvent.Type == OperationType.Lock || downstreamEvent.Type == OperationType.Unlock)
				{
					if (dictionary.ContainsKey(downstreamEvent.SrcPath))
					{
						// Decrementing i keeps the loop on the element that slid into the removed
						// slot.
						events.RemoveAt(i--);
					}
					else
					{
						dictionary.Add(downstreamEvent.SrcPath, null);
						if (downstreamEvent.Type == OperationType.Unlock)
						{
							events.RemoveAt(i--);
						}
					}
				}
			}
		}

		private List<EventDAO.Event> FetchEvents()
		{
			// Unlike the sandbox and path queries, this fetch covers all of the user's events.
			return EventDAO.GetEvents(this.userId, this.offset, PageSize);
		}
	}
}
