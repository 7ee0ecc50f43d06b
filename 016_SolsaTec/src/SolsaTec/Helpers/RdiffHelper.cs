/*
 * Creates, copies and removes rdiff signature files, kept in a tree under
 * DirectoryUtils.PATH_RDIFF_SIG_DIR that mirrors each sandbox ID and path. BuildRdiffSignature
 * picks a block size from the file length and has RdiffSignatureBuilder write the signature to a
 * new randomly named file from CreateSigPath. It returns that path together with the CRC from
 * Build as an RdiffSigInfo, and any failure deletes the partial file. CreateSigPath returns null
 * when a path would reach 248 characters; BuildRdiffSignature turns that into an invalid
 * RdiffSigInfo and CopySignature into an IOException.
 */
using System;
using SolsaTec.Exe;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using System.IO;
using SyvoNor.Utils;
using System.Security.Cryptography;
using SolsaTec.NamedPipeClient;
using Rdiff;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// Signature file path plus CRC; a CRC of -1 or a null path means no usable signature.
    /// </summary>
    class RdiffSigInfo
    {
        private string sigFileAbsolutePath;
        private long sigFileCRC32;

        /// <summary>
        /// Produces the invalid state (CRC -1, null path) that is returned when no signature path
        /// could be made.
        /// </summary>
        internal static RdiffSigInfo Init()
        {
            RdiffSigInfo ret = new RdiffSigInfo();
            ret.sigFileCRC32 = -1;
            return ret;
        }

        private RdiffSigInfo() { }

        internal bool IsValid()
        {
            return this.sigFileCRC32 != -1 && this.sigFileAbsolutePath != null;
        }

        internal RdiffSigInfo(string sigFileAbsolutePath, long sigFileCRC32)
        {
            this.sigFileAbsolutePath = sigFileAbsolutePath;
            this.sigFileCRC32 = sigFileCRC32;
        }

        internal string SigFileAbsolutePath
        {
            get { return sigFileAbsolutePath; }
            set { sigFileAbsolutePath = value; }
        }

        internal long SigFileCRC32
        {
            get { return sigFileCRC32; }
            set { sigFileCRC32 = value; }
        }
    }

    class RdiffHelper
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(RdiffHelper));

        internal const int MIN_BLOCK_SIZE = 512;
        internal const int MAX_BLOCK_SIZE = 2048;
        internal const int MAX_PATH_SIZE = 248;
        internal const int BLOCK_SIZE_STRIDE = 256;
        internal const int MAX_BLOCK_NUM = 16384;

        /// <summary>
        /// Picks the smallest block size from 512 to 2048, in steps of 256, that covers the file in
        /// at most 16384 blocks. For 10,000,000 bytes, 512*16384 = 8,388,608 is too small and
        /// 768*16384 = 12,582,912 fits, so the result is 768. Files over 33,554,432 bytes get 2048
        /// and more than 16384 blocks.
        /// </summary>
        private static int ChooseBlockSize(long fileSize)
        {
            for (int blockSize = MIN_BLOCK_SIZE; blockSize <= MAX_BLOCK_SIZE;
                 blockSize += BLOCK_SIZE_STRIDE)
            {
                if (blockSize * MAX_BLOCK_NUM >= fileSize)
                {
                    return blockSize;
                }
            }

            return MAX_BLOCK_SIZE;
        }

        internal static RdiffSigInfo BuildRdiffSignature(RenleniaPath path)
        {
            // FileShare.Read lets other readers open the file but keeps writers out while the
            // signature is read.
            using(FileStream fs = new FileStream(
                    path.ToAbsolutePath(), 
                    FileMode.Open, 
                    FileAccess.Read, 
                    FileShare.Read))
            {
                return BuildRdiffSignature(fs, path);
            }
        }

        internal static RdiffSigInfo BuildRdiffSignature(FileStream fs, RenleniaPath path)
        {
            // success is set only after the builder returns, so an exception from the length check
            // or from Build deletes the partly written signature in finally.
            bool success = false;
            string sigPath = CreateSigPath(path);
            // A path too long for a signature is not an error here: callers get an invalid
            // RdiffSigInfo and can check IsValid.
            if (string.IsNullOrEmpty(sigPath))
            {
                return RdiffSigInfo.Init();
            }

            try
            {
                long fileSize = fs.Length;
                if (fileSize <= 0)
                {
                    // An empty file gets no signature; the IOException passes through the finally
                    // to the caller.
                    throw new IOException("The file is empty");
                }
                int blockSize = ChooseBlockSize(fileSize);

                var builder = new RdiffSignatureBuilder(blockSize, 16, StrongSumAlgorithm.MD4);
                long crc = builder.Build(fs, sigPath);
                
                RdiffSigInfo result = new RdiffSigInfo(sigPath, crc);
                success = true;
                return result;
            }
            finally
            {
                if (!success)
                {
                    DeleteSignatureQuietly(sigPath);
                }
            }
        }

        internal static string CopySignature(string sigAbsolutePath, RenleniaPath path)
        {
            string newSigPath = CreateSigPath(path);
            if (string.IsNullOrEmpty(newSigPath))
            {
                throw new IOException("path too long, can't copy sign file for: " + path);
            }

            bool success = false;
            try
            {
                // The target is a fresh random name from CreateSigPath; with overwrite false the
                // copy fails rather than replace an existing file.
                File.Copy(sigAbsolutePath, newSigPath, false);
                success = true;
            }
            finally
            {
                if (!success)
                {
                    DeleteSignatureQuietly(newSigPath);
                }
            }

            // The original signature is left in place.
            return newSigPath;
        }

        internal static void DeleteSignatureQuietly(string sigAbsolutePath)
        {
            IOUtils.DeleteFileQuietly(sigAbsolutePath);
        }
        
        /// <summary>
        /// Maps a path to &lt;sig root&gt;\&lt;sandbox ID in hex&gt;\&lt;segment&gt;\...; e.g.
        /// sandbox ID 255 and path A\B give &lt;sig root&gt;\ff\A\B.
        /// </summary>
        private static string RenleniaPathToSigPath(RenleniaPath path)
        {
            var sigPathPrefix = DirectoryUtils.PATH_RDIFF_SIG_DIR;

            string sigPath = sigPathPrefix;
            sigPath = Path.Combine(sigPath, Convert.ToString(path.Sandbox.ID, 16));
            foreach (var name in path.SplitRenleniaPath())
            {
                sigPath = Path.Combine(sigPath, name);
            }
            return sigPath;
        }

        private static bool IsPathAvailable(string path)
        {
            // Lengths of 248 or more are rejected, for the directory and for the final file path
            // alike.
            if (path.Length >= MAX_PATH_SIZE)
            {
                log.Info("the path of sign is too long, path: " + path);
                return false;
            }
            return true;
        }

        private static string CreateSigPath(RenleniaPath path)
        {
            // The last segment, the file's own name, is dropped: the signature goes into the
            // parent's mirror directory under a random name.
            string sigPath = RenleniaPathToSigPath(path);
            int pos = sigPath.LastIndexOf(Path.DirectorySeparatorChar);
            string sigDirectoryPath = sigPath.Substring(0, pos);
            if (!IsPathAvailable(sigDirectoryPath))
            {
                return null;
            }

            String existingPathPart;
            // Walks upward from the target directory until it reaches an existing directory or the
            // signature root. A plain file sitting on one of those names would make
            // CreateDirectory fail, so the first such file found is deleted and the walk stops.
            for (existingPathPart = sigDirectoryPath;
                    !existingPathPart.Equals(DirectoryUtils.PATH_RDIFF_SIG_DIR) && !Directory.Exists(existingPathPart);
                    existingPathPart = Path.GetDirectoryName(existingPathPart))
            {
                if (File.Exists(existingPathPart))
                {
                    // there are some conflict files, such as A an A/B
                    // the file A can have, but can't have a directory with
                    // same name existed. We just delete existing A
                    if (log.IsInfoEnabled)
                    {
                        log.InfoFormat(
                            "The directory path {0} is conflict with  the signature path. We delete the old signature file directly", existingPathPart);
                    }

                    File.Delete(existingPathPart);
                    break;
                }
            }

            // Creates every missing level of the directory.
            Directory.CreateDirectory(sigDirectoryPath);
            // A random name means each build or copy writes a new file instead of reusing an
            // existing one.
            String newRandomFile = Path.Combine(sigDirectoryPath, Path.GetRandomFileName());

            // The length is checked again now that the random name has been appended.
            if (!IsPathAvailable(newRandomFile))
            {
                return null;
            }

            return newRandomFile;
        }

        /// <summary>
        /// Removes the whole mirrored subtree for a path, such as all signatures under a folder.
        /// Failures are only logged at Info level, so callers never see an exception.
        /// </summary>
        internal static void DeleteSigDirectory(RenleniaPath path)
        {
            var sigPath = RenleniaPathToSigPath(path);

            try
            {
                if (Directory.Exists(sigPath))
                {
                    Directory.Delete(sigPath, true);
                }
            }
            catch (System.Exception ex)
            {
                if (log.IsInfoEnabled)
                {
                    log.Info("Can't delete sig directories " + sigPath, ex);
                }
            }
        }
    }
}
