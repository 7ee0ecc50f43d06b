/*
 * Describes one entry in a file's version history: version number, operation, editor nickname and
 * account, modified time, size and an alternate path. The operation arrives as an upper-case
 * string such as "EDIT", which the constructor maps to an OperationType. Operation turns that enum
 * into localized display text, and GetOpRAW turns it back into the raw string. Only fields marked
 * JsonProperty are serialized, so opType is not stored and is computed from op by the constructor.
 */
using App.Resources;
using Newtonsoft.Json;
using System;

namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FileVersionObjectInfo
    {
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

        [JsonProperty]
        private long version;
        [JsonProperty]
        private string op;
        /// <summary>
        /// Not serialized; set only by the constructor, from op, through GetOpType.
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
        public FileVersionObjectInfo(long version, string op, string editorNick, string editorAccount, long mtime, long size, string altPath)
        {
            this.version = version;
            // The raw op field is kept so that serializing an instance built by this
            // constructor writes op back out.
            this.op = op;
            // Throws ArgumentOutOfRangeException for any op outside the ten known strings,
            // including null or a lower-case "edit", so construction fails rather than holding an
            // unmapped operation.
            this.opType = GetOpType(op);
            this.editorNick = editorNick;
            this.editorAccount = editorAccount;
            this.mtime = mtime;
            this.size = size;
            this.altPath = altPath;
        }

        public long Version { get { return this.version; } }
        public OperationType OpType
        {
            get
            {
                return this.opType;
            }
        }

        public string Operation
        {
            get
            {
                return GetOperationText(this.opType);
            }
        }

        /// <summary>
        /// Add is shown with the CREATE resource, not ADD, and every other type uses the resource
        /// of the same name. An enum value outside the ten cases throws.
        /// </summary>
        public static string GetOperationText(OperationType type)
        {
            switch (type)
            {
                case OperationType.Add:
                    return LocalizedResources.CREATE;
                case OperationType.Edit:
                    return LocalizedResources.EDIT;
                case OperationType.Rename:
                    return LocalizedResources.RENAME;
                case OperationType.Move:
                    return LocalizedResources.MOVE;
                case OperationType.Copy:
                    return LocalizedResources.COPY;
                case OperationType.Delete:
                    return LocalizedResources.DELETE;
                case OperationType.Restore:
                    return LocalizedResources.RESTORE;
                case OperationType.Purge:
                    return LocalizedResources.PURGE;
                case OperationType.Lock:
                    return LocalizedResources.LOCK;
                case OperationType.Unlock:
                    return LocalizedResources.UNLOCK;
                default:
                    throw new ArgumentOutOfRangeException("Unknown operation " + type.ToString());
            }
        }

        /// <summary>
        /// True for Lock and Unlock only; the other eight types return false.
        /// </summary>
        public static bool IsLockOp(OperationType opType)
        {
            return opType == OperationType.Unlock || opType == OperationType.Lock;
        }

        /// <summary>
        /// Inverse of GetOpType for the ten known types: GetOpType(GetOpRAW(OperationType.Move))
        /// gives Move back, and each string is the one the constructor expects.
        /// </summary>
        public static string GetOpRAW(OperationType type)
        {
            switch (type)
            {
                case OperationType.Add:
                    return "ADD";
                case OperationType.Edit:
                    return "EDIT";
                case OperationType.Rename:
                    return "RENAME";
                case OperationType.Move:
                    return "MOVE";
                case OperationType.Copy:
                    return "COPY";
                case OperationType.Delete:
                    return "DELETE";
                case OperationType.Restore:
                    return "RESTORE";
                case OperationType.Purge:
                    return "PURGE";
                case OperationType.Lock:
                    return "LOCK";
                case OperationType.Unlock:
                    return "UNLOCK";
                default:
                    throw new ArgumentOutOfRangeException("Unknown operation " + type.ToString());
            }
        }

        public static OperationType GetOpType(string opStr)
        {
            // Matching is exact and case-sensitive, and a null opStr falls to the default branch
            // and throws like any unknown string.
            switch (opStr)
            {
                case "ADD":
                    return OperationType.Add;
                case "EDIT":
                    return OperationType.Edit;
                case "RENAME":
                    return OperationType.Rename;
                case "MOVE":
                    return OperationType.Move;
                case "COPY":
                    return OperationType.Copy;
                case "DELETE":
                    return OperationType.Delete;
                case "RESTORE":
                    return OperationType.Restore;
                case "PURGE":
                    return OperationType.Purge;
                case "LOCK":
                    return OperationType.Lock;
                case "UNLOCK":
                    return OperationType.Unlock;
                default:
                    throw new ArgumentOutOfRangeException("Unknown opStr " + opStr);
            }
        }

        public string EditorNickname { get { return this.editorNick; } }
        /// <summary>
        /// False for both a null and an empty nickname.
        /// </summary>
        public bool HasNickname { get { return !string.IsNullOrEmpty(this.editorNick); } }
        public string EditorAccount { get { return this.editorAccount; } }
        /// <summary>
        /// Returns mtime exactly as it was passed in; no conversion happens here.
        /// </summary>
        public long Time { get { return this.mtime; } }
        public long FileSize { get { return this.size; } }
        public string AltPath
        {
            get
            {
                return altPath;
            }
        }
    }
}
