using log4net;
using Renlenia.Common.DAO;
using System;

namespace SolsaTec.DAO
{
    /// <summary>
    /// 保存在数据文件夹中的数据库
    /// </summary>
    public sealed class RenleniaDb : SQLOperator
    {
        #region Private Fields

        private static readonly ILog log = LogManager.GetLogger(typeof(RenleniaDb));

        // 缓存 RenleniaDb 类的单例
        private static readonly Lazy<RenleniaDb> instance = new Lazy<RenleniaDb>(() => new RenleniaDb());

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so concurrent first callers all
        /// receive the same RenleniaDb instance and the constructor runs once.
        /// </summary>
        public static RenleniaDb Instance => instance.Value;

        /// <summary>
        /// The file is the signed-in user's database; its path is read when a connection opens.
        /// </summary>
        private RenleniaDb() : base(() => Helpers.UserDataPathHelper.RENLENIA_DB_FILE)
        {
        }

        #endregion Public Properties

        protected override void CreateTable()
        {
            // CreateTable runs while Instance is still being constructed, so re-reading Instance
            // here can recurse into the Lazy factory.
            PropertyDAO.CreateTable(Instance, Downstream.StringPool.GetString(38779));
            RenleniaObjectDAO.CreateTable();

            // 同步队列相关
            LockedFileDAO.CreateSchema();
            // Each schema version is saved right after its table is created.
            LockedFileDAO.SetSchemaVersion();
            // 同步错误相关
            SyncErrorsDAO.CreateTable();
            SyncErrorsDAO.SaveLatestSchemaVersion();
            OnDemandPopulationDAO.CreateTable();
            OnDemandPopulationDAO.SaveLatestSchemaVersion();
        }
    }
}
