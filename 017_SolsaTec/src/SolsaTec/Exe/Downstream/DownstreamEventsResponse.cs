/*
 * Marks a command batch as a downstream events response, with no members added.
 */
using SolsaTec.Commands;
using SolsaTec.Common;

namespace SolsaTec.Exe.Downstream
{
    public class DownstreamEventsResponse : DownstreamCommandResponse
    {
        internal DownstreamEventsResponse(long id, NSSandbox ns) : base(id, ns)
        {
        }
    }
}
