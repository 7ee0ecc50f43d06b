/*
 * Wizard modes that combine selecting or creating a sync folder with inviting.
 */
namespace SolsaTec.GUI
{
    public enum SyncFolderWizardMode
    {
        SELECT_PRIVATE,
        SELECT_INVITE,
        CREATE_PRIVATE,
        CREATE_AND_INVITE,
        INVITE_ON_EXIST
    }
}
