namespace SolsaTec.Placeholder
{
    /// <summary>
    /// File name suffixes the placeholder validators compare with Path.GetExtension (dot included).
    /// </summary>
    internal static class KnownSuffix
    {
        public const string lnk = ".lnk";
    }
}
