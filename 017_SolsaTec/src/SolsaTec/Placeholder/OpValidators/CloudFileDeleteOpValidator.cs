/*
 * Decides whether a delete may go ahead, returning STATUS_SUCCESS to allow it or a fixed failure
 * status to refuse it. The checks run in order and the first match wins. Deletes by the app's own
 * process, of paths already gone, of garbage objects or of excluded items are allowed at once.
 * Inside an initialised sandbox, the root and Explorer directory deletes (when the copy hook is
 * supported) pass. Explorer deletes of recorded objects that the sandbox cannot delete recursively
 * are refused with a notification. Elsewhere, a .lnk file whose identity names a registered
 * sandbox is refused. The base class holds process names and path helpers shared with the rename
 * validator.
 */
using static Renlenia.StorageProvider.CfApi;
using log4net;
using SolsaTec.Common;
using SolsaTec.Exceptions;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using Renlenia.StorageProvider;
using SolsaTec.Context;
using SolsaTec.DAO;
using Downstream;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Placeholder.OpValidators {
  public class CloudFileDeleteOpValidator : CloudFileOpValidatorBase {
    private static readonly ILog log = LogManager.GetLogger(typeof(CloudFileDeleteOpValidator));

    /// <summary>
    /// Process names are compared case-insensitively with the constants. isDir matters only for the
    /// Explorer copy-hook case. fileIdentity is read only when the path is not in an initialised
    /// sandbox.
    /// </summary>
    public static int GetDeleteOpCompletionStatus(string processName,
                                                  bool isDir,
                                                  string targetPath,
                                                  byte[] fileIdentity) {
      if (SolsaTecProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase)) {
        return NTSTATUS.STATUS_SUCCESS;
      }

      // A path that no longer exists is allowed, so nothing below has to handle a missing target.
      if (!IOUtils.Exists(targetPath)) {
        return NTSTATUS.STATUS_SUCCESS;
      }

      if (RenleniaPathHelper.IsGarbageFSObject(targetPath)) {
        return NTSTATUS.STATUS_SUCCESS;
      }

      if (CloudFileService.IsItemExcluded(targetPath)) {
        return NTSTATUS.STATUS_SUCCESS;
      }

      // A sandbox that exists but has not finished initialising skips this whole block and falls
      // through to the shortcut check, not to an early success.
      var sndCtx = SandboxRegistry.Instance.GetSandboxContext(targetPath);
      if (sndCtx != null) {
        if (sndCtx.InitFinished) {
          var nsPath = RenleniaPath.FromAbsolutePath(sndCtx.Name, targetPath);

          var isRoot = nsPath.IsRoot;
          // The parent folder name is computed before the root check but is used only in the
          // refusal notification.
          var targetParentName = Path.GetFileName(Path.GetDirectoryName(targetPath));
          if (isRoot) {
            return NTSTATUS.STATUS_SUCCESS;
          }

          var isExplorer = ExplorerProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase);
          if (isExplorer && isDir && CloudFileUtils.IsStorageProviderCopyHookSupported) {
            return NTSTATUS.STATUS_SUCCESS;
          }

          // 如果试图对同Share的文件夹调用 delete API，提示错误
          if (isExplorer &&
              !sndCtx.CanDeleteDirectoryRecursively(nsPath) &&
              RenleniaObjectDAO.GetObject(nsPath) != null) {
            // The refusal needs all three conditions: the caller is Explorer, the sandbox cannot
            // delete this path recursively, and the path has a database record. A path with no
            // record is allowed. The notification is shown asynchronously, so the status returns
            // without waiting on the UI.
            RenleniaInteractor.Ui.AsyncShowNotification(System.Windows.Forms.ToolTipIcon.Error,
                                                  StringResources.DELETE_OPERATION_FAILED,
                                                  string.Format(StringResources.YOU_DONT_HAVE_WRITE_ACCESS_TO_DIR, targetParentName));
            log.Info("Cancelling request: [DELETE] " + targetParentName + " [STATUS_CANNOT_DELETE]");
            return unchecked((int)0xC000CF18);
          }
          return NTSTATUS.STATUS_SUCCESS;
        }
      }

      // 检查是否是 .lnk 快捷方式
      if (fileIdentity.Length != 0) {
        if (Path.GetExtension(targetPath).Equals(KnownSuffix.lnk, StringComparison.OrdinalIgnoreCase) &&
            File.Exists(targetPath)) {
          Preconditions.CheckState(fileIdentity.Length != 0, "Identity is required in {0}", targetPath);
          var sandboxId = BitConverter.ToInt64(fileIdentity, 0);
          // Only an ID that resolves to a registered sandbox is refused. An unknown ID falls
          // through to success.
          sndCtx = SandboxRegistry.Instance.GetContextByID(sandboxId);
          if (sndCtx != null) {
            RenleniaInteractor.Ui.AsyncShowNotification(System.Windows.Forms.ToolTipIcon.Error,
                                                        StringResources.DELETE_OPERATION_FAILED,
                                                        StringResources.YOU_CANNOT_DELETE_SHORTCUT_OF_SANDBOX_ROOT);
            log.Info("Cancelling request: [DELETE] [STATUS_CANNOT_DELETE]");
            return unchecked((int)0xC000CF18);
          }
        }
      }

      return NTSTATUS.STATUS_SUCCESS;
    }
  }

  /// <summary>
  /// Shared constants and path helpers for the operation validators. The process names are matched
  /// case-insensitively by the callers shown here.
  /// </summary>
  public abstract class CloudFileOpValidatorBase {
    public const string SolsaTecProcessName = "SolsaTec.exe";
    public const string RenleniaCOMLocalServerProcessName = "Renlenia.COMLocalServer.exe";
    public const string RenleniaDirWalkerProcessName = "Renlenia.DirWalker.exe";
    public const string RenleniaUninstallCleanerProcessName = "UninstallCleaner.exe";

    public const string ExplorerProcessName = "explorer.exe";
    public const string SearchProtocolHostProcessName = "SearchProtocolHost.exe";
    public const string WindowsDefenderProcessName = "MsMpEng.exe";

    public static readonly string[] FileLockOnOpenProcessNameWhiteList = {
      "SearchProtocolHost.exe",
      "SearchFilterHost.exe",
      "SearchIndexer.exe",
      "MsMpEng.exe",
      "SysmonForNTFS.exe",
      "TrellixHIPSEDPAgent.exe",
      "ir_agent.exe",
      "wpsksalive.exe",
      "wpscloudsvr.exe",
      "WpsFileUploadExtProcess.exe",
      "PresentationHost.exe",
      "CrashReportClient.exe"
    };

    /// <summary>
    /// This list is built from the four constants above plus two more names, so changing one of
    /// those constants also changes this list.
    /// </summary>
    public static readonly string[] FileOnOpenProcessNameIgnoreList = {
      SolsaTecProcessName,
      RenleniaCOMLocalServerProcessName,
      RenleniaDirWalkerProcessName,
      RenleniaUninstallCleanerProcessName,
      "winbackup.exe",
      "WmiPrvSe.exe"
    };

    /// <summary>
    /// Returns false for a null or private context. Otherwise the path must lie under the sandbox's
    /// local absolute root: for a shared sandbox at C:\S, the path C:\S\a\b returns true.
    /// </summary>
    public static bool IsPathInSharedSandboxRoots(string path, NSSandboxContext sndCtx) {
      if (sndCtx == null || sndCtx.IsPrivate) {
        return false;
      }
      return DirectoryUtils.IsDescendant(sndCtx.Name.LocalAbsPath, path, true);
    }

    /// <summary>
    /// 检查 RenleniaPath 下是否存在需要OD填充的文件，
    /// 如果是，true，文件夹是不可重命名的
    /// </summary>
    public static bool ContainsOnDemandPopulationDir(RenleniaPath path) {
      // When the feature flag is off, the result is false without any database query. When it is
      // on, the directory must exist on disk and have at least one unpopulated or currently
      // populating sub-object.
      if (!CloudFileUtils.IsOnDemandPopulationEnabled) {
        return false;
      }
      // 文件夹下的子文件
      return Directory.Exists(path.ToAbsolutePath()) &&
             (RenleniaObjectDAO.HasUnpopulatedSubObjects(path) ||
              OnDemandPopulationDAO.HasPopulatingSubObjects(path));
    }
  }
}
