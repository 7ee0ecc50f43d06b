/*
 * An immutable record of one synced file or directory: its path, version, content hash, size,
 * timestamps, rdiff signature data and local extended attributes. The private constructor is
 * reached only through the nested Builder. Its factory methods check the required fields, its
 * fluent setters fill the optional ones, and Build copies them all into a new object. The
 * comparison methods check a record against the disk by size and both timestamps or, for
 * placeholder files, by the sandbox and path stored in the placeholder. Equals and GetHashCode use
 * the same subset of fields.
 */
using log4net;
using Newtonsoft.Json;
using Pri.LongPath;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SolsaTec.Helpers;
using Renlenia.Common.Exceptions;

namespace SolsaTec.Common
{
    /// <summary>
    /// Represent a file or a directory.
    /// 
    /// </summary>
    public class RenleniaObject
    {
        /// <summary>
        /// Marks an unknown signature checksum. Builder starts sigFileCRC32 at -1, ClearSigInfo
        /// resets it to this value, and IsSigFileValid treats it as having no signature.
        /// </summary>
        public const long INVALID_CRC32_VALUE = -1;
        /// <summary>
        /// Marks an unknown NTFS file reference number. HasFileRefNum compares against it, the
        /// FileBuilder overloads without a reference number pass it, and Builder starts at -1.
        /// </summary>
        public const long INVALID_FILE_REFERENCE_NUMBER = -1;

        private readonly RenleniaPath nsPath;
        private readonly bool dir;
        private readonly string sha256hashBase64;
        /// <summary>
        /// For objects made by DirectoryBuilder, size, modifiedTime and createTime keep the Builder
        /// default of -1.
        /// </summary>
        private readonly long size;
        /// <summary>
        /// modifiedTime and createTime are UTC ticks, compared tick for tick against
        /// FileFingerprint values.
        /// </summary>
        private readonly long modifiedTime;
        private readonly long createTime;
        private readonly long version;
        /// <summary>
        /// An absolute path lying strictly inside the rdiff signature directory;
        /// Builder.SigFilePath enforces this.
        /// </summary>
        private readonly string sigFilePath;
        private readonly long sigFileCRC32;
        private readonly LocalNSExAttribute localExAttr;
        private readonly bool useCacheSpace;
        private readonly bool isImage;
        private readonly string thumbnailId;
        private readonly long fileReferenceNumber;
        /// <summary>
        /// Builder sets this only for directories, either from Clone or when ReadFromFileSystem
        /// finds an on-demand population directory.
        /// </summary>
        private readonly bool unpopulated;
        /// <summary>
        /// The list reference is stored as given, so Clone and Build pass the same list instance on
        /// to later objects.
        /// </summary>
        private readonly IList<DirCaseVariant> dirCaseVariants;

        /// <summary>
        /// Does no validation of its own; Builder's factories and constructor check the arguments
        /// before Build calls this.
        /// </summary>
        private RenleniaObject(RenleniaPath path, long version, bool isDir,
            string sha256HashBase64, long size, long mtime, long ctime, string sigFilePath,
            long sigFileCRC32, LocalNSExAttribute localEx, bool useCacheSpace, bool isImage,
            string thumbnailId, long fileReferenceNumber, bool unpopulated, IList<DirCaseVariant> dirCaseVariants)
        {
            nsPath = path;
            this.version = version;
            dir = isDir;
            sha256hashBase64 = sha256HashBase64;
            this.size = size;
            modifiedTime = mtime;
            createTime = ctime;
            this.sigFileCRC32 = sigFileCRC32;
            this.sigFilePath = sigFilePath;
            localExAttr = localEx;
            this.useCacheSpace = useCacheSpace;
            this.isImage = isImage;
            this.thumbnailId = thumbnailId;
            this.fileReferenceNumber = fileReferenceNumber;
            this.unpopulated = unpopulated;
            this.dirCaseVariants = dirCaseVariants;
        }

        // ReSharper disable once InconsistentNaming
        private static readonly ILog logger = LogManager.GetLogger(typeof(RenleniaObject));

