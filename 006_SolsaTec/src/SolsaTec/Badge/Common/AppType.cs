namespace SolsaTec.Badge.Common
{
    /// <summary>
    /// The Office-style application a window belongs to (Microsoft Office or WPS).
    /// </summary>
    public enum AppType
    {
        Unknow = 0,
        Word = 1,
        Excel = 2,
        PowerPoint = 3,
    }
}
