using System;
using System.Drawing;
using System.Runtime.InteropServices;
using log4net;
using ShellIntegration;

namespace Renlenia.COMLocalServer.ShellServices
{
    public enum WTS_ALPHATYPE : uint
    {
        WTSAT_UNKNOWN = 0,
        WTSAT_RGB = 1,
        WTSAT_ARGB = 2
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("e357fccd-a995-4576-b01f-234630154e96")]
    public interface IThumbnailProvider
    {
        void GetThumbnail(uint cx, out IntPtr phbmp, out WTS_ALPHATYPE pdwAlpha);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("b7d14566-0509-4cce-a71f-0a554233bd9b")]
    public interface IInitializeWithFile
    {
        void Initialize([MarshalAs(UnmanagedType.LPWStr)] string pszFilePath, uint grfMode);
    }

    /// <summary>
    /// Thumbnails of placeholders for Explorer: the preview the client stored with the file, or the
    /// one it makes on request (IconOverlayClient), scaled to the size Explorer asks for.
    /// </summary>
    [ComVisible(true)]
    [Guid("6C1D8A2E-3F8B-4C57-9E0A-5B7D2C4F1A93")]
    public class ThumbnailProvider : ReferenceCountedObjectBase, IThumbnailProvider, IInitializeWithFile
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ThumbnailProvider));

        private string filePath;

        public void Initialize(string pszFilePath, uint grfMode)
        {
            filePath = pszFilePath;
        }

        public void GetThumbnail(uint cx, out IntPtr phbmp, out WTS_ALPHATYPE pdwAlpha)
        {
            phbmp = IntPtr.Zero;
            pdwAlpha = WTS_ALPHATYPE.WTSAT_ARGB;
            using (var bitmap = IconOverlayClient.Instance.GetThumbnail(filePath))
            {
                if (bitmap == null)
                {
                    Logger.Debug("No thumbnail for " + filePath);
                    Marshal.ThrowExceptionForHR(Functions.E_FAIL);
                }

                var scale = Math.Min(1d, (double)cx / Math.Max(bitmap.Width, bitmap.Height));
                using (var scaled = new Bitmap(bitmap, Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale))))
                {
                    phbmp = scaled.GetHbitmap(Color.Transparent);
                }
            }
        }
    }
}
