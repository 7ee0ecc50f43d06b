/*
 * Holds one sandbox context together with one downstream and one upstream checkpoint; the
 * constructor checks each argument for null, and the three properties return exactly the
 * references passed in.
 */
using SyvoNor.Utils;

namespace SolsaTec.Context
{
    public class NSSandboxCheckPoint
    {
        private NSSandboxContext context;

        private DownstreamCheckPoint downCk;

        private UpstreamCheckPoint upCk;

        public NSSandboxCheckPoint(NSSandboxContext context,
            DownstreamCheckPoint downCk, UpstreamCheckPoint upCk)
        {
            // Each check carries a message naming its argument, and all three run before any field
            // is assigned.
            Preconditions.CheckNotNull(context,
                @"Failed to construct NSSandboxCheckPoint: Context can not be NULL");
            Preconditions.CheckNotNull(downCk,
                @"Failed to construct NSSandboxCheckPoint: DownCk can not be NULL");
            Preconditions.CheckNotNull(upCk,
                @"Failed to construct NSSandboxCheckPoint: UpCk can not be NULL");
            // The fields are written only here, so the holder does not change after construction.
            this.context = context;
            this.downCk = downCk;
            this.upCk = upCk;
        }

        public DownstreamCheckPoint DownstreamCheckPoint
        {
            get
            {
                return this.downCk;
            }
        }

        public UpstreamCheckPoint UpstreamCheckPoint
        {
            get
            {
                return this.upCk;
            }
        }

        public NSSandboxContext Context
        {
            get
            {
                return this.context;
            }
        }
    }
}