        public RenleniaPath NsPath => nsPath;

        /// <summary>The object's path; the name the older (016) sync processors use for NsPath.</summary>
        public RenleniaPath Path => nsPath;

        public bool Dir => dir;

        public string SHA256HashBase64 => sha256hashBase64;

        public long Size => size;

        public long ModifiedTime => modifiedTime;

        public long CreateTime => createTime;

        public long Version => version;

        /// <summary>
        /// Not a path on RenleniaPath, but a absolute path.
        /// </summary>
        public string SigFileAbsolutePath => sigFilePath;

        /// <summary>
        /// A relative path used for protocols, relative to the rdiff signature directory and not start with a separator
        /// </summary>
        public string SigFileRelativePath
        {
            get
            {
                if (SigFileAbsolutePath == null)
                {
                    return null;
                }
                // Skips the directory prefix plus one separator. For example, if the directory
                // string has 13 characters, Substring(14) starts at the first character after the
                // separator. Builder.SigFilePath guarantees that prefix and separator, so the
                // index is in range.
                var rdiffdir = UserDataPathHelper.PATH_RDIFF_SIG_DIR;
                return SigFileAbsolutePath.Substring(rdiffdir.Length + 1);
            }
        }

        public long SigFileCRC32 => sigFileCRC32;

        /// <summary>
        /// Local Extended Attribute of the object.
        /// </summary>
        public LocalNSExAttribute LocalExAttr => localExAttr;

        public bool UseCacheSpace => useCacheSpace;

        public bool IsImage => isImage;

        public string ThumbnailId => thumbnailId;

        public long FileRefNum => fileReferenceNumber;

        /// <summary>
        /// A file reference number of -1 means none is known.
        /// </summary>
        public bool HasFileRefNum => FileRefNum != INVALID_FILE_REFERENCE_NUMBER;

        /// <summary>
        /// Uses the local Size when there is no extended attribute.
        /// </summary>
        public long ServerSize => localExAttr?.ServerSize ?? Size;


        /// <summary>
        /// Uses the local hash when the extended attribute or its server hash is missing.
        /// </summary>
        public string ServerSha256HashBase64 => localExAttr?.ServerSHA256HashBase64 ?? SHA256HashBase64;

        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        public bool IsServerObjectDiffernt
        {
            get
            {
                // With no extended attribute there is no server record to compare, and directories
                // are never reported as different.
                if (LocalExAttr == null)
                {
                    return false;
                }
                if (Dir)
                {
                    return false;
                }
                // A size mismatch alone is enough to return true, and the hashes are then not
                // checked.
                if (LocalExAttr.ServerSize != Size)
                {
                    return true;
                }
                // The hash is compared only when a server hash is known. With equal sizes and a
                // null server hash, the object counts as unchanged. A null local hash against a
                // non-null server hash counts as different.
                if (LocalExAttr.ServerSHA256HashBase64 != null)
                {
                    return !LocalExAttr.ServerSHA256HashBase64.Equals(SHA256HashBase64);
                }
                return false;
            }
        }

        public bool IsSigFileValid
        {
            get
            {
                // Valid only when both a CRC other than -1 and a non-empty signature path are
                // present; if either is missing, the result is false.
                if (SigFileCRC32 != INVALID_CRC32_VALUE)
                {
                    return !string.IsNullOrEmpty(SigFileAbsolutePath);
                }
                return false;
            }
        }

        public bool Unpopulated => unpopulated;

        public IList<DirCaseVariant> DirCaseVariants => dirCaseVariants;

        /// <summary>
        /// Whether the item at <paramref name="absPath"/> matches this object: any directory for a
        /// directory object; for a file the same size and both timestamps (metadata only, content
        /// is not read). The older (016) sync processors compare this way.
        /// </summary>
        public bool IsSame(string absPath)
        {
            if (dir)
            {
                return Pri.LongPath.Directory.Exists(absPath);
            }
            // Checking existence first means a missing path returns false without building a
            // fingerprint.
            if (!Pri.LongPath.File.Exists(absPath))
            {
                return false;
            }
            return IsSame(new FileFingerprint(absPath));
        }

