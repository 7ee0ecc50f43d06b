/*
 * Handles a downstream delete command: when the local database has a record for the path, the
 * matching disk item is deleted or renamed and then the record is removed; otherwise the call only
 * logs.
 */
using SolsaTec.Commands;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SolsaTec.Common;

namespace SolsaTec.Exe.Downstream
{
    class DownstreamDeleteProcessor : DownstreamProcessor
    {        
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DownstreamDeleteProcessor));
        public void Process(DownstreamObjectCommand command, RenleniaObject oldObject)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Process delete operation on " + command.RenleniaPath);
            }

            // A null oldObject leaves disk and database untouched.
            if (oldObject == null)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("No object in local database on " + command.RenleniaPath);
                }
            }
            else
            {
                // The disk step runs before the record is deleted.
                this.TryToDeleteOrRenameDiskItem(oldObject, command.RenleniaPath);
                RenleniaRequestHelper.DeleteFromLocalDB(oldObject);
            }
        }
    }
}
