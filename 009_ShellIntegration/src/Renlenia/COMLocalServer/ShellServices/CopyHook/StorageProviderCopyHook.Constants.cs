namespace Renlenia.COMLocalServer.ShellServices.CopyHook
{
    public partial class StorageProviderCopyHook
    {
        /// <summary>CopyCallback's return value when it answered (the answer itself is in result).</summary>
        private const int ERROR_SUCCESS = 0;

        /// <summary>
        /// The marker stream the client writes on folders that must not be moved, renamed or
        /// deleted. The client names its stream with a hidden string, so the two meet only where
        /// that string is this name.
        /// </summary>
        private const string MarkAdsStream = ":NsLock";
    }
}
