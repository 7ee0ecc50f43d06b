using System;

namespace PstBackupTool {
  /// <summary>A restore step that cannot run (Outlook still open); the message says why.</summary>
  public class StringLookupException : Exception {
    public StringLookupException(string message) : base(message) {
    }
  }
}
