/*
 * Delegate type for a parameterless callback invoked on shutdown.
 */
#nullable disable
namespace App;

internal delegate void ShutdownHandler();
