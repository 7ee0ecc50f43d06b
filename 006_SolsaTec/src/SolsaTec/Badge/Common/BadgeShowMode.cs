namespace SolsaTec.Badge.Common
{
    /// <summary>
    /// How the badge shows itself; the numbers are the ShowMode the client stores and sends.
    /// </summary>
    public enum BadgeShowMode
    {
        NeverShow = 0,
        OnlyMessage = 1,
        AlwaysShow = 2,
    }
}
