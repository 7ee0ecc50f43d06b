/*
 * Numbers four file actions explicitly from one, so no member equals zero.
 */
namespace Renlenia.NamespaceExt.CopyHook
{
    public enum FileOperation
    {
        Move = 1,
        Copy = 2,
        Delete = 3,
        Rename = 4
    }
}
