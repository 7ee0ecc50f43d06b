/*
 * Ensures that each missing directory above a path gets a record. It climbs from the path's parent
 * until it reaches the root, an existing record or a spot outside the sandbox's writable area,
 * then creates directories downward. Committing requires a specifically named thread and also
 * saves each new directory object.
 */
using Pri.LongPath;
using System;
using System.Text;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using System.Threading;
using Humanizer;
using Humanizer.Bytes;
using log4net;
using SolsaTec.Context;
using SyvoNor.Utils;
using SolsaTec.Exceptions;

namespace Downstream {
internal class ItemLocker {
    public ItemLocker() {
    }
    private static readonly ILog logger =
        LogManager.GetLogger(typeof(ItemLocker));
    public static void EnsureDirectoryExists(RenleniaPath
        path, bool
        commit = true) {
        if
            (commit) {
            var
                name = Thread.CurrentThread.Name;
            // Committing is bound to a thread named exactly as the pooled name; other or unnamed
            // threads fail this check.
            Preconditions.CheckState(!String.IsNullOrEmpty(name) && name
                .Equals(StringPool.GetString(77120),
                    StringComparison.Ordinal), StringPool.GetString(123377));
        }

        // The path itself is never created, only its ancestors.
        CreateMissingDirectories(SandboxRegistry.SandboxRegistry.Instance.GetContext(path.Sandbox),
            path.GetParent(), commit);
    }

    private static void CreateMissingDirectories(NSSandboxContext
        context, RenleniaPath directory, bool
        commit) {
        if
            (directory.IsRoot) {
            return;
        }

        if
            (!context.IsAncestorOfWritablePath(directory, true)) {
            return;
        }

        if
        (RenleniaObjectDAO.GetObject(directory) ==
         null) {
            // Parents come first: for a/b/c with only a recorded, b is created before c.
            CreateMissingDirectories(context,
                directory.GetParent(), commit);
            logger.Info(StringPool.GetString(123486) + directory +
                                                   StringPool.GetString(123559));
            var result =
                ApiEndpoints.UpdateMetaData(directory);
            if
                (commit) {
                ApiEndpoints.SaveObject(
                    RenleniaObject.Builder.DirectoryBuilder(result.
                        path, result.version).Build());
            }
        }
    }
}
}
