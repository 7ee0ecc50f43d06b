/*
 * Uploads a file's content to the server and reports in a SyncResult which object name was
 * produced and whether compression was used. SynchronizeFileToServer is the dispatcher. Empty
 * files send nothing, and images go through SynchronizeImage, which may substitute a scaled-down
 * JPEG. Any other file first tries an rdiff delta against the previous version's signature, then
 * falls back to one full object up to 384 KiB or to per-block upload above that. Each upload
 * deflates into a temp file and sends the compressed copy only when the saving passes a threshold,
 * otherwise it resends the raw bytes. Temp files are removed in finally blocks, and the shared
 * stream is repositioned explicitly because compressing and hashing move it.
 */
using Renlenia.Common.Helpers;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Disk;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.IO;
using zlib;

namespace SolsaTec.Exe.Upstream {
    /// <summary>
    /// Base for upstream processors. Subclasses call SynchronizeFileToServer and BuildSignature,
    /// and the only shared state is the static logger.
    /// </summary>
    class UpstreamUpdateFileProcessor {

        /// <summary>
        /// Compression is rejected only when it saves less than 32 KiB and at most 10 percent, so
        /// either a 32 KiB saving or more than 10 percent is enough.
        /// </summary>
        public const long MIN_BLOCK_COMPRESSION_GAIN_SIZE = 32 * 1024;
        public const long MIN_BLOCK_COMPRESSION_GAIN_PERCENTAGE = 10;
        public const long MIN_FILE_COMPRESSION_GAIN_SIZE = 32 * 1024;
        public const long MIN_FILE_COMPRESSION_GAIN_PERCENTAGE = 10;

        /// <summary>
        /// Files under 64 KiB get no delta, and those of 64 KiB or less get no signature. A delta
        /// must save at least 30 percent of the file and be at most 10 MiB.
        /// </summary>
        public const long MAX_DELTA_OBJECT_SIZE = 10 * 1024 * 1024;
        public const long MIN_DELTA_PERCENTAGE_GAIN = 30;
        public const long MIN_DELTA_ENCODING_FILE_SIZE = 64 * 1024;

        /// <summary>
        /// Non-image files up to 384 KiB go as one full object. Images above 160 KiB are first
        /// checked for an existing block list on the server.
        /// </summary>
        public const long MAX_FULL_OBJECT_UPLOAD_SIZE = 384 * 1024;
        public const long MAX_IMAGE_UPLOAD_AS_FULL_OBJECT_SIZE = 160 * 1024;

        /// <summary>
        /// JPEGs of at least 512 KiB are scaled with dimension 1920, and the result is kept only if
        /// it saves more than 512 KiB or more than 40 percent.
        /// </summary>
        public const long MIN_JPEG_SCALE_DOWN = 512 * 1024;
        public const int JPEG_SCALE_DOWN_DIMENSION = 1920;
        public const long MIN_JPEG_SCALE_DOWN_GAIN_SIZE = 512 * 1024;
        public const int MIN_JPEG_SCALE_DOWN_GAIN_PERCENTAGE = 40;

        private static ILog log = LogManager.GetLogger(typeof(UpstreamUpdateFileProcessor));

        /// <summary>
        /// When a CRC other than -1 and a source path are given, the existing signature is copied
        /// for this path. If the copy fails or nothing was given, a new one is built. Files of 64
        /// KiB or less get RdiffSigInfo.Init() instead of a signature, and build errors are logged
        /// and also yield Init rather than being thrown.
        /// </summary>
        protected RdiffSigInfo BuildSignature(string sameSigFileAbsolutePath, long sigFileCRC32,
            FileStream fs, RenleniaPath path) {
            if (sigFileCRC32 != -1 && sameSigFileAbsolutePath != null) {
                try {
                    if (log.IsDebugEnabled) {
                        log.Debug("Copy the signature for " + path);
                    }

                    string sigFileAbsolutePath = RdiffHelper.CopySignature(sameSigFileAbsolutePath, path);
                    return new RdiffSigInfo(sigFileAbsolutePath, sigFileCRC32);
                } catch (Exception e) {
                    log.Warn("Can't copy the same signature file " + sameSigFileAbsolutePath + " because of ", e);
                }
            }

            try {
                if (fs.Length <= MIN_DELTA_ENCODING_FILE_SIZE) {
                    if (log.IsDebugEnabled) {
                        log.DebugFormat("The size {0} of file {1} is too small. We don't build signature files ", fs.Length, path);
                    }

                    return RdiffSigInfo.Init();
                }

                if (log.IsDebugEnabled) {
                    log.Debug("Build the signature for " + path);
                }

                return RdiffHelper.BuildRdiffSignature(fs, path);
            } catch (Exception e) {
                log.Warn("Can't build the binary signature for file " + path + " because of ", e);
            }

            return RdiffSigInfo.Init();

        }

