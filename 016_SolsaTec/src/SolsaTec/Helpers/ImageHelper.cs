/*
 * Judges whether files are images, first by extension and then by leading bytes, shrinks JPEGs
 * into new temporary JPEG files, and makes thumbnails. ScaleDownJPEG picks the target size and
 * passes it to ScaleBitmap, which halves the bitmap step by step through
 * ScaleBitmapBilinearInterpolation. SaveAsTempFile then encodes the result with the JPEG codec
 * that GetEncoder finds. Methods that read a FileStream seek to its start and restore the position
 * afterwards, so callers keep their place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using log4net;
using SyvoNor.Utils;

namespace SolsaTec.Helpers
{
    public static class ImageHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ImageHelper));

        /// <summary>
        /// Used as a set, so only the keys matter; IsImageFile looks them up with lowercase
        /// extensions. It includes .gif and .bmp, which DetectImageMagick turns away by name.
        /// </summary>
        private static readonly Dictionary<string, object> surpportedFormats = new Dictionary<string, object>
        {
            {".jpg", null},
            {".jpeg", null},
            {".png", null},
            {".gif", null},
            {".bmp", null},
            {".jpe", null}
        };

        /// <summary>
        /// Files longer than 20971520 bytes (20 MiB) are not sniffed by DetectImageMagick.
        /// </summary>
        private const long MAX_SIZE_TO_PROCESS = 20971520L;

        /// <summary>
        /// Largest aspect ratio, 5:1 either way, that ScaleDownJPEG will resize; more elongated
        /// images keep their size.
        /// </summary>
        private const float SCALE_FACTOR_LIMIT = 5F;

        private const long JPEG_QUALITY = 0x51l;

        /// <summary>
        /// Only names ending in .jpg, .jpeg, .jpe or .png are read, so a GIF result needs GIF
        /// content behind one of those names. Fewer than eight readable bytes or an IOException
        /// gives UNKOWN; other exceptions propagate after the position is restored.
        /// </summary>
        public static EImageMagick DetectImageMagick(string name, FileStream fs)
        {
            if (name == null)
                return EImageMagick.UNKOWN;
            if (!name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) &&
                !name.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) &&
                !name.EndsWith(".jpe", StringComparison.OrdinalIgnoreCase) &&
                !name.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                return EImageMagick.UNKOWN;
            }
            if (fs.Length > MAX_SIZE_TO_PROCESS)
            {
                return EImageMagick.UNKOWN;
            }
            var originPosition = fs.Position;
            var magic = new byte[8];
            try
            {
                fs.Seek(0, SeekOrigin.Begin);
                if (fs.Read(magic, 0, magic.Length) < magic.Length)
                {
                    return EImageMagick.UNKOWN;
                }
            }
            catch (IOException e)
            {
                Logger.Info("Can not detect file magic", e);
                return EImageMagick.UNKOWN;
            }
            finally
            {
                fs.Position = originPosition;
            }

            var magicBytes = new int[8];
            var idx = 0;
            foreach (var @byte in magic)
            {
                magicBytes[idx++] = @byte & 0xFF;
            }
            // JPEG is matched on two leading bytes, PNG on all eight and GIF on four; the first
            // bytes of the three patterns differ, so the order of checks does not change the
            // result.
            if (magicBytes[0] == 0xFF && magicBytes[1] == 0xD8)
            {
                return EImageMagick.JPEG;
            }
            if (magicBytes[0] == 0x89 && magicBytes[1] == 0x50 && magicBytes[2] == 0x4e && magicBytes[3] == 0x47 &&
                magicBytes[4] == 0xd && magicBytes[5] == 0xa && magicBytes[6] == 0x1a && magicBytes[7] == 0xa)
            {
                return EImageMagick.PNG;
            }
            if (magicBytes[0] == 0x47 && magicBytes[1] == 0x49 && magicBytes[2] == 0x46 && magicBytes[3] == 0x38)
            {
                return EImageMagick.GIF;
            }
            return EImageMagick.UNKOWN;
        }

        /// <summary>
        /// Returns the path of a new JPEG temp file, or null when the stream is not a JPEG or any
        /// step throws. The image is re-encoded even when no resize is needed, so a successful call
        /// always yields a path.
        /// </summary>
        public static string ScaleDownJPEG(FileStream fs, int dimensionSize)
        {
            var originPosition = fs.Position;
            try
            {
                fs.Seek(0, SeekOrigin.Begin);
                using (var source = new Bitmap(fs))
                {
                    if (!source.RawFormat.Equals(ImageFormat.Jpeg))
                    {
                        Logger.Warn("Source file is not a jpeg");
                        return null;
                    }
                    var originWidth = source.Width;
                    var originHeight = source.Height;
                    // Width over height. For example, 4000x3000 with dimensionSize 1000 gives
                    // 1.333, so the width becomes 1000 and the height (int)(1000/1.333) = 750.
                    // Square images take the else branch.
                    var scaleFactor = 1.0F * originWidth / originHeight;
                    var targetWidth = originWidth;
                    var targetHeight = originHeight;
                    var needSizeChanged = false;
                    if (scaleFactor > 1.0F)
                    {
                        if ((originWidth > dimensionSize) && (scaleFactor <= SCALE_FACTOR_LIMIT))
                        {
                            targetWidth = dimensionSize;
                            targetHeight = (int)(dimensionSize / scaleFactor);
                            needSizeChanged = true;
                        }
                    }
                    else
                    {
                        // Portrait case: the height is capped and the width follows the ratio. A
                        // ratio below 1/5 leaves the size unchanged.
                        if ((originHeight > dimensionSize) && (scaleFactor >= (1.0F / SCALE_FACTOR_LIMIT)))
                        {
                            targetHeight = dimensionSize;
                            targetWidth = (int)(dimensionSize * scaleFactor);
                            needSizeChanged = true;
                        }
                    }
                    if (!needSizeChanged)
                    {
                        return SaveAsTempFile(source);
                    }
                    using (var scaled = ScaleBitmap(source, targetWidth, targetHeight))
                    {
                        return SaveAsTempFile(scaled);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to scale down image", e);
                return null;
            }
            finally
            {
                fs.Position = originPosition;
            }
        }

        /// <summary>
        /// Encodes at quality 82 into a fresh name from UserDataPathHelper. The caller owns the
        /// file, and the bitmap is not disposed here.
        /// </summary>
        private static string SaveAsTempFile(Bitmap scaled)
        {
            var tempPath = UserDataPathHelper.GetNewTempFileName();
            var jgpEncoder = GetEncoder(ImageFormat.Jpeg);
            var encoderParameter = new EncoderParameter(Encoder.Quality, 82L);
            var encoderParameters = new EncoderParameters(1);
            encoderParameters.Param[0] = encoderParameter;
            scaled.Save(tempPath, jgpEncoder, encoderParameters);
            return tempPath;
        }

        /// <summary>
        /// Searches the installed encoders one by one for the format GUID and throws
        /// ApplicationException when none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            foreach (var encoder in ImageCodecInfo.GetImageEncoders())
            {
                if (encoder.FormatID == format.Guid)
                    return encoder;
            }
            throw new ApplicationException("Can not find encoded for image format " + format);
        }

        /// <summary>
        /// Halves each dimension per pass, never going below its target, until both match. For
        /// example, 4000x3000 to 1000x750 takes two passes: 2000x1500, then 1000x750. Targets must
        /// not exceed the source size, or the loop never reaches them; ScaleDownJPEG's targets meet
        /// this. Each intermediate bitmap is disposed once the next one exists, and the source is
        /// left to the caller.
        /// </summary>
        private static Bitmap ScaleBitmap(Bitmap source, int dimensionWidth, int dimensionHeight)
        {
            var outcount = 0;
            var width = source.Width;
            var height = source.Height;
            var prev = source;
            Bitmap scaled = null;
            try
            {
                do
                {
                    outcount++;
                    if (width > dimensionWidth)
                    {
                        width = Math.Max(width / 2, dimensionWidth);
                    }
                    if (height > dimensionHeight)
                    {
                        height = Math.Max(height / 2, dimensionHeight);
                    }
                    scaled = ScaleBitmapBilinearInterpolation(prev, width, height);
                    if (prev != source)
                    {
                        prev.Dispose();
                    }
                    prev = scaled;
                } while (width != dimensionWidth || height != dimensionHeight);
                // Clears the local so the finally block does not dispose the bitmap being
                // returned; if an exception is thrown, that block disposes the latest intermediate
                // instead.
                scaled = null;
                Logger.DebugFormat("Iterations {0}", outcount);
                return prev;
            }
            finally
            {
                scaled?.Dispose();
            }
        }

        /// <summary>
        /// Returns a new bitmap that the caller must dispose; on failure the partly built one is
        /// disposed here.
        /// </summary>
        private static Bitmap ScaleBitmapBilinearInterpolation(Bitmap source, int dimensionWidth, int dimensionHeight)
        {
            Bitmap target = null;
            var success = false;
            try
            {
                // Indexed formats are swapped for 24bpp RGB because GDI+ cannot create a Graphics
                // object on an indexed bitmap.
                target = new Bitmap(dimensionWidth, dimensionHeight,
                    (source.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format24bppRgb : source.PixelFormat);
                using (var g = Graphics.FromImage(target))
                {
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.DrawImage(source, 0, 0, dimensionWidth, dimensionHeight);
                }
                success = true;
                return target;
            }
            finally
            {
                if (!success)
                    target?.Dispose();
            }
        }

        /// <summary>
        /// 获取图片的缩略图
        /// </summary>
        /// <param name="width">传输的图片的宽, default is 200</param>
        /// <param name="height">传输的图片的高, default is 200</param>
        public static Image GetThumbnailOfImageFile(string imgFilePath, int width = 200, int height = 200)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(imgFilePath));
            Preconditions.CheckArgument(width > 0);
            Preconditions.CheckArgument(height > 0);

            using (var srcImg = Image.FromFile(imgFilePath))
            {
                // The abort callback never aborts. The returned image is separate from srcImg,
                // which is disposed here, and it belongs to the caller.
                return srcImg.GetThumbnailImage(width, height, () => false, IntPtr.Zero);
            }
        }

        public static bool IsImageFile(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return false;
            }
            // Path.GetExtension keeps the dot and returns an empty string when there is no
            // extension, which the next check turns into false.
            var extension = Path.GetExtension(fullPath).ToLowerInvariant();
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }
            return surpportedFormats.ContainsKey(extension);
        }
    }
}
