/*
 * Two byte-flag contracts: one tries setting a flag and flushes; the other sets, reads all flags
 * as a ulong, and flushes.
 */
using log4net;

namespace App.Resources {
  internal interface IFlagWriter
  {
    bool TrySetFlag(byte flag);
    void Flush(ulong value);

    void Flush();
  }
}

namespace App.Resources {
  internal interface IFlagAccessor
  {
    void SetFlag(byte flag);

    ulong GetFlags();

    void Flush();
  }
}
