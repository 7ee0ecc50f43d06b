/*
 * Renames a file or folder whose name ends in dots or spaces to the trimmed name, then drops the
 * upstream change command for it. Process passes through any command that is not an upstream
 * folder or file change. For those changes it trims the name with TrimTrailingDotsAndSpaces and
 * lets TryRename do the rename on disk. Returning null tells the caller to remove the command from
 * its queue, and any failed step returns the command unchanged.
 */
using SolsaTec.Context;
using Pri.LongPath;
using System;

namespace App.Resources
{
    using SolsaTec.Common;
    using SolsaTec.Commands;
    using SolsaTec.Context;
    using SyvoNor.Utils;
    using Pri.LongPath;
    using System;

    internal class TrailingCharRenamer : ICommandProcessor<ICommand>
    {
        public TrailingCharRenamer() { }

        /// <summary>
        /// Scans backward from the last character until it finds one that is neither a space nor a
        /// dot. For "report. ." the scan stops at 't' at index 5 and returns "report". A name made
        /// only of dots and spaces leaves idx at -1 and comes back unchanged, so Process skips the
        /// rename.
        /// </summary>
        private string TrimTrailingDotsAndSpaces(string name)
        {
            int idx = name.Length;
            while ((--idx) >= 0)
            {
                if (name[idx] != ' ' &&
                    name[idx] != '.')
                {
                    break;
                }
            }
            if (idx >= 0)
                return name.Substring(0, idx + 1);
            else
                return name;
        }

        public ICommand Process(ICommand command)
        {
            // we don't deal with Object creation yet.
            if (!(command is UpstreamCommand)) return command;

            switch (((UpstreamCommand)command).Type)
            {
                // CREATE_DIR / CREATE_FILE in the enum this was written against; the built enum
                // has the folder and file change types.
                case UpstreamCommandType.FolderChange:
                case UpstreamCommandType.FileChange:
                    RenleniaPath path = command.RenleniaPath;
                    string name = path.GetName();
                    if (!string.IsNullOrEmpty(name))
                    {
                        var lastChar = name[
                                name.Length - 1];
                        if (lastChar == '.' ||
                            lastChar == ' ')
                        {
                            string optimizedName = TrimTrailingDotsAndSpaces(name);
                            if (!optimizedName.Equals(name))
                            {
                                if (TryRename(path, optimizedName))
                                {
                                    // succ, delete this command from queue
                                    return null;
                                }
                            }
                        }
                    }
                    break;
            }
            return command;
        }

        private static bool TryRename(RenleniaPath path, string newName)
        {
            // The \\?\ prefix makes Windows skip its path normalization, which would otherwise
            // strip the trailing dots and spaces and address a different item. The rename only
            // runs when the source exists and the trimmed destination does not, so an existing
            // item is never overwritten.
            string srcPath = $"\\\\?\\{path.ToAbsolutePath()}";
            string dstPath =
                Path.Combine(path.GetParent().ToAbsolutePath(), newName);
            if (WinAPIUtils.PathFileExists(srcPath))
            {
                if (!WinAPIUtils.PathFileExists(dstPath))
                {
                    return IOUtils.TryRenameFileOrDir(srcPath, dstPath);
                }
            }
            return false;
        }
    }
}
