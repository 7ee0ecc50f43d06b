/*
 * Keeps an object's original size, its original hash string and a modification time, and
 * serializes only those three private fields to JSON because the class uses opt-in member
 * serialization.
 */
using Newtonsoft.Json;
using SyvoNor.Utils;
namespace SolsaTec.Connection {
  [JsonObject(MemberSerialization=MemberSerialization.OptIn)]
  public class ExAttribute {
    [JsonProperty]
    private long origSize;
    [JsonProperty]
    private string origHash;
    [JsonProperty]
    private long mtime;

    public ExAttribute() {}
    /// <summary>
    /// Builds a record with a modification time only: size 0 and a null hash, so IsOrigObjectSet is
    /// false.
    /// </summary>
    public ExAttribute(long mtime) : this(0, null, mtime) {}
    public ExAttribute(long origSize, string origSHA256HashBase64, long mtime) {
      // A negative mtime is rejected, while origSize and the hash are not checked.
      Preconditions.CheckArgument(mtime >= 0);
      this.origSize = origSize;
      this.origHash = origSHA256HashBase64;
      this.mtime = mtime;
    }
        public long OrigSize {
            get { return origSize; }
        }
        public string OrigSHA256HashBase64 {
            get { return origHash; }
        }
        public long ModifiedTime {
            get { return mtime; }
        }
        public bool IsOrigObjectSet {
            // Needs both a non-null hash and a size above zero, so a zero-length original counts
            // as not set.
            get { return origHash != null && origSize > 0; }
        }
    }
}
