/*
 * Signals invalid characters in a path; both constructors use the same pooled message, and one
 * also wraps an inner exception.
 */
using System;

namespace SolsaTec.Exceptions
{
	public class InvalidPathCharsException : Exception
	{
		private const string MSG = "Invalid path chars.";

		public InvalidPathCharsException()
			: base(Downstream.StringPool.GetString(159217))
		{
		}

		public InvalidPathCharsException(Exception e)
			: base(Downstream.StringPool.GetString(159217), e)
		{
		}
	}
}
