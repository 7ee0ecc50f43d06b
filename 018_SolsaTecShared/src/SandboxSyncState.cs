/*
 * Lists the sync states; NotSynced is value 0, so an unset field reads as not synced.
 */
namespace Renlenia.Common
{
    public enum SandboxSyncState
    {
        NotSynced,
        SyncedToDisk,
        SyncPlaceholder
    }
}
