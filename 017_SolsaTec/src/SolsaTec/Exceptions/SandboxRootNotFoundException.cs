using System;
using System.IO;
using SolsaTec.Common;

namespace SolsaTec.Exceptions
{
	/// <summary>
	/// Derives from IOException so handlers catching IOException also catch a missing sandbox root.
	/// </summary>
	public class SandboxRootNotFoundException : IOException
	{
		private readonly RenleniaPath _nsPath;
		public SandboxRootNotFoundException(RenleniaPath nsPath, String msg)
			: base(msg)
		{
			// Throws when nsPath is null, so RenleniaPath is never null once constructed.
			RenleniaPath r = SyvoNor.Utils.Preconditions.CheckNotNull(nsPath);
			this._nsPath = nsPath;
		}

		public RenleniaPath RenleniaPath
		{
			get
			{
				return _nsPath;
			}
		}
	}
}
