/*
 * Enumerates the actions the file download dialog can be asked to perform.
 */
namespace SolsaTec.GUI
{
    public enum FileDownloadActionType
    {
        Save,
        Open,
        Diff,
        SaveAndOpen,
        DownloadOnly,
        Update
    }
}
