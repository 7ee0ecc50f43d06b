namespace SolsaTec.Context
{
    /// <summary>
    /// What unbinding does when a sync folder's local directory is gone: ask the user first (the
    /// default), turn the folder into a placeholder, or leave it as it is.
    /// </summary>
    public enum MissingLocalFolderPolicy
    {
        WaitForUserIntervention,
        TranslateToPlaceholder,
        DoNothing
    }
}
