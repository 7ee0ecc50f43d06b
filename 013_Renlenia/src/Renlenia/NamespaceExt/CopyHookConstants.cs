/*
 * Fixed name and description strings for the folder copy hook handler.
 */
namespace Renlenia.NamespaceExt
{
    public class CopyHookConstants
    {
        public const string CopyHookName = "RenleniaCopyHook";

        public const string CopyHookDescription = "Renlenia Folder Copy Hook Handler";
    }
}
