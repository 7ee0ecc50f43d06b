/*
 * Signals a paused sync; the parameterless constructor uses a pooled message, the other takes the
 * caller's message and inner exception.
 */
using System;
using System.Text;

namespace SolsaTec.Exceptions
{
	public class SyncPausedException : Exception
	{
		private const string MSG = "User just paused sync";

		public SyncPausedException()
			: base(Downstream.StringPool.GetString(159420))
		{
		}

		public SyncPausedException(String msg, Exception e)
			: base(msg, e)
		{
		}
	}
}
