namespace Renlenia.WindowsHook.Helpers
{
    /// <summary>
    /// Names shared by the helper's paths.
    /// </summary>
    public static class GlobalEnvironment
    {
        /// <summary>The product's folder name under the user's profile.</summary>
        public const string PRODUCT_BRAND = "Renlenia";
    }
}
