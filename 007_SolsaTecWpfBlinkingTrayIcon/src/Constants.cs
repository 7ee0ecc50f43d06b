namespace SolsaTec.Wpf.BlinkingTrayIcon
{
    /// <summary>
    /// Telemetry header that marks events sent by this helper as coming from the desktop client,
    /// the same header and value the client's own telemetry sends.
    /// </summary>
    public static class Constants
    {
        public const string RealClientApplicationHeaderKey = "package";
        public const string RealClientCoreOnPresentation = "com.example.renlenia.win_client";
    }
}