        /// <summary>
        /// Passing -1 and null skips the copy branch and always builds or skips afresh.
        /// </summary>
        protected RdiffSigInfo BuildSignature(FileStream fs, RenleniaPath path) {
            return this.BuildSignature(null, -1, fs, path);
        }

        /// <summary>
        /// size is the uncompressed length and bytesInStream the number of bytes read from stream.
        /// The two differ when the stream holds deflated data.
        /// </summary>
        public string UploadDeltaObjectInterruptible(NSSandbox sandbox, Stream stream, long size, long bytesInStream,
            CompressionMethod method, string urlSafeBase64Md5sum) {
            return RenleniaRequestHelper.UploadDeltaObject(sandbox.Identifier, stream,
               size, bytesInStream, method, urlSafeBase64Md5sum);
        }


        public static string UploadFullObjectInterruptible(NSSandbox sandbox, Stream stream, long size, long bytesInStream,
            CompressionMethod method, string urlSafeBase64Md5sum) {
            return RenleniaRequestHelper.UploadFullObject(sandbox.Identifier, stream,
                          size, bytesInStream, method, urlSafeBase64Md5sum);
        }


        /// <summary>
        /// Deflates exactly size bytes, starting at the current position of fs, at level 9 into a
        /// new temp file and returns its path. The caller must delete that file. Closing in finally
        /// completes the zlib output before callers read the file length. A premature end of input
        /// becomes an ApplicationException, and the partial file is removed.
        /// </summary>
        private string CompressData(FileStream fs, long size) {
            bool success = false;
            string tmpFileAbsolutePath = DirectoryUtils.GetNewTempFileName(size);
            Stream fzOut = new ZOutputStream(new FileStream(tmpFileAbsolutePath, FileMode.Create, FileAccess.Write,
                FileShare.None), 9);
            try {
                IOUtils.StreamCopy(fs, fzOut, size);
                success = true;
                return tmpFileAbsolutePath;
            } catch (EndOfStreamException e) {
                throw new ApplicationException("The stream reaches unexpected eof", e);
            } finally {
                fzOut.Close();
                if (!success) {
                    IOUtils.DeleteFileQuietly(tmpFileAbsolutePath);
                }
            }
        }

