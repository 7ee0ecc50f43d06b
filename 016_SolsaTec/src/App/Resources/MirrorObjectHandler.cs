/*
 * Handles upload commands for paths inside the mirror scope, choosing between placeholder files
 * and regular files. For placeholders it clears cache and signature data from the object record.
 * For regular files it reuses a valid signature file or, when the local size and SHA-256 hash
 * match the server's copy, builds a new one from a snapshot. It then writes an updated clone of
 * the object through AccountApi.UpdateObject. A signature file that was built but not recorded is
 * deleted if that update throws.
 */
using Pri.LongPath;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Extensions;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using System;
using FileAccess = System.IO.FileAccess;
using FileMode = System.IO.FileMode;
using FileShare = System.IO.FileShare;
using FileStream = System.IO.FileStream;
using IOException = System.IO.IOException;

namespace App.Resources {
    internal class MirrorObjectHandler : CommandHandlerBase {
        public MirrorObjectHandler() { }

        private static readonly ILog Log = LogManager.GetLogger(typeof(MirrorObjectHandler));

        /// <summary>
        /// Throws through the precondition check if the path is outside the mirror; otherwise
        /// placeholders and regular files go to separate handlers.
        /// </summary>
        public void Handle(UpstreamCommand command, RenleniaObject currentObject) {
            RenleniaPath path = command.RenleniaPath;
            SyvoNor.Utils.Preconditions.CheckArgument(MirrorHelper.IsPathInMirror(path), StringTable.DecodeString(148384) /*@"Not in mirror\'s scope,$path=, $mirror="*/, path, StringTable.DecodeString(148477));
            if (SolsaTec.Common.EvroTorPlaceholder.IsPlaceholder(path.ToAbsolutePath())) {
                HandlePlaceholder(command, currentObject);
                return;
            }

            HandleRegularFile(command, currentObject);
        }

        private void HandlePlaceholder(UpstreamCommand command, RenleniaObject currentObject) {
            // A placeholder has no local content, so any cache-space flag or valid signature file
            // recorded for it is cleared.
            if (currentObject.UseCacheSpace || currentObject.IsSigFileValid) {
                if (Log.IsDebugEnabled) {
                    Log.Debug(string.Format(StringTable.DecodeString(148554) /*@"全文件扫描,$localRenleniaPath={0}"*/, command.RenleniaPath));
                }
                RepairSigFile(currentObject);
            }
        }

