/*
 * Groups additions, copies and, if enabled, moves into a folder, under the closest shared ancestor
 * that is not the root. HandleEvent widens commonPath upward as commands arrive. Export walks the
 * list from the end. Each directory there absorbs the commands just before it that lie beneath it.
 * It then reverses the result to restore the arrival order.
 */
using System;
using System.Collections.Generic;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Event;
using SolsaTec.Event.Handler;

namespace App.Resources
{
	internal class NestedPathEventHandler : IEventHandler
	{
		private RenleniaPath commonPath;

		private readonly bool includeMoves;

		private readonly List<ServerAppCommand> commands = new List<ServerAppCommand>();

		public NestedPathEventHandler() : this(false)
		{
		}

		public NestedPathEventHandler(bool includeMoves)
		{
			this.includeMoves = includeMoves;
		}

		public bool HandleEvent(ServerAppCommand curCmd)
		{
			if (this.commands.Count == 0)
			{
				this.commands.Add(curCmd);
				this.commonPath = ((curCmd.ObjectType != ObjectType.DIRECTORY) ? curCmd.RenleniaPath.GetParent() : curCmd.RenleniaPath);
				return true;
			}
			if (curCmd.OpType != OperationType.Add && curCmd.OpType != OperationType.Copy && !this.IsMoveIn(curCmd))
			{
				return false;
			}
			// If commonPath is /a/b and the new path is /a/c/d, the scope widens to /a. A null
			// result means only the root would cover both, and the command is refused.
			RenleniaPath renleniaPath = NestedPathEventHandler.FindCommonAncestor(this.commonPath, curCmd.RenleniaPath);
			if (renleniaPath == null)
			{
				return false;
			}
			this.commands.Add(curCmd);
			this.commonPath = renleniaPath;
			return true;
		}

		private bool IsMoveIn(ServerAppCommand command)
		{
			return this.includeMoves && command.OpType == OperationType.Move && !command.Deleted;
		}

		public List<DownstreamEvent> Export()
		{
			List<DownstreamEvent> list = new List<DownstreamEvent>();
			// The index is decremented either in the file branch or by ExportDirectory, which may
			// skip several entries at once.
			for (int i = this.commands.Count - 1; i >= 0; )
			{
				ServerAppCommand serverAppCommand = this.commands[i];
				if (serverAppCommand.ObjectType == ObjectType.DIRECTORY)
				{
					DownstreamEvent item;
					this.ExportDirectory(ref i, out item);
					list.Add(item);
				}
				else
				{
					list.Add(new DownstreamEvent(serverAppCommand));
					i--;
				}
			}
			list.Reverse();
			return list;
		}

		private void ExportDirectory(ref int index, out DownstreamEvent downstreamEvent)
		{
			// The post-decrement moves past the directory itself before the scan for descendants
			// begins.
			downstreamEvent = new DownstreamEvent(this.commands[index--]);
			RenleniaPath srcPath = downstreamEvent.SrcPath;
			while (index >= 0)
			{
				ServerAppCommand serverAppCommand = this.commands[index];
				// The scan stops at the first command not under this directory. Only contiguous
				// descendants are folded, and only files add to Size.
				if (!srcPath.IsAncestorOf(serverAppCommand.RenleniaPath))
				{
					break;
				}
				if (serverAppCommand.ObjectType == ObjectType.DIRECTORY)
				{
					downstreamEvent.DirCount++;
				}
				else
				{
					downstreamEvent.FileCount++;
					downstreamEvent.Size += serverAppCommand.Size;
				}
				index--;
			}
		}

		private static RenleniaPath FindCommonAncestor(RenleniaPath start, RenleniaPath other)
		{
			// The walk stops before the root, so the root is never returned as an ancestor.
			for (RenleniaPath renleniaPath = start; !renleniaPath.IsRoot; renleniaPath = renleniaPath.GetParent())
			{
				if (renleniaPath.IsAncestorOf(other))
				{
					return renleniaPath;
				}
			}
			return null;
		}
	}
}
