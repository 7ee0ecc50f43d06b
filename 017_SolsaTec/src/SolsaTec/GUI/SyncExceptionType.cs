namespace SolsaTec.GUI
{
    /// <summary>
    /// Why the sync engine paused on a path: the path is too long, the folder is read-only to
    /// the user, or the file changed while it was being processed.
    /// </summary>
    public enum SyncExceptionType
    {
        PathTooLong,
        NoWriteAccess,
        FileChanged
    }
}
