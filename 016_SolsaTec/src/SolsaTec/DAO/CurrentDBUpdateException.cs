/*
 * An exception type deriving from DbException, built only without a message.
 */
using System.Data.Common;

namespace SolsaTec.DAO
{
	public class CurrentDBUpdateException : DbException
	{
		public CurrentDBUpdateException() : base()
		{
		}
	}
}