        /// <summary>Same size and both timestamps as the fingerprint (files only).</summary>
        public bool IsSame(FileFingerprint fingerprint)
        {
            // Directory objects carry no file metadata, so they never match a fingerprint.
            if (dir)
            {
                return false;
            }
            // All three values must be equal exactly, with no tolerance on the tick values.
            return fingerprint.LastWriteTimeUTCTicks == modifiedTime
                && fingerprint.CreateTimeUTCTicks == createTime
                && fingerprint.Size == size;
        }

        /// <summary>
        /// Determine whether the object is same with object on file system with same absolute path (sync root path + renlenia path)
        /// 
        /// </summary>
        /// <returns>whether the object is same with object on file system with same absolute path (sync root path + renlenia path)</returns>
        public bool IsSameWithOnDiskFile()
        {
            var path = NsPath.ToAbsolutePath();

            if (Dir)
            {
                return Pri.LongPath.Directory.Exists(path);
            }

            if (!Pri.LongPath.File.Exists(path))
            {
                return false;
            }

            // Built before the placeholder check, but only used in the non-placeholder branch.
            var fingerprint = new FileFingerprint(path);

            //placeholder special handle
            if (EvroTorPlaceholder.IsPlaceholder(path))
            {

                EvroTorPlaceholder ph;
                try
                {
                    // For a placeholder, only its stored sandbox and path are compared; the size
                    // and timestamps on disk are ignored.
                    ph = EvroTorPlaceholder.Read(path);
                }
                catch (PlaceholderDataCorruptedException)
                {
                    // A corrupted placeholder is logged and reported as matching, so the caller
                    // does not see it as a difference.
                    logger.Warn("Can't read placeholder of file '" + path + "': detected as data corrupted");
                    return true;
                }

                // A placeholder that reads back as null counts as not matching.
                if (ph == null)
                {
                    return false;
                }

                // The placeholder must belong to this object's sandbox.
                if (!NsPath.Sandbox.Identifier.Equals(ph.SandboxId))
                {
                    return false;
                }

                // Turns the placeholder data into a command in this object's sandbox, so its path
                // can be compared with NsPath through RenleniaPath equality.
                var phRenleniaPath = ph.ToCommand(NsPath.Sandbox).RenleniaPath;
                return NsPath.Equals(phRenleniaPath);
            }

            // A regular file must match both timestamps before its size is considered.
            if (fingerprint.LastWriteTimeUTCTicks == ModifiedTime
                    && fingerprint.CreateTimeUTCTicks == CreateTime)
            {
                // The size may match either the local Size or, failing that, the server size. For
                // example, with Size 100, a ServerSize of 250 and a 250-byte file with the same
                // timestamps, the result is true; a 300-byte file gives false.
                if (fingerprint.Size == Size)
                {
                    return true;
                }
                else if (LocalExAttr != null)
                {
                    return fingerprint.Size == LocalExAttr.ServerSize;
                }
            }
            // Reached when a timestamp differs, or when the size differs and there is no extended
            // attribute.
            return false;
        }

        /// <summary>
        /// Debug text of the fields, without the case variants. A null LocalExAttr is printed as
        /// "null".
        /// </summary>
        public override string ToString()
        {
            return "RenleniaObject{" +
                    "          path=" + NsPath +
                    ", version=" + Version +
                    ", dir=" + Dir +
                    ", sha256hash='" + SHA256HashBase64 + '\'' +
                    ", modifiedTime=" + ModifiedTime +
                    ", createTime=" + CreateTime +
                    ", size=" + Size +
                    ", sigFilePath='" + SigFileAbsolutePath + '\'' +
                    ", sigFileCRC32=" + SigFileCRC32 +
                    ", localEx='" + (LocalExAttr?.ToString() ?? "null") + '\'' +
                    ", useCacheSpace=" + UseCacheSpace +
                    ", isImage=" + IsImage +
                    ", thumbnailId='" + ThumbnailId + '\'' +
                    ", fileReferenceNumber='" + FileRefNum + '\'' +
                    ", unpopulated=" + Unpopulated +
                    '}';
        }

