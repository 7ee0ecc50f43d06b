/*
 * Contract for handlers that take server commands and export the resulting downstream events.
 */
using System.Collections.Generic;
using SolsaTec.Commands;

namespace SolsaTec.Event.Handler
{
    public interface IEventHandler
    {
        bool HandleEvent(ServerAppCommand curCmd);
        List<DownstreamEvent> Export();
    }
}
