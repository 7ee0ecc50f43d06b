/*
 * Holds one entry of a file's version history as it arrives in JSON: version number, operation
 * string, editor names, mtime, size and an alternate path. The op string is mapped to an
 * OperationType when the object is built. Static helpers convert between the enum, the wire
 * strings and localized display text. An op string outside the known set makes construction throw.
 */
using System;
using Downstream;
using Humanizer;
using Newtonsoft.Json;
using Renlenia.Common;

namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FileVersionObjectInfo
    {
        /// <summary>
        /// Wire strings; GetOpRAW and GetOpType are inverses over these thirteen values, e.g.
        /// Create → "ADD" → Create.
        /// </summary>
        private const string OP_ADD = "ADD";
        private const string OP_EDIT = "EDIT";
        private const string OP_RENAME = "RENAME";
        private const string OP_MOVE = "MOVE";
        private const string OP_COPY = "COPY";
        private const string OP_DELETE = "DELETE";
        private const string OP_RESTORE = "RESTORE";
        private const string OP_PURGE = "PURGE";
        private const string OP_LOCK = "LOCK";
        private const string OP_UNLOCK = "UNLOCK";
        private const string OP_READ = "READ";
        private const string OP_UPDATE_IGNORE_FILE = "UPDATE_IGNORE_FILE";
        private const string OP_FORCE_RESYNC_DIR = "FORCE_RESYNC_DIR";

        [JsonProperty]
        private long version;

        [JsonProperty]
        private string op;

        /// <summary>
        /// Not serialized; it is set only by the constructor, which derives it from op.
        /// </summary>
        private OperationType opType;

        [JsonProperty]
        private string editorNick;

        [JsonProperty]
        private string editorAccount;

        [JsonProperty]
        private long mtime;

        [JsonProperty]
        private long size;

        [JsonProperty]
        private string altPath;

        /// <summary>
        /// Json.NET, given only this parameterized constructor, calls it with JSON values matched
        /// by parameter name. Renaming a parameter away from its field's JSON name would leave that
        /// argument at its default. For op, that null would make GetOpType throw.
        /// </summary>
        public FileVersionObjectInfo(long version, string op,
            string editorNick, string editorAccount, long mtime,
            long size, string altPath)
        {
            this.version = version;
            this.op = op;
            opType = GetOpType(op);
            this.editorNick = editorNick;
            this.editorAccount = editorAccount;
            this.mtime = mtime;
            this.size = size;
            this.altPath = altPath;
        }

        public long Version => version;

        public OperationType OpType => opType;

        /// <summary>
        /// Computed on each read; throws for Read, UpdateIgnoreFile and ForceResyncDir, which have
        /// no display text.
        /// </summary>
        public string Operation => GetOperationText(opType);

        /// <summary>
        /// Covers ten of the thirteen types GetOpRAW knows; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string GetOperationText(OperationType type)
        {
            switch (type)
            {
                case OperationType.Create:
                    return StringResources.CREATE;
                case OperationType.Edit:
                    return StringResources.EDIT;
                case OperationType.Rename:
                    return StringResources.RENAME;
                case OperationType.Move:
                    return StringResources.MOVE;
                case OperationType.Copy:
                    return StringResources.COPY;
                case OperationType.Delete:
                    return StringResources.DELETE;
                case OperationType.Restore:
                    return StringResources.RESTORE;
                case OperationType.Purge:
                    return StringResources.PURGE;
                case OperationType.Lock:
                    return StringResources.LOCK;
                case OperationType.UnLock:
                    return StringResources.UNLOCK;
                default:
                    throw new ArgumentOutOfRangeException("尚不支持对此操作的本地化显示: " + type);
            }
        }

        /// <summary>
        /// True only for Lock and UnLock.
        /// </summary>
        public static bool IsLockOp(OperationType opType)
        {
            return opType == OperationType.UnLock || opType == OperationType.Lock;
        }

        public static string GetOpRAW(OperationType type)
        {
            switch (type)
            {
                case OperationType.Create: return OP_ADD;
                case OperationType.Edit: return OP_EDIT;
                case OperationType.Rename: return OP_RENAME;
                case OperationType.Move: return OP_MOVE;
                case OperationType.Copy: return OP_COPY;
                case OperationType.Delete: return OP_DELETE;
                case OperationType.Restore: return OP_RESTORE;
                case OperationType.Purge: return OP_PURGE;
                case OperationType.Lock: return OP_LOCK;
                case OperationType.UnLock: return OP_UNLOCK;
                case OperationType.Read: return OP_READ;
                case OperationType.UpdateIgnoreFile: return OP_UPDATE_IGNORE_FILE;
                case OperationType.ForceResyncDir: return OP_FORCE_RESYNC_DIR;
                default: throw new ArgumentOutOfRangeException("尚不支持对此操作的本地化显示: " + type);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "add" or null matches no case and falls through to
        /// the throw.
        /// </summary>
        public static OperationType GetOpType(string opStr)
        {
            switch (opStr)
            {
                case OP_ADD:
                    return OperationType.Create;
                case OP_EDIT:
                    return OperationType.Edit;
                case OP_RENAME:
                    return OperationType.Rename;
                case OP_MOVE:
                    return OperationType.Move;
                case OP_COPY:
                    return OperationType.Copy;
                case OP_DELETE:
                    return OperationType.Delete;
                case OP_RESTORE:
                    return OperationType.Restore;
                case OP_PURGE:
                    return OperationType.Purge;
                case OP_LOCK:
                    return OperationType.Lock;
                case OP_UNLOCK:
                    return OperationType.UnLock;
                case OP_READ:
                    return OperationType.Read;
                case OP_UPDATE_IGNORE_FILE:
                    return OperationType.UpdateIgnoreFile;
                case OP_FORCE_RESYNC_DIR:
                    return OperationType.ForceResyncDir;
            }
            throw new ArgumentOutOfRangeException("尚不支持对此操作的本地化显示: " + opStr);
        }

        public string EditorNickname => editorNick;

        /// <summary>
        /// False for both null and the empty string.
        /// </summary>
        public bool HasNickname => !string.IsNullOrEmpty(editorNick);

        public string EditorAccount => editorAccount;

        /// <summary>
        /// Raw mtime as received; no unit conversion happens here.
        /// </summary>
        public long Time => mtime;

        public long FileSize => size;

        public string AltPath => altPath;
    }
}