        /// <summary>
        /// Compares path, version, dir flag, both timestamps, size and hash. Signature data,
        /// extended attributes, flags, thumbnail, file reference number and case variants are
        /// ignored. Two null hashes are equal; a null hash and a non-null hash are not.
        /// </summary>
        public override bool Equals(object obj)
        {
            var equal = false;
            if (obj is RenleniaObject)
            {
                var anotherObject = (RenleniaObject)obj;
                if (anotherObject.CreateTime == CreateTime)
                    if (anotherObject.Dir.Equals(Dir))
                        if (anotherObject.ModifiedTime == ModifiedTime)
                            if (anotherObject.NsPath.Equals(NsPath))
                                if (anotherObject.Size == Size)
                                    if (anotherObject.Version == Version)
                                        if (anotherObject.SHA256HashBase64 == null)
                                        {
                                            if (SHA256HashBase64 == null)
                                                equal = true;
                                        }
                                        else if (anotherObject.SHA256HashBase64.Equals(SHA256HashBase64))
                                            equal = true;
            }
            return equal;
        }


        /// <summary>
        /// A 31-multiplier combination over the same fields as Equals, so equal objects get equal
        /// hashes. Each long is folded into an int by XOR-ing its high half into its low half. For
        /// example, a Size of -1 gives -1 ^ -1 = 0.
        /// </summary>
        public override int GetHashCode()
        {
            var result = 1;
            result = 31 * result + (int)(CreateTime ^ (CreateTime >> 32));
            result = 31 * result + (int)(ModifiedTime ^ (ModifiedTime >> 32));
            // Booleans contribute the fixed values 1231 and 1237.
            result = 31 * result + (Dir ? 1231 : 1237);
            // Relies on RenleniaPath.GetHashCode agreeing with RenleniaPath.Equals.
            result = 31 * result + NsPath.GetHashCode();
            result = 31 * result + (int)(Size ^ (Size >> 32));
            result = 31 * result + (int)(Version ^ (Version >> 32));
            // A null hash adds nothing, matching Equals, where two null hashes are equal.
            if (SHA256HashBase64 != null)
            {
                result = 31 * result + SHA256HashBase64.GetHashCode();
            }
            return result;
        }

        /// <summary>
        /// A mutable builder: one factory sets path, version and kind, setters return this for
        /// chaining, and Build may be called more than once.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// The -1 defaults stay in place for directories, because only the file factories set
            /// size and times.
            /// </summary>
            private long size = -1;
            private long mtime = -1;
            private long ctime = -1;
            private string sha256hash;
            private string sigFilePath;
            private LocalNSExAttribute localEx;
            private bool useCacheSpace;
            private bool isImage;
            private string thumbnailId;
            private bool isUnpopulated;
            private IList<DirCaseVariant> dirCaseVariants;
            private readonly RenleniaPath path;
            private readonly long version;
            private readonly bool isDir;
            private long sigFileCRC32 = -1;
            private long fileReferenceNumber = -1;

            /// <summary>
            /// Every factory goes through here, so a null path or a version of 0 or below always
            /// throws an ArgumentException with no message.
            /// </summary>
            private Builder(RenleniaPath path, long version, bool isDir)
            {
                if (path == null || version <= 0)
                {
                    throw new System.ArgumentException();
                }
                this.path = path;
                this.version = version;
                this.isDir = isDir;
            }

            public RenleniaPath Path => path;

            public static Builder DirectoryBuilder(RenleniaPath path, long version)
            {
                return new Builder(path, version, true);
            }

            /// <summary>
            /// Sets the file reference number and the unpopulated flag in one step for directories.
            /// </summary>
            internal static Builder DirectoryBuilderWithFileRef(RenleniaPath path, long version, long frn, bool isUnpopulated)
            {
                return new Builder(path, version, true)
                {
                    isUnpopulated = isUnpopulated,
                    fileReferenceNumber = frn
                };
            }

