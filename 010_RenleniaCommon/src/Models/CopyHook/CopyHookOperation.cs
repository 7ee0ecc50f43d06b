namespace Renlenia.Common.Models.CopyHook
{
    /// <summary>
    /// The shell operation a copy hook is asked to allow on a synced item.
    /// </summary>
    public enum CopyHookOperation
    {
        Move,
        Rename,
        Delete
    }
}
