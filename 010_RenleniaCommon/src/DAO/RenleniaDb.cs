/*
 * Exposes one shared database operator for the Renlenia database file, and creates its property,
 * object, locked-file and sync-error tables and indexes when the base operator calls CreateTable.
 */
using log4net;
using SyvoNor.Utils;
using System;

namespace Renlenia.Common.DAO
{
    public sealed class RenleniaDb : SQLOperator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RenleniaDb));

        /// <summary>
        /// Lazy's default thread-safe mode builds only one instance, even when several threads
        /// reach Instance first.
        /// </summary>
        private static readonly Lazy<RenleniaDb> _instance =
            new Lazy<RenleniaDb>(() => new RenleniaDb());

        public static RenleniaDb Instance => _instance.Value;

        private RenleniaDb()
            : base(() => DirectoryUtils.RENLENIA_DB_FILE)
        {
        }

        protected override void CreateTable()
        {
            PropertyDAO.Init(Instance, "properties");

            RenleniaObjectDAO.CreateIndex();

            LockedFileDAO.Init();
            LockedFileDAO.CreateIndex();

            SyncErrorsDAO.CreateTable();
            // Runs after the table exists, so the stored schema version matches the created table.
            SyncErrorsDAO.SaveLatestSchemaVersion();
        }
    }
}
