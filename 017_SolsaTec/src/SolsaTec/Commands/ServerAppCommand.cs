/*
 * Turns a server-side entity record into a command that adds editor identity, operation type, an
 * optional move source path and a pair flag to the fields the base command carries. The
 * constructor reads an EntityBean, resolving its UTF-8 paths against a sandbox and requiring that
 * a move source appear only on a non-deleted file whose operation is a rename or move.
 * ToEntityBean writes the same fields back. The nested EntityBean is the JSON record, but it
 * leaves out the move source and the pair flag, so a JSON round trip loses those two.
 */
using SolsaTec.Common;
using System;

namespace SolsaTec.Commands {
    /// <summary>
    /// Class of server side command.
    /// </summary>
    [Serializable]
    public class ServerAppCommand : DownstreamObjectCommand {
        /// <summary>
        ///  Account of editor
        /// </summary>
        private readonly String editorAccount;
        /// <summary>
        ///  Nickname of editor 
        /// </summary>
        private readonly String editorNickName;
        private readonly OperationType opType;
        private readonly RenleniaPath moveSrc;
        private readonly bool isInPair;

        public ServerAppCommand(NSSandbox sandbox, EntityBean bean) : base(bean.id,
        RenleniaPath.FromRenleniaPath(sandbox, bean.path),
        GetObjectTypeFromStr(bean.objectType),
        bean.version, bean.size, bean.hash, bean.deleted,
        bean.compressible, bean.srcMachineName, bean.exAttr, bean.auxInfo,
        bean.tblId, bean.image, bean.timestamp) {
            editorAccount = bean.editorAccount;
            editorNickName = bean.editorNickName;
            opType = FileVersionObjectInfo.GetOpType(bean.opType);
            // The base constructor has already run at this point, so Deleted and ObjectType
            // already reflect the bean when these checks test them.
            if (bean.moveSrcRenleniaPath != null) {
                SyvoNor.Utils.Preconditions.CheckArgument(!Deleted, "Deleted File not support aux path");
                SyvoNor.Utils.Preconditions.CheckArgument(OperationTypeExtension.IsRenameOrMove(opType), "Required RENAME or MOVE op, actual {0}", opType);
                SyvoNor.Utils.Preconditions.CheckArgument(ObjectType == ObjectType.FILE, "Only file support aux path");
                moveSrc = RenleniaPath.FromRenleniaPath(RenleniaPath.Sandbox, bean.moveSrcRenleniaPath);
            } else {
                moveSrc = null;
            }
            
            isInPair = bean.isInPair;
        }

        public String EditorAccount {
            get {
                return editorAccount;
            }
        }

        public String EditorNickName {
            get {
                return editorNickName;
            }
        }

        /// <summary>
        /// This is the base mtimeInSeconds, and ToEntityBean writes it back as bean.timestamp.
        /// </summary>
        public long Timestamp {
            get {
                return mtimeInSeconds;
            }
        }

        public OperationType OpType {
            get {
                return opType;
            }
        }

        public RenleniaPath MoveSrc {
            get {
                return moveSrc;
            }
        }

        public bool IsInPair {
            get {
                return isInPair;
            }
        }

        /// <summary>
        /// The base command's auxiliary path is the move source, so it is null unless the bean
        /// supplied one.
        /// </summary>
        public override RenleniaPath AuxiliaryPath {
            get {
                return MoveSrc;
            }
        }

        public EntityBean ToEntityBean() {
            EntityBean bean = new EntityBean();
            bean.id = id;
            bean.path = RenleniaPath.ToRenleniaPathUTF8Bytes();
            // Only directories and files can be written back; any other object type throws
            // ArgumentException instead of producing a bean with an unknown type string.
            if (objectType == ObjectType.DIRECTORY) {
                bean.objectType = "DIRECTORY";
            } else if (objectType == ObjectType.FILE) {
                bean.objectType = "FILE";
            } else {
                throw new ArgumentException("Invalid type found: " + objectType);
            }
            bean.version = version;

            bean.size = size;
            bean.hash = hash;
            bean.deleted = deleted;

            bean.compressible = compressible;

            bean.srcMachineName = srcMachineName;
            bean.editorAccount = editorAccount;
            bean.editorNickName = editorNickName;

            bean.timestamp = mtimeInSeconds;
            // The operation type round-trips through FileVersionObjectInfo: GetOpType parsed the
            // raw string in the constructor and GetOpRAW turns it back into one.
            bean.opType = FileVersionObjectInfo.GetOpRAW(opType);
            bean.exAttr = exAttr;
            bean.auxInfo = auxInfo;
            bean.tblId = tblId;
            bean.image = image;
            // When there is no move source, the bean's field stays null.
            bean.moveSrcRenleniaPath = moveSrc?.ToRenleniaPathUTF8Bytes();
            bean.isInPair = isInPair;
            return bean;
        }

        /// <summary>
        /// The move source and the pair flag are not part of this text.
        /// </summary>
        public override string ToString() {
            return string.Format("eventId=[{0}],path=[{1}],objectType=[{2}],version=[{3}],", EventID, RenleniaPath, ObjectType, Version)
            + string.Format("hash=[{0}],size=[{1}],deleted=[{2}],compressible=[{3}],", SHA256HashBase64, Size, Deleted, Compressible)
            + string.Format("srcMachineName=[{0}],editorAccount=[{1}],editorNickName=[{2}],mtime=[{3}],", SrcMachineName, editorAccount, editorNickName, mtimeInSeconds)
            + string.Format("opType=[{0}],exAttr=[{1}]", opType, exAttr);
        }

        /// <summary>
        /// Entity Bean that will be serialized in database. And no one should access
        /// EntityBean directly.
        /// </summary>
        [Serializable]
        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
        public class EntityBean : TimestampedObjectEntityBean {

            /// <summary>
            /// These three strings start out empty rather than null on a freshly constructed bean.
            /// </summary>
            public string editorAccount = string.Empty;
            public string editorNickName = string.Empty;
            public string opType = string.Empty;
            /// <summary>
            /// JSON skips both fields, so a bean read back from JSON has a null move source and
            /// isInPair set to false.
            /// </summary>
            [Newtonsoft.Json.JsonIgnore]
            public byte[] moveSrcRenleniaPath;
            [Newtonsoft.Json.JsonIgnore]
            public bool isInPair;

            public EntityBean() { }
            
            public override string ToString() {
                // A null move source is printed as the literal text null instead of being
                // converted.
                var moveSrcStr = moveSrcRenleniaPath != null ? SyvoNor.Utils.StringUtils.UTF8BytesToString(moveSrcRenleniaPath) : "null";
                return "editorAccount=[" + base.ToString() + "], " + "editorAccount=[" + editorAccount + "], "
                + "editorNickname=[" + editorNickName + "], " + "opType=[" + opType + "]" + ", " + "moveSrcRenleniaPath=[" + moveSrcStr + "]" + ", "
                + string.Format("isInPair=[{0}]", isInPair);
            }
        }
    }
}
