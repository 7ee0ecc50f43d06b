using SyvoNor.Utils;
using SolsaTec.Context;
using SolsaTec.DAO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using zlib;
using SolsaTec.Common;
using SolsaTec.Exe.Upstream;
using SolsaTec.Connection;
using SolsaTec.Disk;
using Renlenia.Common.Helpers;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// Uploads one local file to the server, either as a whole object or as deduplicated blocks,
    /// and compresses each upload only when the gain passes the thresholds below.
    /// </summary>
    internal class UpdateFileHelper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(UpstreamUpdateFileProcessor));

        /// <summary>
        /// If the compressed size is less than 32k, then the compression will not be applyed
        /// </summary>
        public const long MIN_BLOCK_COMPRESSION_GAIN_SIZE = 32 * 1024;
        /// <summary>
        /// With the size rule, a block counts as compressible if it saves at least 32 KB or more
        /// than 10 percent of its size.
        /// </summary>
        public const long MIN_BLOCK_COMPRESSION_GAIN_PERCENTAGE = 10;

        public const long MIN_FILE_COMPRESSION_GAIN_SIZE = 32 * 1024;
        public const long MIN_FILE_COMPRESSION_GAIN_PERCENTAGE = 10;

        /// <summary>
        /// Max allowed delta object size
        /// </summary>
        public const long MAX_DELTA_OBJECT_SIZE = 10 * 1024 * 1024L;

        /// <summary>
        /// Do not use delta encoding if the delta encoding can only
        /// gain less than 30% in size.
        /// </summary>
        public const long MIN_DELTA_PERCENTAGE_GAIN = 30;

        /// <summary>
        /// Do not use delta encoding for files that is smaller than this 
        /// value.
        /// </summary>
        public const long MIN_DELTA_ENCODING_FILE_SIZE = 64 * 1024;

        /// <summary>
        /// For blocks of files we simply upload the data instead of diff encoding. Since for 
        /// most downstream read operation the client will make synchronized remote  read  only  
        /// by blocks. To do so, we do not need any previous version of files.  Thus, we simply 
        /// assume that the content in the base version were all zeros with the same length. 
        /// And in this way we can upload the file without the delta encoding signature.
        /// </summary>
        public const long MAX_FULL_OBJECT_UPLOAD_SIZE = 6 * 64 * 1024;

        /// <summary>
        /// Max size of images which will be uploaded without delta encoding
        /// </summary>
        public const long MAX_IMAGE_UPLOAD_AS_FULL_OBJECT_SIZE = 160 * 1024;

        /// <summary>
        /// Minimum file size could be scale down.
        /// </summary>
        public const long MIN_JPEG_SCALE_DOWN = 512 * 1024;


        /// <summary>
        /// The image's maximum dimension.
        /// </summary>        
        public const int JPEG_SCALE_DOWN_DIMENSION = 1920;

        /// <summary>
        /// If the scale down version of image is still a bigger
        /// than this size, then the quality-preserved version will be transfered.
        /// </summary>
        public const long MIN_JPEG_SCALE_DOWN_GAIN_SIZE = 512 * 1024;

        /// <summary>
        /// Get from baidu.
        /// </summary>
        public const int MIN_JPEG_SCALE_DOWN_GAIN_PERCENTAGE = 40;

        /***** Synchronize with server begin*****/

        /// <param name="stream">Must point at the begin of the file</param>
        /// <exception cref="SolsaTec.Exceptions.RenleniaException"/>
        /// <exception cref="System.IO.IOException"/>
        /// <exception cref="SolsaTec.Exceptions.SandboxStoppedException"/>
        /// 
        /// Background  friendly. Make HTTP  request only after the delta encoded 
        /// stream writing finishes.
        public string UploadDeltaObjectInterruptible(SandboxIdentifier identifier, Stream stream, long size, long bytesInStream, CompressionMethod method, string urlSafeBase64Md5sum)
        {
            MeterStream rs = new MeterStream(stream, this.transferredHandler);
            return RenleniaRequestHelper.UploadDeltaObject(identifier, rs, size, bytesInStream, method, urlSafeBase64Md5sum);
        }

        /// <summary>
        /// This method may take a long time. should be called inside a background thread.
        /// </summary>
        /// <exception cref="SolsaTec.Exceptions.RenleniaException"/>
        /// <exception cref="System.IO.IOException"/>
        public string UploadFullObjectInterruptible(SandboxIdentifier identifier, Stream stream, long size, long bytesInStream, CompressionMethod method, string urlSafeBase64Md5sum)
        {
            MeterStream rs = new MeterStream(stream, this.transferredHandler);
            return RenleniaRequestHelper.UploadFullObject(identifier, rs, size, bytesInStream, method, urlSafeBase64Md5sum);
        }

        /// <summary>
        /// This file does not close the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        /// <exception cref="System.ApplicationException">
        ///If the input stream reaches eof before reading all
        ///bytes after marker. This kind of 
        ///exception usually cannot and need not be  reovered
        ///sine it may indicate the file has been modified
        ///temporarily which fails the preconditions and can 
        ///be tryed again later.
        /// </exception>
        private static String CompressData(FileStream fs, long size)
        {
            // Tells the finally block whether to keep the temporary output file or delete it.
            bool succeed = false;
            string tempFile = DirectoryUtils.GetNewTempFileName(size);
            Stream zoStream = new ZOutputStream(new FileStream(tempFile,
                FileMode.Create, FileAccess.Write, FileShare.None), zlibConst.Z_BEST_COMPRESSION);
            try
            {
                // Copies exactly size bytes from the current position, so the caller must seek
                // first; a file that is shorter than expected ends in an EndOfStreamException.
                IOUtils.StreamCopy(fs, zoStream, size);
                succeed = true;
                return tempFile;
            }
            catch (EndOfStreamException ex)
            {
                throw new ApplicationException("The stream reaches unexpected eof",
                    ex);
            }
            finally
            {
                // Closing the zlib stream flushes the last compressed bytes, so the file length is
                // only right after this call.
                zoStream.Close();
                if (!succeed)
                {
                    IOUtils.DeleteFileQuietly(tempFile);
                }
            }
        }

        private SyncResult SynchronizeFullObject(SandboxIdentifier identifiter, string nsPath, FileStream fs, BlockListName blockListName)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("file " + nsPath + " is not in renlenia.  Try to upload full object");
            }
            // The stream may have been read already, so rewind it before hashing and uploading
            // from offset zero.
            fs.Seek(0, SeekOrigin.Begin);
            return this.UploadFullObject(identifiter, nsPath, fs, blockListName.Size);
        }

        private SyncResult SynchronizeBlockList(SandboxIdentifier identifier, string nsPath, FileStream fs, BlockListCalculator calculator)
        {
            SyncResult result = default(SyncResult);

            BlockListName blockListName = calculator.BlockListName;

            // When the server already has the whole block list, no blocks are sent and only the
            // progress is advanced.
            bool blockListExists = RenleniaRequestHelper.CheckBlockListExists(blockListName.NameBase64);

            bool compressiable = false;

            CompressionMethod compressionMethod = CompressedFileList.IsFileCompressed(nsPath) ?
                    CompressionMethod.NONE : CompressionMethod.DEFLATE;

            if (!blockListExists)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Block list of file " + nsPath + " is not in renlenia, try to upload blocks to renlenia...");
                }

                List<BlockName> blockNames = calculator.BlockLists;
                //single block should always be uploaded even if the signature exists.
                bool forceToUploadBlock = blockNames.Count == 1;

                fs.Seek(0, SeekOrigin.Begin);

                /*
                * Synchornize blocks
                */
                long offset = 0;
                foreach (BlockName blockName in blockNames)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Try to upload block [" + offset + "," + (offset + blockName.Size) + ")");
                    }
                    if (forceToUploadBlock || !RenleniaRequestHelper.CheckBlockExists(blockName.NameBase64))
                    {
                        SyncResult r = this.UploadBlock(fs, blockName.Size, blockName.NameURLSafeBase64, compressionMethod);
                        // The file counts as compressible if any one uploaded block was
                        // compressed.
                        compressiable = r.isCompressible ? true : compressiable;
                    }
                    else
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("Block exists, seek for the next block...");
                        }
                        // Skipped blocks still move the progress forward by their size, so the
                        // total reached equals the file length.
                        this.transferredHandler.Invoke(blockName.Size);
                    }
                    offset += blockName.Size;

                    // Seeks to the next block from the running offset, because UploadBlock may
                    // leave the stream at any position.
                    fs.Seek(offset, SeekOrigin.Begin);
                }
                result.isCompressible = compressiable;

                /*
                 * Upload blocklist
                 */
                string blockListEntity = calculator.BlockListEntity;
                // The block list goes up only after all of its blocks, so it never names a block
                // the server lacks.
                RenleniaRequestHelper.UploadBlockList(blockListEntity, blockListName.NameURLSafeBase64);
            }
            else
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Block list exists in renlenia.");
                }
                // No blocks were uploaded, so whether the file is compressible is found by
                // compressing a trial copy.
                result.isCompressible = IsFileCompressible(nsPath, fs);
                transferredHandler.Invoke(blockListName.Size);
            }

            return result;
        }

        /// <summary>
        /// A file is compressible when the saving is at least 32 KB or above 10 percent. Example:
        /// 200 KB down to 180 KB saves 20 KB, which is 10 percent, so it is not compressible; 100
        /// KB down to 85 KB saves 15 percent, so it is.
        /// </summary>
        private static bool isFileCompressible(long origSize, long afterSize)
        {
            long sizeDiff = origSize - afterSize;
            if (sizeDiff <= 0)
            {
                return false;
            }

            if ((sizeDiff < MIN_FILE_COMPRESSION_GAIN_SIZE) &&
                    (((sizeDiff * 100) / origSize) <= MIN_FILE_COMPRESSION_GAIN_PERCENTAGE))
            {
           
                return false;
            }
            return true;
        }

        private static bool IsFileCompressible(string path, FileStream fs)
        {
            if (CompressedFileList.IsFileCompressed(path))
            {
                return false;
            }

            long size = fs.Length;

            // Files under 32 KB can never save 32 KB, so they are judged not worth the trial
            // compression.
            if (size < MIN_FILE_COMPRESSION_GAIN_SIZE)
            {
                return false;
            }

            fs.Seek(0, SeekOrigin.Begin);

            String outfile = null;
            try
            {
                outfile = CompressData(fs, size);
                FileInfo info = new FileInfo(outfile);
                long compressedSize = info.Length;

                return isFileCompressible(size, compressedSize);
            }
            finally
            {
                // The trial output is deleted whatever the outcome; outfile stays null if the
                // compression itself fails.
                IOUtils.DeleteFileQuietly(outfile);
            }
        }

        private static bool isBlockCompressible(long origSize, long afterSize)
        {
            long sizeDiff = origSize - afterSize;
            if (sizeDiff <= 0)
            {
                return false;
            }

            if ((sizeDiff < MIN_BLOCK_COMPRESSION_GAIN_SIZE) &&
                    (((sizeDiff * 100) / origSize) <= MIN_BLOCK_COMPRESSION_GAIN_PERCENTAGE))
            {

                return false;
            }
            return true;
        }


        /// <exception cref="SolsaTec.Exceptions.RenleniaException"/>
        /// <exception cref="System.IO.IOException"/>
        /// <exception cref="SolsaTec.Exceptions.SandboxStoppedException"/>
        private SyncResult UploadDeltaObject(SandboxIdentifier identifier, FileStream fs, long origSize, CompressionMethod method)
        {
            SyncResult result = default(SyncResult);
            if (log.IsDebugEnabled)
            {
                log.Debug("try to upload delta object...");
            }
            // The MD5 is taken over the uncompressed data and sent even when the body is
            // compressed. Hashing puts the stream back where it was, and CompressData reads from
            // there.
            string fsMd5 = StringUtils.BytesToURLSafeBase64String(HashAlgorithms.GetMd5Digest(fs));

            switch (method)
            {
                case CompressionMethod.NONE:
                    {
                        result.isCompressible = false;
                        result.deltaObjectName = this.UploadDeltaObjectInterruptible(identifier, fs, origSize, origSize, method, fsMd5);
                        break;
                    }
                case CompressionMethod.GZIP:
                    {
                        throw new NotSupportedException("The GZIP compression implemented by C#" +
                            " cannot  runs at competitive efficiency. Please use deflate compression");
                    }
                case CompressionMethod.DEFLATE:
                    {
                        string outfile = null;
                        try
                        {
                            outfile = CompressData(fs, origSize);
                            FileInfo info = new FileInfo(outfile);
                            long compressedSize = info.Length;
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("Compress the delta object from " + origSize + " to " + compressedSize);
                            }
                            if (isFileCompressible(origSize, compressedSize))
                            {
                                result.isCompressible = true;
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Upload delta object with compression");
                                }
                                using (FileStream cfs = new FileStream(outfile, FileMode.Open, FileAccess.Read, FileShare.None))
                                {
                                    result.deltaObjectName = this.UploadDeltaObjectInterruptible(identifier, cfs, origSize, compressedSize, method, fsMd5);
                                }
                            }
                            else
                            {
                                result.isCompressible = false;
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Upload delta object without compression");
                                }
                                // Rewinds because compression read the stream to its end, then
                                // sends the raw bytes marked NONE.
                                fs.Seek(0, SeekOrigin.Begin);
                                result.deltaObjectName = this.UploadDeltaObjectInterruptible(identifier, fs, origSize, origSize, CompressionMethod.NONE, fsMd5);
                            }
                        }
                        finally
                        {
                            IOUtils.DeleteFileQuietly(outfile);
                        }

                        break;
                    }
                default:
                    {
                        throw new NotSupportedException("Why we are here?");
                    }
            }
            return result;
        }

        private SyncResult UploadFullObject(SandboxIdentifier identifier, string nsPath, FileStream fs, long origSize)
        {
            SyncResult result = default(SyncResult);
            if (log.IsDebugEnabled)
            {
                log.Debug("Upload full object...");
            }
            // Hashing puts the stream back where it was, so the compression that follows starts
            // there.
            string fsMd5 = StringUtils.BytesToURLSafeBase64String(HashAlgorithms.GetMd5Digest(fs));

            CompressionMethod method = CompressedFileList.IsFileCompressed(nsPath) ?
                    CompressionMethod.NONE : CompressionMethod.DEFLATE;

            switch (method)
            {
                case CompressionMethod.NONE:
                    {
                        result.fullObjectName = this.UploadFullObjectInterruptible(identifier, fs, origSize, origSize, method, fsMd5);
                        result.isCompressible = false;
                        break;
                    }
                case CompressionMethod.GZIP:
                    {
                        throw new NotSupportedException("The GZIP compression implemented by C#" +
                            "  cannot runs at competitive efficiency. Please use deflate compression");
                    }
                case CompressionMethod.DEFLATE:
                    {
                        string outfile = null;
                        try
                        {
                            outfile = CompressData(fs, origSize);
                            FileInfo info = new FileInfo(outfile);
                            long compressedSize = info.Length;
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("Compress the full file from " + origSize + " to " + compressedSize);
                            }
                            if (isFileCompressible(origSize, compressedSize))
                            {
                                result.isCompressible = true;
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Upload full object with compression");
                                }
                                using (FileStream cfs = new FileStream(outfile, FileMode.Open, FileAccess.Read, FileShare.None))
                                {
                                    result.fullObjectName = this.UploadFullObjectInterruptible(identifier, cfs, origSize, compressedSize, method, fsMd5);
                                }
                            }
                            else
                            {
                                result.isCompressible = false;
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Upload full object without compression");
                                }
                                // Compression read the stream to its end, so it is rewound before
                                // the raw upload.
                                fs.Seek(0, SeekOrigin.Begin);
                                result.fullObjectName = this.UploadFullObjectInterruptible(identifier, fs, origSize, origSize, CompressionMethod.NONE, fsMd5);
                            }
                        }
                        finally
                        {
                            IOUtils.DeleteFileQuietly(outfile);
                        }
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException("Why we are here?");
                    }
            }

            return result;
        }


        /// <param name="stream">Must contain all bytes of the block.</param>
        /// <param name="blockNameURLSafeBase64"></param>
        public void UploadBlockInterruptible(System.IO.Stream stream, long bytesInStream, string blockNameURLSafeBase64, CompressionMethod method)
        {
            MeterStream rs = new MeterStream(stream, this.transferredHandler);

            RenleniaRequestHelper.UploadBlock(rs, bytesInStream, blockNameURLSafeBase64, method);
        }

        private SyncResult UploadBlock(FileStream data, long size, string urlSafeBase64BlockName, CompressionMethod method)
        {
            SyncResult uploadResult = default(SyncResult);
            if (log.IsDebugEnabled)
            {
                log.Debug("Block is not in server, try to upload block...");
            }

            switch (method)
            {
                case CompressionMethod.NONE:
                    {
                        uploadResult.isCompressible = false;
                        UploadBlockInterruptible(data, size, urlSafeBase64BlockName, method);
                        break;
                    }
                case CompressionMethod.GZIP:
                    {
                        throw new NotSupportedException("The GZIP compression implemented by C# cannot " +
                            "runs at competitive efficiency. Please use deflate compression");
                    }
                case CompressionMethod.DEFLATE:
                    {
                        string outfile = null;
                        try
                        {
                            // Remembers where the block starts so it can be resent raw after the
                            // trial compression has read past it.
                            long curPos = data.Position;
                            outfile = CompressData(data, size);
                            FileInfo info = new FileInfo(outfile);
                            long compressedSize = info.Length;
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("Compress the block from " + size + " to " + compressedSize);
                            }
                            if (isBlockCompressible(size, compressedSize))
                            {
                                uploadResult.isCompressible = true;
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Upload the block with compression");
                                }
                                using (FileStream cfs = new FileStream(outfile, FileMode.Open, FileAccess.Read, FileShare.None))
                                {
                                    UploadBlockInterruptible(cfs, compressedSize, urlSafeBase64BlockName, method);
                                }
                            }
                            else
                            {
                                uploadResult.isCompressible = false;
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Upload the block without compression");
                                }
                                // Goes back to the block start, because CompressData has read size
                                // bytes past it.
                                data.Seek(curPos, SeekOrigin.Begin);
                                UploadBlockInterruptible(data, size, urlSafeBase64BlockName, CompressionMethod.NONE);
                            }
                        }
                        finally
                        {
                            IOUtils.DeleteFileQuietly(outfile);
                        }
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException("Why we are here?");
                    }
            }
            return uploadResult;
        }

        /// <summary>
        /// Delta transmit the this path to remote.
        /// <p>
        /// REMARK: We cannot guarantee atomic operation since the block
        /// can be removed before this method be executed, and maybe we
        /// can employ transactions to remedy this.
        /// </p>
        /// </summary>
        /// <param name="identifier">sandbox identifier</param>
        /// <param name="nsPath">path in the sandbox of the uploaded file</param>
        /// <param name="fs">the file stream</param>
        /// <param name="calculator"></param>
        /// <returns>
        /// file meta-info
        /// </returns>
        /// <exception cref="SolsaTec.Exceptions.SandboxStoppedException"/>
        /// <exception cref="System.IO.IOException"/>
        protected SyncResult SynchronizeFileToServer(SandboxIdentifier identifier, string nsPath, FileStream fs, BlockListCalculator calculator)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Prepare Uploading file " + nsPath + " to server...");
            }

            long totalSize = calculator.BlockListName.Size;
            // The block list must describe the file as it is now; a length mismatch means the file
            // changed after hashing.
            SyvoNor.Utils.Preconditions.CheckArgument(fs.Length == totalSize, "File length is not the same with the blocklist name size. {0} vs. {1}", fs.Length, totalSize);

            if (totalSize > 0)
            {
                //Do not use delta encoding
                if (fs.Length <= MAX_FULL_OBJECT_UPLOAD_SIZE)
                {
                    return this.SynchronizeFullObject(identifier, nsPath, fs, calculator.BlockListName);
                }
                else
                {
                    return this.SynchronizeBlockList(identifier, nsPath, fs, calculator);
                }
            }
            else
            {
                // An empty file uploads nothing; only the metadata is created for it.
                SyncResult result = default(SyncResult);
                result.isCompressible = false;
                return result;
            }
        }

        /// <summary>
        /// Synchronzie the remote file metadata ONLY on exception.
        /// </summary>
        /// <param name="localObjectBlockListName"></param>
        /// <param name="identifier"></param>
        /// <param name="path"></param>
        /// <exception>SolsaTec.Exceptions.RenleniaException</exception>
        private static void SynchronizeMetaData(BlockListName localObjectBlockListName, SandboxIdentifier identifier, string path, SyncResult syncRet, FileFingerprint srcFileInfo)
        {
            //The resolution of this time stamp may be set to 1 second.
            long lwtSecondsSince1970 = BasicUtils.FromUtcTicksToSecondsSince1970(srcFileInfo.LastWriteTimeUTCTicks);

            // Write times before 1970 would give negative seconds, so they are clamped to zero.
            lwtSecondsSince1970 = lwtSecondsSince1970 < 0 ? 0 : lwtSecondsSince1970;
            /**
            * !!IMPORTANT sometimes the file's delta data could be  empty.  ZERO PRECONDITION_MISMATCH!!!
            */
            BlockListName blockListName = localObjectBlockListName;

            ExAttribute exAttributes = null;
            // With a transformed block list, the original size and hash go into the extra
            // attributes and the transformed name is registered.
            if (syncRet.transformedBlockList != null)
            {
                exAttributes = new ExAttribute(localObjectBlockListName.Size, localObjectBlockListName.SHA256HashBase64, lwtSecondsSince1970);
                blockListName = syncRet.transformedBlockList;
            }
            else
            {
                exAttributes = new ExAttribute(lwtSecondsSince1970);
            }

            string blockList = null;
            //If the file object is defined, then we do not upload the block list.
            if (syncRet.fullObjectName == null)
            {
                blockList = blockListName.NameBase64;
            }

            RenleniaRequestHelper.CreateFile(identifier,
                    path,
                    blockList,
                    syncRet.fullObjectName,
                    syncRet.isCompressible,
                    blockListName.SHA256HashBase64,
                    blockListName.Size,
                    exAttributes);
        }

        /// <summary>
        /// Synchronize the local file in the path . It must ensure that the file pointed
        /// by path  is not modified while  this method is called. and  that no other threads
        /// use this file, i.e. other threads does not modifity the content of this file !!!.
        /// </summary>
        /// <param name="identitfier"></param>
        /// <param name="nsPath"></param>
        /// <param name="absPath"> The path to upstream, must be absolute path </param>
        /// <exception cref="SolsaTec.Exceptions.SandboxStoppedException"/>
        public void Process(SandboxIdentifier identitfier, string nsPath, string absPath)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Process upstream create file command in {0} on {1}", identitfier, absPath);
            }

            FileInfo info = new FileInfo(absPath);

            //Someone may delete the file silently.  But we do not care about this kind of message.
            if (!info.Exists)
            {
                return;
            }

            // The fingerprint is taken before the file is opened; its write time becomes the
            // server-side timestamp.
            FileFingerprint expectedFileInfo = new FileFingerprint(absPath);

            FileStream fs = null;
            try
            {
                // FileShare.None keeps other writers out while the file is hashed and uploaded, so
                // the block list still matches the bytes sent.
                fs = File.Open(absPath, FileMode.Open, FileAccess.Read, FileShare.None);

                /**
                 * NOTE that the blocks in the block lists need not to be deleted
                 * explicitly.  They are kept as cache.
                 */
                BlockListCalculator calculator = BlockListCalculator.GetCalculator(fs);
                calculator.Calculate();

                BlockListName localObjectBlockListName = calculator.BlockListName;
                if (log.IsDebugEnabled)
                {
                    log.Debug("Get block list name: " + localObjectBlockListName.SHA256HashBase64);
                }

                SyncResult uploadRes = this.SynchronizeFileToServer(identitfier, nsPath, fs, calculator);

                // A new file has no earlier version, so a delta object here breaks the expected
                // flow.
                if (uploadRes.deltaObjectName != null)
                {
                    throw new ApplicationException("Why delta object is " +
                            "uploaded?  I suppose the previous version does not exist");
                }

                if (log.IsDebugEnabled)
                {
                    log.Debug(absPath + " is uploaded to renlenia " + (uploadRes.isCompressible ? " with " : " without ") + "compression");
                }

                /*
                 * NOTE that the delta object also need not to be deleted
                 * explicitly since the name of it is saved in the link
                 * between path and file metadata.
                 */
                SynchronizeMetaData(localObjectBlockListName, identitfier, nsPath, uploadRes, expectedFileInfo);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /***** Synchronize with server end *****/

        #region fields
        private TransferredEventHandler transferredHandler;
        #endregion

        #region ctors
        public UpdateFileHelper(TransferredEventHandler callback)
        {
            // Every byte read through a MeterStream, and every skipped block, is reported to this
            // handler.
            this.transferredHandler += callback;
        }
        #endregion

        #region nested classes, structs & delegates
        /// <summary>
        /// A read-only wrapper that reports the bytes read to the progress handler; writes,
        /// flushing and async operations all throw.
        /// </summary>
        public sealed class MeterStream : System.IO.Stream
        {
            public MeterStream(System.IO.Stream stream, TransferredEventHandler handler)
            {
                this.stream = stream;
                this.transferredHandler = handler;
            }

            #region overrides
            public override bool CanRead
            {
                get { return stream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return stream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            [ComVisibleAttribute(false)]
            public override bool CanTimeout
            {
                get { return stream.CanTimeout; }
            }

            [ComVisibleAttribute(false)]
            public override int ReadTimeout
            {
                get { return stream.ReadTimeout; }
                set { stream.ReadTimeout = value; }
            }

            [ComVisibleAttribute(false)]
            public override int WriteTimeout
            {
                get { return stream.WriteTimeout; }
                set { stream.WriteTimeout = value; }
            }

            public override void Flush()
            {
                throw new NotImplementedException();
            }
            public override long Length
            {
                get { return stream.Length; }
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return stream.Seek(offset, origin);
            }
            public override void SetLength(long length)
            {
                stream.SetLength(length);
            }
            public override long Position
            {
                get { return stream.Position; }
                set { stream.Position = value; }
            }
            public override int Read(byte[] buffer, int offset, int count)
            {
                int r = stream.Read(buffer, offset, count);
                // Reports the actual count read, so a 0 at end of stream adds nothing to the
                // progress.
                this.transferredHandler(r);

                return r;
            }

            /// <summary>
            ///  //this is really slow
            /// </summary>
            /// <returns>byte</returns>
            public override int ReadByte()
            {
                int r = stream.ReadByte();
                if (r != -1)
                {
                    this.transferredHandler(1);
                }
                return r;
            }
            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotImplementedException();
            }

            public override void WriteByte(byte value)
            {
                throw new NotImplementedException();
            }

            protected override void Dispose(bool disposing)
            {
                // Disposing the wrapper also disposes the stream it wraps.
                stream.Dispose();
            }

            public override string ToString()
            {
                return stream.ToString();
            }
            
            public override bool Equals(object obj)
            {
                return stream.Equals(obj);
            }
            public override int GetHashCode()
            {
                return stream.GetHashCode();
            }
            public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                throw new NotImplementedException();
            }
            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                throw new NotImplementedException();
            }
            public override int EndRead(IAsyncResult asyncResult)
            {
                throw new NotImplementedException();
            }

            public override void EndWrite(IAsyncResult asyncResult)
            {
                throw new NotImplementedException();
            }
            #endregion

            #region fields
            private System.IO.Stream stream;
            private TransferredEventHandler transferredHandler;
            #endregion
        }


        public delegate void TransferredEventHandler(long transferredSize);
        #endregion

    }
}
