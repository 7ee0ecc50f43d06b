using System.IO;
using SyvoNor.Utils;

namespace Downstream
{
    /// <summary>
    /// The extension form MirrorLinkManager calls the NTFS helpers in (SyvoNor's NTFSUtils and
    /// CloudFileUtils have them as plain static methods taking the path first).
    /// </summary>
    internal static class MirrorPathExtensions
    {
        public static bool IsSparsePlaceholder(this string path) => CloudFileUtils.IsSparsePlaceholder(path);

        public static bool WriteAdsStream(this string path, string streamName, Stream content) =>
            NTFSUtils.WriteAdsStream(path, streamName, content);

        public static bool IsAdsStreamExists(this string path, string streamName) =>
            NTFSUtils.IsAdsStreamExists(path, streamName);

        public static FileStream ReadAdsStream(this string path, string streamName) =>
            NTFSUtils.ReadAdsStream(path, streamName);
    }
}
