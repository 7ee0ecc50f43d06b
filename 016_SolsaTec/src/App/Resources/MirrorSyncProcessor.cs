/*
 * Handles a root-path command for one sandbox: it looks up the sandbox's context in the registry
 * and logs the sandbox. It then removes that context if the sandbox is a mirror sandbox, and
 * otherwise relocates it, passing the shared watch coordinator either way.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Exe.Downstream;

namespace App.Resources
{
    class MirrorSyncProcessor : DownstreamProcessor
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MirrorSyncProcessor));
        private readonly WatchCoordinator watchCoordinator;

        public MirrorSyncProcessor(WatchCoordinator coordinator)
        {
            watchCoordinator = coordinator;
        }

        public void Process(RootPathCommand command)
        {
            NSSandbox sandbox = command.RenleniaPath.Sandbox;
            NSSandboxContext context = SandboxRegistry.Instance.GetContext(sandbox);
            LOG.Info(string.Format(StringTable.DecodeString(133016), sandbox));
            if (SolsaTec.Helpers.MirrorHelper.IsMirrorSandbox(sandbox))
            {
                SandboxManager.RemoveSandboxContext(context, watchCoordinator);
                // Returning here keeps a mirror sandbox from also being relocated.
                return;
            }
            SandboxManager.RelocateSandbox(context, watchCoordinator);
        }
    }
}
