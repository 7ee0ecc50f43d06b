/*
 * Mail folder kinds, with Unknown as the zero default.
 */
namespace SolsaTec.OutlookAddIn
{
    public enum MailFolderType
    {
        Unknown,
        Inbox,
        Outbox,
        Drafts
    }
}
