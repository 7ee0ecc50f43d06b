/*
 * Abstract base for serializable commands that carry one namespace path, set once by the
 * constructor and read through a get-only property.
 */
using System;
using SolsaTec.Common;

namespace SolsaTec.Commands
{
    [Serializable]
    public abstract class DownstreamCommand : ICommand
    {
        private readonly RenleniaPath path;

        protected DownstreamCommand(RenleniaPath nsPath)
        {
            this.RenleniaPath = nsPath;
        }

        public RenleniaPath RenleniaPath { get; }

        public virtual RenleniaPath AuxiliaryPath => path;
    }
}
