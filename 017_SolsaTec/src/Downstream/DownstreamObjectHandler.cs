/*
 * Applies a delete command to the stored record and to the disk. Without a stored record it only
 * logs and notifies the plugin. If the stored directory has a case variant whose path differs from
 * the command's, that variant is promoted to a directory record instead, and the method returns
 * without deleting or notifying. Otherwise the disk item is deleted or renamed, possibly moved
 * back for plugin conflict handling, and the record is deleted.
 */
using System;
using System.Linq;
using log4net;
using SyvoNor.Utils;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Exe.Downstream;

namespace Downstream
{
    internal class DownstreamObjectHandler : DownstreamProcessor
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DownstreamObjectHandler));

        public void HandleObjectCommand(DownstreamObjectCommand command, RenleniaObject objectInDB)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(147987) + command.RenleniaPath);
            }

            NSSandbox sandbox = command.RenleniaPath.Sandbox;

            if (objectInDB == null)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(StringPool.GetString(148044) + command.RenleniaPath);
                }
            }
            else
            {
                if (objectInDB.DirCaseVariants != null)
                {
                    // The ordinal comparison treats paths that differ only in letter case as
                    // different variants.
                    DirCaseVariant variant = objectInDB.DirCaseVariants.FirstOrDefault(
                        v => !v.Path.Equals(command.RenleniaPath.ToRenleniaPath(), StringComparison.Ordinal));

                    if (variant != null)
                    {
                        RenleniaPath variantPath = variant.ToRenleniaPath(sandbox);
                        // The variants left over exclude both the promoted variant and the
                        // command's own path, and they are attached to the new record only if any
                        // remain.
                        DirCaseVariant[] otherVariants = objectInDB.DirCaseVariants
                            .Where(v => !v.Path.Equals(variant.Path, StringComparison.Ordinal)
                                && !v.Path.Equals(command.RenleniaPath.ToRenleniaPath(), StringComparison.Ordinal))
                            .ToArray();
                        RenleniaObject.Builder builder = RenleniaObject.Builder.DirectoryBuilder(variantPath, variant.Version);

                        if (otherVariants.Any())
                        {
                            builder.CaseVariants(otherVariants);
                        }

                        ApiEndpoints.Insert(objectInDB, builder.Build());
                        return;
                    }
                }

                // A non-null result means the item was renamed rather than deleted. It is moved
                // back to the command path only when the sandbox plugin exists and can resolve
                // conflict content for that path; a null plugin counts as no.
                RenleniaPath movedPath = TryToDeleteOrRenameDiskItem(objectInDB, command.RenleniaPath);

                if (movedPath != null &&
                    SandboxRegistry.SandboxRegistry.Instance.GetSandboxContext(sandbox).Plugin?.CanResolveConflictContent(command.RenleniaPath) == true)
                {
                    IOUtils.Move(movedPath.ToAbsolutePath(), command.RenleniaPath.ToAbsolutePath());
                }

                ApiEndpoints.Delete(objectInDB);
            }

            NotifyPluginAfterExecution(command);
        }
    }
}
