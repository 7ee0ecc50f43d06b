/*
 * Returns a decoded thumbnail Bitmap for a local file path. A preview stored in the file's
 * alternate data stream named by CommonFileDescription.PreviewDataADSName is used when present.
 * Otherwise, for image files only, the UTF-8 path is sent in a START_GET_THUMBNAIL frame over the
 * pipe and the reply bytes are decoded. Both paths end in CopyBitmap, and every failure ends as
 * null, not as an exception.
 */
using System;
using System.Drawing;
using System.IO;
using log4net;
using Renlenia.COMLocalServer.ShellServices.ThumbnailHandler;
using SolsaTec.Helpers;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;

namespace ShellIntegration
{
    internal sealed class IconOverlayClient : AbstractNamedPipeClient
    {
        private const string PipeName = "\\\\.\\pipe\\ShellExtIconOverlayPipe";

        private const byte START_GET_THUMBNAIL = 0x05;

        private const byte MagicNumber = 0xEE;

        private static readonly ILog LOG = LogManager.GetLogger(typeof(IconOverlayClient));

        public static IconOverlayClient Instance => s_instance.Value;

        private IconOverlayClient() : base(NTFSUtils.ThumbnailHandlerPipeName)
        {
        }

        private static readonly Lazy<IconOverlayClient> s_instance =
            new Lazy<IconOverlayClient>(() => new IconOverlayClient());

        /// <summary>
        /// 获取缩略图
        /// 若缩略资源存在则不走管道
        /// </summary>
        /// <param name="thumbnailFullPath">缩略图流在本地路径的全信息</param>
        public Bitmap GetThumbnail(string thumbnailFullPath)
        {
            // Null, empty or whitespace-only paths return null before any stream or pipe is
            // opened.
            if (string.IsNullOrWhiteSpace(thumbnailFullPath))
            {
                return null;
            }

            string longPath = IOUtils.GetLongPathName(thumbnailFullPath);
            try
            {
                // A non-empty stored preview takes priority, so the pipe is used only when the
                // file carries none.
                if (!HasAdsContent(longPath))
                {
                    if (!ImageHelper.IsImageFile(longPath))
                    {
                        return null;
                    }
                    //获取request
                    NamedPipeFrame getThumbnailFrame =
                        NamedPipeFrame.NewFrameWithBody(
                            MagicNumber,
                            START_GET_THUMBNAIL,
                            StringUtils.StringToUTF8Bytes(longPath));
                    //连接管道
                    var h = Connect(false);
                    if (h.IsInvalid)
                    {
                        return null;
                    }

                    // The pipe handle is wrapped in a synchronous FileStream, and disposing it
                    // also releases the handle.
                    using (var s = new FileStream(h, FileAccess.ReadWrite, 4096, false))
                    using (var m = new MemoryStream())
                    {
                        WriteRequest(getThumbnailFrame, s);
                        // CopyTo reads until the server ends the stream, so the whole reply is
                        // buffered first; the rewind is needed because CopyTo leaves the position
                        // at the end, where decoding would find no data.
                        s.CopyTo(m);
                        m.Position = 0;
                        return m.Length <= 0 ? null : CopyBitmap(m);
                    }
                }
                return GetBitmapThroughADS(longPath);
            }
            catch (Exception ex)
            {
                LOG.Warn("GetThumbnailBitmap error " + longPath, ex);
            }

            return null;
        }

        private Bitmap GetBitmapThroughADS(string fullPath)
        {
            using (var s = ReadThumbnailStream(fullPath))
            {
                return s?.Length > 0 ? CopyBitmap(s) : null;
            }
        }

        /// <summary>
        /// A Bitmap built from a stream needs that stream for its whole lifetime, so the decoded
        /// image is copied into one that does not depend on it; this lets both callers dispose
        /// their streams before returning.
        /// </summary>
        private static Bitmap CopyBitmap(Stream source)
        {
            using (var decoded = new Bitmap(source))
            {
                return new Bitmap(decoded);
            }
        }

        private static FileStream ReadThumbnailStream(string fullPath)
        {
            return NTFSUtils.ReadAdsStream(fullPath, CommonFileDescription.PreviewDataADSName);
        }

        /// <summary>
        /// ReadAdsStream may yield null, and s?.Length &gt; 0 is then false, so a missing stream
        /// and a zero-length stream both count as no content.
        /// </summary>
        public static bool HasAdsContent(string fullPath)
        {
            using (var s = NTFSUtils.ReadAdsStream(fullPath, CommonFileDescription.PreviewDataADSName))
            {
                return s?.Length > 0;
            }
        }
    }
}
