/*
 * FileFingerprint reads a file's last-write and creation times as UTC ticks plus its length.
 * RenleniaObject is an immutable record of a sandbox path, version, directory flag, hash, size,
 * timestamps, signature file location and CRC32, and optional server attributes. It can only be
 * made through its nested Builder, whose factories check the arguments first. IsSame compares a
 * record with a fresh fingerprint of the file on disk, and IsServerObjectDiffernt compares it with
 * the server attributes. Equals and GetHashCode cover times, directory flag, path, size, version
 * and hash, but not the signature fields or server attributes.
 */
using System;
using System.IO;
using log4net;
using SolsaTec.Common;
using SyvoNor.Utils;

namespace SolsaTec.DAO
{
	public class FileFingerprint
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(FileFingerprint));
		private readonly long lastWriteTimeUTCTicks;
		private readonly long createTimeUTCTicks;
		private readonly long size;

		public FileFingerprint(String path) : this(new System.IO.FileInfo(path))
		{
			// The chained constructor has already read the file before this check runs, so a
			// relative path is rejected only after it has been resolved against the current
			// directory.
			Preconditions.CheckArgument(Path.IsPathRooted(path));
		}

		public FileFingerprint(System.IO.FileInfo info)
		{
			Preconditions.CheckArgument(info.Exists, "file not found: " + info);
			try {
				lastWriteTimeUTCTicks = info.LastWriteTimeUtc.Ticks;
				createTimeUTCTicks = info.CreationTimeUtc.Ticks;
			} catch (ArgumentOutOfRangeException e) {
				log.Info("Get timestamp failed, set it to current time to fix it: " + info.FullName, e);
				DateTime now = DateTime.UtcNow;
				info.LastWriteTimeUtc = now;
				info.CreationTimeUtc = now;
			}
			size = info.Length;
		}

		public long LastWriteTimeUTCTicks {
			get {
				return lastWriteTimeUTCTicks;
			}
		}

		public long CreateTimeUTCTicks {
			get {
				return createTimeUTCTicks;
			}
		}

		public long Size {
			get {
				return size;
			}
		}

		public override string ToString()
		{
			return string.Format("[LastWriteTimeUTCTicks:{0}, CreateTimeUTCTicks:{1}, Size:{2}",
				lastWriteTimeUTCTicks, createTimeUTCTicks, size);
		}
	}

	public class RenleniaObject
	{
		/// <summary>
		/// Same value as the Builder's default CRC32, so an object built without calling
		/// SigFileCRC32 carries this value.
		/// </summary>
		public const long INVALID_CRC32_VALUE = -1;

		private readonly RenleniaPath path;

		private readonly string sha256HashBase64;

		private readonly long size;

		private readonly long version;

		private readonly bool dir;

		private readonly long mtime;

		private readonly long ctime;

		// Absolute path
		private readonly string sigFileAbsolutePath;

		private readonly long sigFileCRC32;

		private readonly LocalNSExAttribute localExAttr;

		/// <summary>
		/// Directory builders keep a null hash and -1 for size, mtime and ctime. File builders must
		/// supply non-negative values and a hash. Optional signature and attribute settings are
		/// chained before Build.
		/// </summary>
		public class Builder
		{
			private readonly RenleniaPath path;

			private readonly long version;

			private readonly bool dir;

			private string sha256HashBase64;

			private string sigFileAbsolutePath = null;

			private long size = -1;

			private long mtime = -1;

			private long ctime = -1;

			private long sigFileCRC32 = -1;

			private LocalNSExAttribute localExAttr = null;

			/// <summary>
			/// Every builder passes through here: a null path or a version of 0 or less throws
			/// ArgumentException.
			/// </summary>
			private Builder(RenleniaPath path, long version, bool dir)
			{
				if (path == null || version <= 0) {
					throw new ArgumentException();
				}
				this.path = path;
				this.version = version;
				this.dir = dir;
			}

			public static Builder DirectoryBuilder(RenleniaPath path, long version)
			{
				return new Builder(path, version, true);
			}

			public static Builder FileBuilder(RenleniaPath path, FileFingerprint fingerprint, long version, string sha256HashBase64)
			{
				// Last-write ticks become mtime and creation ticks become ctime, the same pairing
				// IsSame compares later.
				return FileBuilder(path, fingerprint.LastWriteTimeUTCTicks, fingerprint.CreateTimeUTCTicks, fingerprint.Size, version, sha256HashBase64);
			}

			public static Builder FileBuilder(RenleniaPath path, long mtime, long ctime, long size, long version, string sha256HashBase64)
			{
				Preconditions.CheckArgument(size >= 0 && version > 0 && mtime >= 0 && ctime >= 0, "size: {0}, version: {1}, mtime: {2}, ctime: {3}",
				    size, version, mtime, ctime);
				Preconditions.CheckNotNull(path, "Path cannot be null");
				Preconditions.CheckNotNull(sha256HashBase64, "Hash value cannot be null");
				// The initializer overwrites the -1 defaults after the private constructor has
				// checked path and version.
				return new Builder(path, version, false) {
					mtime = mtime,
					ctime = ctime,
					size = size,
					sha256HashBase64 = sha256HashBase64
				};
			}

			/// <summary>
			/// Null clears the location. A rooted path must lie inside PATH_RDIFF_SIG_DIR. A
			/// relative path is joined onto that directory.
			/// </summary>
			public Builder SigFilePath(string var)
			{
				if (var == null) {
					sigFileAbsolutePath = null;
				} else if (System.IO.Path.IsPathRooted(var)) {
					String rdiffSigDir = DirectoryUtils.PATH_RDIFF_SIG_DIR;
					// Rooted paths need the directory as a case-insensitive prefix followed
					// directly by a separator. With a directory of C:\sig, C:\SIG\a.sig passes,
					// but C:\sigx\a.sig fails because 'x' stands where the separator must be.
					if (var.Length <= rdiffSigDir.Length || !var.StartsWith(rdiffSigDir, StringComparison.InvariantCultureIgnoreCase)
					        || var[rdiffSigDir.Length] != System.IO.Path.DirectorySeparatorChar) {
						throw new ArgumentException(var + " is not a valid signature file");
					}
					this.sigFileAbsolutePath = var;
				} else {
					this.sigFileAbsolutePath = System.IO.Path.Combine(DirectoryUtils.PATH_RDIFF_SIG_DIR, var);
				}
				return this;
			}

			public Builder SigFileCRC32(long val)
			{
				sigFileCRC32 = val;
				return this;
			}

			public Builder LocalExAttr(LocalNSExAttribute val)
			{
				localExAttr = val;
				return this;
			}

			public RenleniaPath Path {
				get {
					return path;
				}
			}

			/// <summary>
			/// Nothing more is validated here, so a builder can produce several equal objects.
			/// </summary>
			public RenleniaObject Build()
			{
				return new RenleniaObject(path, version, dir, sha256HashBase64, size, mtime, ctime, sigFileAbsolutePath,
					sigFileCRC32, localExAttr);
			}
		}

		private RenleniaObject(RenleniaPath path, long version, bool dir, String hashBase64, long size, long mtime, long ctime, String sigFileAbsolutePath, long sigFileCRC32, LocalNSExAttribute localExAttr)
		{
			this.path = path;
			this.version = version;
			this.dir = dir;
			sha256HashBase64 = hashBase64;
			this.size = size;
			this.mtime = mtime;
			this.ctime = ctime;
			this.sigFileCRC32 = sigFileCRC32;
			this.sigFileAbsolutePath = sigFileAbsolutePath;
			this.localExAttr = localExAttr;
		}

		public RenleniaPath Path {
			get {
				return path;
			}
		}

		public bool Dir {
			get {
				return dir;
			}
		}

		public string SHA256HashBase64 {
			get {
				return sha256HashBase64;
			}
		}

		public long Size {
			get {
				return size;
			}
		}

		public long ModifiedTime {
			get {
				return mtime;
			}
		}

		public long CreateTime {
			get {
				return ctime;
			}
		}

		public long Version {
			get {
				return version;
			}
		}

		public string SigFileAbsolutePath {
			get {
				return sigFileAbsolutePath;
			}
		}

		/// <summary>
		/// Drops the directory prefix and one separator character. With a directory of C:\sig,
		/// C:\sig\a\b.sig yields a\b.sig.
		/// </summary>
		public string SigFileRelativePath {
			get {
				if (sigFileAbsolutePath == null) {
					return null;
				}
				string pathPref = DirectoryUtils.PATH_RDIFF_SIG_DIR;
				return sigFileAbsolutePath.Substring(pathPref.Length + 1);
			}
		}

		public long SigFileCRC32 {
			get {
				return sigFileCRC32;
			}
		}

		public LocalNSExAttribute LocalExAttr {
			get {
				return localExAttr;
			}
		}

		/// <summary>
		/// Without server attributes, and for directories, this is false. Otherwise it is true when
		/// sizes differ, or when the server hash is present and differs. Equal sizes with a null
		/// server hash give false.
		/// </summary>
		public bool IsServerObjectDiffernt {
			get {
				if (localExAttr == null) {
					return false;
				}

				if (Dir) {
					return false;
				}

				return localExAttr.ServerSize != Size || ((localExAttr.ServerSHA256HashBase64) != null && !(localExAttr.ServerSHA256HashBase64.Equals(SHA256HashBase64)));
			}
		}

		/// <summary>
		/// Directories only need to exist. For files, a missing path fails the fingerprint's
		/// existence check instead of returning false.
		/// </summary>
		public bool IsSame(string path)
		{
			if (dir) {
				return System.IO.Directory.Exists(path);
			} else {
				return IsSame(new FileFingerprint(path));
			}
		}

		/// <summary>
		/// A match needs identical tick values for both timestamps and an identical size. The hash
		/// is not read, so content is not verified.
		/// </summary>
		public bool IsSame(FileFingerprint fileInfo)
		{
			if (dir) {
				return false;
			}
			return fileInfo.LastWriteTimeUTCTicks == mtime && fileInfo.CreateTimeUTCTicks == ctime && fileInfo.Size == size;
		}

		public override string ToString()
		{
			return string.Format("RenleniaObject: [path: {0}], [version: {1}][dir: {2}][sha256HashBase64: {3}][mtime: {4}][ctime: {5}][size: {6}][sigFileAbsolutePath: {7}][sigFileCRC32: {8}],[localExAttr: {9}]",
				path, Version, Dir, SHA256HashBase64, ModifiedTime, CreateTime, Size, SigFileAbsolutePath, SigFileCRC32, localExAttr == null ? "NULL" : localExAttr.ToString());
		}

		public override bool Equals(Object obj)
		{
			bool eq = false;
			RenleniaObject other;
			if (obj is RenleniaObject) {
				other = (RenleniaObject)obj;

				// Creation time is compared first, so most unequal objects return before the other
				// fields are read.
				if (!(other.CreateTime == CreateTime)) {
					return eq;
				}

				if (other.Dir.Equals(Dir) && other.ModifiedTime == ModifiedTime && other.path.Equals(this.path)
				       && other.Size == Size && other.Version == Version) {

					// Hashes count as equal when both are null or when the other's hash string
					// equals this one.
					if ((other.SHA256HashBase64 == null && sha256HashBase64 == null) ||
					    (other.SHA256HashBase64.Equals(SHA256HashBase64)))
						eq = true;
				}
			}
			return eq;
		}

		/// <summary>
		/// Folds each long into an int by XOR-ing its high and low 32 bits, and encodes the flag as
		/// 1231 or 1237. The hash is skipped when null, which keeps the fields in line with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			int prime = 31;
			int result = 1;
			result = prime * result + (int)(CreateTime ^ (CreateTime >> 32));
			result = prime * result + (int)(ModifiedTime ^ (ModifiedTime >> 32));
			result = prime * result + (Dir ? 1231 : 1237);
			result = prime * result + (path.GetHashCode());
			result = prime * result + (int)(Size ^ (Size >> 32));
			result = prime * result + (int)(Version ^ (Version >> 32));
			if (SHA256HashBase64 != null) {
				result = prime * result + (SHA256HashBase64.GetHashCode());
			}
			return result;
		}
	}
}
