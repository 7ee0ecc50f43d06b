/*
 * Abstract base for queued upstream commands. Each command is fixed at construction by a path, a
 * command type and a destination queue. Equals and GetHashCode use only those three values.
 * CustomHashCode, by contrast, digests the whole serialized object, so subclass state affects it
 * too. Subclasses supply cloning with a new path or destination, and the opaque fields that the
 * checkpoint serializer stores.
 */
using Blake2Fast;
using Downstream;
using Renlenia.Common.Exceptions;
using SolsaTec.Commands;
using SolsaTec.Common;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;

#nullable enable
namespace SolsaTec.Context
{
  [Serializable]
  public abstract class UpstreamCommand : ICommand
  {
    /// <summary>
    /// Excluded from serialization, so the cached digest is not part of the bytes it is computed
    /// from.
    /// </summary>
    [NonSerialized]
    private volatile byte[]? customHashCode;
    private readonly RenleniaPath? auxiliaryPath;

    public abstract UpstreamCommand CloneWithNewPath(RenleniaPath newPath);

    public abstract UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest);

    public abstract Dictionary<string, object> GetSerializableOpaqueFields();

    protected UpstreamCommand(
      RenleniaPath path,
      UpstreamCommandType type,
      UpstreamCommandDestination dest)
    {
      SyvoNor.Utils.Preconditions.CheckNotNull<RenleniaPath>(path);
      this.RenleniaPath = path;
      this.Type = type;
      this.Destination = dest;
    }

    protected static readonly Dictionary<string, object> EMPTY_DICTIONARY = new Dictionary<string, object>();

    public byte[] CustomHashCode
    {
      get
      {
        // Read once into a local. If two threads both find null, each computes the digest and
        // stores its own result.
        byte[]? hash = this.customHashCode;
        if (hash == null)
        {
          // BLAKE2s with a 16-byte output over the serialized command, computed on first access
          // and then cached.
          int digestLength = 16;
          ReadOnlySpan<byte> input = IOUtils.Serialize(this);
          hash = this.customHashCode = Blake2s.ComputeHash(digestLength, input);
        }
        return hash;
      }
    }

    public UpstreamCommandType Type { get; }

    internal UpstreamCommandDestination Destination { get; }

    public RenleniaPath RenleniaPath { get; }

    public RenleniaPath? AuxiliaryPath
    {
      get
      {
        return this.auxiliaryPath;
      }
    }

    public override int GetHashCode()
    {
      int hashCode = 1;
      int typeHash = 0;
      int destinationHash;
      // Each type and each destination maps to its own constant. A value outside these cases
      // throws FatalException instead of being hashed.
      switch (this.Type)
      {
        case UpstreamCommandType.Scan:
          typeHash = 1231;
          break;
        case UpstreamCommandType.FileChange:
          typeHash = 1237;
          break;
        case UpstreamCommandType.FolderChange:
          typeHash = 1249;
          break;
        case UpstreamCommandType.Unbind:
          typeHash = 1259;
          break;
        case UpstreamCommandType.RevertMove:
          typeHash = 1277;
          break;
        case UpstreamCommandType.RevertDelete:
          typeHash = 1279;
          break;
        default:
          throw new FatalException(StringPool.GetString(199149) + this.Type.ToString());
      }
      switch (this.Destination)
      {
        case UpstreamCommandDestination.PendingQueueHead:
          destinationHash = 2957;
          break;
        case UpstreamCommandDestination.PendingQueueTail:
          destinationHash = 2969;
          break;
        case UpstreamCommandDestination.ExecutionQueueHead:
          destinationHash = 2953;
          break;
        case UpstreamCommandDestination.ExecutionQueueTail:
          destinationHash = 2963;
          break;
        case UpstreamCommandDestination.DeleteQueue:
          destinationHash = 2939;
          break;
        default:
          throw new FatalException(StringPool.GetString(199208) + this.Destination.ToString());
      }
      // Combined as ((31 * 1 + typeHash) * 31 + destinationHash) * 31 + path hash. For Scan at
      // ExecutionQueueTail that gives (1262 * 31 + 2963) * 31 = 1,304,635, plus the path hash.
      int withType = 31 * hashCode + typeHash;
      int withDestination = 31 * withType + destinationHash;
      return 31 * withDestination + this.RenleniaPath.GetHashCode();
    }

    public override bool Equals(object? obj)
    {
      bool equal = false;
      if (obj is UpstreamCommand)
      {
        UpstreamCommand upstreamCommand = (UpstreamCommand) obj;
        // Uses the same three values as GetHashCode, so equal commands hash alike. The auxiliary
        // path and any subclass fields are ignored.
        equal = this.RenleniaPath.Equals(upstreamCommand.RenleniaPath) && this.Type == upstreamCommand.Type && this.Destination == upstreamCommand.Destination;
      }
      return equal;
    }

    public override string ToString()
    {
      return string.Format(StringPool.GetString(199225), this.RenleniaPath) + string.Format(StringPool.GetString(199302), this.Type) + string.Format(StringPool.GetString(199329), this.Destination);
    }
  }
}
