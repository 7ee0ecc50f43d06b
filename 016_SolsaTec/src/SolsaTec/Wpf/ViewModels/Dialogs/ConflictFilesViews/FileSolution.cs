/*
 * Two choices for resolving conflicting files; KeepLatestVersion is default zero.
 */
namespace SolsaTec.Wpf.ViewModels.Dialogs.ConflictFilesViews {
    public enum FileSolution {
        KeepLatestVersion,
        KeepFilesWithoutConflictWord
    }
}
