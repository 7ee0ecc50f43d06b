/*
 * Signals that syncing stopped because the user paused it; the parameterless constructor supplies
 * a fixed message.
 */
using System;

namespace SolsaTec.Common {
  public class SyncPausedException : Exception {
    private const string EXCEPTION_MESSAGE = "User just paused sync";
    public SyncPausedException() : base(EXCEPTION_MESSAGE) {}
    public SyncPausedException(string msg, Exception e) : base(msg, e) {}
  }
}
