/*
 * Notifies the shell about a path and then each ancestor up to the top; the walk overwrites the
 * field until it is null, so a second Run does nothing.
 */
using System;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.Common
{
	[Serializable]
	public class ShellItemRefreshTask : IRunnable
	{
		public ShellItemRefreshTask(RenleniaPath nsPath)
		{
			this._nsPath = nsPath;
		}

		public void Run()
		{
			while (this._nsPath != null)
			{
				ShellHelper.NotifyShellItemChange(this._nsPath);
				this._nsPath = this._nsPath.GetParent();
			}
		}

		private RenleniaPath _nsPath;
	}
}
