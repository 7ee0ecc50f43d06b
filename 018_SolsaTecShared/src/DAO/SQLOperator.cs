using System;

namespace SolsaTec.Shared.DAO
{
    /// <summary>
    /// The older generation's name of the DAO executor. The executor thread, SqlOperation and
    /// ExecuteSQLNonQuery/ExecuteSQLReader are those of Renlenia.Common.DAO.SQLOperator, so both
    /// names take the same operations.
    /// </summary>
    public abstract class SQLOperator : Renlenia.Common.DAO.SQLOperator
    {
        protected SQLOperator(Func<string> dataBaseFilePathGetter)
            : base(dataBaseFilePathGetter)
        {
        }
    }
}
