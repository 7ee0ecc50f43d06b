namespace Renlenia.Common
{
    public static class Constants
    {
        /// <summary>
        /// Directory path of the root in the cloud namespace; its children are "/" + name.
        /// </summary>
        public const string ND_ROOT_PATH = "/";

        /// <summary>
        /// Separator of the cloud namespace paths.
        /// </summary>
        public const string ND_PATH_SEPARATOR = "/";
    }
}
