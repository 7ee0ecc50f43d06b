/*
 * Helpers that recognise image files and produce thumbnails. IsImageFile checks only the
 * extension, while DetectImageMagick reads the first eight bytes of a stream, matches JPEG, PNG
 * and GIF signatures, and restores the stream position. There are three thumbnail paths.
 * GetThumbnail resizes through MagicScaler, GetThumbnailForNamespaceExt scales with System.Drawing
 * and keeps the aspect ratio, and GetCachedThumbnail asks the Windows shell for a thumbnail it has
 * already cached. Each thumbnail method returns null instead of throwing when it fails. The
 * private resize helpers step a bitmap down by halves using high-quality GDI+ drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using Pri.LongPath;
using SyvoNor.Interop;
using SyvoNor.Utils;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using FileInfo = Pri.LongPath.FileInfo;
using Path = Pri.LongPath.Path;
using File = Pri.LongPath.File;
using PhotoSauce.MagicScaler;

namespace SolsaTec.Helpers
{
    public static class ImageHelper
    {
        /// <summary>
        /// Helper for all operations related to Image files.
        /// </summary>
        private static readonly log4net.ILog _logger =
          log4net.LogManager.GetLogger(typeof(ImageHelper));

        //The image file extension which we support
        private static readonly HashSet<string> _imageExtensions;

        private const float DefaultRatio = 5f;
        private const long DefaultThreshold = 81L;

        static ImageHelper()
        {
            // Entries are upper case because IsImageFile upper-cases the extension before the
            // lookup, and the set uses the default case-sensitive comparison.
            _imageExtensions = new HashSet<string>();
            _imageExtensions.Add(".JPG");
            _imageExtensions.Add(".PNG");
            _imageExtensions.Add(".GIF");
            _imageExtensions.Add(".JPEG");
            _imageExtensions.Add(".BMP");
            _imageExtensions.Add(".WEBP");
        }
        /// <summary>
        /// 检测一个文件的实际图片文件类型。
        /// </summary>
        /// <param name="name">文件名，扩展名不是jpg、jpeg、png或gif时直接返回EImageMagick.UNKOWN</param>
        /// <param name="fs">文件流，</param>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Pointless.")]
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Pointless.")]
        public static EImageMagick DetectImageMagick(string name, FileStream fs)
        {
            // A null name gives UNKOWN before the stream is touched.
            if (name == null)
            {
                return EImageMagick.UNKOWN;
            }

            // Only these four extensions are probed, fewer than _imageExtensions holds, so a
            // ".bmp" or ".webp" name returns UNKOWN without reading.
            if (!name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) &&
                !name.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) &&
                !name.EndsWith(".png", StringComparison.OrdinalIgnoreCase) &&
                !name.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
            {
                return EImageMagick.UNKOWN;
            }

            // Streams longer than 20 MiB (20,971,520 bytes) are rejected without being read.
            const long MaxLength = 20 * 1024 * 1024;
            if (fs.Length > MaxLength)
            {
                return EImageMagick.UNKOWN;
            }

            /**
             * 根据常用图片文件的特征码进行匹配
             * JPEG (jpg)，文件头：FFD8
             * PNG (png)，文件头：89504E470D0A1A0A-PNG (png)
             * GIF (gif)，文件头：47494638-GIF
            */ 
            var oldPos = fs.Position;

            // Eight bytes cover the longest signature checked, the PNG header. A file shorter than
            // eight bytes returns UNKOWN even if it starts with FFD8.
            var magicBytes = new byte[8];
            try
            {
              // The read always starts at offset 0 whatever the caller's position was. The finally
              // block puts the position back on every path, including the early returns.
              fs.Seek(0, SeekOrigin.Begin);
              if (fs.Read(magicBytes, 0, magicBytes.Length) < magicBytes.Length)
              {
                return EImageMagick.UNKOWN;
              }
            }
            catch (IOException e)
            {
                // Only IOException is caught here; other exceptions propagate after the position
                // has been restored.
                _logger.Info("", e);
                return EImageMagick.UNKOWN; // finally 依然会执行的
            }
            finally
            {
                fs.Position = oldPos;
            }

            var bs = new int[8];
            var count = 0;
            foreach(var item in magicBytes)
            {
                // Masking a byte with 0xFF leaves its 0–255 value unchanged, so bs simply holds
                // the same bytes as ints.
                bs[count++] = item & 0xFF;
            }

            // JPEG (jpg)
            if (bs[0] == 0xFF && bs[1] == 0xD8)
            {
                // The result reflects the content, not the name: a file named ".png" that starts
                // with FF D8 returns JPEG.
                return EImageMagick.JPEG;
            }

            // PNG
            if ((bs[0] == 0x89) && (bs[1] == 0x50) && (bs[2] == 0x4E) && (bs[3] == 0x47)
              && (bs[4] == 0x0D) && (bs[5] == 0x0A) && (bs[6] == 0x1A) && (bs[7] == 0x0A))
            {
                return EImageMagick.PNG;
            }

            // 'G','I','F','8'
            if ((bs[0] == 0x47) && (bs[1] == 0x49) && (bs[2] == 0x46) && (bs[3] == 0x38))
            {
                // Matching "GIF8" covers both the GIF87a and GIF89a headers.
                return EImageMagick.GIF;
            }

            return EImageMagick.UNKOWN;
        }

        /// <summary>
        /// Searches the installed GDI+ encoders by format GUID and throws rather than returning
        /// null when none matches.
        /// </summary>
        private static ImageCodecInfo GetSupportedEncoder(ImageFormat fmt)
        {
            foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageEncoders())
                if (encoder.FormatID == fmt.Guid)
                    return encoder;
            throw new ApplicationException("No supported encoder for: " + fmt);
        }

        /// <summary>
        /// Halves each dimension per pass, clamped at the target, until both equal the target.
        /// Example: 1000x400 to 300x300 gives 500x300 on pass one and 300x300 on pass two, then
        /// stops. It expects a target no larger than the source in each dimension.
        /// </summary>
        private static Bitmap RecursiveResize(Bitmap oldBitmap, int width, int height)
        {
            int count = 0;
            int cw = oldBitmap.Width;
            int ch = oldBitmap.Height;
            var result = oldBitmap;
            Bitmap tmpBitmap = null;
            try
            {
                while (true)
                {
                    count++;
                    if (cw > width)
                    {
                        cw = Math.Max(cw / 2, width);
                    }

                    if (ch > height)
                    {
                        ch = Math.Max(ch / 2, height);
                    }

                    tmpBitmap = ResizeBitmap(result, cw, ch);

                    // Intermediate bitmaps are disposed once they are replaced, but the caller's
                    // oldBitmap never is; the caller keeps ownership of it.
                    if (result != oldBitmap)
                        result.Dispose();
                    result = tmpBitmap;
                    if (cw == width && ch == height)
                        break;
                }
                // Clearing tmpBitmap stops the finally block from disposing the bitmap being
                // returned. If ResizeBitmap throws, tmpBitmap still points at the previous
                // intermediate, which finally disposes.
                tmpBitmap = null;
                _logger.DebugFormat("RecursiveResize times({0})", count);
                return result;
            }
            finally
            {
                tmpBitmap?.Dispose();
            }
        }

        /// <summary>
        /// Draws into a new bitmap with the source's pixel format. The returned flag disposes that
        /// bitmap only if drawing throws; on success, ownership passes to the caller.
        /// </summary>
        private static Bitmap ResizeBitmap(Bitmap bmp, int width, int height)
        {
            Bitmap result = null;
            bool returned = false;
            try
            {
                result = new Bitmap(width, height, bmp.PixelFormat);

                using (Graphics graphics = Graphics.FromImage(result))
                {
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    graphics.DrawImage(bmp, 0, 0, width, height);
                }
                returned = true;
                return result;
            }
            finally
            {
                if (!returned)
                {
                    result?.Dispose();
                }
            }
        }

        public static bool IsImageFile(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return false;
            }

            // GetExtension includes the dot, so "a.jpeg" becomes ".JPEG", which is in the set. A
            // path with no extension yields an empty string and false.
            var ext = Path.GetExtension(fullPath).ToUpperInvariant();
            if (string.IsNullOrEmpty(ext))
            {
                return false;
            }
            return _imageExtensions.Contains(ext);
        }

        public static Image GetThumbnail(string originalFile, int width, int height)
        {
            try
            {
                // Contain fits the image inside width x height while keeping its aspect ratio, and
                // Normalize applies any stored orientation before scaling.
                ProcessImageSettings settings = new ProcessImageSettings
                {
                    Width = width,
                    Height = height,
                    ResizeMode = CropScaleMode.Contain,
                    OrientationMode = OrientationMode.Normalize,
                    HybridMode = HybridScaleMode.FavorSpeed
                };

                //NOTE：mem stream is inexpensive
                // Image.FromStream needs the stream to stay open for the lifetime of the image.
                var iMemStm = new MemoryStream();
                {
                    // The file stream is closed after processing, but the memory stream stays open
                    // because the returned Image keeps reading from it.
                    using (var iFileStm = File.OpenRead(originalFile))
                    {
                        MagicImageProcessor.ProcessImage(iFileStm, iMemStm, settings);
                        // Rewinds so that FromStream decodes the encoded output from its first
                        // byte.
                        iMemStm.Position = 0;

                        return Image.FromStream(iMemStm);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file or an undecodable format, is logged and
                // turned into null.
                _logger.Warn("MagicScaler return null because of POTENTIAL error with " + originalFile + " as origin.", e);
                return null;
            }
        }

        /// <summary>
        /// Get a thumbnail image from called image.
        /// </summary>
        /// <param name="originalFile">
        /// The original image to create the thumbnail from.
        /// </param>
        /// <param name="newWidth">New width</param>
        /// <param name="maxHeight">Maximum height</param>
        /// <returns>
        /// The thumbnail image if everything works well, otherwise null.
        /// </returns>
        public static Image GetThumbnailForNamespaceExt(
            string originalFile, int newWidth, int maxHeight, bool onlyResizeIfWider = true
        )
        {
            try
            {
                // The using block releases the source image once GetThumbnailImage has produced
                // its separate result.
                using (Image orig = Image.FromFile(IOUtils.EnsureExtendedPrefixIfNeeded(originalFile)))
                {
                    // When onlyResizeIfWider is set and the image is not wider than the request,
                    // the original width is kept, so the width is never scaled up.
                    if (onlyResizeIfWider && orig.Width <= newWidth)
                    {
                        newWidth = orig.Width;
                    }
                    // Integer arithmetic, multiplying before dividing. Example: 1200x800 with
                    // newWidth 300 and maxHeight 150 gives newHeight 200, which exceeds 150, so
                    // newWidth becomes 1200*150/800 = 225 and newHeight becomes 150.
                    int newHeight = orig.Height * newWidth / orig.Width;
                    if (newHeight > maxHeight)
                    {
                        // Resize with height instead
                        newWidth = orig.Width * maxHeight / orig.Height;
                        newHeight = maxHeight;
                    }
                    return orig.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Generate thumbnail return null because of POTENTIAL error with " + originalFile + " as origin.", e);
                return null;
            }
        }

        /// <summary>
        /// Gets the thumbnail that the shell holds in its cache for the file.
        /// </summary>
        public static Image GetCachedThumbnail(string filePath, int width, int height)
        {
            // Declared outside the try so that the finally block can release whatever the shell
            // handed back.
            ShellNativeMethods.IShellItemImageFactory factory = null;
            try
            {
                Guid IShellItemImageFactoryGuid = typeof(ShellNativeMethods.IShellItemImageFactory).GUID;
                int hr = ShellNativeMethods.SHCreateItemFromParsingName(filePath, IntPtr.Zero,
                  ref IShellItemImageFactoryGuid, out factory);

                if (hr == ShellNativeMethods.S_OK)
                {
                    ShellNativeMethods.SIZE size = new ShellNativeMethods.SIZE() { cx = width, cy = height };
                    // INCACHEONLY returns only a thumbnail the shell has already cached, and never
                    // extracts one. THUMBNAILONLY excludes icons, and BIGGERSIZEOK accepts an
                    // image larger than requested.
                    ShellNativeMethods.SIIGBF flags = ShellNativeMethods.SIIGBF.BIGGERSIZEOK
                      | ShellNativeMethods.SIIGBF.THUMBNAILONLY
                      | ShellNativeMethods.SIIGBF.INCACHEONLY;

                    hr = factory.GetImage(size, flags, out IntPtr phbmp);

                    if (hr == ShellNativeMethods.S_OK)
                    {
                        //An image
                        Bitmap image = System.Drawing.Image.FromHbitmap(phbmp);
                        // FromHbitmap copies the pixels into a GDI+ bitmap, so the native HBITMAP
                        // can and must be deleted straight away.
                        ShellNativeMethods.DeleteObject(phbmp);
                        return image;
                    }
                }
            }
            catch (Exception e)
            { // SEHException or OutOfMemoryException
                _logger.Warn("Shell does not return a icon:" + filePath, e);
            }
            finally
            {
                if (factory != null)
                {
                    // Releases the COM object whether or not GetImage succeeded.
                    Marshal.ReleaseComObject(factory);
                }
            }
            // Reached on any failed HRESULT, including a cache miss, as well as after a logged
            // exception.
            return null;
        }
    }
}
