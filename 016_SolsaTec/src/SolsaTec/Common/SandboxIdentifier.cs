/*
 * Holds a non-negative sandbox id and a magic value that only this class can set, with a ToString
 * meant for logging.
 */
using SyvoNor.Utils;

namespace SolsaTec.Common
{
    public class SandboxIdentifier
    {
        public long ID { get; private set; }

        public long Magic { get; private set; }

        public SandboxIdentifier(long id, long magic)
        {
            // Negative ids are rejected; the magic value may be anything.
            Preconditions.CheckArgument(id >= 0);
            ID = id;
            Magic = magic;
        }

        public override string ToString()
        {
            return string.Format("SandboxIdentifier [id={0}, magic={1}]", ID, Magic);
        }
    }
}
