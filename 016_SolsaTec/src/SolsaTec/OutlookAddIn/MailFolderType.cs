/*
 * Mail folder kinds: Inbox, Outbox, Drafts, or Unknown as the default value 0.
 */
using log4net;
using Newtonsoft.Json;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.OutlookAddIn;
using Pri.LongPath;

namespace SolsaTec.OutlookAddIn {
    public enum MailFolderType {
        Unknown,
        Inbox,
        Outbox,
        Drafts
    }
}
