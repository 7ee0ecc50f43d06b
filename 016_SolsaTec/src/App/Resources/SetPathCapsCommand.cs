/*
 * Describes a downstream command that carries capability entries for paths. It is scoped either to
 * a sandbox root with an empty entry list or to a given path with a list the caller supplies.
 * CanReadPath answers read access from those entries, and a separately settable target path is
 * read and written under the instance lock.
 */
using SolsaTec.Commands;
using SolsaTec.Common;
using System.Collections.Generic;
using System.Text;
namespace App.Resources
{
	internal class SetPathCapsCommand : DownstreamCommand
	{
		private RenleniaPath targetPath;

		private readonly bool isRootScope;

		private readonly IList<CapsOnPath> capsOnPaths;

		/// <summary>
		/// Root scope starts with an empty entry list, so ToString shows no entries for it.
		/// </summary>
		public SetPathCapsCommand(NSSandbox sandbox)
			: base(RenleniaPath.GetRoot(sandbox))
		{
			isRootScope = true;
			capsOnPaths = new List<CapsOnPath>();
		}

		public SetPathCapsCommand(RenleniaPath path, IList<CapsOnPath> capsOnPaths)
			: base(path)
		{
			IList<CapsOnPath> list = SyvoNor.Utils.Preconditions.CheckNotNull<IList<CapsOnPath>>(capsOnPaths);
			isRootScope = false;
			this.capsOnPaths = capsOnPaths;
		}

		public bool IsRootScope
		{
			get
			{
				return isRootScope;
			}
		}

		public RenleniaPath TargetPath
		{
			get
			{
				lock (this)
				{
					return targetPath;
				}
			}
			set
			{
				lock (this)
				{
					targetPath = value;
				}
			}
		}

		public bool CanReadPath(RenleniaPath path)
		{
			// Root scope denies every read without consulting the entries.
			if (isRootScope)
			{
				return false;
			}
			// Resolves the capabilities that apply to path from this command's entries and asks
			// the ACL helper whether they include read.
			return Renlenia.Common.SandboxACL.HasReadCap(SolsaTec.Context.NSSandboxContext.GetPathCaps(path, capsOnPaths));
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(StringTable.DecodeString(169960));
			foreach (CapsOnPath current in capsOnPaths)
			{
				stringBuilder.Append(current.ToString());
				stringBuilder.Append(StringTable.DecodeString(43573));
			}
			stringBuilder.Append(StringTable.DecodeString(8703));
			return string.Format(StringTable.DecodeString(169963), RenleniaPath, TargetPath, isRootScope, stringBuilder.ToString());
		}
	}
}
