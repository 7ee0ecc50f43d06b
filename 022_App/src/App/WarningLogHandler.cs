/*
 * Delegate type for a callback that receives a warning log message.
 */
#nullable disable
namespace App;

internal delegate void WarningLogHandler(string msg);
