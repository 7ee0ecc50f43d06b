using System;

namespace Renlenia.NamespaceExt
{
    /// <summary>Values the namespace items send to the client or register with the shell.</summary>
    public static class NsDefines
    {
        /// <summary>The thumbnail spec asked of the server for a placeholder image: Explorer's largest thumbnail width.</summary>
        public const string THUMBNAIL_MAX_WIDTH = "256";
    }

    /// <summary>
    /// The property set of the extension's own "status" column (property id 101); Explorer keeps column
    /// choices per format id, so it stays fixed.
    /// </summary>
    public static class NsPropertyConstants
    {
        public static readonly Guid NsSycnStateFormatId = new Guid("5B3F1C2E-8D47-4A96-B0E1-7C2D9F4A6E35");
    }

    /// <summary>First byte of a serialized item (NsFolderItem.Serialize / DeserializeChild).</summary>
    public enum SerializationItemType : byte
    {
        Folder = 1
    }

    /// <summary>How a serialized item's path is written: absolute paths are folders.</summary>
    public enum PathType : byte
    {
        Absolute = 1
    }
}
