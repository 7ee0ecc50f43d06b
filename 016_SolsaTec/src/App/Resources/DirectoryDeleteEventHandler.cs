/*
 * Groups a delete of a directory with the later deletes below it, and optionally moves out of it,
 * into one downstream event. HandleEvent accepts the first command whatever its kind and keeps it
 * as the anchor. After that it accepts only deletes or move-outs whose path lies under that
 * anchor. Export then turns the anchor into one event that counts its followers.
 */
using System.Collections.Generic;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Event;
using SolsaTec.Event.Handler;

namespace App.Resources
{
	internal class DirectoryDeleteEventHandler : IEventHandler
	{
		private readonly bool includeMoves;

		private readonly List<ServerAppCommand> commands = new List<ServerAppCommand>();

		public DirectoryDeleteEventHandler(bool includeMoves)
		{
			this.includeMoves = includeMoves;
		}

		public DirectoryDeleteEventHandler() : this(false)
		{
		}

		public bool HandleEvent(ServerAppCommand curCmd)
		{
			// An empty handler takes any command, even a non-delete. That command becomes the
			// anchor all later checks compare against.
			if (this.commands.Count == 0)
			{
				this.commands.Add(curCmd);
				return true;
			}
			if (curCmd.OpType != OperationType.Delete && !this.IsMoveOut(curCmd))
			{
				return false;
			}
			ServerAppCommand serverAppCommand = this.commands[0];
			// If the anchor is a file, this test fails for every later command, so the group stays
			// at one entry.
			if (serverAppCommand.ObjectType == ObjectType.DIRECTORY && serverAppCommand.RenleniaPath.IsAncestorOf(curCmd.RenleniaPath))
			{
				this.commands.Add(curCmd);
				return true;
			}
			return false;
		}

		private bool IsMoveOut(ServerAppCommand command)
		{
			// A move counts as leaving the tree only when moves are enabled and the command is
			// flagged Deleted.
			return this.includeMoves && command.OpType == OperationType.Move && command.Deleted;
		}

		public List<DownstreamEvent> Export()
		{
			List<DownstreamEvent> list = new List<DownstreamEvent>();
			if (this.commands.Count == 0)
			{
				return list;
			}
			DownstreamEvent downstreamEvent = new DownstreamEvent(this.commands[0]);
			if (this.commands.Count > 1)
			{
				// The count starts at index 1, so the anchor is not counted in DirCount or
				// FileCount.
				for (int i = 1; i < this.commands.Count; i++)
				{
					if (this.commands[i].ObjectType == ObjectType.DIRECTORY)
					{
						downstreamEvent.DirCount++;
					}
					else
					{
						downstreamEvent.FileCount++;
					}
				}
			}
			list.Add(downstreamEvent);
			return list;
		}
	}
}
