/*
 * Holds one log entry with its level, message and optional exception, and builds a display string
 * from them.
 */
using log4net.Core;
using System;

namespace SolsaTec.Badge.DebugTool
{
    public class BadgeLog
    {
        private Exception? exception;

        public BadgeLog(Level level, string msg,Exception? ex = null)
        {
            Level = level;
            Message = msg;
            Exception = ex;
        }

        public Level Level { get; set; }
        public string Message { get; set; }

        public Exception? Exception { get => exception;
            set {
                exception = value;
            }
        }

        public string UIMessage {
            get {
                if(Exception == null)
                {
                    return Message;
                }else
                {
                    // With an exception, the exception's ToString is appended after a colon, e.g.
                    // "Save failed:System.IO.IOException: ...".
                    return string.Format("{0}:{1}", Message, Exception);
                }
            }
        }
    }
}
