/*
 * Holds the dialog's list of newly shared sandboxes as selectable items. All items share one set
 * of lower-cased paths, so each item can see which local folders the others already claim. Callers
 * add sandboxes, then set a parent directory to give every item a local path, then call Apply to
 * commit the selected items.
 */
#region Using Directives

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolsaTec.Common;
using SyvoNor.Utils;
using Prism.Mvvm;

#endregion

namespace SolsaTec.Wpf.ViewModels.Dialogs.NotifyNewSyncFolder;

public class NewSyncFolderCollection : BindableBase
{
    /// <summary>
    /// Lower-cased local paths claimed by any item. The same instance is handed to every item, so
    /// duplicate checks span the whole list.
    /// </summary>
    private readonly HashSet<string> _hashSet = new();
    private ObservableCollection<NewSyncFolderItem> _sandboxInfos = new();

    public NewSyncFolderCollection(
        IEnumerable<SandboxInfo> sandboxInfos)
    {
        AddSandboxInfos(sandboxInfos);
    }

    public ObservableCollection<NewSyncFolderItem> SandboxInfos
    {
        get { return _sandboxInfos; }
        set { SetProperty(ref _sandboxInfos, value); }
    }

    /// <summary>
    /// On an empty list IsAllUnreadable is true and HasUnreadable is false.
    /// </summary>
    public bool IsAllUnreadable => SandboxInfos.All(c => !c.CanRead);
    public bool HasUnreadable => SandboxInfos.Any(c => !c.CanRead);

    internal IEnumerable<SandboxInfo> SelectedSandboxInfos =>
        SandboxInfos.Where(c => c.IsSelected)
                    .Select(c => c.Source);

    public void AddSandboxInfos(IEnumerable<SandboxInfo> sandboxInfos)
    {
        if (sandboxInfos == null)
        {
            return;
        }

        // Sandboxes whose id is already in the list are skipped, and new items start out selected.
        SandboxInfos.AddRange(
            sandboxInfos.Where(
                            c => SandboxInfos.All(c2 => c2.Source.SandboxId != c.SandboxId))
                        .Select(c => new NewSyncFolderItem(c, _hashSet)
                                     {
                                         IsSelected = true
                                     }));
        // isn't that weird to let developers to do RaisePropertyChanged themselves.
        RaisePropertyChanged(nameof(SandboxInfos));
        RaisePropertyChanged(nameof(SelectedSandboxInfos));
    }

    /// <summary>
    /// Each item recomputes its LocalPath in list order, so a later item sees the paths that
    /// earlier items have just registered in the shared set.
    /// </summary>
    public void SetParentDirectory(string parentDirectory)
    {
        SandboxInfos.ForEach(c => c.ParentDirectory = parentDirectory);
    }

    /// <summary>
    /// Only selected items whose sandbox id still appears in the main form's current sandbox list
    /// are committed. Once all of them have set their location, those marked for syncing to disk
    /// get an open notification for their local path.
    /// </summary>
    public void Apply()
    {
        var latestSndIds =
            new HashSet<long>(MainForm.Instance.SandboxInfos.Select(c => c.SandboxId));
        var newest = SandboxInfos.Where(c => c.IsSelected && latestSndIds.Contains(c.Source.SandboxId))
                                 .ToList();
        newest.ForEach(c => c.Apply());
        foreach (var syncToDisk in newest.Select(c => c.Source).Where(c => c.IsSyncToDisk))
        {
            IOUtils.NotifyOpenHandler(syncToDisk, syncToDisk.Sandbox.LocalAbsPath);
        }
    }
}
