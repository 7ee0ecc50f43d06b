/*
 * A downstream command aimed at the sandbox root path, whose ToString formats that path through a
 * decoded string.
 */
using SolsaTec.Commands;
using SolsaTec.Common;
namespace App.Resources
{
	internal class RootPathCommand : DownstreamCommand
	{
		public RootPathCommand(NSSandbox sandbox)
			: base(RenleniaPath.GetRoot(sandbox))
		{
		}

		public override string ToString()
		{
			return string.Format(StringTable.DecodeString(170153), RenleniaPath);
		}
	}
}
