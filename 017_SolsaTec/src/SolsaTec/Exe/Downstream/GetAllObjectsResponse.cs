/*
 * Marks a command batch as a get-all-objects response, with no members added.
 */
using SolsaTec.Commands;
using SolsaTec.Common;

namespace SolsaTec.Exe.Downstream
{
    public class GetAllObjectsResponse : DownstreamCommandResponse
    {
        internal GetAllObjectsResponse(long id, NSSandbox ns) : base(id, ns)
        {
        }
    }
}
