/*
 * Carries one server-side object change, a file or a directory, down to the client. It is built
 * either from a server entity bean through the sandbox-aware constructor, or from the nested
 * Builder, which always uses event id 0. All fields are read-only after construction except
 * PopulateOnDemand. IsSameFile decides whether a local file already matches this command by trying
 * three comparisons in turn: direct hash and size, the original object recorded in the extended
 * attribute, and the server hash and size recorded on the local object. ToBean writes the fields
 * back into a timestamped entity bean whose object-type string GetObjectTypeFromStr can parse
 * again.
 */
using log4net;
using Renlenia.Common;
using SolsaTec.Common;
using System;

namespace SolsaTec.Commands
{
    [Serializable]
    public class DownstreamObjectCommand : DownstreamCommand
    {
        /// <summary>
        /// Server event id; it stays 0 for commands made by Builder.
        /// </summary>
        protected readonly long id;

        protected readonly ObjectType objectType;

        protected readonly long version;

        protected readonly long size;

        /// <summary>
        /// Base64 SHA-256 of the content; the comparison methods call Equals on it, so it must be
        /// non-null when they are used.
        /// </summary>
        protected readonly string hash;

        protected readonly bool deleted;

        protected readonly bool compressible;

        protected readonly string srcMachineName;

        protected readonly ExAttribute exAttr;

        protected readonly AuxInfoBean auxInfo;

        protected readonly string tblId;

        protected readonly bool image;

        /// <summary>
        /// Modification time in seconds; ToBean stores it as the bean's timestamp.
        /// </summary>
        protected readonly long mtimeInSeconds;

        /// <summary>
        /// Copies every argument as given, with no validation; the hash argument goes into the hash
        /// field that all comparison methods read.
        /// </summary>
        protected DownstreamObjectCommand(long id,
            RenleniaPath nsPath,
            ObjectType objectType,
            long version,
            long size,
            string sha256HashBase64,
            bool deleted,
            bool compressible,
            string srcMachineName,
            ExAttribute exAttr,
            AuxInfoBean auxInfo,
            string tblId,
            bool image,
            long mtimeInSeconds)
            : base(nsPath)
        {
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
            this.tblId = tblId;
            this.image = image;
            this.mtimeInSeconds = mtimeInSeconds;
        }

        /// <summary>
        /// Maps a server bean field by field. The path is resolved against the sandbox, and the
        /// type string is parsed by GetObjectTypeFromStr, which throws on anything other than file,
        /// dir or directory. The mtime comes from TimestampOf on the bean.
        /// </summary>
        public DownstreamObjectCommand(NSSandbox sandbox, DownstreamObjectEntityBean bean)
            : this(bean.id, RenleniaPath.FromRenleniaPath(sandbox, bean.path),
                   GetObjectTypeFromStr(bean.objectType),
                   bean.version,
                   bean.size, bean.hash, bean.deleted, bean.compressible,
                   bean.srcMachineName, bean.exAttr,
                   bean.auxInfo, bean.tblId, bean.image, TimestampedObjectEntityBean.TimestampOf(bean))
        {

        }

        public long EventID
        {
            get { return id; }
        }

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

        public bool Compressible
        {
            get { return compressible; }
        }

        public string SHA256HashBase64
        {
            get { return hash; }
        }

        public string SrcMachineName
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

        public string TblId
        {
            get { return tblId; }
        }

        public bool IsImage
        {
            get { return image; }
        }

        /// <summary>
        /// The only settable member; neither ToString nor ToBean carries it.
        /// </summary>
        public bool PopulateOnDemand { get; set; }

        public long MTimeInSeconds
        {
            get { return mtimeInSeconds; }
        }

