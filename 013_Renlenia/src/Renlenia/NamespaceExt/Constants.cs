namespace Renlenia.NamespaceExt
{
    /// <summary>
    /// Fixed shell-extension names, kept as compile-time constants shared by the copy hook handler.
    /// </summary>
    public class Constants
    {

        public const string CopyHookName = "RenleniaCopyHook";
        public const string CopyHookDescription = "Renlenia Folder Copy Hook Handler";

        /// <summary>Shared memory in which the client stamps the time its sync folders last changed (NsExtContext.IsDirty).</summary>
        public const string NSEXT_CONTEXT_MMF_NAME = "RenleniaNsExtContext";

        /// <summary>Extensions of the product's own document types offered under "New" (their icons come from the shell).</summary>
        public const string NGM_FILEEXT = ".ngm";
        public const string NOL_FILEEXT = ".nol";
        public const string NBM_FILEEXT = ".nbmx";
    }

}
