/*
 * String labels for three item kinds: file, folder and sandbox.
 */
namespace Renlenia.NamespaceExt
{
    public class ItemTypeConstants
    {
        public const string File = "File";

        public const string Folder = "Folder";

        public const string Sandbox = "Sandbox";
    }
}
