/*
 * States a synced folder can report, with Unknown as default.
 */
namespace SolsaTec.Wpf
{
    public enum SyncFolderState
    {
        Unknown,
        Placeholder,
        UpToDate,
        Syncing,
        Locked,
        ReadOnly
    }
}
