namespace SolsaTec.Context
{
    /// <summary>
    /// Texts of the sync context's errors, from the client's resources (SolsaTec.Properties.Resources).
    /// </summary>
    internal sealed class ErrorMessages
    {
        public static ErrorMessages Instance { get; } = new ErrorMessages();

        public string LanSyncUnavailable => Get(nameof(LanSyncUnavailable));

        public string ChannelIsNull => Get(nameof(ChannelIsNull));

        private static string Get(string name) =>
            Properties.Resources.ResourceManager.GetString(name, Properties.Resources.Culture);
    }
}
