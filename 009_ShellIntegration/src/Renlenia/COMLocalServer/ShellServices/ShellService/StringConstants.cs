namespace Renlenia.COMLocalServer.ShellServices.ShellService
{
    internal static class StringConstants
    {
        /// <summary>
        /// The client's status pipe (its StatusPipeServer); the client names it with a hidden string,
        /// so both ends meet only where that string is the same.
        /// </summary>
        internal const string ShellServiceName = @"\\.\pipe\Renlenia.ShellService";

        /// <summary>The pipe this server listens on for "status changed" notices from the client.</summary>
        internal const string RefreshStatusUIServiceName = @"\\.\pipe\Renlenia.COMLocalServer.ProviderStatusUIPipe";
    }
}
