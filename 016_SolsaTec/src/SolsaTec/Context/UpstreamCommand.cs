using System;
using System.Collections.Generic;
using SolsaTec.Commands;
using SolsaTec.Shared.Exceptions;
using SyvoNor.Utils;
using SolsaTec.Common;

namespace SolsaTec.Context
{

    /// <summary>
    /// Immutable command naming a path, an operation type and a target queue; equality and hashing
    /// use all three, so the same path with a different destination counts as a different command.
    /// </summary>
    public abstract class UpstreamCommand : ICommand
    {
        /// <summary>
        /// The path associated with this command
        /// </summary>
        private readonly Common.RenleniaPath path;

        /// <summary>
        /// The type of this command
        /// </summary>
        private readonly UpstreamCommandType type;

        private readonly UpstreamCommandDestination dest;
        
        /// <summary>
        /// Build a new command of the same kind with the given path
        /// </summary>
        /// <param name="newPath"></param>
        /// <returns></returns>
        public abstract UpstreamCommand CloneWithNewPath(Common.RenleniaPath newPath);

        /// <summary>
        /// Commands never change, so moving one to another queue means building a copy with the new
        /// destination.
        /// </summary>
        public abstract UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest);

        /// <summary>
        /// Constructs a new UpstreamCommand with the given path, type and
        /// destination
        /// </summary>
        /// <param name="path"> The path of the local object </param>
        protected UpstreamCommand(Common.RenleniaPath path, UpstreamCommandType type, UpstreamCommandDestination dest)
        {
            // A null path is rejected here because Equals, GetHashCode and ToString read the path
            // without checking.
            Preconditions.CheckNotNull(path);
            this.path = path;
            this.type = type;
            this.dest = dest;
        }

        /// <summary>
        /// Returns the type of this command
        /// </summary>
        /// <returns> The type of this command </returns>
        public UpstreamCommandType Type
        {
            get { return type; }
        }

        internal UpstreamCommandDestination Destination
        {
            get { return dest; }
        }

        /// <summary>
        /// Returns the RenleniaPath of the corresposing remote RenleniaFile
        /// </summary>
        /// <returns> The RenleniaPath of the corresponding remote RenleniaFile </returns>
        public Common.RenleniaPath RenleniaPath
        {
            get
            {
                return path;
            }
        }


        /// <summary>
        /// Returns the hashing of this instance
        /// </summary>
        /// <returns> Hash code of this instance </returns>
        public override int GetHashCode()
        {
            // Each enum value maps to its own constant and the constants are combined by 31-based
            // folding, so type and destination both affect the hash. Any new enum value needs a
            // case here, or hashing throws FatalException.
            int result = 1;

            int k0;
            switch(type)
            {
                case UpstreamCommandType.Scan:
                    k0 = 1231;
                    break;
                case UpstreamCommandType.FileChange:
                    k0 = 1237;
                    break;
                case UpstreamCommandType.FolderChange:
                    k0 = 1249;
                    break;
                case UpstreamCommandType.Unbind:
                    k0 = 1259;
                    break;
                case UpstreamCommandType.RevertMove:
                    k0 = 1277;
                    break;
                default:
                    throw new FatalException("Invalid upstream command type:" + type.ToString());
            }

            int k1;
            switch(dest)
            {
                case UpstreamCommandDestination.DeleteQueue:
                    k1 = 2939;
                    break;
                case UpstreamCommandDestination.ExecutionQueueHead:
                    k1 = 2953;
                    break;
                case UpstreamCommandDestination.PendingQueueHead:
                    k1 = 2957;
                    break;
                case UpstreamCommandDestination.PendingQueueTail:
                    k1 = 2969;
                    break;
                case UpstreamCommandDestination.ExecutionQueueTail:
                    k1 = 2963;
                    break;
                default:
                    throw new FatalException("Invalid upstream command destination:" + dest.ToString());
            }

            // Integer overflow wraps silently in the default unchecked context, which is
            // acceptable for a hash.
            result = 31 * result + k0;
            result = 31 * result + k1;
            result = 31 * result + path.GetHashCode();

            return result;
        }


        /// <summary>
        /// Determine if the given object is equal to this instance
        /// </summary>
        /// <param name="obj"> The object we are going to compare to this instance </param>
        /// <returns> True if two objects are identical, or false otherwise </returns>
        public override bool Equals(object obj)
        {

            bool result = false;
            // Any UpstreamCommand subclass can compare equal; the concrete class is not checked,
            // only path, type and destination.
            if (obj is UpstreamCommand)
            {
                UpstreamCommand otherValue = (UpstreamCommand)obj;
                result = path.Equals(otherValue.path)
                    && type == otherValue.type
                    && dest == otherValue.dest;
            }
            return result;
        }


        /// <summary>
        /// Return the String form of this instance
        /// </summary>
        /// <returns> A string describe this instance </returns>
        public override string ToString()
        {
            return string.Format("path: {0}, ", RenleniaPath)
                + string.Format("operation: {0}, ", type)
                + string.Format("destination: {0}",dest);
        }

        public virtual Dictionary<string, string> GetSerializableOpaqueFields()
        {
            return new Dictionary<string, string>();
        }
    }
}
