/*
 * Provides a single, lazily created, thread-safe database operator whose file path is supplied
 * through a delegate. When its tables are created, it first creates the property table under the
 * "instance" scope, then records the event schema version, then builds the event schema.
 */
using System;
using SolsaTec.DAO;
using SolsaTec.Helpers;

namespace SolsaTec.DAO
{
    public sealed class EventDb : Renlenia.Common.DAO.SQLOperator
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(EventDb));

        private static readonly Lazy<EventDb> _instance = new Lazy<EventDb>(() => new EventDb(),
                                                                            isThreadSafe: true);
        public static EventDb Instance { get { return _instance.Value; } }

        private EventDb() : base(() => UserDataPathHelper.RENLENIA_EVENT_DB_FILE)
        {
        }

        #region implements DatabaseObject
        protected override void CreateTable()
        {
            PropertyDAO.CreateTable(Instance, "instance");
            EventDAO.SetSchemaVersion();
            EventDAO.CreateSchema();
        }
        #endregion
    }
}
