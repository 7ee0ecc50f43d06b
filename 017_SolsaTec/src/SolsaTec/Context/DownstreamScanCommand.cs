/*
 * Describes a downstream scan of a path. The sandbox constructor scans from the sandbox root as
 * part of sync init, with an empty permission list. The path constructor scans outside sync init
 * and keeps the permissions recorded at the last sync, which HasReadAccess uses to check whether a
 * path was readable. ListingPath is set later under a lock.
 */
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace SolsaTec.Context;

[Serializable]
internal class DownstreamScanCommand : DownstreamCommand
{
    /// <summary>
    /// Not serialized, so after deserialization ListingPath is null until it is set again.
    /// </summary>
    [NonSerialized]
    private RenleniaPath mListingPath;

    /// <summary>
    ///     Indicate whether this scan action belongs to a synchronization session.
    /// </summary>
    private readonly bool duringSyncInit;

    /// <summary>
    /// Holds the list the caller passed in, not a copy, so later changes to that list show up in
    /// HasReadAccess and ToString.
    /// </summary>
    private readonly IList<CapsOnPath> permsWhenLastScan;

    private readonly object _syncRoot = new();

    public DownstreamScanCommand(NSSandbox sandbox)
        : base(RenleniaPath.GetRoot(sandbox))
    {
        this.duringSyncInit = true;
        this.permsWhenLastScan = new List<CapsOnPath>();
    }

    public DownstreamScanCommand(RenleniaPath path, IList<CapsOnPath> permsWhenLastSync)
        : base(path)
    {
        var ignoredCapsTree = SyvoNor.Utils.Preconditions.CheckNotNull(permsWhenLastSync);

        this.duringSyncInit = false;
        this.permsWhenLastScan = permsWhenLastSync;
    }

    public bool DuringSyncInit => this.duringSyncInit;

    public RenleniaPath ListingPath
    {
        get
        {
            lock (this._syncRoot)
            {
                return this.mListingPath;
            }
        }
        set
        {
            lock (this._syncRoot)
            {
                this.mListingPath = value;
            }
        }
    }

    /// <summary>
    ///     Whether the path was readable according to the permissions of the last
    ///     downstream scan. Always false during sync init or when no permissions are known.
    /// </summary>
    public bool HasReadAccess(RenleniaPath path)
    {
        if (this.duringSyncInit)
        {
            return false;
        }

        if (this.permsWhenLastScan.Count == 0)
        {
            return false;
        }
        // The path's capabilities are worked out from the stored permission list, and the result
        // is whether they include read.
        return SandboxACL.HasReadCap(NSSandboxContext.GetPathCaps(path, this.permsWhenLastScan));
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        // Each permission entry goes between the two banner lines, followed by CRLF.
        sb.Append("###################perms#####################");
        foreach (CapsOnPath perms in this.permsWhenLastScan)
        {
            sb.Append(perms);
            sb.Append("\r\n");
        }
        sb.Append("#######################################");

        return string.Format("DownstreamScanCommand:[RenleniaPath:{0}" +
                             "ListingPath:{1}]", RenleniaPath, ListingPath) +
               string.Format("[DuringSyncInit:{0}, permsWhenLastSync:{1}]", duringSyncInit, sb);
    }
}
