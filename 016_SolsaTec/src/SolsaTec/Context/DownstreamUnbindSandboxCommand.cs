/*
 * Command aimed at the root path of the given sandbox, which it gets from RenleniaPath.GetRoot and
 * shows in ToString.
 */
using SolsaTec.Common;
namespace SolsaTec.Context
{
    internal class DownstreamUnbindSandboxCommand : DownstreamCommand
    {
        public DownstreamUnbindSandboxCommand(NSSandbox sandbox) : base(RenleniaPath.GetRoot(sandbox))
        {
        }
        public override string ToString()
        {
            return string.Format("DownstreamUnbindSandboxCommand [RenleniaPath={0}]", base.RenleniaPath);
        }
    }
}
