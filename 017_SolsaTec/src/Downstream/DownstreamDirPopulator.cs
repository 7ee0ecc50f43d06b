/*
 * Populates one directory from a command that lists its sub-entries. Sub-entry commands are first
 * keyed by path, with repeated paths noted in a separate set. The first command for each path
 * becomes a file object or an unpopulated directory object, and these are recorded under the
 * command's path. A second pass over every sub-entry applies locks, writes placeholders onto
 * matching local files under an oplock, and passes duplicated paths to the object processor.
 * Finally, the handled paths are removed from the on-demand population records and the sandbox
 * completes the lazy load for the directory.
 */
using Renlenia.StorageProvider;
using Vanara.PInvoke;
#pragma warning disable CS0162

using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Humanizer;
using log4net;
using Pri.LongPath;

using Polly;
using Polly.CircuitBreaker;
using Polly.Wrap;

using Renlenia.Common;

using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Exceptions;
using SolsaTec.Exe.Downstream;
using SolsaTec.Placeholder;
using SolsaTec.Placeholder.PlaceholderProviders;

using SyvoNor.Utils;

namespace Downstream
{
    class DownstreamDirPopulator : DownstreamProcessor
    {
        /// <summary>
        /// Receives the sub-entries whose path appears more than once in the command.
        /// </summary>
        readonly ObjectDownstreamProcessor ObjectProcessor;
        
        public DownstreamDirPopulator(ObjectDownstreamProcessor objectProcessor)
        {
            ObjectProcessor = objectProcessor;
        }    

        private static readonly ILog _logger =
            LogManager.GetLogger(typeof(DownstreamDirPopulator));
        
        public void PopulateDirectory(DownstreamDirPopulatedCommand cmd)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(Strings.PROCESSING_COMMAND_WITH_FROM + cmd.RenleniaPath);
            }

            // Only the first command for each path, as compared by RenleniaPathComparer, goes into
            // objectCommands. Each later command with the same path marks that path as a
            // duplicate. For example, entries a, b, a give objectCommands {a, b} and duplicates
            // {a}.
            var objectCommands = new Dictionary<RenleniaPath, DownstreamObjectCommand>(RenleniaPathComparer.Instance);
            var duplicateCommands = new HashSet<RenleniaPath>(RenleniaPathComparer.Instance);
            foreach (var entry in cmd.SubEntries)
            {
                var objectCommand = entry.ObjectCommand;
                if (!objectCommands.ContainsKey(objectCommand.RenleniaPath))
                {
                    objectCommands.Add(objectCommand.RenleniaPath, objectCommand);
                }
                else
                {
                    duplicateCommands.Add(objectCommand.RenleniaPath);
                }
            }


            // The LINQ Select is deferred, so this projection runs only when the sequence is
            // enumerated. An ArgumentException for an unknown ObjectType is therefore raised
            // wherever the sequence is consumed.
            var fileRenleniaObjects = objectCommands.Values.Select(_ =>
            {
                ObjectType objectType = _.ObjectType;
                switch (objectType)
                {
                    case ObjectType.FILE :
                    {
                        FileInfo declarativeInfo = new FileInfo(_.RenleniaPath.ToAbsolutePath());

                        // The creation time comes from the local file when it exists, otherwise
                        // from the current UTC time.
                        long creationTicks = declarativeInfo.Exists
                            ? declarativeInfo.CreationTimeUtc.Ticks
                            : DateTime.UtcNow.Ticks;

                        // ExAttr's modified time wins when ExAttr is non-null and its value is
                        // above zero. Otherwise MTimeInSeconds is used. For example,
                        // ExAttr.ModifiedTimeInSeconds 0 with MTimeInSeconds 1700 uses 1700, which
                        // is then converted from Unix epoch seconds to UTC ticks.
                        long mtimeTicks = DateTimeUtils.UnixEpochSecondsToUtcTicks(
                            (_.ExAttr is {ModifiedTimeInSeconds: > 0})
                                ? _.ExAttr.ModifiedTimeInSeconds
                                : _.MTimeInSeconds);

                        return RenleniaObject.Builder
                            .FileBuilder(_.RenleniaPath, mtimeTicks, creationTicks, _.Size, _.Version, _.SHA256HashBase64)
                            .IsImage(_.IsImage)
                            .ThumbnailId(_.TblId)
                            .UseCacheSpace(false)
                            .Build();
                    }
                    case ObjectType.DIRECTORY :
                    {
                        // Directories carry only their path and version and are flagged as
                        // unpopulated.
                        return RenleniaObject.Builder.DirectoryBuilder(_.RenleniaPath, _.Version)
                            .Unpopulated(true)
                            .Build();
                    }
                    default:
                        throw new ArgumentException("invalid objectType " + _.ObjectType);
                }
            });
            
