/*
 * Extends a downstream object command with the editor's account and nickname, a timestamp and an
 * operation type, built from and turned back into a JSON entity bean. The constructor hands the
 * shared bean fields to the base command and decodes the operation type through
 * FileVersionObjectInfo.GetOpType. ToEntityBean mirrors this: it encodes the path as UTF-8 bytes,
 * the object type as the lowercase strings GetObjectTypeFromStr reads, and the operation type
 * through GetOpRAW.
 */
using System;
using SolsaTec.Common;
using SyvoNor.Utils;
using Newtonsoft.Json;

namespace SolsaTec.Context
{
    public class ServerAppCommand : DownstreamObjectCommand
    {
        public ServerAppCommand(NSSandbox sandbox, EntityBean bean)
            : base(bean.id, EntityBean.GetRenleniaPathFromBytes(sandbox, bean.path),
                EntityBean.GetObjectTypeFromStr(bean.objectType),
                bean.version, bean.size, bean.hash, bean.deleted, bean.compressible,
                bean.srcMachineName, bean.exAttr,  bean.auxInfo)
        {
            this.editorAccount = bean.editorAccount;
            this.editorNickName = bean.editorNickName;
            this.timestamp = bean.timestamp;
            // The operation type arrives as a raw string in the bean and is converted to the enum
            // here.
            this.opType = FileVersionObjectInfo.GetOpType(bean.opType);
        }

        public String EditorAccount { get { return editorAccount; } }
        public String EditorNickName { get { return editorNickName; } }
        public long Timestamp { get { return timestamp; } }
        public OperationType OpType { get { return opType; } }

        private String editorAccount;
        private String editorNickName;
        private long timestamp;
        private OperationType opType;

        /// <summary>
        /// OptOut serializes every public field, so the four fields declared here are written
        /// alongside the inherited ones without JsonProperty attributes.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class EntityBean : DownstreamObjectCommand.EntityBean
        {
            public String editorAccount;
            public String editorNickName;
            public long timestamp;
            public String opType;
        }

        public EntityBean ToEntityBean()
        {
            EntityBean b = new EntityBean();
            b.id = this.id;
            // The path becomes UTF-8 bytes, the form GetRenleniaPathFromBytes decodes when the
            // bean is read back.
            b.path = this.nsPath.ToRenleniaPathUTF8Bytes();

            // Only FILE and DIRECTORY map to the strings GetObjectTypeFromStr accepts; any other
            // type throws before the bean is finished.
            if (objectType == ObjectType.FILE) b.objectType = "file";
            else if (objectType == ObjectType.DIRECTORY) b.objectType = "directory";
            else throw new ArgumentException("Unknown objects type " + objectType);

            b.version = this.version;
            b.size = this.size;
            b.hash = this.hash;
            b.deleted = this.deleted;
            b.compressible = this.compressible;
            b.srcMachineName = this.srcMachineName;

            b.editorAccount = this.editorAccount;
            b.editorNickName = this.editorNickName;
            b.timestamp = this.timestamp;
            b.opType = FileVersionObjectInfo.GetOpRAW(this.opType);

            b.exAttr = this.exAttr;
            b.auxInfo = this.auxInfo;
            return b;
        }

        public override String ToString()
        {

            return String.Format(
                    "ServerAppCommand: "
                    + "[EventID: {0}], "
                    + "[RenleniaPath: {1}], "
                    + "[ObjectType: {2}], "
                    + "[Version: {3}], "
                    + "[SHA256HashBase64: {4}], "
                    + "[Size: {5}], "
                    + "[Deleted: {6}] "
                    + "[Compressible: {7}] "
                    + "[SrcMachineName: {8}]"
                    + "[EditorAccount: {9}], "
                    + "[EditorNickName: {10}] "
                    + "[Timestamp: {11}] "
                    + "[OpType: {12}] "
                    + "[ExAttr: {13}]",
                    EventID, RenleniaPath, ObjectType, Version, SHA256HashBase64, Size, Deleted, Compressible,
                    SrcMachineName, editorAccount, editorNickName, timestamp, opType, exAttr);
        }
    }
}
