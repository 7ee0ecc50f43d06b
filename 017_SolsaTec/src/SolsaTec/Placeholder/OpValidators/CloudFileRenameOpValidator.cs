/*
 * Decides whether a rename or move reported by the cloud-files callback may proceed, returning
 * STATUS_SUCCESS to allow it or a fixed failure status to refuse it, usually after showing an
 * error notification. Cheap checks come first: they allow the app's own process, garbage sources,
 * moves into the recycle bin, and Explorer directory moves when the copy hook is supported. If the
 * source lies in an initialised sandbox, the code then checks, in order, unpopulated directories,
 * the sandbox root, delete rights, leaving a shared sandbox and sub-files locked by others.
 * Finally, shortcut sources outside a sandbox and read-only destinations are checked for every
 * call that gets that far.
 */
using static Renlenia.StorageProvider.CfApi;
using log4net;
using System;
using Renlenia.StorageProvider;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Exceptions;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using Downstream;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Placeholder.OpValidators {
  public class CloudFileRenameOpValidator : CloudFileOpValidatorBase {
    private static readonly ILog log = LogManager.GetLogger(typeof(CloudFileRenameOpValidator));

    /// <summary>
    /// renameFlags supplies the directory bit and the two in-scope bits. The first check below that
    /// returns decides the result.
    /// </summary>
    public static int GetRenameOpCompletionStatus(string processName,
                                                  string srcPath,
                                                  string destPath,
                                                  byte[] fileIdentity,
                                                  CF_CALLBACK_RENAME_FLAGS renameFlags) {
      if (SolsaTecProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase)) {
        return NTSTATUS.STATUS_SUCCESS;
      }

      // 一些破坏性的操作需要取消掉，在这种情况下一般不会走到这一步
      // 这里是最后防守一条
      if (RenleniaPathHelper.IsGarbageFSObject(srcPath)) {
        return NTSTATUS.STATUS_SUCCESS;
      }

      // 是否是文件夹
      var isDir = renameFlags.HasFlag(CF_CALLBACK_RENAME_FLAGS.CF_CALLBACK_RENAME_FLAG_IS_DIRECTORY);

      // Because the path is upper-cased before the substring test, a destination such as
      // d:\$recycle.bin\S-1\x matches and is allowed before any sandbox rule runs.
      if (destPath.ToUpperInvariant().Contains("$RECYCLE.BIN\\")) {
        return NTSTATUS.STATUS_SUCCESS;
      }

      var isExplorer = ExplorerProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase);
      if (isExplorer && isDir && CloudFileUtils.IsStorageProviderCopyHookSupported) {
        return NTSTATUS.STATUS_SUCCESS;
      }

      // Both scope flags must be set, so a move from inside the scope to outside it counts as not
      // in scope.
      var isInSyncScope = renameFlags.HasFlag(CF_CALLBACK_RENAME_FLAGS.CF_CALLBACK_RENAME_FLAG_SOURCE_IN_SCOPE) &&
                          renameFlags.HasFlag(CF_CALLBACK_RENAME_FLAGS.CF_CALLBACK_RENAME_FLAG_TARGET_IN_SCOPE);
      // This is true when both parent folders match ignoring case. C:\A\x to C:\a\y is a rename,
      // while C:\A\x to C:\B\x is a move. The value only chooses the notification texts.
      var isRenaming = Path.GetDirectoryName(srcPath).Equals(Path.GetDirectoryName(destPath), StringComparison.OrdinalIgnoreCase);

      // Both contexts are resolved up front because several later branches read destSandboxCtx.
      // Either one may be null.
      var srcSandboxCtx = SandboxRegistry.Instance.GetSandboxContext(srcPath);
      var destSandboxCtx = SandboxRegistry.Instance.GetSandboxContext(destPath);

      if (srcSandboxCtx != null) {
        if (srcSandboxCtx.InitFinished) {
          var srcNsPath = RenleniaPath.FromAbsolutePath(srcSandboxCtx.Name, srcPath);

          var isRoot = srcNsPath.IsRoot;
          

          // With AtomicDirMove set, the unpopulated-directory rule applies only to in-scope
          // directory moves between two different initialised sandboxes. Without it, the rule
          // applies to any in-scope directory rename or move, even within a single sandbox.
          if (UserSession.GetCurrent().AtomicDirMove) {
            if (destSandboxCtx != null && destSandboxCtx.InitFinished) {
              var srcSandboxId = srcSandboxCtx.Name.ID;
              var dstSandboxId = destSandboxCtx.Name.ID;

              var isCrossSandboxMoving = dstSandboxId.Equals(srcSandboxId) == false;
              if (isCrossSandboxMoving && isDir && isInSyncScope) {
                // The move is refused if the source directory itself is pending population or has
                // unpopulated or populating objects beneath it.
                if (CloudFileUtils.IsOnDemandPopulationDir(srcPath) ||
                    ContainsOnDemandPopulationDir(srcNsPath)) { // 挪动的源头中是否存在需要OD填充的文件
                  RenleniaInteractor.Ui.AsyncShowNotification(System.Windows.Forms.ToolTipIcon.Error, 
                                                              StringResources.MOVE_OPERATION_FAILED,
                                                              StringResources.CANNOT_MOVE_UNPOPULATED_DIR);
                  log.Info("Cancelling request: [MOVE] [STATUS_CANNOT_MOVE_UNPOPULATED_DIR]");
                  return unchecked((int)0xC000CF18);
                }
              }
            }
          } else if (isInSyncScope && isDir) {
            if (CloudFileUtils.IsOnDemandPopulationDir(srcPath) ||
                ContainsOnDemandPopulationDir(srcNsPath)) { // 挪动的源头中是否存在需要OD填充的文件
              RenleniaInteractor.Ui.AsyncShowNotification(System.Windows.Forms.ToolTipIcon.Error,
                                                          isRenaming ? StringResources.RENAME_OPERATION_FAILED : StringResources.MOVE_OPERATION_FAILED,
                                                          isRenaming ? StringResources.CANNOT_RENAME_UNPOPULATED_DIR : StringResources.CANNOT_MOVE_UNPOPULATED_DIR);
              log.Info("Cancelling request: [RENAME/MOVE] [ERROR_DIR_NOT_EMPTY]");
              return unchecked((int)0xC000CF18);
            }
          }

          // The root is protected here only when the sandbox IsPlaceholder. Other roots continue
          // to the delete-rights check below, which still refuses Explorer moves of a root the
          // sandbox cannot delete recursively.
          if (isRoot && srcSandboxCtx.IsPlaceholder) {
            RenleniaInteractor.Ui.AsyncShowNotification(System.Windows.Forms.ToolTipIcon.Error,
                                                        isRenaming ? StringResources.RENAME_OPERATION_FAILED : StringResources.MOVE_OPERATION_FAILED,
                                                        StringResources.YOU_CANNOT_RENAME_OR_MOVE_ROOT_SANDBOX_FOLDER);
            log.Info("Cancelling request: [RENAME/MOVE Root] [STATUS_CANNOT_RENAME]");
            return unchecked((int)0xC000CF18);
          }

          // 如果试图对同Share的文件夹调用 movefileex API，提示错误
          if (isExplorer && !srcSandboxCtx.CanDeleteDirectoryRecursively(srcNsPath) &&
              (isRoot || RenleniaObjectDAO.GetObject(srcNsPath) != null)) {
            var srcParentName = Path.GetFileName(Path.GetDirectoryName(srcPath));
            RenleniaInteractor.Ui.AsyncShowNotification(System.Windows.Forms.ToolTipIcon.Error,
                                                        isRenaming ? StringResources.RENAME_OPERATION_FAILED : StringResources.MOVE_OPERATION_FAILED,
                                                        isRoot ? StringResources.YOU_CANNOT_RENAME_OR_MOVE_ROOT_SANDBOX_FOLDER : string.Format(StringResources.YOU_DONT_HAVE_WRITE_ACCESS_TO_SRC_DIR, srcParentName));
            log.Info($"Cancelling request: [RENAME/MOVE] [{isRoot}] [{srcParentName}] [STATUS_CANNOT_RENAME/MOVE]");
            return unchecked((int)0xC000CF18);
          }

          // 移出共享文件夹时弹提醒框
          if (isDir && !isRenaming && isExplorer) {
            if (IsPathInSharedSandboxRoots(srcPath, srcSandboxCtx) &&
                !IsPathInSharedSandboxRoots(destPath, destSandboxCtx)) {
              var result = RenleniaInteractor.Ui.WpfController.ShowMessageBox(StringResources.MESSAGE_BOX_TEXT_DETECT_MOVING_OUT_OF_SYNC_FOLDER,
                                                                    StringResources.MESSAGE_BOX_CAPTION_MOVING_FILE_OR_FOLDER,
                                                                    System.Windows.MessageBoxButton.YesNo,
                                                                    Renlenia.Common.MessageLevel.WARN);
              switch (result) {
                case System.Windows.MessageBoxResult.Yes:
                  return NTSTATUS.STATUS_SUCCESS;
                case System.Windows.MessageBoxResult.No:
                  return unchecked((int)0xC000CF18);
              }
            }
          }

          // [Check][Rename]：存在子目录被其他客户端锁定的情况下，禁止重命名/移动
          if (srcSandboxCtx.HasSubFilesLockedByOther(srcNsPath)) {
            RenleniaInteractor.Ui.AsyncShowNotification(System.Windows.Forms.ToolTipIcon.Error,
                                                        isRenaming ? StringResources.RENAME_OPERATION_FAILED : StringResources.MOVE_OPERATION_FAILED,
                                                        StringResources.FILE_LOCKED_BY_OTHERS_OR_ON_OTHRE_MACHINE);
            log.Info("Cancelling request: [RENAME/MOVE][FILE LOCKED] [STATUS_CANNOT_RENAME/MOVE]");
            return unchecked((int)0xC000CF18);
          }
        }
      }

      // 检查是否是 .lnk 快捷方式
      if (fileIdentity.Length != 0 && (srcSandboxCtx == null || !srcSandboxCtx.InitFinished)) {
        if (Path.GetExtension(srcPath).Equals(KnownSuffix.lnk, StringComparison.OrdinalIgnoreCase) &&
            File.Exists(srcPath)) {
          var sandboxId = BitConverter.ToInt64(fileIdentity, 0);
          var sndCtx = SandboxRegistry.Instance.GetContextByID(sandboxId);
          // An ID that matches no registered sandbox lets the operation continue to the
          // destination check.
          if (sndCtx != null) {
            RenleniaInteractor.Ui.AsyncShowNotification(System.Windows.Forms.ToolTipIcon.Error,
                                                        StringResources.RENAME_OPERATION_FAILED,
                                                        StringResources.YOU_CANNOT_RENAME_OR_MOVE_SHORTCUT_OF_SANDBOX_ROOT);
            log.Info("Cancelling request: [Shortcut RENAME/MOVE] [STATUS_CANNOT_RENAME]");
            return unchecked((int)0xC000CF18);
          }
        }
      }

      // 是否是向只读文件夹中移动或重命名
      if (destSandboxCtx != null && destSandboxCtx.InitFinished) {
        var dstNsPath = RenleniaPath.FromAbsolutePath(destSandboxCtx.Name, destPath);
        if (isExplorer && !destSandboxCtx.CanReadWriteAllSubObjects(dstNsPath)) {
          var dstParentName = Path.GetFileName(Path.GetDirectoryName(destPath));
          RenleniaInteractor.Ui.AsyncShowNotification(System.Windows.Forms.ToolTipIcon.Error,
                                                      isRenaming ? StringResources.RENAME_OPERATION_FAILED : StringResources.MOVE_OPERATION_FAILED,
                                                      string.Format(StringResources.YOU_DONT_HAVE_WRITE_ACCESS_TO_DEST_DIR, dstParentName));
          log.Info($"Cancelling request: [Rename/Move] [Read Only Dir\"{dstParentName}\"] [STATUS_CANNOT_RENAME/MOVE]");
          return unchecked((int)0xC000CF18);
        }
      }

      return NTSTATUS.STATUS_SUCCESS;
    }
  }
}
