using System;

namespace Renlenia.StorageProvider {
    /// <summary>
    /// Values are distinct single bits so states combine with bitwise OR; for example NeedsUpload |
    /// Transferring is 0x05.
    /// </summary>
    [Flags]
    public enum SyncTransferStatus {
        /// <summary>
        /// Zero means no status bit is set.
        /// </summary>
        None = 0,
        // The file needs to be uploaded.
        NeedsUpload = 0x01,
        // The file needs to be downloaded.
        NeedsDownload = 0x02,
        // The file is currently being transferred.
        Transferring = 0x04,
        // The file transfer is paused.
        Paused = 0x08,
        // There was an error during the transfer.
        HasError = 0x10,
        // Metadata retrieval is pending.
        FetchingMetadata = 0x20,
        UserRequestedRefresh = 0x40,
        // The file retains a warning status, such as a file size warning.
        HasWarning = 0x80,
        // The file is excluded from syncing.
        Excluded = 0x100,
        // The file is partially transfered.
        Incomplete = 0x200,
        /// <summary>
        /// Highest bit in use is 0x400.
        /// </summary>
        PlaceholderIfEmpty = 0x400,
    }
}
