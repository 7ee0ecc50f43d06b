/*
 * Reports too many locked files in a sandbox, keeping the NSSandbox and building its message from
 * pooled strings.
 */
using SolsaTec.Common;
using System;
using System.Text;

namespace SolsaTec.Exceptions
{
	public class TooManyLockedFilesException : Exception
	{
		private readonly NSSandbox _sandbox;
		/// <summary>
		/// 512 is formatted into the first pooled string, and sandbox.Name is read before the body
		/// runs, so a null sandbox fails here.
		/// </summary>
		public TooManyLockedFilesException(NSSandbox sandbox)
			: base($@"{string.Format(Downstream.StringPool.GetString(159463), 512)}"
					 + $@"{Downstream.StringPool.GetString(159584)}{sandbox.Name}{Downstream.StringPool.GetString(45308)}")
		{
			this._sandbox = sandbox;
		}

		public NSSandbox NSSandbox
		{
			get { return this._sandbox; }
		}
	}
}
