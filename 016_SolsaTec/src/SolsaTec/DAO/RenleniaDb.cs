using System;
using Theraot.Core;
using System.Data.SQLite;

using log4net;

using App.Resources;
using SolsaTec.Shared.DAO;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.DAO
{
    public sealed partial class RenleniaDb : SQLOperator
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RenleniaDb));

        /// <summary>
        /// The singleton is built on first access to Instance; Lazy's default mode makes that
        /// creation thread-safe, so every caller shares one RenleniaDb.
        /// </summary>
        private static readonly Lazy<RenleniaDb> instance = new Lazy<RenleniaDb>(
            () =>
            {
                return new RenleniaDb();
            });
        public static RenleniaDb Instance { get { return instance.Value; } }

        /// <summary>
        /// Creates the shared tables and records schema versions for the object and locked-file
        /// tables; per-folder tables are created separately by NSSandboxDAO.
        /// </summary>
        protected override void CreateTable()
        {
            PropertyDAO.CreateTable(Instance, StringTable.DecodeString(41862));
            RenleniaObjectDAO.SetSchemaVersion();
            LockedFileDAO.CreateTable();
            LockedFileDAO.SetSchemaVersion();
            SyncErrorsDAO.CreateTable();
            SyncErrorsDAO.SaveLatestSchemaVersion();
        }
    }
}
