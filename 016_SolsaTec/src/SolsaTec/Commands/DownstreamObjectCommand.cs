/*
 * Represents one server-side change to a file or directory as a command whose fields are set once
 * in the constructor. A command is made either from a stored DownstreamObjectEntityBean, whose
 * UTF-8 path bytes and type string are decoded, or from the nested Builder. ToBean goes the other
 * way, so the command can be stored again. IsSameFile and its helpers decide whether a local
 * RenleniaObject already matches the server file. They compare its hash and size with this
 * command's own, with the original hash and size kept in exAttr, or with the server hash and size
 * recorded in the local object's LocalExAttr.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Shared;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace SolsaTec.Commands
{
    /// <summary>
    /// 操作服务器端资源文件或文件夹的指令
    /// </summary>
    public class DownstreamObjectCommand : DownstreamCommand
    {
        // ReSharper disable once InconsistentNaming
        protected readonly long id;

        /// <summary>
        /// When the command comes from a bean, GetObjectTypeFromStr leaves only FILE or DIRECTORY
        /// here.
        /// </summary>
        protected readonly ObjectType objectType;

        protected readonly long version;

        protected readonly long size;

        // ReSharper disable once InconsistentNaming
        protected readonly string hash;

        protected readonly bool deleted;

        protected readonly bool compressible;

        /// <summary>
        /// 服务器返回的触发这个指令的分享成员账号. 用于
        /// 1. 判断是本地应用引发的网盘事件还是其他成员操作引发的消息推送
        /// 2. 如果自己是受Add, Change操作影响的成员, 那么就不产生command, 因为native已经上传了
        /// </summary>
        protected readonly string srcMachineName;

        /// <summary>
        /// May be null; IsSameFileAsExAttr tests for null before reading it.
        /// </summary>
        protected readonly ExAttribute exAttr;
        // ReSharper disable once InconsistentNaming
        protected readonly AuxInfoBean auxInfo;

        // ReSharper disable once InconsistentNaming
        protected readonly string tblId;

        // ReSharper disable once InconsistentNaming
        protected readonly bool image;

        /// <summary>
        /// Shared by the bean constructor, Builder.Build and ServerAppCommand. nsPath is handed to
        /// the base class, and sha256HashBase64 is kept in the hash field.
        /// </summary>
        protected DownstreamObjectCommand(long id, RenleniaPath nsPath, ObjectType objectType, long version, long size,
            string sha256HashBase64, bool deleted, bool compressible, string srcMachineName, ExAttribute exAttr,
            AuxInfoBean auxInfo, string tblId, bool image) : base(nsPath)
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
        }

        /// <summary>
        /// 根据数据库中取到的bean, 构造出一个manager可以执行的command
        /// </summary>
        public DownstreamObjectCommand(NSSandbox sandbox, DownstreamObjectEntityBean bean)
            : this(bean.id, GetRenleniaPathFromBytes(sandbox, bean.path), GetObjectTypeFromStr(bean.objectType),
                bean.version, bean.size, bean.hash, bean.deleted, bean.compressible, bean.srcMachineName,
                bean.exAttr, bean.auxInfo, bean.tblId, bean.image)
        {
        }

        /// <summary>
        /// This is the id from the bean; commands made by Builder always have 0 here.
        /// </summary>
        public long EventID
        {
            get { return id; }
        }

        public ObjectType ObjectType
        {
            get
            {
                return objectType;
            }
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
        /// 判断传入的nutObj是否和downObj对应的是同一个文件, 判断规则是
        /// 1. downObj的hash和size和nut的hash和size相同
        /// 2. 或者downObj的exAttr的hash和size和nut的hash和size相同
        /// </summary>
        public bool IsSameFile(RenleniaObject renleniaObject)
        {
            // Checks run in this order: a directory command throws first, then a directory
            // argument, then a file with no hash. Only after they pass does the Deleted test
            // apply, so a deleted command returns false without comparing anything.
            if (ObjectType != ObjectType.FILE)
            {
                throw new ArgumentException("execpt file type, got type:");
            }
            if (renleniaObject.Dir)
            {
                throw new ArgumentException("expected file type, got dir");
            }
            if (renleniaObject.SHA256HashBase64 == null)
            {
                throw new ArgumentException("expected file type with non-null SHA256HashBase64 but got null");
            }
            // The three tests are OR-ed and short-circuit. Example: command hash H1 size 100,
            // local hash H2 size 100. The first test fails on the hash, but if exAttr has
            // IsOrigObjectSet with original H2 and size 100, the second test returns true.
            return !Deleted && (IsIdenticalFile(renleniaObject) || IsSameFileAsExAttr(renleniaObject) ||
                                IsSameFileAsPlaceholder(renleniaObject));
        }

        /// <summary>
        /// 判断一个文件是不是对应的和downObj相同
        /// </summary>
        public bool IsIdenticalFile(RenleniaObject renleniaObject)
        {
            // Repeats the argument checks because this overload is public and can be called
            // without going through IsSameFile.
            if (renleniaObject.Dir)
            {
                throw new ArgumentException("expected file type, got dir");
            }
            if (renleniaObject.SHA256HashBase64 == null)
            {
                throw new ArgumentException("expected file type with non-null SHA256HashBase64 but got null");
            }
            return IsIdenticalFile(renleniaObject.SHA256HashBase64, renleniaObject.Size);
        }

        /// <summary>
        /// 判断一个文件是不是对应的和downObj相同
        /// </summary>
        public bool IsIdenticalFile(string sha256hashBase64, long size)
        {
            // Uses an ordinal, case-sensitive string comparison plus an exact size match. This
            // command's own hash must be non-null, since Equals is called on it.
            return SHA256HashBase64.Equals(sha256hashBase64) && Size == size;
        }

        /// <summary>
        /// 判断一个UpstreamDirtyFile是否对应的和downObj相同(依据其Exattr)
        /// </summary>
        public bool IsSameFileAsExAttr(RenleniaObject renleniaObject)
        {
            if (renleniaObject.Dir)
            {
                throw new ArgumentException("expected file type, got dir");
            }
            if (renleniaObject.SHA256HashBase64 == null)
            {
                throw new ArgumentException("expected file type with non-null SHA256HashBase64 but got null");
            }
            return IsSameFileAsExAttr(renleniaObject.SHA256HashBase64, renleniaObject.Size);
        }

        /// <summary>
        /// 判断一个UpstreamDirtyFile是否对应的和downObj相同(依据其Exattr)
        /// </summary>
        public bool IsSameFileAsExAttr(string sha256hashBase64, long size)
        {
            // All four conditions must hold. The null and IsOrigObjectSet checks come first, so
            // the original hash is only read when an original object is recorded.
            return exAttr != null &&
                   exAttr.IsOrigObjectSet &&
                   exAttr.OrigSHA256HashBase64.Equals(sha256hashBase64) &&
                   exAttr.OrigSize == size;
        }

        /// <summary>
        /// 判断一个UpstreamDirtyFile是否对应的和downObj相同(依据其Placeholder记录)
        /// </summary>
        public bool IsSameFileAsPlaceholder(RenleniaObject renleniaObject)
        {
            // Unlike the other two tests, this one does no argument checks. It compares this
            // command's hash and size with the server values recorded in the local object, and
            // returns false when LocalExAttr is null.
            return renleniaObject.LocalExAttr != null &&
                   SHA256HashBase64.Equals(renleniaObject.LocalExAttr.ServerSHA256HashBase64) &&
                   Size.Equals(renleniaObject.LocalExAttr.ServerSize);
        }

        public override string ToString()
        {
            // Fields are separated mostly by tab characters, with spaces before Obj.
            return string.Format("ID : {0}", EventID) +
                   string.Format("	Path : {0}", RenleniaPath) +
                   string.Format("    Obj : {0}", ObjectType) +
                   string.Format("	Version : {0}", Version) +
                   "	Hash : " + SHA256HashBase64 +
                   "	" + string.Format("Size : {0}", Size) +
                   string.Format("	Deleted : {0}", Deleted) +
                   string.Format("	Compressible : {0}", Compressible) +
                   "	Src : " + SrcMachineName +
                   "	" + string.Format("ExAttr : {0},", exAttr) +
                   "	" + "tblId : " + tblId +
                   "	" + string.Format("image : {0}", image);
        }

        /// <summary>
        /// The path is stored as UTF-8 bytes, and GetRenleniaPathFromBytes reverses this, so the
        /// bean can be turned back into an equal command.
        /// </summary>
        public DownstreamObjectEntityBean ToBean()
        {
            // objectType is stored through ToString, and GetObjectTypeFromStr lower-cases on
            // reading, so the stored text only has to match file or directory ignoring case.
            return new DownstreamObjectEntityBean()
            {
                id = id,
                path = RenleniaPath.ToRenleniaPathUTF8Bytes(),
                objectType = objectType.ToString(),
                version = version,
                size = size,
                hash = hash,
                deleted = deleted,
                compressible = compressible,
                srcMachineName = srcMachineName,
                exAttr = exAttr,
                auxInfo = auxInfo,
                tblId = tblId,
                image = image
            };
        }

        public static RenleniaPath GetRenleniaPathFromBytes(NSSandbox sandbox, byte[] pathBytes)
        {
            // Decodes the bytes as UTF-8 and resolves the resulting path inside the given sandbox.
            return RenleniaPath.FromRenleniaPath(sandbox, StringUtils.UTF8BytesToString(pathBytes));
        }

        public static ObjectType GetObjectTypeFromStr(string type)
        {
            // Matching is case-insensitive, so FILE, File and file all give ObjectType.FILE. Any
            // other text throws ArgumentException, and a null string throws before the switch is
            // reached.
            switch (type.ToLowerInvariant())
            {
                case "file":
                    return ObjectType.FILE;
                case "directory":
                    return ObjectType.DIRECTORY;
                default:
                    throw new ArgumentException("unknown object type : " + type);
            }
        }

        /// <summary>
        /// Takes the required values in the constructor and the optional ones through chained
        /// setters. Any setter that is not called leaves its field at the type default: 0, null or
        /// false.
        /// </summary>
        [SuppressMessage("Sonar Code Smell", "S2994: \"for\" loop increment clauses should modify the loops' counters",
            Justification = "<Pending>")]
        public class Builder
        {
            private readonly RenleniaPath path;

            private readonly ObjectType objectType;

            private readonly long version;

            private readonly bool deleted;

            private readonly string srcMachineName;

            private readonly AuxInfoBean auxInfo;

            private long size;

            // ReSharper disable once InconsistentNaming
            private string hash;

            private bool compressible;

            private ExAttribute exAttr;

            // ReSharper disable once InconsistentNaming
            private string tblId;

            // ReSharper disable once InconsistentNaming
            private bool image;

            public Builder(RenleniaPath path, ObjectType objectType, long version,
                bool deleted, string srcMachineName, AuxInfoBean auxInfo)
            {
                this.path = path;
                this.objectType = objectType;
                this.version = version;
                this.deleted = deleted;
                this.srcMachineName = srcMachineName;
                this.auxInfo = auxInfo;
            }

            /// <summary>
            /// Each setter returns this same builder, so calls chain, and a repeated call
            /// overwrites the earlier value.
            /// </summary>
            public Builder Size(long @var)
            {
                size = @var;
                return this;
            }

            public Builder SHA256HashBase64(string @var)
            {
                hash = @var;
                return this;
            }

            public Builder Compressible(bool @var)
            {
                compressible = @var;
                return this;
            }

            public Builder ExAttribute(ExAttribute @var)
            {
                exAttr = @var;
                return this;
            }

            public Builder TblId(string @var)
            {
                tblId = @var;
                return this;
            }

            public Builder Image(bool @var)
            {
                image = @var;
                return this;
            }

            public DownstreamObjectCommand Build()
            {
                // A built command always gets event id 0.
                return new DownstreamObjectCommand(0, path, objectType, version, size,
                    hash, deleted, compressible, srcMachineName, exAttr, auxInfo, tblId, image);
            }
        }
    }
}
