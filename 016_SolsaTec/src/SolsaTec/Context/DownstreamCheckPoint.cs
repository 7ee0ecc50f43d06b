/*
 * Holds a downstream event id that may be persisted. The parameterless constructor makes an unsafe
 * checkpoint with id 0, and the other makes a safe one carrying the given id. SaveToDb requires a
 * safe checkpoint and writes the id to the context's config table only when it is greater than the
 * id already saved, then updates the context. The stored value therefore never moves backwards
 * through this method.
 */
using log4net;
using App.Resources;
using SolsaTec.DAO;
using SyvoNor.Utils;

namespace SolsaTec.Context
{
    public class DownstreamCheckPoint
    {

        public DownstreamCheckPoint()
        {
            _safe = false;
            _checkPointEventId = 0;
        }

        public DownstreamCheckPoint(long checkPointEventId)
        {
            _safe = true;
            _checkPointEventId = checkPointEventId;
        }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(DownstreamCheckPoint));
        private readonly bool _safe;
        private readonly long _checkPointEventId;

        public bool Safe
        {
            get { return _safe; }
        }

        public void SaveToDb(NSSandboxContext context)
        {
            Preconditions.CheckState(_safe);
            if (_checkPointEventId > context.SavedDownstreamEventId)
            {
                LOG.DebugFormat("Updating downstream checkpoint -- {0} [{1}]",
                    _checkPointEventId, context.Name);
                PropertyDAO.Save(RenleniaDb.Instance, context.ConfigTableName,
                    StringTable.DecodeString(132595), _checkPointEventId.ToString());
                context.SavedDownstreamEventId = _checkPointEventId;
            }
        }
    }
}
