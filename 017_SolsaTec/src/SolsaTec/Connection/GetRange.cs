/*
 * Holds an immutable pair of long offsets that is checked once, at construction.
 */
using SyvoNor.Utils;

namespace SolsaTec.Connection
{
    public class GetRange
    {
        private readonly long _start;
        private readonly long _end;
        public GetRange(long start, long end)
        {
            // Requires 0 <= start < end, so (0, 0) and (-1, 5) are rejected while (0, 1) is
            // accepted.
            Preconditions.CheckArgument(start < end && start >= 0);
            _start = start;
            _end = end;
        }

        public long Start
        {
            get
            {
                return _start;
            }
        }
        public long End
        {
            get
            {
                return _end;
            }
        }
    }
}
