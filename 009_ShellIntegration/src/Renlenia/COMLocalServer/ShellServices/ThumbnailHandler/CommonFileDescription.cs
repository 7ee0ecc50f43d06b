using SyvoNor.Utils;

namespace Renlenia.COMLocalServer.ShellServices.ThumbnailHandler
{
    internal static class CommonFileDescription
    {
        /// <summary>The alternate data stream in which the client keeps a placeholder's preview image.</summary>
        internal const string PreviewDataADSName = NTFSUtils.RENLENIA_THUMBNAIL_ADS_STREAM_NAME;
    }
}
