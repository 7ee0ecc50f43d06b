using System;
using System.Linq;

using SolsaTec.DAO;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using Newtonsoft.Json;
using SyvoNor.Utils;

namespace SolsaTec.Context
{
    /// <summary>
    /// This is representation of file system event at downstream. It is usually transformed from ReceivedCommands. It
    /// will be consumed by DownstreamProessor to trigger downstream tasks.
    /// </summary>
    public class DownstreamObjectCommand : DownstreamCommand
    {
        /// <summary>
        /// The event id identifying this event
        /// </summary>
        protected long id;

        /// <summary>
        /// The type of object
        /// </summary>
        protected ObjectType objectType;

        /// <summary>
        /// The version of the file system object
        /// </summary>
        protected long version;

        /// <summary>
        /// The size of the file system object
        /// </summary>
        protected long size;

        /// <summary>
        /// The SHA256-Base64 hash string referencing to the file system object
        /// </summary>
        protected String hash;

        /// <summary>
        /// Is the file system object deleted
        /// </summary>
        protected bool deleted;

        /// <summary>
        /// should the uploader of this file system object comress this file when it uploads it to server
        /// </summary>
        protected bool compressible;
        
        /// <summary>
        /// The machine name of the file system object uploading client
        /// </summary>
        protected String srcMachineName;

        /// <summary>
        /// Extended attribute carrying the original hash and size of the object; may be null, in
        /// which case IsSameFileAsExAttr always returns false.
        /// </summary>
        protected ExAttribute exAttr;
        protected AuxInfoBean auxInfo;

        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="id">The event id identifying this event</param>
        /// <param name="nsPath">The RenleniaPath of the file system object the event related to</param>
        /// <param name="objectType">The type of object</param>
        /// <param name="version">The version of the file system object</param>
        /// <param name="size">The size of the file system object</param>
        /// <param name="sha256HashBase64">The SHA256-Base64 hash string referencing to the file system object</param>
        /// <param name="deleted">Is the file system object deleted</param>
        /// <param name="compressible">should the uploader of this file system object comress this file when it uploads it to server</param>
        /// <param name="srcMachineName">The machine name of the file system object uploading client</param>
        ///  <param name="exAttr">Extended attribute</param>
        ///  
        protected DownstreamObjectCommand(long id,
                RenleniaPath nsPath,
                ObjectType objectType,
                long version,
                long size,
                String sha256HashBase64,
                bool deleted,
                bool compressible,
                String srcMachineName,
                ExAttribute exAttr,
                AuxInfoBean auxInfo)
            : base(nsPath)
        {
            // Fields are stored as given with no validation; hash may be null for directories or
            // deleted objects.
            this.id = id;
            this.objectType = objectType;
            this.version = version;
            this.size = size;
            this.hash = sha256HashBase64;
            this.deleted = deleted;
            this.compressible = compressible;
            this.srcMachineName = srcMachineName;
            this.exAttr = exAttr;
            this.auxInfo = auxInfo;
        }

        /// <summary>
        /// Builds the command from its JSON bean; the path bytes are UTF-8 and the object type must
        /// be "file" or "directory", or GetObjectTypeFromStr throws ArgumentException.
        /// </summary>
        public DownstreamObjectCommand(NSSandbox sandbox, EntityBean bean)
            : this(bean.id, EntityBean.GetRenleniaPathFromBytes(sandbox, bean.path),
                EntityBean.GetObjectTypeFromStr(bean.objectType),
                bean.version, bean.size, bean.hash, bean.deleted, bean.compressible,
                bean.srcMachineName, bean.exAttr, bean.auxInfo)
        {

        }

        /// <summary>
        /// The only settable property, so the event id can be assigned after construction; commands
        /// made by Builder start with id 0.
        /// </summary>
        public long EventID { get { return id; } set { id = value; } }

        public ObjectType ObjectType
        {
            get { return objectType; }
        }

        public long Version
        {
            get { return version; }
        }

        public long Size
        {
            get { return size; }
        }

        public bool Deleted
        {
            get { return deleted; }
        }

