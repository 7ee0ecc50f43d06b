namespace Downstream
{
    /// <summary>
    ///     Win32 path forms the shell extensions send (ContextMenuPipeServer strips the long-path prefix).
    /// </summary>
    internal static class PathUtility
    {
        /// <summary>
        ///     Prefix of a Win32 extended-length path, e.g. \\?\C:\folder (4 characters).
        /// </summary>
        internal const string WIN_LONG_PATH_PREFIX = @"\\?\";
    }
}
