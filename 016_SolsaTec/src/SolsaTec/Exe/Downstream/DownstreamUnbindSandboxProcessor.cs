/*
 * Handles a downstream unbind command. It finds the sandbox named in the command's path and, if
 * the sandbox container holds a context for it, unbinds it through NSSandboxHelper using the
 * listener passed in at construction.
 */
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.Disk;

namespace SolsaTec.Exe.Downstream
{
    class DownstreamUnbindSandboxProcessor : DownstreamProcessor
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(DownstreamUnbindSandboxProcessor));

        FileSystemListener generator;

        public DownstreamUnbindSandboxProcessor(FileSystemListener generator)
        {
            this.generator = generator;
        }

        public void Process(SolsaTec.Context.DownstreamUnbindSandboxCommand command) {
            var sandbox = command.RenleniaPath.Sandbox;
            var context = NSSandboxContainer.Instance.Get(sandbox);
            // Unknown sandboxes are ignored.
            if (context == null) {
                return;
            }
            log.Info("We are going to unbind the sandbox " + sandbox);
            NSSandboxHelper.UnbindSandbox(sandbox, generator);
        }
    }
}
