namespace SolsaTec.Badge.Localization.Resources.Strings
{
    /// <summary>
    /// Names shown by the badge that are not translated.
    /// </summary>
    public static class StringLiterals
    {
        public const string MicrosoftOfficeDisplayName = "Microsoft Office";
    }
}
