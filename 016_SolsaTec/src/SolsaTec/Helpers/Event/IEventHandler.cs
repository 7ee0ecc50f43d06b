/*
 * Declares a contract for handling one server command and exporting downstream events.
 */
using SolsaTec.Context;
using System.Collections.Generic;

namespace SolsaTec.Helpers.Event
{
    public interface IEventHandler
    {
        bool HandleEvent(ServerAppCommand curCmd);
        List<DownstreamEvent> Export();
    }
}
