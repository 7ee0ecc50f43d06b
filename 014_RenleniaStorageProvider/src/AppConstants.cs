namespace Renlenia.StorageProvider
{
    /// <summary>Names of the provider's registry entries and sync roots.</summary>
    internal static class AppConstants
    {
        /// <summary>Every sync root id of this provider starts with the provider name.</summary>
        internal const string RENLENIA_SYNCROOT_NAME_PREFIX = "Renlenia";

        /// <summary>The application id of the shell package, after its package family name.</summary>
        internal const string AUMID_RENLENIASHELL_SUFFIX = "!RenleniaShell";

        /// <summary>The SyncRootManager value that names the application (AUMID) of a sync root.</summary>
        internal const string SYSTEM_ATTRIBUTE = "AppUserModelId";

        /// <summary>The SyncRootManager value that holds the folder a sync root mirrors.</summary>
        internal const string TARGET_FOLDER = "TargetFolder";

        /// <summary>The CLSID value that shows a namespace entry in Explorer's navigation pane.</summary>
        internal const string SYSTEM_ISPINNED = "System.IsPinnedToNameSpaceTree";

        /// <summary>The web page of the recycle bin (the server stand-in on this machine, as in the client's app.config).</summary>
        internal const string RECYCLE_BIN_URL = "http://127.0.0.1:18765/recycle";
    }

    /// <summary>The texts a sync root shows in Explorer.</summary>
    internal static class ProviderStrings
    {
        internal const string Renlenia = "Renlenia";
    }

    /// <summary>The custom item states a sync root defines (their names are the shown texts).</summary>
    internal enum KnownStatusUI
    {
        ShareLink,
        Device
    }

    internal static class LogicalAdapter
    {
        /// <summary>The shell's SYNC_TRANSFER_STATUS values (System.SyncTransferStatus).</summary>
        internal enum SYNC_TRANSFER_STATUS
        {
            STS_NONE = 0x0,
            STS_NEEDSUPLOAD = 0x1,
            STS_NEEDSDOWNLOAD = 0x2,
            STS_TRANSFERRING = 0x4,
            STS_PAUSED = 0x8,
            STS_HASERROR = 0x10,
            STS_FETCHING_METADATA = 0x20,
            STS_USER_REQUESTED_REFRESH = 0x40,
            STS_HASWARNING = 0x80,
            STS_EXCLUDED = 0x100,
            STS_INCOMPLETE = 0x200,
            STS_PLACEHOLDER_IFEMPTY = 0x400
        }
    }
}
