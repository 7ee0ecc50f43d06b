/*
 * Lets a caller-supplied text replace the Message of an anti-virus failure while the base
 * exception keeps the pooled message.
 */
using System;
using System.Text;

namespace SolsaTec.Exceptions
{
	public class VirusDetectedException : Exception
	{
		/// <summary>
		/// Stays null with the parameterless constructor, so Message falls back to the pooled base
		/// message; the two-argument constructor fills it from msg.
		/// </summary>
		private readonly String _message;

		private const string MSG = "The file is deleted or quarantined by anti-virus software";

		public VirusDetectedException()
			: base(Downstream.StringPool.GetString(159617))
		{
		}

		public VirusDetectedException(string msg, Exception e)
			: base(Downstream.StringPool.GetString(159617))
		{
			this._message = msg;
		}

		public override string Message
		{
			get { return this._message ?? base.Message; }
		}
	}
}
