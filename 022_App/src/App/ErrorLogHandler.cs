/*
 * Delegate type for a callback that receives an error log message.
 */
#nullable disable
namespace App;

internal delegate void ErrorLogHandler(string msg);
