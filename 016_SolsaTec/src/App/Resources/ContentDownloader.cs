/*
 * Downloads one remote file into a local file. DownloadToFile looks up the file's current version
 * and size through AccountApi and passes them to DownloadRangeToFile. That method checks free disk
 * space, opens a remote stream for bytes 0 to size, and copies that many bytes into a newly
 * created or truncated local file.
 */
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Shared;
using SyvoNor.Utils;
using System;
using System.IO;
using System.Reflection;
using log4net;

namespace App.Resources
{
    internal class ContentDownloader
    {
        public ContentDownloader() { }
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().
            DeclaringType);
        /// <summary>
        /// Throws when no info comes back for the path, so a download never starts without a known
        /// version and size.
        /// </summary>
        public void DownloadToFile(RenleniaPath p, string outputFilePath)
        {
            DownstreamObjectEntityBean bean = AccountApi.GetChildInfo(p.Sandbox, p);
            if(bean == null) {
                throw new Exception("Can't obtain upstream info for file " + p.ToRenleniaPath() + " (1001)");
            }
            DownloadRangeToFile(p, outputFilePath, bean.version, bean.size);
        }

        public void DownloadRangeToFile(RenleniaPath p, 
            string outputFilePath, long version, long size)
        {
            // Runs before the output file is opened, so a refused download leaves any existing
            // file at that path untouched.
            ThrowWhenDiskSpaceNotEnough(size, outputFilePath);

            bool isFullDataObtained = false;

            GetRange getRange = new GetRange(0, size);

            using (Stream inStream = AccountApi.GetFileStream(p, 0, version,
                ref isFullDataObtained, getRange, false))
            using (Stream outStream =
                File.Open(outputFilePath, FileMode.Create, FileAccess.Write,
                FileShare.None))
            {
                long remaining = size;

                if (remaining <= 0)
                    throw new InvalidOperationException(
                        "下载文件的长度出错，出错后的长度: " + remaining);

                IOUtils.StreamCopy(inStream, outStream, remaining);
            }
        }

        private void ThrowWhenDiskSpaceNotEnough(long streamSize, string outputFilePath)
        {
            long availableSpace = SyvoNor.Utils.DirectoryUtils.GetAvailableSpace(outputFilePath);
            // A size equal to the free space also fails; for example, 500 bytes needed with 500
            // bytes free throws.
            if (streamSize >= availableSpace) {
                LOG.WarnFormat("Destdir {0} available space {1} not enough", outputFilePath,
                    availableSpace);
                throw new SpaceNotEnoughException(outputFilePath, streamSize);
            }
        }
    }
}
