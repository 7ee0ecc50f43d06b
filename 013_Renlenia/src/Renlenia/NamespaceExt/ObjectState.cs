namespace Renlenia.NamespaceExt
{
    /// <summary>
    /// The state codes the client's overlay pipe answers for a path (IconOverlayPipeClient.GetItemStateInfo,
    /// RENLENIA_STATE_* 0x10-0x17). The folder items name them in one vocabulary (Synced, Pending ...), the
    /// file items in another (SYNCED, NO_SYNCED ...); both name the same codes:
    /// 0x10 not in a sync folder, 0x11 being synced, 0x12 up to date, 0x13 pending (holds locked items),
    /// 0x14 ignored, 0x15 locked by someone (the answer's payload names who), 0x16 read-only (no write
    /// access), 0x17 online only (placeholder, not on this disk).
    /// </summary>
    public static class ObjectState
    {
        public const int None = 0x10;
        public const int Syncing = 0x11;
        public const int Synced = 0x12;
        public const int Pending = 0x13;
        public const int Deleted = 0x14;
        public const int UnsyncedDownloaded = 0x15;
        public const int Error = 0x16;
        public const int Unsynced = 0x17;

        public const int NOT_EXIST = 0x10;
        public const int SYNCING = 0x11;
        public const int SYNCED = 0x12;
        public const int UPLOADING = 0x13;
        public const int IGNORED = 0x14;
        public const int CONFLICT = 0x15;
        public const int DOWNLOADING = 0x16;
        public const int NO_SYNCED = 0x17;
    }
}