            public static Builder FileBuilder(RenleniaPath path, FileFingerprint fingerprint,
                    long version, string sha256HashBase64)
            {
                // Size and both timestamps come from the fingerprint, so the object matches that
                // disk state under IsSame.
                return FileBuilder(path, fingerprint.LastWriteTimeUTCTicks, fingerprint.CreateTimeUTCTicks, fingerprint.Size, version, sha256HashBase64);
            }

            public static Builder FileBuilder(RenleniaPath path, long mtime, long ctime, long size,
                    long version, string sha256HashBase64)
            {
                // Passes the no-reference-number sentinel.
                return FileBuilder(path, mtime, ctime, size, version, sha256HashBase64, INVALID_FILE_REFERENCE_NUMBER);
            }

            public static Builder FileBuilder(RenleniaPath path, long mtime, long ctime, long size,
                    long version, string sha256HashBase64, long frn)
            {
                // Requires a non-negative size and timestamps and a positive version. A zero mtime
                // or ctime is accepted.
                Preconditions.CheckArgument(size >= 0 && version > 0 && mtime >= 0 && ctime >= 0
                        , "FileObject.Builder.size: %s should greater or equals than 0l \r\n" +
                        "FileObject.Builder.version: %s should greater than 0l\r\n" +
                        "FileObject.Builder.mtime: %s should greater or equals than 0l" +
                        "FileObject.Builder.ctime: %s should greater or equals than 0l", size, version, mtime, ctime);

                Preconditions.CheckNotNull(path, "path can't be null");
                // A file always carries a hash, unlike a directory, whose hash stays null.
                Preconditions.CheckNotNull(sha256HashBase64, "sha256HashBase64 can't be null");

                return new Builder(path, version, false)
                {
                    size = size,
                    mtime = mtime,
                    ctime = ctime,
                    sha256hash = sha256HashBase64,
                    fileReferenceNumber = frn
                };
            }

            /// <summary>
            /// Copies every field except fileReferenceNumber, which stays at -1 unless
            /// ReadFromFileSystem later fills it.
            /// </summary>
            public static Builder Clone(RenleniaObject oldObject)
            {
                var builder = new Builder(oldObject.NsPath, oldObject.Version, oldObject.Dir)
                {
                    sha256hash = oldObject.SHA256HashBase64,
                    size = oldObject.Size,
                    mtime = oldObject.ModifiedTime,
                    ctime = oldObject.CreateTime,
                    sigFilePath = oldObject.SigFileAbsolutePath,
                    sigFileCRC32 = oldObject.SigFileCRC32,
                    localEx = oldObject.LocalExAttr,
                    useCacheSpace = oldObject.UseCacheSpace,
                    isImage = oldObject.IsImage,
                    thumbnailId = oldObject.ThumbnailId,
                    dirCaseVariants = oldObject.DirCaseVariants,
                };
                // The unpopulated flag is copied only for directories, so a file clone keeps
                // false.
                if (oldObject.Dir)
                {
                    builder.Unpopulated(oldObject.Unpopulated);
                }
                return builder;
            }

            /// <summary>
            /// Takes path and version from the metadata result and everything else from the file
            /// object. The file reference number and unpopulated flag are not copied.
            /// </summary>
            public static Builder CloneFileObject(UpdateMetaDataResult ret, RenleniaObject fileObject)
            {
                Preconditions.CheckState(!fileObject.Dir, "not a file");
                return new Builder(ret.path, ret.version, fileObject.Dir)
                {
                    sha256hash = fileObject.SHA256HashBase64,
                    size = fileObject.Size,
                    mtime = fileObject.ModifiedTime,
                    ctime = fileObject.CreateTime,
                    sigFilePath = fileObject.SigFileAbsolutePath,
                    sigFileCRC32 = fileObject.SigFileCRC32,
                    localEx = fileObject.LocalExAttr,
                    useCacheSpace = fileObject.UseCacheSpace,
                    isImage = fileObject.IsImage,
                    thumbnailId = fileObject.ThumbnailId,
                    dirCaseVariants = fileObject.DirCaseVariants
                };
            }

