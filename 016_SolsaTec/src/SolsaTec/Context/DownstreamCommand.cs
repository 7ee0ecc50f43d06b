namespace SolsaTec.Context
{
    using SolsaTec.Common;

    /// <summary>
    /// Base for commands aimed at one path. The path is fixed at construction and read through
    /// RenleniaPath.
    /// </summary>
    public abstract class DownstreamCommand : ICommand
    {
        protected RenleniaPath nsPath;

        public DownstreamCommand(RenleniaPath nsPath)
        {
            this.nsPath = nsPath;
        }

        public RenleniaPath RenleniaPath
        {
            get
            {
                return this.nsPath;
            }
        }
    }
}