        /// <summary>
        /// Gets a value indicating whether file is compressible
        /// </summary>
        /// <remarks>
        /// On downloading the file, the client does not need to compress the file anyway.
        /// </remarks>
        public bool Compressible
        {
            get { return compressible; }
        }

        public String SHA256HashBase64
        {
            get { return hash; }
        }

        public String SrcMachineName
        {
            get { return srcMachineName; }
        }

        public ExAttribute ExAttr
        {
            get { return exAttr; }
        }


        public AuxInfoBean AuxInfo
        {
            get { return auxInfo; }
        }

        /// <summary>
        /// Returns true if the two objects have the same hash and length
        /// </summary>
        /// <param name="renleniaObject"></param>
        /// <returns></returns>
        public bool IsSameFile(RenleniaObject renleniaObject)
        {
            // assertion
            if (ObjectType != ObjectType.FILE)
            {
                throw new ArgumentException("The downstream command is not file");
            }

            if (renleniaObject.Dir)
            {
                throw new ArgumentException("The local object is not file");
            }

            if (renleniaObject.SHA256HashBase64 == null)
            {
                throw new ArgumentException("Hash value is null");
            }
            // /assertion

            if (Deleted) return false;

            // Direct match is checked first; the extended attribute is consulted only when the
            // current hash or size differ.
            return IsIdenticalFile(renleniaObject) || IsSameFileAsExAttr(renleniaObject);
        }

        public bool IsIdenticalFile(RenleniaObject renleniaObject)
        {
            // assertion
            if (renleniaObject.Dir)
            {
                throw new ArgumentException("The local object is not file");
            }

            if (renleniaObject.SHA256HashBase64 == null)
            {
                throw new ArgumentException("Hash value is null");
            }
            // / assertion

            return IsIdenticalFile(renleniaObject.SHA256HashBase64, renleniaObject.Size);
        }

        /// <summary>
        /// Both hash and size must match, e.g. an equal hash with size 10 against 11 returns false.
        /// Throws NullReferenceException if this command carries no hash, since Equals is called on
        /// it.
        /// </summary>
        public bool IsIdenticalFile(String sha256hashBase64, long size)
        {
             return SHA256HashBase64.Equals(sha256hashBase64) && Size == size;
        }

         public bool IsSameFileAsExAttr(RenleniaObject renleniaObject)
         {
             // assertion
             if (renleniaObject.Dir)
             {
                 throw new ArgumentException("The local object is not file");
             }

             if (renleniaObject.SHA256HashBase64 == null)
             {
                 throw new ArgumentException("Hash value is null");
             }
             // asseriton

             return IsSameFileAsExAttr(renleniaObject.SHA256HashBase64, renleniaObject.Size);
         }

         /// <summary>
         /// Returns false unless the extended attribute exists and has its original object set; the
         /// comparison then uses the original hash and size instead of the current ones.
         /// </summary>
         public bool IsSameFileAsExAttr(String sha256hashBase64, long size)
         {
             return exAttr != null && exAttr.IsOrigObjectSet &&
                 (exAttr.OrigSHA256HashBase64.Equals(sha256hashBase64) && exAttr.OrigSize == size);
         }


        /// <summary>
        /// Auxiliary info is left out of this text.
        /// </summary>
        public override String ToString()
        {
            return String.Format(
                    "DownstreamObjectCommand: "
                    + "[EventID: {0}], "
                    + "[RenleniaPath: {1}], "
                    + "[ObjectType: {2}], "
                    + "[Version: {3}], "
                    + "[SHA256HashBase64: {4}], "
                    + "[Size: {5}], "
                    + "[Deleted: {6}] "
                    + "[Compressible: {7}] "
                    + "[SrcMachineName: {8}]" + "[ExAttr: {9}]",
                    EventID, RenleniaPath, ObjectType, Version, SHA256HashBase64, Size, Deleted, Compressible, SrcMachineName, exAttr);
        }

        /// <summary>
        /// A handy builder class to create DownstreamObjectCommand.
        /// 
        /// There are four required fields: 
        /// 
        /// RenleniaPath: the affected object
        /// objectType: the type of this object
        /// version: version of this object
        /// deleted: is this object deleted
        /// 
        /// All other fields are optional.
        /// 
        /// Call Build() to get your object.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// RenleniaPath of the affected object
            /// </summary>
            private readonly RenleniaPath path;

