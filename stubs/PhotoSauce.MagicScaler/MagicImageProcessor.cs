// Stand-in for PhotoSauce.MagicScaler: scales an image with System.Drawing. Only the members the
// project calls: ProcessImage(Stream, Stream, ProcessImageSettings) with width, height, resize mode,
// orientation and speed/quality choice.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace PhotoSauce.MagicScaler
{
    public enum CropScaleMode
    {
        Crop,
        Max,
        Stretch,
        Pad,
        Contain
    }

    public enum OrientationMode
    {
        Normalize,
        Ignore,
        Preserve
    }

    public enum HybridScaleMode
    {
        FavorQuality,
        FavorSpeed,
        Turbo,
        Off
    }

    public sealed class ProcessImageSettings
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public CropScaleMode ResizeMode { get; set; }

        public OrientationMode OrientationMode { get; set; }

        public HybridScaleMode HybridMode { get; set; }
    }

    public sealed class ProcessImageResult
    {
        internal ProcessImageResult(ProcessImageSettings settings)
        {
            Settings = settings;
        }

        /// <summary>The settings with the output size that was used.</summary>
        public ProcessImageSettings Settings { get; }
    }

    public static class MagicImageProcessor
    {
        private const int ExifOrientation = 0x0112;

        /// <summary>
        /// Reads an image from <paramref name="imgStream"/>, scales it and writes it to
        /// <paramref name="outStream"/> (JPEG input stays JPEG, other input becomes PNG).
        /// </summary>
        public static ProcessImageResult ProcessImage(Stream imgStream, Stream outStream, ProcessImageSettings settings)
        {
            using (var source = Image.FromStream(imgStream))
            {
                var isJpeg = source.RawFormat.Equals(ImageFormat.Jpeg);
                if (settings.OrientationMode == OrientationMode.Normalize)
                {
                    Normalize(source);
                }

                var size = OutputSize(source.Width, source.Height, settings);
                using (var target = new Bitmap(size.Width, size.Height))
                {
                    using (var graphics = Graphics.FromImage(target))
                    {
                        graphics.InterpolationMode = settings.HybridMode == HybridScaleMode.FavorQuality || settings.HybridMode == HybridScaleMode.Off
                            ? InterpolationMode.HighQualityBicubic
                            : InterpolationMode.Bilinear;
                        graphics.DrawImage(source, new Rectangle(0, 0, size.Width, size.Height));
                    }

                    target.Save(outStream, isJpeg ? ImageFormat.Jpeg : ImageFormat.Png);
                }

                return new ProcessImageResult(new ProcessImageSettings
                {
                    Width = size.Width,
                    Height = size.Height,
                    ResizeMode = settings.ResizeMode,
                    OrientationMode = settings.OrientationMode,
                    HybridMode = settings.HybridMode
                });
            }
        }

        /// <summary>
        /// Contain and Max fit inside the box keeping the aspect ratio (Max never enlarges); the
        /// others fill the box. A zero width or height follows the other with the aspect ratio.
        /// </summary>
        private static Size OutputSize(int width, int height, ProcessImageSettings settings)
        {
            if (settings.Width <= 0 && settings.Height <= 0)
            {
                return new Size(width, height);
            }

            var scaleX = settings.Width > 0 ? (double)settings.Width / width : double.MaxValue;
            var scaleY = settings.Height > 0 ? (double)settings.Height / height : double.MaxValue;
            var scale = Math.Min(scaleX, scaleY);
            if (settings.ResizeMode == CropScaleMode.Max)
            {
                scale = Math.Min(scale, 1d);
            }

            if (settings.ResizeMode == CropScaleMode.Contain || settings.ResizeMode == CropScaleMode.Max || settings.Width <= 0 || settings.Height <= 0)
            {
                return new Size(Math.Max(1, (int)Math.Round(width * scale)), Math.Max(1, (int)Math.Round(height * scale)));
            }

            return new Size(settings.Width, settings.Height);
        }

        private static void Normalize(Image image)
        {
            if (!image.PropertyIdList.Contains(ExifOrientation))
            {
                return;
            }

            var value = image.GetPropertyItem(ExifOrientation).Value;
            switch (value.Length > 0 ? value[0] : 1)
            {
                case 2: image.RotateFlip(RotateFlipType.RotateNoneFlipX); break;
                case 3: image.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                case 4: image.RotateFlip(RotateFlipType.Rotate180FlipX); break;
                case 5: image.RotateFlip(RotateFlipType.Rotate90FlipX); break;
                case 6: image.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                case 7: image.RotateFlip(RotateFlipType.Rotate270FlipX); break;
                case 8: image.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
            }
        }
    }
}
