/*
 * Carries an ACL change on a path as its old and new permission lists, plus flags saying whether
 * an upstream and a downstream scan should follow. Equality and hashing use the two lists and both
 * flags.
 */
using SolsaTec.Commands;
using SolsaTec.Common;
using System;
using System.Collections.Generic;

namespace SolsaTec.Context;

[Serializable]
public class DownstreamUpdateAclCommand : DownstreamCommand
{
    public DownstreamUpdateAclCommand(RenleniaPath path, List<CapsOnPath> oldPerms, List<CapsOnPath> newPerms,
        bool scheduleUpsteamScan, bool scheduleDownstreamScan)
        : base(path)
    {
        OldPerms = oldPerms;
        NewPerms = newPerms;
        ScheduleUpstreamScan = scheduleUpsteamScan;
        ScheduleDownstreamScan = scheduleDownstreamScan;
    }

    public List<CapsOnPath> OldPerms { get; }

    public List<CapsOnPath> NewPerms { get; }

    public bool ScheduleUpstreamScan { get; }

    public bool ScheduleDownstreamScan { get; }

    /// <summary>
    /// The lists are compared by reference, so two commands built from separate but equal lists are
    /// not equal. RenleniaPath is not part of the comparison.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is DownstreamUpdateAclCommand command)
        {
            return EqualityComparer<List<CapsOnPath>>.Default.Equals(OldPerms, command.OldPerms) &&
                   EqualityComparer<List<CapsOnPath>>.Default.Equals(NewPerms, command.NewPerms) &&
                   ScheduleUpstreamScan == command.ScheduleUpstreamScan &&
                   ScheduleDownstreamScan == command.ScheduleDownstreamScan;
        }

        return false;
    }

    /// <summary>
    /// The hash mixes the same four values that Equals compares, and the list hashes are
    /// reference-based too, so equal commands always hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = -1403310726;
        hashCode = (hashCode * -1521134295) + EqualityComparer<List<CapsOnPath>>.Default.GetHashCode(OldPerms);
        hashCode = (hashCode * -1521134295) + EqualityComparer<List<CapsOnPath>>.Default.GetHashCode(NewPerms);
        hashCode = (hashCode * -1521134295) + ScheduleUpstreamScan.GetHashCode();
        hashCode = (hashCode * -1521134295) + ScheduleDownstreamScan.GetHashCode();
        return hashCode;
    }

    public override string ToString()
    {
        // List<T>.ToString returns the type name, so the text names the list type rather than
        // listing the permission entries.
        return string.Format("DownstreamUpdateAclCommand:[RenleniaPath:{0}]", RenleniaPath) +
               string.Format("[OldPerms:{0}, NewPerms:{1}]", OldPerms, NewPerms) +
               string.Format("[ScheduleUpstreamScan:{0}, ScheduleDownstreamScan:{1}]", ScheduleUpstreamScan, ScheduleDownstreamScan);
    }
}