            /// <summary>
            /// The type of this object
            /// </summary>
            private readonly ObjectType objectType;

            /// <summary>
            /// Version of this object
            /// </summary>
            private readonly long version;

            /// <summary>
            /// Is this object deleted
            /// </summary>
            private readonly bool deleted;

            /// <summary>
            /// name of machine who upload this event
            /// </summary>
            private readonly String srcMachineName;
                        
            
            /// <summary>
            /// Size of the affected object
            /// </summary>
            private long size;

            /// <summary>
            /// Checksum of the affected object
            /// </summary>
            private String sha256HashBase64;

            /// <summary>
            /// Is the file compressible
            /// </summary>
            private bool compressible;

            /// <summary>
            /// Extendted attribute
            /// </summary>
            private ExAttribute exAttr;
            private AuxInfoBean auxInfo;

            /// <summary>
            /// The required fields are fixed here and immutable; the optional setters below return
            /// the same builder so calls can be chained.
            /// </summary>
            public Builder(RenleniaPath path, ObjectType objectType, long version, bool deleted, String srcMachineName)
            {
                this.path = path;
                this.objectType = objectType;
                this.version = version;
                this.deleted = deleted;
                this.srcMachineName = srcMachineName;
            }

            public Builder Size(long var)
            {
                this.size = var;
                return this;
            }
            public Builder SHA256HashBase64(String var)
            {
                this.sha256HashBase64 = var;
                return this;
            }
            public Builder Compressible(bool var)
            {
                this.compressible = var;
                return this;
            }
            public Builder ExAttribute(ExAttribute var)
            {
                this.exAttr = var;
                return this;
            }
            public Builder AuxInfo(AuxInfoBean var)
            {
                this.auxInfo = var;
                return this;
            }

            /// <summary>
            /// Event id is always 0 here; set EventID afterwards if the command must carry a real
            /// id. Unset optional fields keep their defaults (size 0, hash null, compressible
            /// false).
            /// </summary>
            public DownstreamObjectCommand Build()
            {
                return new DownstreamObjectCommand(0, path,
                    objectType, version, size, sha256HashBase64, deleted,
                    compressible, srcMachineName, exAttr, auxInfo);
            }
        }

        /// <summary>
        /// Only members marked JsonProperty are serialized; this is the persisted and wire shape of
        /// a command.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class EntityBean
        {
            [JsonProperty]
            public long id;
            /// <summary>
            /// Path is stored as UTF-8 bytes of the sandbox-relative path and decoded by
            /// GetRenleniaPathFromBytes.
            /// </summary>
            [JsonProperty]
            public byte[] path;
            /// <summary>
            /// Holds "file" or "directory", not the enum name; ServerAppCommand.ToEntityBean writes
            /// the same two strings.
            /// </summary>
            [JsonProperty]
            public String objectType;
            [JsonProperty]
            public long version;
            [JsonProperty]
            public long size;
            [JsonProperty]
            public String hash;
            [JsonProperty]
            public bool deleted;
            [JsonProperty]
            public bool compressible;
            [JsonProperty]
            public String srcMachineName;
            [JsonProperty]
            public ExAttribute exAttr;
            [JsonProperty]
            public AuxInfoBean auxInfo;

            
            public static RenleniaPath GetRenleniaPathFromBytes(NSSandbox sandbox, byte[] pathBytes)
            {
                return RenleniaPath.FromRenleniaPath(sandbox, StringUtils.UTF8BytesToString(pathBytes));
            }

            // used for backwards compatibility with pre 0.3.1 version 
            // in these version, ObjectType.ToString() returns "file" and "directory" instead of their name
            public static ObjectType GetObjectTypeFromStr(String type)
            {
                // Matching is exact and case-sensitive; any other value, including null, throws
                // ArgumentException.
                if (type == "file") return ObjectType.FILE;
                else if (type == "directory") return ObjectType.DIRECTORY;
                else throw new ArgumentException("Unknown objects type " + type);
            }

        }
    }
}
