/*
 * Value-type pair of a host name and a URI scheme prefix, compared by ordinal, case-sensitive
 * equality of both fields. The constructor demands non-null values and a scheme ending in
 * Uri.SchemeDelimiter, yet Equals, GetHashCode and the operators tolerate null fields, which a
 * default-initialized struct has.
 */
using System;
using Downstream;
using SyvoNor.Utils;

namespace SolsaTec.Connection
{
    [CompilerHint]
    public struct EpServerInfo : IEquatable<EpServerInfo>
    {
        private readonly string hostName;
        private readonly string  protoScheme;

        public string HostName => hostName;

        public string ProtoScheme => protoScheme;

        public EpServerInfo(string hostName, string protoScheme)
        {
            string checkedHostName = Preconditions.CheckNotNull(hostName, StringPool.GetString(202128));
            string checkedProtoScheme = Preconditions.CheckNotNull(protoScheme, StringPool.GetString(202185));
            Preconditions.CheckArgument(protoScheme.EndsWith(Uri.SchemeDelimiter), StringPool.GetString(202236));
            this.hostName = hostName;
            
            this.protoScheme = protoScheme;
        }
        
        public override int GetHashCode() {
            int prime = 31;
            int result = 1;
            // Multiplying the seed with nothing added gives a fixed start of 31 before both fields
            // are mixed in; a null field contributes 0.
            result = prime * result;
            result = prime * result + ((HostName == null) ? 0 : HostName.GetHashCode());
            result = prime * result + ((protoScheme?.GetHashCode() ?? 0));
           
            return result;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is EpServerInfo))
            {
                return false;
            }

            var other = (EpServerInfo) obj;
            return Equals(other);
        }

        public override string ToString()
        {
            return StringPool.GetString(202090) + HostName + StringPool.GetString(202109) + ProtoScheme;
        }

        public bool Equals(EpServerInfo other)
        {
	        // Null matches only null; otherwise string.Equals compares ordinally, so hosts
	        // differing only in case are unequal.
	        if (HostName == null) {
		        if (other.HostName != null)
			        return false;
	        } else if (!HostName.Equals(other.HostName))
		        return false;

	        if (protoScheme == null) {
		        if (other.protoScheme != null)
			        return false;
	        } else if (!protoScheme.Equals(other.protoScheme))
		        return false;
	        return true;
        }

        public static bool operator ==(EpServerInfo left, EpServerInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(EpServerInfo left, EpServerInfo right)
        {
            return !(left == right);
        }
    }
}
