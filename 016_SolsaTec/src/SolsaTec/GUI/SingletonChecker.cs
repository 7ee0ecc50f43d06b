namespace SolsaTec.GUI
{
    /// <summary>
    /// Names shared by the running client and a second launch of it.
    /// </summary>
    public static class SingletonChecker
    {
        /// <summary>
        /// Named event a second launch sets to make the running client refresh.
        /// </summary>
        public const string FORCE_REFRESH = "SolsaTecForceRefreshEvent";
    }
}
