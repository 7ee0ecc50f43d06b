using System;
using SolsaTec.Shared.DAO;
using SolsaTec.Helpers;

namespace SolsaTec.DAO
{
    /// <summary>
    /// A persistent storage that stores local sync event.
    /// </summary>
    public sealed partial class EventDb : SQLOperator
    {
        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(EventDb));

        /// <summary>
        /// Lazy defers construction to the first read of Instance and guarantees only one EventDb
        /// is built even under concurrent first access.
        /// </summary>
        private static readonly Lazy<EventDb> _instance = new Lazy<EventDb>(() =>
        {
            return new EventDb();
        });

        /// <summary>
        /// Gets the instance of EventDb.
        /// </summary>
        /// <value>Singleton instance.</value>
        public static EventDb Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// Builds a fresh store in order: property table first, then the schema version is
        /// recorded, then the event tables are reset.
        /// </summary>
        protected override void CreateTable()
        {
            PropertyDAO.CreateTable(Instance, PropertyDAO.RENLENIA_DB_PROPERTY_KEY);

            EventDAO.SetSchemaVersionToCurrent();
            EventDAO.ResetEventTables();
        }
    }
}