        /// <summary>
        /// Rejects a directory on either side, and a local file without a hash, with
        /// ArgumentException. These checks run before Deleted, so a deleted command still throws on
        /// bad input; with valid input, a deleted command always yields false.
        /// </summary>
        public bool IsSameFile(RenleniaObject renleniaObject)
        {
            if (ObjectType != ObjectType.IS_FILE)
            {
                throw new ArgumentException("仅文件才能做文件版本判断");
            }

            if (renleniaObject.Dir)
            {
                throw new ArgumentException("仅文件才能做文件版本判断");
            }

            if (renleniaObject.SHA256HashBase64 == null)
            {
                throw new ArgumentException("本地文件必须有Hash");
            }

            if (Deleted)
            {
                return false;
            }

            // Short-circuits left to right, so the ex-attribute and placeholder checks run only
            // when the direct hash-and-size comparison fails.
            return IsIdenticalFile(renleniaObject)
                   || IsSameFileAsExAttr(renleniaObject)
                   || IsSameFileAsPlaceholder(renleniaObject);
        }

        /// <summary>
        /// Repeats the Dir and hash guards because it is public and can be called without going
        /// through IsSameFile.
        /// </summary>
        public bool IsIdenticalFile(RenleniaObject renleniaObject)
        {
            if (renleniaObject.Dir)
            {
                throw new ArgumentException("仅文件才能做文件版本判断");
            }

            if (renleniaObject.SHA256HashBase64 == null)
            {
                throw new ArgumentException("本地文件必须有Hash");
            }

            return IsIdenticalFile(renleniaObject.SHA256HashBase64, renleniaObject.Size);
        }

        /// <summary>
        /// True only when the hash (case-sensitive ordinal string equality) and the size both
        /// match; for example, equal hashes with sizes 10 and 11 give false.
        /// </summary>
        public bool IsIdenticalFile(string sha256hashBase64, long size)
        {
            return this.SHA256HashBase64.Equals(sha256hashBase64) && this.Size == size;
        }

        public bool IsSameFileAsExAttr(RenleniaObject renleniaObject)
        {
            if (renleniaObject.Dir)
            {
                throw new ArgumentException("仅文件才能做文件版本判断");
            }

            if (renleniaObject.SHA256HashBase64 == null)
            {
                throw new ArgumentException("本地文件必须有Hash");
            }

            return IsSameFileAsExAttr(renleniaObject.SHA256HashBase64, renleniaObject.Size);
        }

        /// <summary>
        /// Matches against the original hash and size recorded in the extended attribute. It
        /// returns false when there is no attribute or IsOrigObjectSet is false, before
        /// OrigSHA256HashBase64 is touched.
        /// </summary>
        public bool IsSameFileAsExAttr(string sha256hashBase64, long size)
        {
            return this.exAttr != null && this.exAttr.IsOrigObjectSet
                && this.exAttr.OrigSHA256HashBase64.Equals(sha256hashBase64)
                && this.exAttr.OrigSize == size;
        }

        /// <summary>
        /// Compares this command's hash and size with the server values stored in the local
        /// object's LocalExAttr. Unlike the other comparisons it has no Dir or hash guards, and it
        /// simply returns false when LocalExAttr is null.
        /// </summary>
        public bool IsSameFileAsPlaceholder(RenleniaObject renleniaObject)
        {
            return renleniaObject.LocalExAttr != null
                && this.SHA256HashBase64.Equals(renleniaObject.LocalExAttr.ServerSHA256HashBase64)
                && this.Size.Equals(renleniaObject.LocalExAttr.ServerSize);
        }

        /// <summary>
        /// Multi-line debug text; auxInfo and PopulateOnDemand are left out.
        /// </summary>
        public override string ToString()
        {
            return "DownstreamObjectCommand {\n"
                + $"  id: {id},\n"
                + $"  path: {this.RenleniaPath},\n"
                + $"  objectType: {objectType},\n"
                + $"  version: {version},\n"
                + "  hash: " + hash + ",\n"
                + $"  size: {size},\n"
                + $"  deleted: {deleted},\n"
                + $"  compressible: {compressible},\n"
                + "  srcMachineName: " + srcMachineName + ",\n"
                + $"  exAttr: {exAttr},\n"
                + "  tblId: " + tblId + ",\n"
                + $"  image: {image},\n"
                + $"  mtimeInSeconds: {mtimeInSeconds}\n"
                + "}";
        }

