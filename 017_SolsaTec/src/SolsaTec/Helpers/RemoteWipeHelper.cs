using System;
using System.Threading.Tasks;
using log4net;
using Pri.LongPath;
using SolsaTec.Common;
using SyvoNor.Utils;

namespace SolsaTec.Helpers {
    public class RemoteWipeHelper {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(RemoteWipeHelper));
        
        public static bool IsWiped(string path) {
            if (string.IsNullOrEmpty(path)) {
                return false;
            }

            // A null or empty path is never treated as wiped. Any path ending in "_wiped" counts,
            // so "_remote_wiped" is already covered by the first test.
            return path.EndsWith("_wiped") || path.EndsWith("_remote_wiped");
        }

        /// <summary>
        /// Fire and forget: the task is never awaited, and WipeSandboxByEncryption catches the wipe
        /// failures itself and logs them. Argument exceptions from its precondition checks are not
        /// caught and stay inside the unobserved task.
        /// </summary>
        public static void WipeSandboxByEncryptionAsync(NSSandbox sandbox, byte[] remoteWipeKey, bool isPlaceholderSandbox) {
            var task = Task.Run(() => WipeSandboxByEncryption(sandbox, remoteWipeKey, isPlaceholderSandbox));
        }

        /// <summary>
        /// Fire and forget, like WipeSandboxByEncryptionAsync: a placeholder folder with content is
        /// renamed and moved to the conflicts root rather than recycled; an empty one goes to the
        /// recycle bin, with rename as the fallback.
        /// </summary>
        public static void RecyclePlaceholderSandboxAsync(NSSandbox sandbox) {
            var task = Task.Run(() => {
                if (DirectoryUtils.CalculateDirSize(sandbox.LocalAbsPath, DirectoryUtils.FilterOption.None) > 0L) {
                    string renamedPath;
                    if (IOUtils.TryRenameDirToDel(sandbox.LocalAbsPath, out renamedPath)) {
                        UserDataPathHelper.TryMoveDelDirToConflictsRoot(renamedPath);
                    }
                }
                else {
                    IOUtils.TryRecycleDirAndFallbackToRename(sandbox.LocalAbsPath);
                }
            });
        }

        private static void WipeDirByEncryptionAndRename(NSSandbox sandbox, byte[] remoteWipeKey) {
            var directoryInfo = new DirectoryInfo(sandbox.LocalAbsPath);
            // Records the sandbox ID inside the folder before it is encrypted and renamed, so the
            // wiped folder can still be matched to its sandbox.
            File.WriteAllBytes(Path.Combine(directoryInfo.FullName, "sandbox.txt"), StringUtils.StringToUTF8Bytes(sandbox.ID.ToString()));
            IOUtils.WipeDirByEncryptionRecursive(directoryInfo, remoteWipeKey);
            // The "_wiped" suffix is what IsWiped looks for; a unique path is requested so an
            // earlier wiped copy of the same folder is not collided with.
            var renamePath = DirectoryUtils.GetUniqueNewFolderPath(directoryInfo.FullName + "_wiped", null);
            directoryInfo.MoveTo(renamePath);
        }

        public static void WipeSandboxByEncryption(NSSandbox sandbox, byte[] remoteWipeKey, bool isPlaceholderSandbox) {
            NSSandbox sandbox2 = Preconditions.CheckNotNull<NSSandbox>(sandbox, "sandbox", Array.Empty<object>());
            // The key must be exactly 16 bytes; anything else, including null, is rejected before
            // any file is touched.
            Preconditions.CheckArgument(remoteWipeKey != null && remoteWipeKey.Length == 16, "Invalid remote wipe key", Array.Empty<object>());
            string localAbsPath = sandbox.LocalAbsPath;
            try {
                if (!Pri.LongPath.Directory.Exists(localAbsPath)) {
                    LOG.Warn("sandbox folder does not exists, no need to wipe " + localAbsPath);
                    return;
                }
            } catch (System.IO.IOException ex) {
                LOG.Info("failed to detect sanbox folder exist or not " + localAbsPath, ex);
                return;
            }

            if (isPlaceholderSandbox) {
                try {
                    LOG.Info(string.Format("Clean up directory content {0}", sandbox2));
                    WipeDirContents(localAbsPath, true, remoteWipeKey);
                    // Recycling or renaming is only attempted when the folder survived
                    // WipeDirContents, for example because a locked file kept it non-empty.
                    if (Pri.LongPath.Directory.Exists(localAbsPath)) {
                        IOUtils.TryRecycleDirAndFallbackToRename(localAbsPath);
                    }
                } catch (Exception ex) {
                    LOG.Info("[WipeSandboxByEncryption] Failed to wipe directory content " + localAbsPath + ", maybe others using these files & directories", ex);
                }

            } else {
                try {
                    LOG.Info(string.Format("Clean up directory {0}", sandbox2));
                    WipeDirByEncryptionAndRename(sandbox, remoteWipeKey);
                } catch (Exception ex) {
                    LOG.Warn("[WipeSandboxByEncryption] Failed to wipe directory content after cleaning " + localAbsPath + ", maybe others using these files & directories", ex);
                }

            }

            return;
        }