        /// <summary>
        /// Tries to send the change as an rdiff delta against the old object's signature. Every way
        /// of giving up returns a SyncResult with no delta name, which makes
        /// SynchronizeFileToServer fall back to a full or block upload. The cases are: no usable
        /// signature, a server copy marked different, a file under 64 KiB, less than 30 percent
        /// gain, a delta over 10 MiB, or any exception.
        /// </summary>
        private SyncResult SynchronizeDeltaObject(FileStream fs, RenleniaObject oldObject) {

            SyncResult ret = new SyncResult();

            if (oldObject == null || oldObject.SigFileAbsolutePath == null || oldObject.SigFileCRC32 == -1
                || (!File.Exists(oldObject.SigFileAbsolutePath))) {
                if (log.IsDebugEnabled) {
                    log.Debug("The basis signature doesn't exist,  so we don't do delta encoding");
                }
                return ret;
            }

            if (oldObject.IsServerObjectDiffernt) {
                if (log.IsDebugEnabled) {
                    log.Debug("The object on local disk is different from the object uploaded to the server. " +
                        "So we should not do delta encoding on this object, " +
                        "as the signature is generated from the local object, " +
                        " instead of the object stored on the server");
                }

                return ret;
            }


            // Paths on the compressed-file list are sent as they are, and other paths are offered
            // DEFLATE, which UploadDeltaObject may still decline.
            CompressionMethod method = (SolsaTec.Disk.CompressedFileList.IsFileCompressed(oldObject.Path)
                                        ? CompressionMethod.NONE
                                        : CompressionMethod.DEFLATE);
            long origSize = fs.Length;

            if (origSize < MIN_DELTA_ENCODING_FILE_SIZE) {
                if (log.IsDebugEnabled) {
                    log.Debug("The size of file: " + origSize + " is too small, so we don't do delta encoding");
                }
                return ret;
            }

            // The delta covers the whole file, so reading starts at offset 0.
            fs.Seek(0, SeekOrigin.Begin);

            string tmpFileAbsolutePath = DirectoryUtils.GetNewTempFileName(fs.Length);

            try {//build delta
                var rdiffDelta = new Rdiff.RdiffDelta(oldObject.SigFileCRC32, 8096, true);

                rdiffDelta.Build(oldObject.SigFileAbsolutePath, fs, tmpFileAbsolutePath);

                var deltaFile = new FileInfo(tmpFileAbsolutePath);
                long deltaObjectSize = deltaFile.Length;

                // Example: a 1,000,000-byte file with a 650,000-byte delta saves 35 percent and
                // passes, while a 750,000-byte delta saves 25 percent and is dropped. A delta
                // larger than the file gives savedSize <= 0.
                long savedSize = origSize - deltaObjectSize;
                if (savedSize <= 0 || ((savedSize * 100) / origSize) < MIN_DELTA_PERCENTAGE_GAIN) {
                    if (log.IsDebugEnabled) {
                        log.Debug("Delta encoding just brings marginal benifit: " + savedSize +
                            " . So we give it up");
                    }
                    return ret;
                }

                // Checked after the gain test, so a 40 MiB file with a 12 MiB delta saves 70
                // percent and is still rejected here.
                if (deltaObjectSize > MAX_DELTA_OBJECT_SIZE) {
                    if (log.IsDebugEnabled) {
                        log.Debug("The delta object is too big: " + deltaObjectSize +
                            " . Don't take the delta encoding approach");
                    }
                    return ret;
                }

                {
                    // The delta is read from its temp file, and the finally below deletes that
                    // file once this stream is closed.
                    using (FileStream deltaDataFs = new FileStream(tmpFileAbsolutePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                        ret = UploadDeltaObject(oldObject.Path.Sandbox, deltaDataFs, deltaObjectSize, method);
                        if (log.IsDebugEnabled) {
                            log.Debug("The delta object has been uploaded to renlenia successfully");
                        }
                        return ret;
                    }
                }
            } catch (Rdiff.RdiffException e) {
                // Only an rdiff error also deletes the old signature file, while other errors keep
                // it. Either way the caller falls back to another upload.
                log.Info("We can not build the binary delta data because of ", e);

                RdiffHelper.DeleteSignatureQuietly(oldObject.SigFileAbsolutePath);

                return ret;
            } catch (Exception e) {
                log.Info("We can't calculate binary delta data because of ", e);
                return ret;
            } finally {
                IOUtils.DeleteFileQuietly(tmpFileAbsolutePath);
            }
        }

        /// <summary>
        /// UploadFullObject hashes and compresses from the current position, so the stream is
        /// rewound first.
        /// </summary>
        private SyncResult SynchronizeFullObject(RenleniaPath path, FileStream fs, BlockListName blockListName) {
            if (log.IsDebugEnabled) {
                log.Debug("file " + path + " is not in renlenia.  Try to upload full object");
            }
            fs.Seek(0, SeekOrigin.Begin);

            return UploadFullObject(path, fs, blockListName.Size);
        }

        /// <summary>
        /// Returns the server's object name only when it differs from the block list name, which
        /// means a full object was stored. Otherwise it returns null, so SynchronizeMetaData falls
        /// back to the block list name.
        /// </summary>
        private string UploadImage(NSSandbox sandbox, FileStream fs, BlockListName blockListName) {
            string imageObjectName = UploadMMediaObjectInterruptible(sandbox, fs,
                blockListName.Size, blockListName.NameURLSafeBase64);

            if (!imageObjectName.Equals(blockListName.NameBase64)) {
                log.Debug("The server stores the image file as full object");
                return imageObjectName;
            } else {
                if (log.IsDebugEnabled) {
                    log.Debug("The server stores the image file as block list");
                }
                return null;
            }

        }

        /// <summary>
        /// Uploads images through the multimedia endpoint with isCompressible fixed to false. With
        /// picture auto-compress on, a JPEG that scales down well enough is sent in place of the
        /// original and reported in transformedBlockList. Callers use that field to record that the
        /// server copy differs from the local file.
        /// </summary>
        private SyncResult SynchronizeImage(NSSandbox sandbox, EImageMagick magick, FileStream fs,
            BlockListName blockListName) {
            log.DebugFormat("upload the file as image object, it's magick is {0}", magick);

            var ret = new SyncResult { isCompressible = false };

            // Example: a 100 KiB image skips the existence check and is always uploaded, while a
            // 200 KiB image is sent only if its block list is missing.
            if (blockListName.Size > MAX_IMAGE_UPLOAD_AS_FULL_OBJECT_SIZE &&
                RenleniaRequestHelper.CheckBlockListExists(blockListName.NameBase64)) {
                log.Debug("The image exists on renlenia");
                return ret;
            }

            fs.Seek(0, SeekOrigin.Begin);

            //MMedia
            string newTempFileAbsolutePath = null;
            try {
                if (magick == EImageMagick.JPEG && RuntimeContext.GetContext().IsPictureAutoCompress) {
                    newTempFileAbsolutePath = ScaleDownJPEG(fs);
                    if (newTempFileAbsolutePath != null) {
                        log.Debug("Try to upload the scaled down JPEG image");
                        using (FileStream newTempFs = new FileStream(newTempFileAbsolutePath,
                            FileMode.Open, FileAccess.Read)) {
                            BlockListCalculator calculator = BlockListCalculator.GetCalculator(newTempFs);
                            calculator.Calculate();
                            BlockListName newBlockListName = calculator.BlockListName;

                            // Set before the existence check, so a scaled copy that is already on
                            // the server is still reported as transformed.
                            ret.transformedBlockList = newBlockListName;

                            if (newBlockListName.Size > MAX_IMAGE_UPLOAD_AS_FULL_OBJECT_SIZE &&
                                RenleniaRequestHelper.CheckBlockListExists(newBlockListName.NameBase64)) {
                                log.Debug("The image exists on renlenia");
                                return ret;
                            }

                            newTempFs.Seek(0, SeekOrigin.Begin);

                            ret.fullObjectName = UploadImage(sandbox, newTempFs, newBlockListName);

                            return ret;
                        }

                    }
                }

                // Reached for non-JPEGs, with auto-compress off, or when scaling was not worth it,
                // and the original content is uploaded.
                ret.fullObjectName = UploadImage(sandbox, fs, blockListName);
            } finally {
                // Runs on every exit, including the early returns inside the using block.
                IOUtils.DeleteFileQuietly(newTempFileAbsolutePath);
            }
            return ret;
        }


        /// <summary>
        /// Uploads a large file as blocks followed by its block list. If the list already exists,
        /// nothing is sent and compressibility is estimated by deflating the whole file. Otherwise
        /// each missing block is sent, a file of only one block is sent without checking, and the
        /// result counts as compressible if any uploaded block was sent compressed.
        /// </summary>
        private SyncResult SynchronizeBlockList(RenleniaPath path, FileStream fs, BlockListCalculator calculator) {
            SyncResult ret = new SyncResult();

            BlockListName blockListName = calculator.BlockListName;

            bool blockListExists = RenleniaRequestHelper.CheckBlockListExists(blockListName.NameBase64);


            bool blockIsCompressed = false;
            CompressionMethod method = (SolsaTec.Disk.CompressedFileList.IsFileCompressed(path)
                                        ? CompressionMethod.NONE
                                        : CompressionMethod.DEFLATE);
            if (!blockListExists) {
                if (log.IsDebugEnabled) {
                    log.Debug("Block list of file " + path + " is not in renlenia, try to upload blocks to renlenia...");
                }
                var blockLists = calculator.BlockLists;
                bool singleBlock = (blockLists.Count == 1);

                fs.Seek(0, SeekOrigin.Begin);
                // seek holds each block's start, and fs is moved there after every block whether
                // it was uploaded or skipped. Example: blocks of 100, 100 and 50 bytes start at 0,
                // 100 and 200.
                long seek = 0;
                foreach (BlockName blockName in blockLists) {
                    if (log.IsDebugEnabled) {
                        log.Debug("Try to upload block [" + seek + "," + (seek + blockName.Size) + ")");
                    }
                    if (singleBlock || !RenleniaRequestHelper.CheckBlockExists(blockName.NameBase64)) {
                        var blockRet = this.UploadBlock(fs, blockName.Size, blockName.NameURLSafeBase64, method);
                        blockIsCompressed = blockRet.isCompressible ? true : blockIsCompressed;
                    } else {
                        if (log.IsDebugEnabled) {
                            log.Debug("Block exists, seek for the next block...");
                        }
                    }
                    seek += blockName.Size;
                    fs.Seek(seek, SeekOrigin.Begin);
                }

                ret.isCompressible = blockIsCompressed;

                {
                    // The list is uploaded last, after every block has been sent or found on the
                    // server.
                    String blockList = calculator.BlockListEntity;
                    RenleniaRequestHelper.UploadBlockList(blockList, blockListName.NameURLSafeBase64);
                }

            } else {
                if (log.IsDebugEnabled) {
                    log.Debug("Block list exists in renlenia.");
                }
                ret.isCompressible = IsFileCompressible(path, fs);
            }

            return ret;
        }


        /// <summary>
        /// Example: 1,000,000 to 980,000 bytes saves 20,000, which is under 32 KiB and 2 percent,
        /// so false. 200,000 to 170,000 saves 30,000, still under 32 KiB but 15 percent, so true.
        /// The percentage is integer-divided.
        /// </summary>
        private bool isFileCompressible(long origSize, long afterSize) {
            long savedSize = origSize - afterSize;

            if (savedSize <= 0) {
                return false;
            }
            if (savedSize < MIN_FILE_COMPRESSION_GAIN_SIZE &&
                ((savedSize * 100) / origSize) <= MIN_FILE_COMPRESSION_GAIN_PERCENTAGE) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Dry run used when the block list already exists. Listed compressed files and files under
        /// 32 KiB return false without work. Otherwise the whole file is deflated to a temp file
        /// only to measure the saving, and that file is deleted afterwards.
        /// </summary>
        private bool IsFileCompressible(RenleniaPath path, FileStream fs) {
            bool isFileCompressible = SolsaTec.Disk.CompressedFileList.IsFileCompressed(path);
            if (isFileCompressible) {
                return false;
            }

            long size = fs.Length;

            if (size < MIN_FILE_COMPRESSION_GAIN_SIZE) {
                return false;
            }

            fs.Seek(0, SeekOrigin.Begin);


            string compressFileAbsolutePath = null;

            try {
                compressFileAbsolutePath = CompressData(fs, size);
                FileInfo file = new FileInfo(compressFileAbsolutePath);
                long newSize = file.Length;

                return this.isFileCompressible(size, newSize);

            } finally {
                IOUtils.DeleteFileQuietly(compressFileAbsolutePath);
            }
        }


        /// <summary>
        /// Same rule as isFileCompressible, using the block constants, which hold the same values.
        /// </summary>
        private bool isBlockCompressible(long origSize, long afterSize) {
            long savedSize = origSize - afterSize;

            if (savedSize <= 0) {
                return false;
            }
            if (savedSize < MIN_BLOCK_COMPRESSION_GAIN_SIZE &&
                ((savedSize * 100) / origSize) <= MIN_BLOCK_COMPRESSION_GAIN_PERCENTAGE) {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Uploads the delta file. With DEFLATE it compresses the file to a temp file and sends
        /// that copy, with both origSize and the compressed length, only if the file gain rule
        /// passes. Otherwise the stream is rewound and sent raw as NONE. GZIP and any other method
        /// throw NotSupportedException.
        /// </summary>
        private SyncResult UploadDeltaObject(NSSandbox sandbox, FileStream fs, long origSize,
            CompressionMethod method) {
            SyncResult ret = new SyncResult();

            if (log.IsDebugEnabled) {
                log.Debug("try to upload delta object...");
            }

            //caculate md5
            string md5hash = StringUtils.BytesToURLSafeBase64String(HashAlgorithms.GetMd5Digest(fs));

            // The MD5 is taken over the uncompressed data; hashing puts fs back where it was, so
            // each branch reads fs from there.
            switch (method) {
                case CompressionMethod.NONE:
                    //doesn't spend time to set the "is compressible" attribute 
                    ret.isCompressible = false;
                    ret.deltaObjectName = UploadDeltaObjectInterruptible(sandbox, fs, origSize, origSize,
                        method, md5hash);
                    return ret;

                case CompressionMethod.GZIP:
                    throw new NotSupportedException("The GZIP compression implemented by C# " +
                        "cannot  runs at competitive efficiency. " +
                        "Please use deflate compression");

                case CompressionMethod.DEFLATE:

                    string compressFileAbsolutePath = null;

                    try {
                        compressFileAbsolutePath = CompressData(fs, origSize);
                        FileInfo file = new FileInfo(compressFileAbsolutePath);
                        long compressedSize = file.Length;

                        if (log.IsDebugEnabled) {
                            log.Debug("Compress the delta object from " + origSize
                                + " to " + compressedSize);
                        }


                        if (isFileCompressible(origSize, compressedSize)) {

                            ret.isCompressible = true;

                            if (log.IsDebugEnabled) {
                                log.Debug("Upload delta object with compression");
                            }

                            using (FileStream compressedDataFs = new FileStream(compressFileAbsolutePath,
                                FileMode.Open, FileAccess.Read, FileShare.None)) {
                                ret.deltaObjectName = UploadDeltaObjectInterruptible(sandbox, compressedDataFs, origSize,
                                    compressedSize, method, md5hash);
                            }
                        } else {
                            ret.isCompressible = false;
                            if (log.IsDebugEnabled) {
                                log.Debug("Upload delta object without compression");
                            }
                            // CompressData consumed the stream, so it is rewound before the raw
                            // upload.
                            fs.Seek(0, SeekOrigin.Begin);
                            ret.deltaObjectName = UploadDeltaObjectInterruptible(sandbox, fs, origSize, origSize,
                                CompressionMethod.NONE, md5hash);
                        }
                        return ret;

                    } finally {
                        IOUtils.DeleteFileQuietly(compressFileAbsolutePath);
                    }
                default:
                    throw new NotSupportedException("Wh we are here?");
            }
        }

        /// <summary>
        /// Returns the path of a scaled-down temp JPEG only when it is worth keeping, otherwise
        /// null, and any rejected file is deleted. Example: 3,000,000 scaled to 2,000,000 bytes
        /// saves over 512 KiB and is kept. 600,000 to 450,000 saves 150,000, which is 25 percent,
        /// and is rejected.
        /// </summary>
        private string ScaleDownJPEG(FileStream fs) {
            long origSize = fs.Length;
            if (origSize < MIN_JPEG_SCALE_DOWN) {
                return null;
            }

            string tmpFileAbsolutePath = null;
            bool success = false;

            try {
                tmpFileAbsolutePath = ImageHelper.ScaleDownJPEG(fs, JPEG_SCALE_DOWN_DIMENSION);
                if (tmpFileAbsolutePath == null) {
                    return null;
                }

                long finalSize = new FileInfo(tmpFileAbsolutePath).Length;

                long savedSize = origSize - finalSize;

                log.DebugFormat("The image size before scale down is {0}, while after scale down it is {1}", origSize,
                    finalSize);

                if (!(savedSize > MIN_JPEG_SCALE_DOWN_GAIN_SIZE ||
                    (savedSize * 100) / origSize > MIN_JPEG_SCALE_DOWN_GAIN_PERCENTAGE)) {
                    log.Debug("Do not take the scaled down JPEG image");
                } else {
                    success = true;
                    log.Debug("Take the scaled down JPEG image");
                }
            } finally {
                //delete if the scaled image is not acceptable
                if (!success) {
                    IOUtils.DeleteFileQuietly(tmpFileAbsolutePath);
                }
            }
            if (!success) {
                return null;
            } else {
                return tmpFileAbsolutePath;
            }
        }

        /// <summary>
        /// Whole-file counterpart of UploadDeltaObject, which picks the method itself from the
        /// compressed-file list and uses the same file gain rule and raw fallback.
        /// </summary>
        private SyncResult UploadFullObject(RenleniaPath path, FileStream fs, long origSize) {
            var ret = new SyncResult();
            if (log.IsDebugEnabled) {
                log.Debug("Upload full object...");
            }

            string md5hash = StringUtils.BytesToURLSafeBase64String(HashAlgorithms.GetMd5Digest(fs));

            CompressionMethod method = (SolsaTec.Disk.CompressedFileList.IsFileCompressed(path)
                                        ? CompressionMethod.NONE
                                        : CompressionMethod.DEFLATE);
            switch (method) {
                case CompressionMethod.NONE:

                    ret.fullObjectName = UploadFullObjectInterruptible(path.Sandbox, fs, origSize, origSize, method,
                        md5hash);
                    //doesn't spend time to set the "is compressible" attribute 
                    ret.isCompressible = false;
                    return ret;

                case CompressionMethod.GZIP:
                    throw new NotSupportedException("The GZIP compression implemented by C#  " +
                        "cannot runs at competitive efficiency. Please use deflate compression");

                case CompressionMethod.DEFLATE:

                    string compressFileAbsolutePath = null;
                    try {
                        compressFileAbsolutePath = CompressData(fs, origSize);
                        FileInfo file = new FileInfo(compressFileAbsolutePath);
                        long compressedSize = file.Length;

                        if (log.IsDebugEnabled) {
                            log.Debug("Compress the full file from " + origSize
                                + " to " + compressedSize);
                        }


                        if (isFileCompressible(origSize, compressedSize)) {
                            ret.isCompressible = true;
                            if (log.IsDebugEnabled) {
                                log.Debug("Upload full object with compression");
                            }
                            using (FileStream compressedDataFs = new FileStream(compressFileAbsolutePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                                ret.fullObjectName = UploadFullObjectInterruptible(path.Sandbox, compressedDataFs, origSize,
                                    compressedSize, method, md5hash);
                            }
                        } else {
                            ret.isCompressible = false;
                            if (log.IsDebugEnabled) {
                                log.Debug("Upload full object without compression");
                            }
                            // Rewinds after CompressData so that the raw upload sends the file
                            // from its first byte.
                            fs.Seek(0, SeekOrigin.Begin);
                            ret.fullObjectName = UploadFullObjectInterruptible(path.Sandbox, fs, origSize, origSize,
                                CompressionMethod.NONE, md5hash);
                        }
                        return ret;

                    } finally {
                        IOUtils.DeleteFileQuietly(compressFileAbsolutePath);
                    }
                default:
                    throw new NotSupportedException("Wh we are here?");
            }
        }

        public void UploadBlockInterruptible(Stream stream, long bytesInStream, string blockNameURLSafeBase64,
            CompressionMethod method) {
            RenleniaRequestHelper.UploadBlock(stream, bytesInStream, blockNameURLSafeBase64, method);
        }

        /// <summary>
        /// Unlike the other upload wrappers, it returns the server's object name, which UploadImage
        /// compares against the block list name.
        /// </summary>
        public static string UploadMMediaObjectInterruptible(NSSandbox sandbox, Stream stream,
            long size, string urlSafeBase64BlockListName) {
            return RenleniaRequestHelper.UploadMMediaFile(sandbox.Identifier, stream,
                        size, urlSafeBase64BlockListName);
        }

        /// <summary>
        /// Uploads size bytes starting at the stream's current position, using the block gain rule
        /// to choose compressed or raw.
        /// </summary>
        private SyncResult UploadBlock(FileStream data, long size, string urlSafeBase64BlockName, CompressionMethod method) {
            var ret = new SyncResult();
            if (log.IsDebugEnabled) {
                log.Debug("Block is not in server, try to upload block...");
            }

            switch (method) {
                case CompressionMethod.NONE:
                    //doesn't rspend time on setting the "is compressible" attribute
                    ret.isCompressible = false;
                    UploadBlockInterruptible(data, size, urlSafeBase64BlockName, method);
                    return ret;

                case CompressionMethod.GZIP:
                    throw new NotSupportedException("The GZIP compression implemented by C# cannot runs" +
                        " at competitive efficiency. Please use deflate compression");

                case CompressionMethod.DEFLATE:

                    string compressFileAbsolutePath = null;
                    try {
                        // The block's start offset is kept so that, after CompressData has read
                        // past it, a raw upload can re-read the same bytes.
                        long offset = data.Position;
                        compressFileAbsolutePath = CompressData(data, size);
                        FileInfo file = new FileInfo(compressFileAbsolutePath);
                        long compressedSize = file.Length;

                        if (log.IsDebugEnabled) {
                            log.Debug("Compress the block from " + size
                                + " to " + compressedSize);
                        }


                        if (isBlockCompressible(size, compressedSize)) {
                            ret.isCompressible = true;

                            if (log.IsDebugEnabled) {
                                log.Debug("Upload the block with compression");
                            }

                            using (FileStream compressedDataFs = new FileStream(compressFileAbsolutePath,
                                FileMode.Open, FileAccess.Read, FileShare.None)) {
                                UploadBlockInterruptible(compressedDataFs, compressedSize, urlSafeBase64BlockName, method);
                                return ret;
                            }
                        } else {
                            ret.isCompressible = false;

                            if (log.IsDebugEnabled) {
                                log.Debug("Upload the block without compression");
                            }

                            data.Seek(offset, SeekOrigin.Begin);
                            UploadBlockInterruptible(data, size, urlSafeBase64BlockName, CompressionMethod.NONE);
                            return ret;
                        }

                    } finally {
                        IOUtils.DeleteFileQuietly(compressFileAbsolutePath);
                    }
                default:
                    throw new NotSupportedException("Wh we are here?");
            }
        }

        /// <summary>
        /// Used when there is no previous version. The null object makes SynchronizeDeltaObject
        /// return at once.
        /// </summary>
        protected SyncResult SynchronizeFileToServer(RenleniaPath path,
            FileStream fs, BlockListCalculator calculator) {
            return this.SynchronizeFileToServer(path, fs, calculator, null);
        }
        /// <summary>
        /// fs must be exactly as long as the content the calculator hashed, otherwise Preconditions
        /// throws. An empty file uploads nothing and leaves every object name null, so
        /// SynchronizeMetaData will reference it by its block list name.
        /// </summary>
        protected SyncResult SynchronizeFileToServer(RenleniaPath path,
            FileStream fs, BlockListCalculator calculator, RenleniaObject oldObject) {

            if (log.IsDebugEnabled) {
                log.Debug("Prepare Uploading file " + path + " to server...");
            }

            SyncResult ret;
            long size = calculator.BlockListName.Size;
            Preconditions.CheckArgument(fs.Length == size, "File length is not the same with the blocklist name size. {0} vs. {1}", fs.Length, size);
            if (size > 0) {
                // Detected images never try delta encoding or the full-object or block paths.
                var magick = ImageHelper.DetectImageMagick(path.ToRenleniaPath(), fs);
                if (magick != EImageMagick.UNKOWN) {
                    //传图片的时候，不会用到compression的attribute；而且指不定传整数个block，记录着compression的属性没用
                    //不能用非压缩的块存储压缩图片
                    return SynchronizeImage(path.Sandbox, magick, fs, calculator.BlockListName);
                } else {

                    ret = this.SynchronizeDeltaObject(fs, oldObject);
                    // A non-null delta name means the delta was uploaded. Any other result falls
                    // through to the size-based choice.
                    if (ret.deltaObjectName != null) {
                        return ret;
                    }

                    // Example: a 300 KiB file goes as one full object, and a 500 KiB file goes as
                    // blocks.
                    if (fs.Length <= MAX_FULL_OBJECT_UPLOAD_SIZE) {
                        return SynchronizeFullObject(path, fs, calculator.BlockListName);
                    } else {
                        return this.SynchronizeBlockList(path, fs, calculator);
                    }
                }
            } else {
                return new SyncResult() { isCompressible = false };
            }
        }
    }
}
