/*
 * Unbinds a sandbox when a downstream unbind command arrives. Mirror sandboxes, and commands
 * flagged not to translate to a mirror, are unbound through SandboxManager; any other sandbox is
 * moved to a new location instead. Both paths use the sandbox's registry context and the journal
 * watch coordinator given at construction.
 */
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Exe.Downstream;
using SolsaTec.Helpers;
using SyvoNor;
using Renlenia.Common;
using SolsaTec;

using log4net;

namespace Downstream
{
    internal class DownstreamUnbindProcessor : DownstreamProcessor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DownstreamUnbindProcessor));

        private readonly JournalWatchCoordinator journalWatchCoordinator;

        public DownstreamUnbindProcessor(JournalWatchCoordinator coordinator)
        {
            journalWatchCoordinator = coordinator;
        }

        public void HandleUnbind(DownstreamUnbindSandboxCommand command)
        {
            NSSandbox sandbox = command.RenleniaPath.Sandbox;
            NSSandboxContext context = SandboxRegistry.SandboxRegistry.Instance.GetContext(sandbox);
            Log.Info(string.Format("unbinding sandbox {0}.", sandbox));
            if (MirrorHelper.IsMirrorSandbox(sandbox) || command.DoNotTranslateToMirror)
            {
                SandboxManager.UnbindSandbox(context, journalWatchCoordinator);
            }
            else
            {
                SandboxManager.MoveSandboxToNewLocation(context, journalWatchCoordinator);
            }
        }
    }
}
