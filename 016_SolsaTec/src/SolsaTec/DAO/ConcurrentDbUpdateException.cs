/*
 * Defines an exception type, derived from DbException, that carries no message or data of its own.
 */
using System.Data.Common;

namespace SolsaTec.DAO
{
   public class ConcurrentDbUpdateException : DbException
   {
      public ConcurrentDbUpdateException()
      {
      }
   }
}
