namespace Renlenia.Common
{
    /// <summary>
    /// Severity of a message shown to the user; it picks the icon of the box or notification.
    /// The upper-case names are the older callers' names of the same levels.
    /// </summary>
    public enum MessageLevel
    {
        None,
        Info,
        Warning,
        Error,
        Question,

        INFO = Info,
        WARN = Warning,
        ERROR = Error,
        QUESTION = Question,
    }
}
