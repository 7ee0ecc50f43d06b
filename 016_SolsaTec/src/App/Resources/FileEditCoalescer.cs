/*
 * Folds a run of edits to one file into a single downstream event, adding to its Count for each
 * edit it absorbs.
 */
using System;
using System.Collections.Generic;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Event;
using SolsaTec.Event.Handler;
using SyvoNor.Utils;

namespace App.Resources
{
	internal class FileEditCoalescer : IEventHandler
	{
		private DownstreamEvent downstreamEvent;

		private const int MaxEditInterval = 600;

		public bool HandleEvent(ServerAppCommand curCmd)
		{
			if (this.downstreamEvent == null)
			{
				// The first command must be a file, or Preconditions.CheckArgument rejects it.
				Preconditions.CheckArgument(curCmd.ObjectType == ObjectType.FILE);
				this.downstreamEvent = new DownstreamEvent(curCmd);
				return true;
			}
			// The check is the stored timestamp minus the new one. With a stored value of 1000, a
			// command at 500 (difference 500) is merged and one at 300 (difference 700) is not. A
			// negative difference also passes.
			if (curCmd.OpType == OperationType.Edit && curCmd.ObjectType == ObjectType.FILE && (this.downstreamEvent.Timestamp - curCmd.Timestamp <= MaxEditInterval && this.downstreamEvent.SrcPath.Equals(curCmd.RenleniaPath)))
			{
				this.downstreamEvent.Count++;
				return true;
			}
			return false;
		}

		public List<DownstreamEvent> Export()
		{
			// Export needs at least one earlier HandleEvent call, since the event is only created
			// there.
			DownstreamEvent item = Preconditions.CheckNotNull<DownstreamEvent>(this.downstreamEvent, StringTable.DecodeString(79766), new object[0]);
			List<DownstreamEvent> list = new List<DownstreamEvent>(1);
			list.Add(item);
			return list;
		}
	}
}
