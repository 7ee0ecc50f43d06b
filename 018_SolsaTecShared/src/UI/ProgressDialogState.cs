/*
 * Lists the dialog states; Stopped is value 0, so an unset field reads as stopped.
 */
namespace SolsaTec.Shared.UI
{
    public enum ProgressDialogState
    {
        Stopped,
        Running,
        Paused
    }
}
