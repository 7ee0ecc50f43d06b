/*
 * Deletes shortcut guide files on disk as a side effect of commands passing through a chain.
 * Process always returns the command unchanged with a null context, so this interceptor never
 * discards anything. For a downstream directory object, AppendSuffixAndRemove is applied to the
 * command's path. For an object of type Invalid, the ".desktop" guide file inside the absolute
 * path is removed. An upstream file change whose own path is a guide file removes that file. Every
 * other command or object type is left alone.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using SolsaTec.Commands;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Interceptor;
using Renlenia.Common;
using Pri.LongPath;

namespace Downstream
{
    class ShortcutCleanupInterceptor : CommandInterceptor<ICommand>
    {
        public (ICommand command, DiscardContext ctx) Process(ICommand command)
        {
            CleanupShortcutFiles(command, null);
            return (command, null);
        }

        /// <summary>
        /// Static so it can also be called outside the chain; the context argument is accepted but
        /// not read here.
        /// </summary>
        public static void CleanupShortcutFiles(ICommand c, [CanBeNull] DiscardContext ctx)
        {
            string path;

            switch (c)
            {
                case DownstreamObjectCommand cmd:
                {
                    switch (cmd.ObjectType)
                    {
                        case ObjectType.DIRECTORY:
                            EvroTorShortcut.AppendSuffixAndRemove(c.RenleniaPath, true);
                            break;
                        case ObjectType.Invalid:
                            EvroTorShortcut.Remove(Path.Combine(cmd.RenleniaPath.ToAbsolutePath(),
                                EvroTorShortcut.NS_SYNC_SHORTCUT_GUIDE_FILE_NAME + ".desktop"), true);
                            break;
                        default:
                            // Other object types leave without touching the disk.
                            return;
                    }

                    break;
                }
                case UpstreamFileChangeCommand cmd:
                {
                    path = cmd.RenleniaPath.ToAbsolutePath();

                    if (EvroTorShortcut.IsSyncShortcutGuideFile(path))
                    {
                        EvroTorShortcut.Remove(path, true);
                    }

                    break;
                }
            }
        }
    }
}