            /// <summary>
            /// Copies the old object and takes new timestamps from the fingerprint, but keeps the
            /// old size and hash.
            /// </summary>
            public static Builder FileBuilder(RenleniaObject oldObject, FileFingerprint fingerprint)
            {
                var builder = Clone(oldObject);
                builder.mtime = fingerprint.LastWriteTimeUTCTicks;
                builder.ctime = fingerprint.CreateTimeUTCTicks;
                return builder;
            }

            /// <summary>
            /// Null clears the path. A relative path is joined to the signature directory. An
            /// absolute path must lie inside that directory, or an ArgumentException is thrown.
            /// </summary>
            public Builder SigFilePath(string @var)
            {
                if (@var == null)
                {
                    sigFilePath = null;
                }
                else if (!Pri.LongPath.Path.IsPathRooted(@var))
                {
                    //is relative path
                    sigFilePath = Pri.LongPath.Path.Combine(UserDataPathHelper.PATH_RDIFF_SIG_DIR, @var);
                }
                else
                {
                    var rdiffSigDir = UserDataPathHelper.PATH_RDIFF_SIG_DIR;
                    // The length check keeps the separator index in range. Requiring a separator
                    // rejects the directory itself and siblings that share its prefix, such as a
                    // name with an extra character appended. The prefix match ignores case.
                    if (@var.Length > rdiffSigDir.Length && @var.StartsWith(rdiffSigDir, StringComparison.InvariantCultureIgnoreCase) && @var[rdiffSigDir.Length] == Pri.LongPath.Path.DirectorySeparatorChar)
                    {
                        sigFilePath = @var;
                    }
                    else
                    {
                        throw new ArgumentException(@var + " is not a valid rdiff signature file");
                    }
                }
                return this;
            }

            /// <summary>
            /// No validation is done; -1 means the checksum is invalid.
            /// </summary>
            public Builder SigFileCRC32(long val)
            {
                sigFileCRC32 = val;
                return this;
            }

            /// <summary>
            /// Resetting both values makes IsSigFileValid false on the built object.
            /// </summary>
            public Builder ClearSigInfo()
            {
                sigFileCRC32 = INVALID_CRC32_VALUE;
                sigFilePath = null;
                return this;
            }

            public Builder LocalExAttr(LocalNSExAttribute val)
            {
                localEx = val;
                return this;
            }

            public Builder UseCacheSpace(bool useCacheSpace)
            {
                this.useCacheSpace = useCacheSpace;
                return this;
            }

            public Builder IsImage(bool isImage)
            {
                this.isImage = isImage;
                return this;
            }

            public Builder ThumbnailId(string tblId)
            {
                this.thumbnailId = tblId;
                return this;
            }

            public Builder Unpopulated(bool unpopulated)
            {
                this.isUnpopulated = unpopulated;
                return this;
            }

            public Builder CaseVariants(IList<DirCaseVariant> dirCaseVariants)
            {
                this.dirCaseVariants = dirCaseVariants;
                return this;
            }

            public RenleniaPath NsPath => path;

            /// <summary>
            /// Reads the disk at the absolute path and changes this builder in place. The file
            /// reference number is replaced only when the lookup succeeds, and the unpopulated flag
            /// is only ever set to true, never cleared.
            /// </summary>
            public Builder ReadFromFileSystem()
            {
                var self = this;
                var path = NsPath.ToAbsolutePath();
                //read frn
                if (NTFSUtils.TryGetFileReferenceNumber(path, out long frn))
                {
                    self.fileReferenceNumber = frn;
                }
                //read isUnpopulated flag
                if (isDir)
                {
                    if (CloudFileUtils.IsOnDemandPopulationDir(path))
                    {
                        self.isUnpopulated = true;
                    }
                }
                return self;
            }

            public RenleniaObject Build()
            {
                // Passes the current fields, so later setter calls do not affect objects that were
                // already built, apart from the shared case-variant list.
                return new RenleniaObject(NsPath, version, isDir, sha256hash, size, mtime, ctime, sigFilePath, sigFileCRC32, localEx, useCacheSpace, isImage, thumbnailId, fileReferenceNumber, isUnpopulated, dirCaseVariants);
            }
        }
    }
}