            ApiEndpoints.RecordSubdirectoriesFromSubEntries(cmd.RenleniaPath, fileRenleniaObjects);
            
            List<RenleniaPath> toDeleteEntryPaths = new();
            // This one sandbox context serves the lock calls, the database collation checks and
            // the final lazy-load completion.
            var sandbox = SandboxRegistry.SandboxRegistry.Instance.CreateSandboxContext(cmd.RenleniaPath.Sandbox);
            // Unlike the first pass, this loop visits every sub-entry, including repeated paths.
            foreach (var subEntry in cmd.SubEntries)
            {
                var objectCommand = subEntry.ObjectCommand;
                var absolutePath = objectCommand.RenleniaPath.ToAbsolutePath();


                bool isDuplicate = duplicateCommands.Contains(objectCommand.RenleniaPath);
                switch (objectCommand.ObjectType)
                {
                    case ObjectType.FILE :
                    {
                        // A lock is applied only when AuxInfo reports the entry as locked and the
                        // sandbox does not skip the operation for its OpOrderStamp.
                        if (objectCommand.AuxInfo.isLocked)
                        {
                            var lockInfo = LockInfo.FromAuxInfo(objectCommand.AuxInfo);
                            if (!sandbox.ShouldSkipDownstreamLockOp(objectCommand.RenleniaPath, lockInfo.OpOrderStamp))
                            {
                                sandbox.Lock(objectCommand.RenleniaPath, lockInfo);
                            }
                        }

                        // Only files already on disk are queued for record deletion, so a missing
                        // file keeps its on-demand population entry.
                        if (File.Exists(absolutePath))
                        {
                            OplockUtils.RunWithOpLock(absolutePath, 
                                async ct =>
                                {
                                    // A placeholder is written only for non-duplicate paths whose
                                    // local file is a sparse placeholder with a file id equal to
                                    // the sub-entry's RowId. Duplicate paths are handled further
                                    // down instead.
                                    if (!isDuplicate 
                                        && CloudFileUtils.IsSparsePlaceholder(absolutePath) 
                                        && CloudFileService.GetPlaceholderFileId(absolutePath) == subEntry.RowId)
                                    {
                                        var _ = await new EvroTorPlaceholder(objectCommand)
                                            .WriteAsync(absolutePath, ct);
                                    }
                                });

                            toDeleteEntryPaths.Add(objectCommand.RenleniaPath);
                        }

                        break;
                    }
                    case ObjectType.DIRECTORY :
                    {
                        // Directory entries are always queued for deletion, whether or not they
                        // exist on disk.
                        toDeleteEntryPaths.Add(objectCommand.RenleniaPath);
                        break;
                    }
                    default:
                        break;
                }
                // downsync 
                
    
                if (isDuplicate)
                {
                    // For a duplicated path, the stored object is read back. If it is missing, the
                    // path has non-basic-ASCII characters and the sandbox lacks Unicode no-case
                    // collation, the object table is migrated and the lookup is retried once. If
                    // the object is still missing, an ArgumentNullException is thrown.
                    RenleniaObject renleniaObject = RenleniaObjectDAO.GetObject(objectCommand.RenleniaPath);
                    if (renleniaObject is null)
                    {
                        var ctx = sandbox.Name;
                        if (!objectCommand.RenleniaPath.ToRenleniaPath().IsAllBasicAsciiCharacter())
                        {
                            if (!NSSandboxDAO.IsUnicodeNoCaseCollationEnabled(ctx))
                            {
                                _logger.Warn(string.Format(Strings.DB_SANDBOX_OBJECT_MISSING, objectCommand.RenleniaPath) + Strings.MIGRATE + Strings.MIGRATION_RETRY);
                                NSSandboxDAO.MigrateSandboxObjectTableToUnicodeNoCaseCollation(ctx);
                                renleniaObject = RenleniaObjectDAO.GetObject(objectCommand.RenleniaPath);
                            }
                        }
                            
                        if (renleniaObject is null)
                            throw new ArgumentNullException(string.Format(Strings.DB_OBJECT_MISSING_0_1, nameof(renleniaObject), objectCommand.RenleniaPath));
                    }

                    _logger.Info(string.Format(Strings.DOWNSYNC_FROM_0_TO_1, objectCommand.RenleniaPath, renleniaObject.NsPath));
                    // Every occurrence of a duplicated path reaches this call, so a path listed
                    // twice is processed twice, each time with its own command.
                    ObjectProcessor.Process(objectCommand, renleniaObject);
                }
            }

            // Deletion happens in one batch after the loop. An exception raised earlier leaves all
            // records in place and skips the lazy-load completion.
            OnDemandPopulationDAO.DeleteByRenleniaPath(toDeleteEntryPaths);
            
            sandbox.CompleteLazyLoad(cmd.RenleniaPath);
        }
    }
}
