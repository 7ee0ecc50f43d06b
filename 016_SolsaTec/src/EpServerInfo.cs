/*
 * Holds an immutable host name and scheme pair that is compared by value, so it can be tested for
 * equality or used as a key.
 */
using System;
using SyvoNor.Utils;

namespace
   SolsaTec.Connection {
    public struct EpServerInfo {
        private readonly String hostName;
        private readonly String scheme;

        public EpServerInfo(String hostName, String protoScheme) {
            this.hostName = Preconditions.CheckNotNull(hostName, "cannot be null");
            this.scheme = Preconditions.CheckNotNull(protoScheme, "cnanot be null");
            Preconditions.CheckArgument(protoScheme.EndsWith(Uri.SchemeDelimiter), "the scheme must end with the scheme delimiter");
        }

        public String HostName { get{ return this.hostName; } }
        public String ProtoScheme { get{ return this.scheme; } }

        /// <summary>
        /// default(EpServerInfo) skips the constructor and leaves both fields null, so hashing and
        /// Equals treat null as a value; two default instances are equal and hash to 31 * 31 = 961.
        /// </summary>
        public override int GetHashCode() {
            int prime = 31;
            int result = 1;
            result = prime * result + ((hostName == null) ? 0 : hostName.GetHashCode());
            result = prime * result + ((scheme == null) ? 0 : scheme.GetHashCode());
            return result;
        }

        /// <summary>
        /// Compares host, then scheme, with string.Equals, which is ordinal and case-sensitive, so
        /// "Example.com" and "example.com" differ.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is EpServerInfo))
                return false;
            EpServerInfo other = (EpServerInfo)obj;
            if (hostName == null) {
                if (other.hostName != null)
                    return false;
            } else if (!hostName.Equals(other.hostName))
                return false;
            if (scheme == null) {
                if (other.scheme != null)
                    return false;
            } else if (!scheme.Equals(other.scheme))
                return false;
            return true;
        }

        public override string ToString() {
            return "EpServer [hostName=" + hostName + ", scheme=" + scheme;
        }
    }
}
