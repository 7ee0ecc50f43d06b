/*
 * Signals a cancelled upload; the parameterless constructor takes its message from
 * Downstream.StringPool, while the others pass the caller's message and inner exception through.
 */
using System;
using System.Text;

namespace SolsaTec.Exceptions
{
	public class CancelUploadException : Exception
	{
		private const string MSG = "File has been deleted.";

		public CancelUploadException()
			: base(Downstream.StringPool.GetString(159103))
		{

		}

		public CancelUploadException(string msg)
			: base(msg)
		{
		}

		public CancelUploadException(string msg, Exception e)
			: base(msg, e)
		{

		}
	}
}
