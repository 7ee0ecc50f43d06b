/*
 * Describes unbinding a sandbox, always from the sandbox's root path, with a fixed flag about
 * mirror translation. UnbindingPath is set later under a lock.
 */
using SolsaTec.Commands;
using SolsaTec.Common;
using System;

namespace SolsaTec.Context;

[Serializable]
internal class DownstreamUnbindSandboxCommand : DownstreamCommand
{
    /// <summary>
    /// Not serialized, so a deserialized command has a null UnbindingPath until it is set again.
    /// </summary>
    [NonSerialized]
    private RenleniaPath mUnbindingPath;

    private readonly object _syncRoot = new();

    public DownstreamUnbindSandboxCommand(NSSandbox sandbox, bool doNotTranslateToMirror)
        : base(RenleniaPath.GetRoot(sandbox))
    {
        DoNotTranslateToMirror = doNotTranslateToMirror;
    }

    public RenleniaPath UnbindingPath
    {
        get
        {
            lock (this._syncRoot)
            {
                return this.mUnbindingPath;
            }
        }
        set
        {
            lock (this._syncRoot)
            {
                this.mUnbindingPath = value;
            }
        }
    }

    public bool DoNotTranslateToMirror { get; }

    public override string ToString()
    {
        return string.Format("DownstreamUnbindSandboxCommand:[RenleniaPath:{0}]",
            RenleniaPath);
    }
}
