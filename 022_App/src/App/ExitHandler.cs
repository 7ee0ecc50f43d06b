/*
 * Delegate type for a parameterless callback invoked on exit.
 */
#nullable disable
namespace App;

internal delegate void ExitHandler();
