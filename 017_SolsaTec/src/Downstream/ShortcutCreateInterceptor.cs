/*
 * Passes every command through unchanged with no discard context, first calling
 * EvroTorShortcut.TryCreate for each downstream object command as a side effect.
 */
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Interceptor;


namespace Downstream
{
    internal class ShortcutCreateInterceptor : CommandInterceptor<ICommand>
    {
        public (ICommand command, DiscardContext ctx) Process(ICommand command)
        {
            if (command is DownstreamObjectCommand dcommand)
            {
                EvroTorShortcut.TryCreate(dcommand);
            }
            return (command, null);
        }
    }
}
