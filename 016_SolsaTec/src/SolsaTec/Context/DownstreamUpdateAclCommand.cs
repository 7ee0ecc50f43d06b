/*
 * Carries an ACL change for a path as old and new capability lists, plus two flags asking for
 * upstream and downstream scans. Equality and hashing cover only those four values and not the
 * path. The lists are compared by reference, so two commands holding distinct lists with the same
 * contents are unequal.
 */
using App.Resources;
using SolsaTec.Commands;
using SolsaTec.Common;
using System.Collections.Generic;
namespace SolsaTec.Context
{
	public class DownstreamUpdateAclCommand : DownstreamCommand
	{
		private readonly List<CapsOnPath> oldPerms;

		private readonly List<CapsOnPath> newPerms;

		private readonly bool scheduleUpstreamScan;

		private readonly bool scheduleDownstreamScan;

		/// <summary>
		/// Stores both lists as given without copying them, so later changes the caller makes show
		/// through OldPerms and NewPerms.
		/// </summary>
		public DownstreamUpdateAclCommand(RenleniaPath path, List<CapsOnPath> oldPerms, List<CapsOnPath> newPerms, bool scheduleUpsteamScan, bool scheduleDownstreamScan)
			: base(path)
		{
			this.oldPerms = oldPerms;
			this.newPerms = newPerms;
			scheduleUpstreamScan = scheduleUpsteamScan;
			this.scheduleDownstreamScan = scheduleDownstreamScan;
		}

		public List<CapsOnPath> OldPerms
		{
			get
			{
				return oldPerms;
			}
		}

		public List<CapsOnPath> NewPerms
		{
			get
			{
				return newPerms;
			}
		}

		public bool ScheduleUpstreamScan
		{
			get
			{
				return scheduleUpstreamScan;
			}
		}

		public bool ScheduleDownstreamScan
		{
			get
			{
				return scheduleDownstreamScan;
			}
		}

		public override bool Equals(object obj)
		{
			DownstreamUpdateAclCommand downstreamUpdateAclCommand = obj as DownstreamUpdateAclCommand;
			if (downstreamUpdateAclCommand != null)
			{
				if (EqualityComparer<List<CapsOnPath>>.Default.Equals(OldPerms, downstreamUpdateAclCommand.OldPerms))
				{
					if (EqualityComparer<List<CapsOnPath>>.Default.Equals(NewPerms, downstreamUpdateAclCommand.NewPerms))
					{
						if (ScheduleUpstreamScan == downstreamUpdateAclCommand.ScheduleUpstreamScan)
						{
							return ScheduleDownstreamScan == downstreamUpdateAclCommand.ScheduleDownstreamScan;
						}
					}
				}
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Combines the hashes of the same four values that Equals compares, so equal commands
			// hash alike; a null list contributes 0.
			return (((unchecked(-1403310726 * -1521134295) + EqualityComparer<List<CapsOnPath>>.Default.GetHashCode(OldPerms)) * -1521134295 + EqualityComparer<List<CapsOnPath>>.Default.GetHashCode(NewPerms)) * -1521134295 + ScheduleUpstreamScan.GetHashCode()) * -1521134295 + ScheduleDownstreamScan.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(StringTable.DecodeString(170252), RenleniaPath) + string.Format(StringTable.DecodeString(170351), OldPerms, NewPerms) + string.Format(StringTable.DecodeString(170420), ScheduleUpstreamScan, ScheduleDownstreamScan);
		}
	}
}
