namespace Renlenia.NamespaceExt
{
    /// <summary>
    /// Fixed shell-extension names, kept as compile-time constants shared by the copy hook handler.
    /// </summary>
    public class Constants
    {

        public const string CopyHookName = "RenleniaCopyHook";
        public const string CopyHookDescription = "Renlenia Folder Copy Hook Handler";
    }

}
