/*
 * Values follow alphabetical order, so numeric comparison doesn't rank severity.
 */
namespace SolsaTec.Badge.DebugTool.Logging
{
    public enum LogLevel
    {
        Debug, Error, Fatal, Info, Warning
    }
}
