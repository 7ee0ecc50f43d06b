/*
 * Extends the downstream object command for events the server pushes, adding the editor's account,
 * their nickname, a timestamp and an operation type. It is built from an EntityBean, which adds
 * those four fields to DownstreamObjectEntityBean. ToEntityBean writes every field back into a new
 * bean. The operation type is kept raw in the bean and converted through
 * FileVersionObjectInfo.GetOpType on the way in and GetOpRAW on the way out.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.Shared;

namespace SolsaTec.Commands
{
    /// <summary>
    /// 服务器推送过来的文件事件，属于服务器发起的指令, 是指未经过客户端进程产生的事件, 例如网页端的操作集合.
    /// </summary>
    public class ServerAppCommand : DownstreamObjectCommand
    {
        // ReSharper disable once InconsistentNaming
        private string editorAccount;

        // ReSharper disable once InconsistentNaming
        private string editorNickName;

        // ReSharper disable once InconsistentNaming
        private long timestamp;

        private readonly OperationType opType;

        /// <summary>
        /// Passes the bean's shared fields to the protected base constructor in the same order the
        /// base bean constructor uses, then copies the editor fields.
        /// </summary>
        public ServerAppCommand(NSSandbox sandbox, EntityBean bean)
            : base(bean.id, GetRenleniaPathFromBytes(sandbox, bean.path), GetObjectTypeFromStr(bean.objectType),
                bean.version, bean.size, bean.hash, bean.deleted, bean.compressible, bean.srcMachineName,
                bean.exAttr, bean.auxInfo, bean.tblId, bean.image)
        {
            editorAccount = bean.editorAccount;
            editorNickName = bean.editorNickName;
            timestamp = bean.timestamp;
            // Turns the bean's raw opType text into an OperationType value.
            opType = FileVersionObjectInfo.GetOpType(bean.opType);
        }

        public string EditorAccount
        {
            get { return editorAccount; }
        }

        public string EditorNickName
        {
            get { return editorNickName; }
        }

        public long Timestamp
        {
            get { return timestamp; }
        }

        public OperationType OpType
        {
            get { return opType; }
        }

        public EntityBean ToEntityBean()
        {
            var bean = new EntityBean();
            bean.id = id;
            bean.path = RenleniaPath.ToRenleniaPathUTF8Bytes();

            // Writes lowercase literals rather than the enum name. Any other object type throws,
            // so only files and directories can be turned back into a bean.
            if (objectType == ObjectType.FILE)
            {
                bean.objectType = "file";
            }
            else if (objectType == ObjectType.DIRECTORY)
            {
                bean.objectType = "directory";
            }
            else
            {
                throw new ArgumentException("unknown object type : " + objectType);
            }

            bean.version = version;
            bean.size = size;
            bean.hash = hash;
            bean.deleted = deleted;
            bean.compressible = compressible;
            bean.srcMachineName = srcMachineName;
            bean.editorAccount = editorAccount;
            bean.editorNickName = editorNickName;
            bean.timestamp = timestamp;
            // Converts back with GetOpRAW, the counterpart of the GetOpType call in the
            // constructor.
            bean.opType = FileVersionObjectInfo.GetOpRAW(opType);

            bean.exAttr = exAttr;

            bean.auxInfo = auxInfo;
            bean.tblId = tblId;
            bean.image = image;
            return bean;
        }

        public override string ToString()
        {
            // The {0,-5} format pads opType on the right to at least five characters.
            return string.Format("ID : {0}, Path : {1}, Obj : {2}, Version : {3}", EventID, RenleniaPath, ObjectType,
                       Version) +
                   string.Format(", Hash : {0}, Size : {1}, Deleted : {2}, Compressible : {3}", SHA256HashBase64, Size,
                       Deleted, Compressible) +
                   string.Format(", Src : {0}, editor : {1}, editorNickname : {2}, timestamp : {3}", SrcMachineName,
                       editorAccount, editorNickName, timestamp) +
                   string.Format(", opt : {0,-5}, exAttr : {1}", opType, exAttr);
        }

        /// <summary>
        /// Entity for json serialization & deserialization
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class EntityBean : DownstreamObjectEntityBean
        {
            public string editorAccount;

            public string editorNickName;

            public long timestamp;

            /// <summary>
            /// Holds the operation type in raw text form; the command converts it with
            /// FileVersionObjectInfo.
            /// </summary>
            public string opType;

            /// <summary>
            /// Shows only the four fields this class adds, not the inherited ones.
            /// </summary>
            public override string ToString()
            {
                return "editorAccount:" + editorAccount + ", editorNickName:" +
                       string.Format("{0}-{1}-{2}", editorNickName, timestamp, opType);
            }
        }
    }
}
