/*
 * An IOException for a file that anti-virus software deleted or quarantined; a caller-supplied
 * message, when given, replaces the fixed one.
 */
using System;
using System.IO;

namespace SolsaTec.Common {
  public class VirusDetectedException : IOException
  {
    private const string EXCEPTION_MESSAGE = "The file is deleted or quarantined by anti-virus software";
    private readonly string _msg;

    public VirusDetectedException()
      : base(EXCEPTION_MESSAGE) {
    }
    public VirusDetectedException(string msg, Exception e)
      : base(EXCEPTION_MESSAGE) {
      _msg = msg;
    }

    /// <summary>
    /// With the parameterless constructor _msg stays null, so the fixed message is returned.
    /// </summary>
    public override string Message
    {
      get
      {
        return _msg ?? base.Message;
      }
    }
  }
}
