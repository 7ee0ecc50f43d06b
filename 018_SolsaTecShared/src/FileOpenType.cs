namespace Renlenia.Common
{
    /// <summary>
    /// None is zero and is the default when no open action was chosen.
    /// </summary>
    public enum FileOpenType
    {
        None,
        Open,
        OpenWith
    }
}
