namespace Renlenia.Common
{
    /// <summary>
    /// None is zero and is the default when no open action was chosen.
    /// </summary>
    public enum FileOpenType
    {
        None,
        Open,
        OpenWith,

        /// <summary>
        /// Open in its application and tell the open-lock helper the file is being opened (016
        /// PlaceholderDownloadForm after the download).
        /// </summary>
        EditorImmediately,

        /// <summary>
        /// The shell extension's name of EditorImmediately (013 NsFolderItem: open, then notify the
        /// client the file is being opened); the value crosses the pipe, so both names are one value.
        /// </summary>
        OpenInShowVersions = EditorImmediately
    }
}
