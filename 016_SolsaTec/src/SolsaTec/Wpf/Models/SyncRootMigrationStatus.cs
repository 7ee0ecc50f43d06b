/*
 * Three migration states numbered zero to two; Pending is default.
 */
namespace SolsaTec.Wpf.Models {
    public enum SyncRootMigrationStatus {
        Pending = 0,
        InProgress = 1,
        Completed = 2
    }
}
