/*
 * Exposes a bindable snapshot of sync progress, polled from the NSSandbox and SyncStatusReporter
 * singletons. Update copies speed, current file and byte counts into settable properties and
 * rebuilds the locked-file list, then raises notifications for the derived flags. Those flags and
 * RemainingTime are computed on read, so bound views only see new values after Update raises their
 * names.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SolsaTec.Commands;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.GUI;
using Prism.Mvvm;

namespace SolsaTec.Wpf.Models;

public class SyncStatusInfo : BindableBase
{
    /// <summary>
    /// Zero marks the analysis phase; a positive speed on a non-folder file counts as transferring.
    /// </summary>
    public long AverageSpeed { get; private set => SetProperty(ref field, value); }
    public long TotalSize { get; private set => SetProperty(ref field, value); }
    public long CompletedSize { get; private set => SetProperty(ref field, value); }
    public long RemainingTime => SyncStatusReporter.Instance.CommandRemainingSeconds;
    public DisplayFileInfo? FileInfo { get; private set => SetProperty(ref field, value); }

    public ObservableCollection<LockedFileItem>? LockedFileCollection
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// 是否正在工作中
    /// </summary>
    public bool IsActive => NSSandbox.Instance.IsSyncing
                            && !string.IsNullOrEmpty(FileInfo?.FileName)
                            || HaveLockedFiles;

    /// <summary>
    /// 是否处于分析阶段
    /// </summary>
    public bool IsAnalyzing => IsActive && !IsPaused && (AverageSpeed == 0);

    /// <summary>
    /// 是否正在传输文件
    /// </summary>
    public bool IsTransferring => IsActive
                                  && !IsPaused
                                  && AverageSpeed > 0
                                  && FileInfo.FileType != FileType.Folder;

    public bool IsPaused => NSSandbox.Instance.IsPaused;

    /// <summary>
    /// A null collection counts as no locks. IsActive can be true through this property alone,
    /// since its &amp;&amp; pair binds tighter than ||.
    /// </summary>
    public bool HaveLockedFiles => SyncStatusReporter.Instance.Status.IconStatus == NotifyIconStatus.SYNCING
                                   && LockedFileCollection?.Any() == true;

    public void Update()
    {
        AverageSpeed = SyncStatusReporter.Instance.AvgTrafficSpeed;

        var currentCommand = NSSandbox.Instance.CurrentCommand;
        // With no current command, FileInfo and both sizes keep the values from the previous call.
        if (currentCommand is not null)
        {
            this.FileInfo = new DisplayFileInfo(currentCommand.RenleniaPath.ToAbsolutePath(), isLocal: false);
            // Only download and upload commands refresh the byte counts.
            switch (currentCommand)
            {
                case DownstreamObjectCommand:
                    TotalSize     = NSSandbox.Instance.CurrentDownloadTotalSize;
                    CompletedSize = NSSandbox.Instance.CurrentDownloadCompletedSize;
                    break;
                case UpstreamCommand:
                    TotalSize     = NSSandbox.Instance.CurrentUploadTotalSize;
                    CompletedSize = NSSandbox.Instance.CurrentUploadCompletedSize;
                    break;
            }
        }

        // Set before the notifications below because HaveLockedFiles, and through it IsActive,
        // read this collection.
        this.LockedFileCollection = GetLockedFiles();

        RaisePropertyChanged(nameof(HaveLockedFiles));
        RaisePropertyChanged(nameof(IsPaused));
        RaisePropertyChanged(nameof(IsActive));
        RaisePropertyChanged(nameof(IsAnalyzing));
        RaisePropertyChanged(nameof(IsTransferring));
        RaisePropertyChanged(nameof(RemainingTime));
    }

    /// <summary>
    /// Flattens each sandbox's lock map into items keeping only locks held by this machine; null
    /// sandboxes and null maps are skipped. One sandbox with three locks, one local, plus one with
    /// no map, yields one item.
    /// </summary>
    private static ObservableCollection<LockedFileItem> GetLockedFiles()
    {
        var lockedFiles = NSSandbox.AllSandboxes
                                   .Select(x => new {sandboxContext = x, lockInfos = x?.GetAllLockedFiles()})
                                   .Where(x => x.lockInfos != null)
                                   .SelectMany(x => x.lockInfos!, (X, kv) => new {X, kv})
                                   .Where(x => x.kv.Value.IsLockedByThisMachine())
                                   .Select(x => new LockedFileItem
                                               (
                                                   x.kv.Value,
                                                   x.X.sandboxContext.Name,
                                                   x.kv.Key
                                               ));
        return new ObservableCollection<LockedFileItem>(lockedFiles);
    }
}
