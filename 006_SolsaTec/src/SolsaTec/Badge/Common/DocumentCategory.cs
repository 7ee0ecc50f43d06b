namespace SolsaTec.Badge.Common
{
    /// <summary>
    /// Kind of document a badge sits on, taken from the file's extension; the badge messages and
    /// the online-edit button depend on it.
    /// </summary>
    public enum DocumentCategory
    {
        Other = 0,
        Office = 1,
        Design = 2,
    }
}
