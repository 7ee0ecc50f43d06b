namespace SolsaTec.Context
{
    /// <summary>
    /// Keys of a sync folder's config table. They are the keys the older context wrote: the
    /// remote-wipe key and the downstream checkpoint under their hidden names, the upstream
    /// checkpoint as "upstreamCheckPoint".
    /// </summary>
    internal static class NSSandboxTableSchema
    {
        internal static readonly string CONFIG_KEY_WIPE_DATA_KEY = StringTable.DecodeString(172044);
        internal static readonly string CONFIG_KEY_POLLING_CUSOR = StringTable.DecodeString(132595);
        internal const string CONFIG_KEY_K_UPST_CI = "upstreamCheckPoint";
    }
}
