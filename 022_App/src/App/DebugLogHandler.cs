/*
 * Delegate type for a callback that receives a debug log message.
 */
#nullable disable
namespace App;

internal delegate void DebugLogHandler(string msg);
