namespace SolsaTec.Context
{
    /// <summary>
    /// Texts of the sync context, from the client's resources (SolsaTec.Properties.Resources).
    /// </summary>
    internal static class GlobalStrings
    {
        internal static string Context_BindSandbox =>
            Properties.Resources.ResourceManager.GetString(nameof(Context_BindSandbox), Properties.Resources.Culture);
    }
}
