/*
 * IOException for a file that anti-virus software deleted or quarantined. A message passed to the
 * two-argument constructor replaces the fixed text that Message reports.
 */
using System;
using System.IO;

namespace SolsaTec.Common
{
    public class VirusDetectedException : IOException
    {
        /// <summary>
        /// The message
        /// </summary>
        private readonly String _msg;

        /// <summary>
        /// MESSAGE
        /// </summary>
        private const String MESSAGE = "The file is deleted or quarantined by "
                                       + "anti-virus software";

        /// <summary>
        /// Constructor
        /// </summary>
        public VirusDetectedException()
            : base("The file is deleted or quarantined by anti-virus software"
            )
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="e">Exception</param>
        public VirusDetectedException(String msg, Exception e) :
            base("The file is deleted or quarantined by anti-virus software")
        {
            this._msg = msg;
        }

        /// <summary>
        /// Overrided message property
        /// </summary>
        public override String Message
        {
            get
            {
                // When no message was given, or null was passed, the fixed base text is returned.
                return this._msg ?? base.Message;
            }
        }
    }
}
