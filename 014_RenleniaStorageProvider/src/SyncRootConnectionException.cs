/*
 * Raised when a sync-root connection fails. The message appends a string-table separator and the
 * text for the HRESULT. HResult keeps the raw value, while ErrorCode holds the Win32 form when one
 * can be extracted. The exception also records the root path, sandbox id and provider name.
 */
namespace Renlenia.StorageProvider
{
    using System;
    using Concurrency;
    using SyvoNor.Utils;

    public class SyncRootConnectionException : Exception
    {

        private readonly int _errorCode;
        private readonly string _syncRoot;
        private readonly long _sandboxId;
        private readonly string _provierName;

        public SyncRootConnectionException(string syncRoot, long sandboxId, string message, int hr, string providerName) : base(
            message + StringTable.GetString(1060) + HResultUtils.GetErrorMessageFromHResult(hr))
        {
            if (HResultUtils.TryConvertToWin32ErrorCode(hr, out var win32Error))
            {
                _errorCode = win32Error;
            }
            else
            {
                _errorCode = hr;
            }
            this._syncRoot = syncRoot;
            this._sandboxId = sandboxId;
            HResult = hr;
            this._provierName = providerName;
        }

        public int ErrorCode => _errorCode;
        public string SyncRoot => _syncRoot;
        public long SandboxId => _sandboxId;
        public string ProviderName => _provierName;

        /// <summary>
        /// A negative sandbox id marks a mirror root; zero or above does not.
        /// </summary>
        public bool IsMirrorSyncRoot => SandboxId < 0;

        public bool Recoverable
        {
            get
            {
                int actHr;
                // Converts the same way as the constructor, falling back to the raw HResult. Only
                // 390 and 358 count as recoverable, so an HResult that converts to 390 gives true
                // and any other value gives false.
                if (HResultUtils.TryConvertToWin32ErrorCode(HResult, out actHr) == false)
                {
                    actHr = HResult;
                }
                if (actHr == 390
                    || actHr == 358)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
