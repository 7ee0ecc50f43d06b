namespace SolsaTec.Common
{
    /// <summary>
    /// Where a sync error arose (upload, download, the local file), and for filtered or simulated
    /// checks, how it was found.
    /// </summary>
    public enum SyncErrorType
    {
        Upstream,
        Downstream,
        LocalFile,
        ACTUAL,
        SIMULATED,
        UPSTREAM_FILTERED,
        DOWNSTREAM_FILTERED
    }
}
