namespace SolsaTec.Badge.Common.DocumentInterop
{
    /// <summary>
    /// A document open in a desktop application, as the badge commands act on it.
    /// </summary>
    public interface IDocumentInterop
    {
        string FilePath { get; }

        bool IsValid();

        void Save();

        void Close();

        void OpenByApplication();

        /// <summary>Closes the document and opens it again in its application.</summary>
        void Reopen();

        void Release();
    }
}