        private static void WipeDirContents(string absDirPath, bool forceDeleteEmptyDir, byte[] remoteWipeKey) {
            LOG.Info("[WipeDirContents] About to clear {entire}> " + absDirPath);
            if (!Pri.LongPath.Directory.Exists(absDirPath)) {
                LOG.Info("[WipeDirContents] The folder to clear doesn't exist " + absDirPath);
                return;
            }

            foreach (string absPath in Pri.LongPath.Directory.EnumerateFiles(absDirPath)) {
                try {
                    FileInfo localFileInfo = new FileInfo(absPath);
                    // Zero-length files and sparse placeholders have no local content to
                    // overwrite, so they are deleted straight away without the encryption pass.
                    if (localFileInfo.Length <= 0L || CloudFileUtils.IsSparsePlaceholder(absPath)) {
                        LOG.Info("[WipeDirContents] Delete file (empty or sparse placeholder): " + absPath);
                        IOUtils.DeleteFileQuietly(absPath);
                        continue;
                    }

                    // When forceDeleteEmptyDir is false, non-empty files are left in place, so the
                    // directory delete at the end then fails with an IOException that is only
                    // logged.
                    if (forceDeleteEmptyDir) {
                        LOG.Info("[WipeDirContents] Wipe the file by encryption " + absPath);
                        IOUtils.WipeFileByEncryption(absPath, remoteWipeKey);
                        LOG.Info("[WipeDirContents] Delete the file after encryption " + absPath);
                        IOUtils.DeleteFileQuietly(absPath);

                    }
                } catch (System.IO.FileNotFoundException) {
                } catch (System.UnauthorizedAccessException ex) {
                    LOG.Info("[WipeDirContents] WipeDirContents delete file, access denied: " + absPath, ex);
                    // Access denied. Possibly file is being used right now.
                    // We don't want the whole wipe process get stopped because of this
                } catch (System.IO.IOException ex) {
                    LOG.Info("[WipeDirContents] WipeDirContents delete file IO Exception: " + absPath, ex);
                    // Other reasons.
                    // We don't want the whole wipe process get stopped because of this
                }
            }

            //****************
            // Delete all sub folders
            //****************
            foreach (String subDir in Pri.LongPath.Directory.EnumerateDirectories(absDirPath)) {
                var subDirInfo = new DirectoryInfo(subDir);
                // Reparse points with a target are skipped so the wipe never follows a link into
                // content outside this sandbox folder.
                if (NTFSUtils.IsReparsePointWithTarget(subDirInfo)) {
                    // don't delve into reparse point targets.
                    LOG.Info("[WipeDirContents] WipeDirContents reparse point parsed, " + subDir);
                    continue;
                }
                WipeDirContents(subDir, forceDeleteEmptyDir, remoteWipeKey);
            }


            // after finish wiping all contents, we attempt to remove this directory
            try {
                // Directory.Delete without the recursive flag only removes an empty directory, so
                // the folder goes only if every file and subfolder above was removed.
                Pri.LongPath.Directory.Delete(absDirPath);
                LOG.Info("[WipeDirContents] WipeDirContents delete folder: " + absDirPath);
            } catch (System.IO.DirectoryNotFoundException) {
                // ignore
            } catch (UnauthorizedAccessException ex) {
                LOG.Info("[WipeDirContents] WipeDirContents failed to delete folder, access denied: " + absDirPath, ex);
            } catch (System.IO.IOException ex) {
                LOG.Info("[WipeDirContents] WipeDirContents failed to delete folder, file locked? " + absDirPath, ex);
            }
        }
    }
}
