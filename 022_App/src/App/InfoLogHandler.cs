/*
 * Delegate type for a callback that receives an informational log message.
 */
#nullable disable
namespace App;

internal delegate void InfoLogHandler(string msg);
