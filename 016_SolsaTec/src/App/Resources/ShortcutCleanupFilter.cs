/*
 * Removes shortcut files as a side effect and always returns the command unchanged, so it never
 * ends a chain. For downstream files it calls AppendSuffixAndRemove on the path. For downstream
 * directories it removes a guide .lnk inside the directory. For upstream file changes it removes
 * the file only when it is the sync shortcut guide file.
 */
using System.Collections.Generic;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using Pri.LongPath;

namespace App.Resources
{
    internal class ShortcutCleanupFilter : ICommandProcessor<ICommand>
    {
        public ShortcutCleanupFilter()
        { }

        public ICommand Process(ICommand command)
        {
            DownstreamObjectCommand downstreamObjectCommand = command as DownstreamObjectCommand;
            if (downstreamObjectCommand != null)
            {
                switch (downstreamObjectCommand.ObjectType)
                {
                    case ObjectType.FILE:
                        EvroTorShortcut.AppendSuffixAndRemove(command.RenleniaPath, console: true);
                        break;
                    case ObjectType.DIRECTORY:
                        // The shortcut path is the directory's absolute path joined with the guide
                        // file name plus ".lnk".
                        EvroTorShortcut.Remove(
                            Path.Combine(downstreamObjectCommand.RenleniaPath.ToAbsolutePath(),
                                EvroTorShortcut.NS_SYNC_SHORTCUT_GUIDE_FILE_NAME + ".lnk"),
                            console: true);
                        break;
                }
            }
            else
            {
                UpstreamFileChangeCommand upstreamCommand = command as UpstreamFileChangeCommand;
                if (upstreamCommand != null)
                {
                    string p = upstreamCommand.RenleniaPath.ToAbsolutePath();
                    // Other upstream file changes leave the disk untouched.
                    if (EvroTorShortcut.IsSyncShortuctGuideFile(p))
                    {
                        EvroTorShortcut.Remove(p, console: true);
                    }
                }
            }
            return command;
        }
    }
}
