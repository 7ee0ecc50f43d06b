/*
 * Wraps a SandboxInfo as a downstream command whose base is built from the root that
 * RenleniaPath.GetRoot gives for the sandbox; the info is exposed unchanged and printed by
 * ToString.
 */
using SolsaTec.Common;
using SolsaTec.Commands;

namespace SolsaTec.Context
{
    public class DownstreamBindSandboxCommand : DownstreamCommand
    {
        private readonly SandboxInfo _sndInfo;

        public DownstreamBindSandboxCommand(SandboxInfo sndInfo)
            : base(RenleniaPath.GetRoot(sndInfo.Sandbox))
        {
            this._sndInfo = sndInfo;
        }

        public SandboxInfo SanboxInfo
        {
            get
            {
                return _sndInfo;
            }
        }

        public override string ToString()
        {
            return string.Format("sandboxInfo: {0}", SanboxInfo);
        }
    }
}
