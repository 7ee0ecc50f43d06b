namespace SolsaTec.Badge.Common
{
    /// <summary>
    /// Lock state of a document as the client reports it. invalid means no badge can be made for
    /// the path (the file is gone); None means the client gave no answer.
    /// </summary>
    public enum LockedStatus
    {
        invalid = -1,
        None = 0,
        Unlocked = 1,
        LockedByPc = 2,
    }
}
