namespace App.Resources
{
    /// <summary>
    /// Server error codes the namespace-extension pipe server compares with a request's error.
    /// The newer copy of that server (017 ShellExtensionPipeServer2) holds the same code as a
    /// hidden string; this reads the same entry, so both compare with one value.
    /// </summary>
    internal static class ErrorCodes
    {
        public static readonly string MALFORMED_CONTENT = Downstream.StringPool.GetString(51651);
    }
}
