namespace SolsaTec.Connection
{
    /// <summary>
    /// Constants of the build. The SSO sign-in key, put before the auth code sent to the SSO sign-in
    /// page, is not in the source: it is empty here, so the auth code goes as it is.
    /// </summary>
    internal static class Build
    {
        internal const string SSO_AUTHCODE_KEY = "";
    }
}
