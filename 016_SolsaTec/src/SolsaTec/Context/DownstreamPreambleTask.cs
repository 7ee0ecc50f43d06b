/*
 * Runs as a unit of work that pushes either one downstream command or a batch of event commands
 * through a shared filter chain. It tries to create a sync shortcut for each object command that
 * survives, then queues the work on the sandbox context's downstream queue. The constructor used
 * fixes which of the two paths Run takes.
 */
using App.Resources;
using log4net;
using SolsaTec.Commands;
using SolsaTec.Exe.Downstream;
using SolsaTec.SyncShortcut;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
namespace SolsaTec.Context
{
	public class DownstreamPreambleTask : IRunnable
	{
		public enum TaskType
		{
			SANDBOX_COMMAND,

			SANDBOX_EVENTS
		}

		private static readonly ILog Logger;

		/// <summary>
		/// Shared by every task; the static constructor installs only a name validation filter.
		/// </summary>
		private static readonly FilterChain<ICommand> CommandFilters;

		private readonly NSSandboxContext sandboxContext;

		private readonly DownstreamCommand command;

		private readonly DownstreamEventsResponse events;

		private readonly TaskType taskType;

		static DownstreamPreambleTask()
		{
			Logger = LogManager.GetLogger(typeof(DownstreamPreambleTask));
			CommandFilters = new FilterChain<ICommand>();
			CommandFilters.AddFilter(new NameValidationFilter());
		}

		/// <summary>
		/// Both constructors reject a null context or payload and leave the other payload null,
		/// matching the chosen task type.
		/// </summary>
		public DownstreamPreambleTask(NSSandboxContext sndContext, DownstreamCommand command)
		{
			NSSandboxContext nSSandboxContext = Preconditions.CheckNotNull(sndContext);
			DownstreamCommand downstreamCommand = Preconditions.CheckNotNull(command);
			sandboxContext = sndContext;
			this.command = command;
			taskType = TaskType.SANDBOX_COMMAND;
			events = null;
		}

		public DownstreamPreambleTask(NSSandboxContext sndContext, DownstreamEventsResponse events)
		{
			NSSandboxContext nSSandboxContext = Preconditions.CheckNotNull(sndContext);
			DownstreamEventsResponse downstreamEventsResponse = Preconditions.CheckNotNull(events);
			sandboxContext = sndContext;
			this.events = events;
			taskType = TaskType.SANDBOX_EVENTS;
			command = null;
		}

		private void EnqueueCommand(DownstreamCommand downstreamCommand)
		{
			sandboxContext.DownstreamQ.Enqueue(downstreamCommand);
		}

		private void EnqueueEvents(DownstreamEventsResponse response)
		{
			sandboxContext.DownstreamQ.EnqueueEvents(response);
		}

		public void Run()
		{
			TaskType taskType = this.taskType;
			if (taskType != TaskType.SANDBOX_COMMAND)
			{
				if (taskType == TaskType.SANDBOX_EVENTS)
				{
					using (List<DownstreamObjectCommand>.Enumerator enumerator = events.Commands.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							DownstreamObjectCommand downstreamObjectCommand = enumerator.Current;
							// A command the filters turn into null skips only its shortcut; the
							// whole response, including that command, is still queued below with
							// its request id.
							DownstreamObjectCommand objectCommand = (DownstreamObjectCommand)CommandFilters.Process(downstreamObjectCommand);
							if (objectCommand != null)
							{
								SyncShortcutCreator.TryCreate(objectCommand);
							}
						}
					}
					EnqueueEvents(events);
					return;
				}
			}
			else
			{
				// A null result from the filters drops the command, so neither a shortcut nor
				// queueing happens.
				DownstreamCommand downstreamCommand = (DownstreamCommand)CommandFilters.Process(command);
				if (downstreamCommand != null)
				{
					DownstreamObjectCommand objectCommand = downstreamCommand as DownstreamObjectCommand;
					if (objectCommand != null)
					{
						SyncShortcutCreator.TryCreate(objectCommand);
					}
					EnqueueCommand(downstreamCommand);
				}
				return;
			}
			// Reached only if taskType holds a value other than the two enum members.
			throw new ArgumentOutOfRangeException(string.Format(StringTable.DecodeString(169915), this.taskType));
		}
	}
}