        /// <summary>
        /// Returns early when the signature file is valid and the cache flag already equals the
        /// inverse of the pin state: unpinned with cache, or pinned without cache. In that case the
        /// record needs no change.
        /// </summary>
        private void HandleRegularFile(UpstreamCommand command, RenleniaObject currentObject) {
            RenleniaPath path = command.RenleniaPath;
            string absPath = path.ToAbsolutePath();
            bool dataPinned = ItemPinHelper.IsDataPinned(path);
            /* 排除以下两种情况：
             * 1. 本次全文扫描已经判定当前文件是大文件，并且生成了sigFile
             * 2. 数据以固化+缓存形式保存在当前，并且全文扫描判定为大文件
             */

            if (currentObject.IsSigFileValid && (!dataPinned) == currentObject.UseCacheSpace) {
                if (Log.IsDebugEnabled) {
                    Log.Debug(string.Format(StringTable.DecodeString(148651) /*@"uploadAndUpdateMetaData不做任何动作,$renleniaPath={0}"*/, path));
                }
                return;
            }

            if (Log.IsDebugEnabled) {
                Log.Debug(string.Format(StringTable.DecodeString(148738) /*@"用GlobalUploadThread来做 $renleniaPath={0}"*/, path));
            }

            // Starts with the default signature info, so the update clears the signature fields
            // unless one is reused or built below.
            SigFileInfo tSigFileCRC32 = SigFileInfo.CreateDefault();
            if (currentObject.IsSigFileValid) {
                tSigFileCRC32 = new SigFileInfo(currentObject.SigFileAbsolutePath, currentObject.SigFileCRC32);
            } else {
                FileInfo nativeFile = new FileInfo(absPath);
                // A signature is only built when the local length equals the server size; a size
                // mismatch means the content differs, so hashing is skipped.
                if (nativeFile.Length == currentObject.ServerSize) {
                    string tSnapshotPath = "";
                    /* 间接生成sigFile */
                    try {
                        string localHash;
                        using (FileStream tSnapshot = File.Open(absPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                            tSnapshotPath = tSnapshot.SnapshotFile();
                        }
                        using (FileStream tFs = File.OpenRead(tSnapshotPath)) {
                            ContentHasher tMemStream = ContentHasher.Create(tFs);
                            tMemStream.ProcessStream();
                            localHash = tMemStream.Digest.HashBase64;
                        }

                        // The snapshot hash must match the server's SHA-256 exactly (ordinal
                        // comparison) before a signature is made from it.
                        if (localHash.Equals(currentObject.ServerSha256HashBase64, StringComparison.Ordinal)) {
                            tSigFileCRC32 = CreateSigFile(tSnapshotPath, path);
                        }
                    } catch (IOException e) {
                        // An IOException here is logged and the default signature info is kept, so
                        // the metadata update still goes ahead.
                        Log.Warn(string.Format(StringTable.DecodeString(148835) /*@"创建sigFile时异常 $path={0}"*/, path), e);
                    } finally {
                        SyvoNor.Utils.IOUtils.DeleteFileQuietly(tSnapshotPath);
                    }
                }
            }
            // The clone sets the cache flag to the inverse of the pin state and records the chosen
            // signature's CRC32 and path.
            RenleniaObject control = RenleniaObject.Builder.Clone(currentObject).UseCacheSpace(!dataPinned).SigFileCRC32(tSigFileCRC32.Crc32).SigFilePath(tSigFileCRC32.AbsolutePath).Build();

            // The flag is set only after UpdateObject returns; if the call throws, the finally
            // block deletes the signature file so no orphan is left, and the exception still
            // propagates.
            bool gotExceptions = false;
            try {
                AccountApi.UpdateObject(currentObject, control);
                gotExceptions = true;
            } finally {
                if (!gotExceptions) {
                    SyvoNor.Utils.IOUtils.DeleteFileQuietly(tSigFileCRC32.AbsolutePath);
                }
            }
        }

        /// <summary>
        /// Clears the cache flag and all signature info on a clone and writes it back; the null
        /// check throws before any update if the object is missing.
        /// </summary>
        private void RepairSigFile(RenleniaObject currentObject) {
            RenleniaObject realControl = SyvoNor.Utils.Preconditions.CheckNotNull(currentObject, StringTable.DecodeString(148962) /*@"Control RenleniaObject is null!"*/);
            if (Log.IsDebugEnabled) {
                Log.Debug(string.Format(StringTable.DecodeString(149005) /*@"修复sigFile缺失问题 $path={0}"*/, currentObject.NsPath));
            }
            RenleniaObject no = RenleniaObject.Builder.Clone(currentObject).UseCacheSpace(false).ClearSigInfo().Build();

            AccountApi.UpdateObject(currentObject, no);
        }

        /// <summary>
        /// Returns the default info, which means no signature, when the snapshot is at or below the
        /// threshold or when building fails with an I/O or access error.
        /// </summary>
        private static SigFileInfo CreateSigFile(string snapshotPath, RenleniaPath path) {
            long fSize = new FileInfo(snapshotPath).Length;
            // The snapshot can be shorter than the size checked earlier if the file changed in
            // between; such files, and any file at or under the threshold, get no signature.
            if (fSize <= SigFileThreshold) {
                if (Log.IsDebugEnabled) {
                    Log.Debug(string.Format(StringTable.DecodeString(149157) /*@"文件大小发生变化，放弃生成sigFile $path={0} $currentSize={1}"*/, path, fSize));
                }
                return SigFileInfo.CreateDefault();
            }

            try {
                using (FileStream src = File.Open(snapshotPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    return Crc32Calculator.BuildSigFile(src, path);
                }
            } catch (IOException e) {
                Log.Warn(StringTable.DecodeString(149313) /*@"生成文件SigFile失败 IOException"*/, e);
            } catch (UnauthorizedAccessException e) {
                Log.Warn(StringTable.DecodeString(149436) /*@"生成文件SigFile失败 UnauthorizedAccessException"*/, e);
            }

            return SigFileInfo.CreateDefault();
        }
    }
}
