namespace Renlenia.Common
{
    /// <summary>
    /// The Explorer namespace extension (013, assembly Renlenia.ShellNamespace).
    /// </summary>
    public static class NamespaceExtension
    {
        /// <summary>
        /// File name of the extension's assembly, which the registration tool is given.
        /// </summary>
        public const string DllName = "Renlenia.ShellNamespace.dll";
    }

    /// <summary>
    /// Where the namespace extension's root is registered: per user, per machine, or pinned to the
    /// navigation pane.
    /// </summary>
    public enum NamespaceExtTarget
    {
        Hkcu,
        Hklm,
        NavigationPane
    }
}
