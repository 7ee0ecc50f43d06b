using System;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Interceptor;
using SyvoNor.Utils;
using Pri.LongPath;
using SolsaTec.Commands;

namespace Downstream
{
	internal class UpstreamCommandFilter : CommandInterceptor<ICommand>
	{
		/// <summary>
		/// Cuts off every trailing dot and space, so "a. ." becomes "a". A name made only of dots
		/// and spaces is returned unchanged.
		/// </summary>
		private string TrimEnding(string name)
		{
			var index = name.Length;
			while (true) //trim to the last of '.' && ' '
			{
				index--;
				if (index < 0) break;
				if (name[index] != ' ' && name[index] != '.') break;
			}

			if (index >= 0) return name.Substring(0, index + 1);

			return name;
		}

		public (ICommand command, DiscardContext ctx) Process(ICommand command)
		{
			if (!(command is UpstreamCommand))
			{
				return (command, null);
			}

			var cmdType = ((UpstreamCommand)command).Type;
			// The built command types are 016's: a folder commit is a FolderChange, a file create or
			// update a FileChange (COMMIT_CREATE_FOLDER / COMMIT_CREATE_FILE / COMMIT_UPDATE_FILE in
			// 017's enum). A FileChange that deletes fails the rename below and passes unchanged.
			if (cmdType == UpstreamCommandType.FolderChange ||
			    cmdType == UpstreamCommandType.FileChange)
			{
				var path = command.RenleniaPath;
				var name = path.GetName();

				if (!String.IsNullOrEmpty(name))
				{
					// Only new or changed items whose names end in a dot or space are renamed.
					var lastChar = name[name.Length - 1];
					if (lastChar == '.' || lastChar == ' ')
					{
						var trimmedFileName = TrimEnding(name);

						if (!trimmedFileName.Equals(name))
						{
							if (RenameFileAndDeleteCallback(path, trimmedFileName))
							{
								// The command is dropped once the rename succeeds.
								return (null,null);
							}
						}
					}
				}
			}

			return (command, null);
		}

		private static bool RenameFileAndDeleteCallback(RenleniaPath path, String newFileName)
		{
			// The prefix from the string pool is added only to the source path, not to newPath.
			string fullPath = StringPool.GetString(48917) + path.ToAbsolutePath();

			var parrentRenleniaPath = path.GetParent();
			if (parrentRenleniaPath == null) return false;
			var parrentPath = parrentRenleniaPath.ToAbsolutePath();
			var newPath = Path.Combine(parrentPath, newFileName);

			if (WinAPIUtils.PathFileExists(fullPath))
			{
				// The rename is skipped when the trimmed name already exists, so the existing item
				// is never overwritten.
				if (!WinAPIUtils.PathFileExists(newPath))
				{
					return IOUtils.TryRenameFileOrDir(fullPath, newPath);
				}
			}

			return false;
		}
	}
}