        public TimestampedObjectEntityBean ToBean()
        {
            TimestampedObjectEntityBean bean = new TimestampedObjectEntityBean()
            {
                id = this.id
            };
            // The path goes back as UTF-8 bytes, the form the bean's path field holds.
            bean.path = this.RenleniaPath.ToRenleniaPathUTF8Bytes();
            // Written as the server spells it ("file"/"dir"), the form GetObjectTypeFromStr reads
            // back; ToString would give one of the enum's alias names.
            bean.objectType = this.objectType == ObjectType.FILE ? "file" : "dir";
            bean.version = this.version;
            bean.size = this.size;
            bean.hash = this.hash;
            bean.deleted = this.deleted;
            bean.compressible = this.compressible;
            bean.srcMachineName = this.srcMachineName;
            bean.exAttr = this.exAttr;
            bean.auxInfo = this.auxInfo;
            bean.tblId = this.tblId;
            bean.image = this.image;
            bean.timestamp = this.mtimeInSeconds;
            return bean;
        }

        /// <summary>
        /// Matching is case-insensitive: "File" gives IS_FILE, and "DIR" or "Directory" gives
        /// IS_DIR. Any other string throws ArgumentException, and a null string fails at the first
        /// ToLowerInvariant call.
        /// </summary>
        public static ObjectType GetObjectTypeFromStr(string type)
        {
            if (type.ToLowerInvariant() == "file")
            {
                return ObjectType.IS_FILE;
            }
            else if (type.ToLowerInvariant() == "dir" || type.ToLowerInvariant() == "directory")
            {
                return ObjectType.IS_DIR;
            }
            else
            {
                throw new ArgumentException("无效的类型" + type);
            }
        }

        /// <summary>
        /// Fluent builder: the constructor takes the fields every command needs, and the setters
        /// fill optional ones and return the same builder for chaining. Any setter that is not
        /// called leaves its default of 0, null or false.
        /// </summary>
        public class Builder
        {
            private readonly RenleniaPath path;

            private readonly ObjectType objectType;

            private readonly long version;

            private readonly bool deleted;

            private readonly string srcMachineName;

            private readonly AuxInfoBean auxInfo;

            private long size;

            private string hash;

            private bool compressible;

            private ExAttribute exAttr;

            private string tblId;

            private bool image;

            private long mtimeInSeconds;

            public Builder(RenleniaPath path,
                ObjectType objectType,
                long version,
                bool deleted,
                string srcMachineName,
                AuxInfoBean auxInfo)
            {
                this.path = path;
                this.objectType = objectType;
                this.version = version;
                this.deleted = deleted;
                this.srcMachineName = srcMachineName;
                this.auxInfo = auxInfo;
            }

            public Builder Size(long var)
            {
                this.size = var;
                return this;
            }

            public Builder SHA256HashBase64(string var)
            {
                this.hash = var;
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

            public Builder TblId(string var)
            {
                this.tblId = var;
                return this;
            }

            public Builder Image(bool var)
            {
                this.image = var;
                return this;
            }

            public Builder MtimeInSeconds(long var)
            {
                this.mtimeInSeconds = var;
                return this;
            }

            /// <summary>
            /// Always passes 0 as the event id; a builder can be built more than once, and each
            /// call produces a new command with the current values.
            /// </summary>
            public DownstreamObjectCommand Build()
            {
                return new DownstreamObjectCommand(0, this.path,
                    this.objectType, this.version, this.size, this.hash,
                    this.deleted, this.compressible, this.srcMachineName,
                    this.exAttr, this.auxInfo, this.tblId, this.image, this.mtimeInSeconds);
            }
        }
    }
}
