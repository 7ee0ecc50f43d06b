using System.Collections.Generic;

namespace SolsaTec.Commands {
    /// <summary>
    /// A command that is tied to one RenleniaPath.
    /// </summary>
    public interface ICommand {
        Common.RenleniaPath RenleniaPath { get; }
    }
}

namespace SolsaTec.Disk {
    public interface IDiskWatcher {

        bool RootReadyToWatch(string root);

        bool RemoveWatchedRoot(string root);

        void Stop();
    }
}

namespace SolsaTec.Connection {
    /// <summary>
    /// Field bundle for one object metadata write.
    /// </summary>
    public struct WriteMetaDataParams {
        public string objectType;
        public string operation;
        public Common.RenleniaPath renleniaPath;
        public long size;
        public string sha256HashBase64;
        public string fullObjectNameBase64;
        public string deltaObjectNameBase64;
        public string blockListNameBase64;
        public long version;
        public Common.RenleniaPath origRenleniaPath;
        public bool compressible;
        public Renlenia.Common.ExAttribute exAttr;
        // Who made the change, as the newer request builder sends it; null sends none.
        public string initiator;
    }
}

namespace SolsaTec.Common {
    /// <summary>
    /// String forms of the ObjectType values.
    /// </summary>
    public static class ObjectTypeString {
        public const string FILE = "file";
        public const string DIRECTORY = "directory";
    }

    public enum ObjectType {
        FILE,
        DIRECTORY,
        // The newer code's names of the same two kinds.
        IS_FILE = FILE,
        IS_DIR = DIRECTORY,
        Directory = DIRECTORY,
        // A folder of the synced tree, as the newer interceptors name the directory kind.
        RenleniaDir = DIRECTORY,
        // No valid kind (a command whose object type could not be read).
        Invalid = -1
    }

    /// <summary>
    /// Kinds of change an object can undergo. Unknow is the default value 0.
    /// </summary>
    public enum OperationType {
        Unknow,
        Add,
        Edit,
        Rename,
        Move,
        Copy,
        Delete,
        Restore,
        Purge,
        Lock,
        Unlock,
        // The newer code's names of Add and Unlock.
        Create = Add,
        UnLock = Unlock,
        // Operations only the newer server events carry: a read of the object, a change of the
        // sandbox's ignore file, and a request to sync a folder again from scratch.
        Read,
        UpdateIgnoreFile,
        ForceResyncDir,
        // An operation the badge notifier leaves out (GrpcBadgeNamedPipeClient); no server
        // operation string maps to it.
        LeadPath
    }

    /// <summary>
    /// Reasons a sync of an item can fail.
    /// </summary>
    public enum SyncErrorsReason
    {
        UNKNOWN,
        LIMIT_UPLOAD_SIZE,
        VIRUS_DETECTED,
        ILLEGAL_CHARACTER,
        RESERVED_NAME,
    }
}

namespace SolsaTec.Helpers {
    public enum ServicePlan {
        Unknown,
        Standard,
        Advanced,
        Ultimate
    }

    public enum EImageMagick {
        PNG,
        JPEG,
        GIF,
        UNKOWN
    }

    /// <summary>
    /// Values needed to write a new version over an existing object.
    /// </summary>
    public struct ModifyFileParam {
        public Common.RenleniaObject oldObject;
        public long size;
        public string hashBase64;
        public string fullObjectNameBase64;
        public string deltaObjectNameBase64;
        public string blockListNameBase64;
        public long newVersion;
        public bool compressible;
        public Renlenia.Common.ExAttribute exAttr;
    }

    /// <summary>
    /// Values needed to create a new file object.
    /// </summary>
    public struct CreateFileParam {
        public Common.RenleniaPath path;
        public long size;
        public string hashBase64;
        public string fullObjectNameBase64;
        public string blockListNameBase64;
        public bool compressible;
        public Renlenia.Common.ExAttribute exAttr;
    }

    /// <summary>
    /// Version and path returned after a metadata update.
    /// </summary>
    public struct UpdateMetaDataResult {
        public long version;
        public Common.RenleniaPath path;
    }

    public enum DotNetUpgradeTarget {
        NET40,
        KB2468871,
        NET462
    }
} // namespace SolsaTec.Helpers

namespace SolsaTec.Context {
    /// <summary>
    /// Kinds of upstream command.
    /// </summary>
    public enum UpstreamCommandType {
        Scan,
        FileChange,
        FolderChange,
        Unbind,
        RevertMove,
        RevertDelete
    }

    /// <summary>
    /// Queue and end at which an upstream command is placed.
    /// </summary>
    public enum UpstreamCommandDestination {
        ExecutionQueueTail,
        ExecutionQueueHead,
        DeleteQueue,
        PendingQueueTail,
        PendingQueueHead
    }
} // namespace SolsaTec.Context

#if DUPLICATE_LEFT_OUT // same interface as 017 Event/Handler/IEventHandler.cs, which is the copy built
namespace SolsaTec.Event.Handler {
    /// <summary>
    /// Handles server commands and exports the resulting downstream events.
    /// </summary>
    public interface IEventHandler {
        bool HandleEvent(Commands.ServerAppCommand curCmd);

        List<DownstreamEvent> Export();
    }
} // namespace SolsaTec.Event.Handler
#endif
