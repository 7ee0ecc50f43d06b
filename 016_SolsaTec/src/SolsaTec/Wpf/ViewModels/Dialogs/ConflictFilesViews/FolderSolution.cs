/*
 * Two choices for conflicting folders; Merge is value zero, the default.
 */
namespace SolsaTec.Wpf.ViewModels.Dialogs.ConflictFilesViews {
    public enum FolderSolution {
        Merge,
        Delete
    }
}
