/*
 * Wraps one sandbox as a selectable row that shows its name, creator and permission text and works
 * out where it would be synced locally. Setting ParentDirectory derives a unique LocalPath. The
 * LocalPath setter moves this item's entry in the set it shares with sibling rows and re-runs the
 * duplicate and forbidden checks. Apply then writes LocalPath back to the sandbox.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SolsaTec.Wpf.Models;
using Renlenia.Common;
using SolsaTec.Common;
using SyvoNor.Utils;
using Pri.LongPath;
using Strings = SolsaTec.Resources.Strings;

#endregion

namespace SolsaTec.Wpf.ViewModels.Dialogs.NotifyNewSyncFolder;

public class NewSyncFolderItem : SelectableItem<SandboxInfo>
{
    /// <summary>
    /// Values are delegates, so each resource string is read when Permission is evaluated, not when
    /// the type is initialized.
    /// </summary>
    private static readonly ReadOnlyDictionary<SandboxACL.Caps, Func<string>>
        DisplayPermission =
            new ReadOnlyDictionary<SandboxACL.Caps, Func<string>>
                (new Dictionary<SandboxACL.Caps, Func<string>>
                 {
                     {
                         SandboxACL.Caps.MANAGER, () => Strings.MANAGER
                     },
                     {
                         SandboxACL.Caps.READ_WRITE_PRIVATE, () => Strings.READ_WRITE
                     },
                     {
                         SandboxACL.Caps.READ_ONLY, () => Strings.READONLY
                     },
                     {
                         SandboxACL.Caps.WRITE_ONLY, () => Strings.WRITEONLY
                     },
                     {
                         SandboxACL.Caps.PREVIEW_ONLY, () => Strings.PREVIEW_ONLY
                     }
                 });

    /// <summary>
    /// Shared with every sibling item; it holds each item's current LocalPath in lower case.
    /// </summary>
    private readonly HashSet<string> _existedLocalPathHashSet;

    private string _localPath;
    private string _parentDirectory;

    private bool _isDuplicateFolderName;

    private bool _isForbidden;
    public NewSyncFolderItem(SandboxInfo source,
                             HashSet<string> existedLocalPathHashSet) : base(source)
    {
        FolderName              = source.Name;
        Creator                 = Source.OwnerNick;
        _existedLocalPathHashSet = existedLocalPathHashSet;
    }

    #region DisplayProperty
    public string FolderName { get; }
    public string Creator { get; }

    public string Permission
    {
        get
        {
            // Owners always see the owner label, whatever their caps. Non-owners whose caps are
            // not in the table see the unknown label.
            if (!Source.IsOwner)
            {
                return DisplayPermission.TryGetValue(Source.Caps, out var value)
                           ? value()
                           : Strings.UNKNOWN;
            }

            return Strings.OWNER;
        }
    }

    public string ForbiddenTip { get; private set; }

    public bool IsDuplicateFolderName
    {
        get { return _isDuplicateFolderName; }
        private set { SetProperty(ref _isDuplicateFolderName, value); }
    }

    public bool IsForbidden
    {
        get
        {
            return _isForbidden;
        }
        set
        {
            SetProperty(ref _isForbidden, value);
        }
    }

    public string ParentDirectory
    {
        get => _parentDirectory;
        set
        {
            // LocalPath is recomputed only when the parent directory actually changes.
            if (SetProperty(ref _parentDirectory, value))
            {
                LocalPath = CalculateLocalPath();
            }
        }
    }

    public string LocalPath
    {
        get => _localPath;
        set
        {
            var oldValue = _localPath;
            // Nothing happens, and the shared set is untouched, when the path is unchanged.
            if (!SetProperty(ref _localPath, value))
            {
                return;
            }
            // The previous path is released so that sibling items may take it.
            if (oldValue != null)
            {
                _existedLocalPathHashSet.Remove(oldValue.ToLowerInvariant());
            }
            IsDuplicateFolderName = IsDuplicateFolderNameCheck();
            var (isForbidden, tips) = IsForbiddenCheck();
            IsForbidden   = isForbidden;
            ForbiddenTip = tips;
            // The new path is registered only after the duplicate check, because adding it earlier
            // would make the item always match its own entry. For example, setting D:\Sync\Docs
            // while a sibling holds d:\sync\docs marks this item as a duplicate.
            if (_localPath != null)
            {
                _existedLocalPathHashSet.Add(value.ToLowerInvariant());
            }
        }
    }

    public bool CanRead
    {
        get => SandboxACL.HasReadCap(Source.Caps);
    }

    #endregion       DisplayProperty

    /// <summary>
    /// Expects ParentDirectory to have been set; otherwise LocalPath is null.
    /// </summary>
    public void Apply()
    {
        Source.SetSyncLocation(LocalPath!);
    }

    #region 解决冲突

    /// <summary>
    ///     如果这个路径已经在 <see cref="_existedLocalPathHashSet" /> 中 或者 这个路径不被支持，则这个路径不可用
    /// </summary>
    /// <returns></returns>
    private bool IsDuplicateFolderNameCheck()
    {
        if (LocalPath == null)
        {
            return false;
        }
        // Lower-casing makes the comparison case-insensitive, matching how entries are stored.
        if (_existedLocalPathHashSet.Contains(LocalPath.ToLowerInvariant()))
        {
            return true;
        }
        // An unsupported path is reported through the same flag as a taken one.
        return !IOUtils.IsPathSupported(LocalPath);
    }

    private (bool isForbidden, string tips) IsForbiddenCheck()
    {
        if (LocalPath == null)
        {
            return (false, string.Empty);
        }

        var (state, tips) =
            IOUtils.IsForbidden(LocalPath, PathChecker.Instance);

        // Any non-default state from IOUtils.IsForbidden counts as forbidden, and the tips text is
        // passed through unchanged.
        return (state != default, tips);
    }

    private string CalculateLocalPath()
    {
        if (!string.IsNullOrEmpty(ParentDirectory))
        {
            // Example: parent D:\Sync and FolderName Docs give the candidate D:\Sync\Docs. The
            // predicate tells GetUniqueNewFolderPath which candidates are already claimed in the
            // shared set, compared in lower case.
            return DirectoryUtils.GetUniqueNewFolderPath(Path.Combine(ParentDirectory, FolderName),
                                                         path => _existedLocalPathHashSet.Contains(path.ToLowerInvariant()));
        }

        // A null or empty parent yields null, which clears both flags and frees the item's old
        // path.
        return null;
    }
    #endregion
}
