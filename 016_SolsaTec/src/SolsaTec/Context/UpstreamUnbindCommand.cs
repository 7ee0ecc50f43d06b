/*
 * A queued command that unbinds either a single path or, when built from a sandbox, the whole
 * sandbox starting at its root. The flag is set only through the two public constructors and is
 * kept by both clone methods. Equality and hashing include it alongside the base command fields.
 */
using SolsaTec.Common;
using SolsaTec.Shared;
using SolsaTec.Shared.DAO;
using SyvoNor.Utils;
using System;

namespace SolsaTec.Context
{
    public class UpstreamUnbindCommand : UpstreamCommand
    {
        private readonly bool unbindWholeSandbox;

        private UpstreamUnbindCommand(RenleniaPath path, UpstreamCommandDestination dest, bool unbindWholeSandbox)
            : base(path, UpstreamCommandType.Unbind, dest)
        {
            this.unbindWholeSandbox = unbindWholeSandbox;
        }

        /// <summary>
        /// In the whole-sandbox form the command's path is the sandbox root.
        /// </summary>
        public UpstreamUnbindCommand(NSSandbox sandbox, UpstreamCommandDestination dest)
            : this(RenleniaPath.GetRoot(sandbox), dest, true)
        { }

        public UpstreamUnbindCommand(RenleniaPath path, UpstreamCommandDestination dest)
            : this(path, dest, false)
        { }

        public bool UnbindWholeSandbox
        {
            get
            {
                return unbindWholeSandbox;
            }
        }

        public override string ToString()
        {
            return String.Format("UnbindCommand: nsPath = {0}\t", this.RenleniaPath) +
                String.Format("type = {0}\t", this.Type) +
                String.Format("destination = {0}\t", this.Destination) +
                String.Format("unbindWholeSandbox = {0}", this.UnbindWholeSandbox);
        }

        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            // Adds 1 for a whole-sandbox unbind and 3 otherwise, so with a base hash of 10 the
            // results are 311 and 313.
            hashCode = 31 * hashCode + (unbindWholeSandbox ? 1 : 3);
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (obj is UpstreamUnbindCommand && base.Equals(obj))
            {
                UpstreamUnbindCommand toCompare = (UpstreamUnbindCommand)obj;
                // Two commands with the same base fields but a different scope are not equal.
                if (this.unbindWholeSandbox != toCompare.unbindWholeSandbox)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The whole-sandbox flag is kept even when the new path is not a root.
        /// </summary>
        public override UpstreamCommand CloneWithNewPath(RenleniaPath newPath)
        {
            return new UpstreamUnbindCommand(newPath, this.Destination, this.unbindWholeSandbox);
        }

        public override UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest)
        {
            return new UpstreamUnbindCommand(this.RenleniaPath, dest, this.unbindWholeSandbox);
        }
    }
}
