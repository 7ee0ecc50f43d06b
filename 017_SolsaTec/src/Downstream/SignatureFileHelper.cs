using Rdiff;
using log4net;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.IO;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace Downstream
{
    internal class SignatureFileHelper
    {
        private static ILog log = LogManager.GetLogger(typeof(SignatureFileHelper));

        /// <summary>
        /// Block-count search runs from 512 to 2048 in steps of 256; with 16 KiB blocks that covers
        /// files up to 32 MiB before the cap applies.
        /// </summary>
        internal const int MinBlockCount = 512;
        internal const int MaxBlockCount = 2048;
        internal const int MaxSignableLength = 32000;
        internal const int BlockCountStep = 256;

        internal const int BlockSizeBytes = 16 * 1024;

        /// <summary>
        /// Returns the smallest allowed count whose blocks cover the file. Example: a 9 MiB file
        /// needs 576 blocks, so 768 is returned; anything above 32 MiB gets 2048.
        /// </summary>
        private static int GetBufferSize(long fileLength)
        {
            for (int k = MinBlockCount; k <= MaxBlockCount; k += BlockCountStep)
            {
                if (k * BlockSizeBytes >= fileLength)
                {
                    return k;
                }
            }
            return MaxBlockCount;
        }

        /// <summary>
        /// 计算一个文件的Signature 到一个临时文件中并返回指向这个临时文件的路径
        /// </summary>
        internal static SignatureEntry BuildSignature(FileStream fs,
            RenleniaPath nsPath, bool isSimulate)
        {
            // Cleared only after the entry is built, so any exception, including the handled one,
            // removes the partial temp file in finally.
            var gotError = true;
            var sigFile = GetTempSigFile(nsPath);
            // Null here means the path would be too long; no file was created, so nothing needs
            // deleting.
            if (string.IsNullOrEmpty(sigFile))
            {
                return SignatureEntry.CreateEmpty();
            }

            try
            {
                var softLengthLimit = fs.Length;
                // An empty file has no blocks to sign; the throw goes through finally so the temp
                // file is removed.
                if (softLengthLimit <= 0)
                {
                    throw new IOException("source file length less than or equal to ZERO");
                }

                // Strong-sum length 16 matches the MD5 digest size.
                var sigFileLength = new RdiffSignatureBuilder(
                        GetBufferSize(softLengthLimit), 16,
                        StrongSumAlgorithm.Md5)
                    .Build(fs, sigFile);

                var ret = new SignatureEntry(sigFile, sigFileLength);
                gotError = false;
                return ret;
            }
            catch (DirectoryNotFoundException)
            {
                // Only DirectoryNotFoundException is turned into a recorded sync error; other
                // exceptions reach the caller after cleanup.
                var syncErrorLevel = isSimulate ? SyncErrorType.SIMULATED : SyncErrorType.ACTUAL;
                SyncErrorManager.Instance.RecordSyncError(nsPath,
                    SyncErrorReason.IllegalCharactersInPath, syncErrorLevel);
                return SignatureEntry.CreateEmpty();
            }
            finally
            {
                if (gotError == true)
                {
                    DeleteSignatureFile(sigFile);
                }
            }
        }

        /// <summary>
        /// 复制一个文件到签名临时文件路径并返回该路径
        /// </summary>
        internal static string CopyFileToSignatureCache(String sourcePath, RenleniaPath targetPath)
        {
            var path = GetTempSigFile(targetPath);
            if (string.IsNullOrEmpty(path))
            {
                throw new IOException("could not move file to path: " + targetPath);
            }

            var gotError = true;
            try
            {
                // Overwrite is false, so a name collision fails and the finally block deletes the
                // target path.
                File.Copy(sourcePath, path,
                    false);
                gotError = false;
            }
            finally
            {
                if (gotError == true)
                {
                    DeleteSignatureFile(path);
                }
            }

            return path;
        }

        /// <summary>
        /// Moves the directory.
        /// </summary>
        /// <param name="nsOldPath">original directory path</param>
        /// <param name="nsNewPath">new directory path</param>
        internal static void MoveSignatureDirectory(RenleniaPath nsOldPath, RenleniaPath nsNewPath)
        {
            var srcPath = GetSigFilePath(nsOldPath);
            var dstPath = GetSigFilePath(nsNewPath);

            if (Directory.Exists(srcPath))
            {
                if (!Directory.Exists(dstPath))
                {
                    // Only the parent is created; the destination itself must not exist for
                    // Directory.Move to succeed.
                    Directory.CreateDirectory(Path.GetDirectoryName(dstPath));
                    Directory.Move(srcPath, dstPath);
                }
            }
        }

        internal static void DeleteSignatureFile(String path)
        {
            IOUtils.DeleteFileQuietly(path);
        }

        public static string GetSignatureSubPath(RenleniaPath nsPath)
        {
            // The sandbox ID in hexadecimal is the first component, so equal paths in different
            // sandboxes do not collide.
            var tokenized = Convert.ToString(nsPath.Sandbox.ID, 16);
            foreach (var component in nsPath.SplitRenleniaPath())
            {
                tokenized = Path.Combine(tokenized, component);
            }

            return tokenized;
        }

        private static String GetSigFilePath(RenleniaPath nsPath)
        {
            var tokenized = GetSignatureSubPath(nsPath);

            return Path.Combine(UserDataPathHelper.PATH_RDIFF_SIG_DIR, tokenized);
        }

        private static bool CheckSigFileMaxPath(string path)
        {
            // The limit applies to the full path under the signature root.
            if (path.Length >= MaxSignableLength)
            {
                log.Info("generated relative path exceed " +
                       "max allowable length for win32 API call" +
                       path);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the temporary signature file.
        /// Defence programming: we should never return a path on which we can not create the
        /// temp file, this is why IOException would be thrown if it encounters any access problem
        /// We don't want to process upload patch just because we can't create a *temp* file
        /// Errs:
        ///   * return null: if the generated path is too long.
        /// </summary>
        /// <param name="nsPath">the file name space path</param>
        /// <returns>
        /// the path that is mutually exclusive with others files
        /// return null if can not create sig file
        /// </returns>
        private static String GetTempSigFile(RenleniaPath nsPath)
        {
            var path = GetSigFilePath(nsPath);

            // The directory part of the signature path becomes the folder that holds temp
            // signature files.
            var lastIndex = path.LastIndexOf(Path.DirectorySeparatorChar);
            var parent = path.Substring(0, lastIndex);
            if (!CheckSigFileMaxPath(parent))
            {
                return null;
            }

            // Walks up from the target folder, stopping at the signature root or the first
            // existing directory, so a file blocking any level can be found.
            for (var prnt = parent;
                 !prnt.Equals(UserDataPathHelper.PATH_RDIFF_SIG_DIR)
                 && !Directory.Exists(prnt); prnt = Path.GetDirectoryName(prnt))
            {
                if (File.Exists(prnt))
                {
                    log.InfoFormat(
                        "Found a file where a directory is supposed to be: {0};" +
                        "removing...", prnt);
                    // Only the first blocking file is removed; it must go, or CreateDirectory
                    // below fails.
                    File.Delete(prnt);
                    break;
                }
            }

            // Creates every missing level; does nothing if the folder already exists.
            var pinfo = Directory.CreateDirectory(parent);

            // A random name lets several temp signatures for one path exist side by side.
            var result = Path.Combine(parent,
                Path.GetRandomFileName());
            if (!CheckSigFileMaxPath(result))
            {
                return null;
            }

            return result;
        }

        internal static void DeleteSignatureDirectory(RenleniaPath nsPath)
        {
            // Recursive delete; failures are logged and never reach the caller.
            var dir = GetSigFilePath(nsPath);
            try
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            catch (Exception e)
            {
                log.Info("Failed to delete rdiff sig dir: " + dir, e);
            }
        }
    }
}
