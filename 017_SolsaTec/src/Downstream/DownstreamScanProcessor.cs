/*
 * Handles downstream scan commands for a sandbox by walking its remote tree breadth-first. Outside
 * sync initialization, each listed object runs through a preamble task. During sync
 * initialization, either the full listing or a batch of events goes to a synchronizer. A positive
 * event id saved in the sandbox config table means incremental event fetch is tried first; a full
 * listing is used instead when the id gap is too large or the server reports events unavailable.
 * Directory listing retries RemoteException indefinitely with waits from a ConnectionRetryTimer,
 * and a successful initialization switches the context to event polling.
 */
using ICSharpCode.SharpZipLib;
using log4net;
using Renlenia.Common;
using Renlenia.StorageProvider;
using SolsaTec;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Exe.Downstream;
using SolsaTec.Helpers;
using SyvoNor;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
namespace Downstream
{
    internal class DownstreamScanProcessor : DownstreamProcessor
    {
        /// <summary>
        /// Largest gap between the server's latest event id and the saved one for which incremental
        /// fetch is attempted; e.g. saved 100 and latest 20,101 gives 20,001, which forces a full
        /// listing.
        /// </summary>
        private const int EventIdGapLimit = 20_000;

        private readonly JournalWatchCoordinator journalWatchCoordinator;

        private static readonly ILog Log = LogManager.GetLogger(typeof(DownstreamScanProcessor));

        public DownstreamScanProcessor(JournalWatchCoordinator coordinator)
        {
            journalWatchCoordinator = coordinator;
        }

        /// <summary>
        /// Outside sync init, each listed object is run through a DownstreamPreambleTask one after
        /// another in listing order, on the calling thread.
        /// </summary>
        public void HandleScan(DownstreamScanCommand command)
        {
            if (command.DuringSyncInit)
            {
                InitializeSync(command);
            }
            else
            {
                NSSandbox sandbox = command.RenleniaPath.Sandbox;
                NSSandboxContext context = SandboxRegistry.SandboxRegistry.Instance.GetContext(sandbox);
                foreach (DownstreamObjectCommand objectCommand in ListAllObjects(context, command))
                {
                    new DownstreamPreambleTask(context, objectCommand).Run();
                }
            }
        }

        private void InitializeSync(DownstreamScanCommand command)
        {
            NSSandbox sandbox = command.RenleniaPath.Sandbox;
            NSSandboxContext context = SandboxRegistry.SandboxRegistry.Instance.GetContext(sandbox);
            string tableName = NSSandboxDAO.GetConfigTableName(sandbox);
            // A missing key yields 0, which counts as no saved position, so the first pass does a
            // full listing.
            long savedEventId = PropertyDAO.GetLong(RenleniaDb.Instance, tableName, "was_pooling_event_stream_enabled", 0L);
            bool pollingEnabled = savedEventId > 0L;
            context.SavedDownstreamEventId = savedEventId;
            // Stored on-demand population commands for this sandbox are put back on the downstream
            // queue before any scanning starts.
            EnqueuePendingPopulations(context);
            long latestEventId;
            // Loops until one synchronization pass succeeds; each fallback clears the polling flag
            // and the stored key and continues, so the next pass does a full listing. Any other
            // RequestException propagates and EnableEventPolling is not called.
            while (true)
            {
                try
                {
                    if (!pollingEnabled)
                    {
                        latestEventId = ApiEndpoints.GetLatestEventId(sandbox);
                        // The latest event id is read before the listing is taken and is passed
                        // with it to the synchronizer.
                        GetAllObjectsResponse response = new GetAllObjectsResponse(latestEventId, command.RenleniaPath.Sandbox);
                        response.AddCommands(ListAllObjects(context, command));
                        new DownstreamSynchronizer(response, journalWatchCoordinator).Synchronize();
                    }
                    else
                    {
                        latestEventId = ApiEndpoints.GetLatestEventId(sandbox);
                        if (latestEventId - savedEventId > EventIdGapLimit)
                        {
                            Log.Info(latestEventId - savedEventId + " seconds has passed since the last downloading event. event id will be invalid.");
                            pollingEnabled = false;
                            // Deleting the key also carries the fallback across restarts, since
                            // the next InitializeSync reads 0 for it.
                            PropertyDAO.Delete(RenleniaDb.Instance, tableName, "was_pooling_event_stream_enabled");
                            continue;
                        }
                        DownstreamEventsResponse eventsResponse = ApiEndpoints.FetchDownstreamEvents(sandbox, savedEventId);
                        // The batch's Sequence replaces the id read above, so polling later
                        // resumes from where this batch ended.
                        latestEventId = eventsResponse.Sequence;
                        new DownstreamEventSynchronizer(eventsResponse, journalWatchCoordinator).Synchronize();
                    }
                }
                catch (RequestException ex)
                {
                    // Only this error code triggers the full resync; any other error code is
                    // rethrown.
                    if ("FILESTORE_EVENTS_NOT_AVAILABLE".Equals(ex.ErrorCode))
                    {
                        Log.Info("event is not available anymore. resync all.", ex);
                        pollingEnabled = false;
                        PropertyDAO.Delete(RenleniaDb.Instance, tableName, "was_pooling_event_stream_enabled");
                    }
                    else
                    {
                        throw;
                    }
                    continue;
                }
                break;
            }
            // Reached only after a pass completes without a caught exception, so latestEventId is
            // assigned on every path that gets here.
            context.EnableEventPolling(latestEventId);
        }

        private static void EnqueuePendingPopulations(NSSandboxContext context)
        {
            OnDemandPopulationDAO.GetBySandbox(context.Name).ForEach(populatedCommand => context.DownstreamQ.Enqueue(populatedCommand));
        }

        private List<DownstreamObjectCommand> ListAllObjects(NSSandboxContext context, DownstreamScanCommand command)
        {
            List<DownstreamObjectCommand> result = new List<DownstreamObjectCommand>();
            // ListingPath starts at the scan root; VisitAllDescendants then moves it to each
            // directory as that directory is listed.
            command.ListingPath = command.RenleniaPath;
            result.AddRange(VisitAllDescendants(context, command, command.RenleniaPath));
            return result;
        }

        private List<DownstreamObjectCommand> VisitAllDescendants(NSSandboxContext context, DownstreamScanCommand command, RenleniaPath rootPath)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("visitAllDescendants: " + (rootPath != null ? rootPath.ToString() : null));
            }
            List<DownstreamObjectCommand> result = new List<DownstreamObjectCommand>();
            if (command.HasReadAccess(rootPath))
            {
                return result;
            }
            // The root path is never skipped here; a non-root start path that is itself an
            // on-demand population directory yields an empty list.
            if (CloudFileUtils.IsCloudFileEnabled)
            {
                if (!rootPath.IsRoot)
                {
                    string rootAbsolutePath = rootPath.ToAbsolutePath();
                    if (CloudFileUtils.IsOnDemandPopulationDir(rootAbsolutePath))
                    {
                        return result;
                    }
                }
            }
            Queue<RenleniaPath> renleniaPaths = new Queue<RenleniaPath>();
            renleniaPaths.Enqueue(rootPath);
            // Breadth-first walk: directories are listed in queue order, and listedDirCount counts
            // listings done so far, including the current one.
            int listedDirCount = 0;
            while (renleniaPaths.Count > 0)
            {
                RenleniaPath renleniaPath = renleniaPaths.Dequeue();
                command.ListingPath = renleniaPath;
                List<DownstreamObjectCommand> downstreamObjectCommands = ListDirectoryWithRetry(renleniaPath);
                listedDirCount++;
                foreach (DownstreamObjectCommand downstreamObjectCommand in downstreamObjectCommands)
                {
                    result.Add(downstreamObjectCommand);
                    if (downstreamObjectCommand.ObjectType == SolsaTec.Common.ObjectType.DIRECTORY)
                    {
                        // Only directories that are on or above a readable path are descended
                        // into; other directories are still returned but not enqueued.
                        if (context.IsAncestorOfReadablePath(downstreamObjectCommand.RenleniaPath, true))
                        {
                            string absolutePath = downstreamObjectCommand.RenleniaPath.ToAbsolutePath();
                            if (CloudFileUtils.IsCloudFileEnabled)
                            {
                                if (CloudFileUtils.IsOnDemandPopulationDir(absolutePath))
                                {
                                    continue;
                                }
                                bool populateOnDemand = false;
                                switch (CloudFileUtils.OnDemandPopulationPolicy)
                                {
                                    case SyvoNor.OnDemandPopulationPolicy.CONTINUOUS:
                                        populateOnDemand = true;
                                        break;
                                    case SyvoNor.OnDemandPopulationPolicy.FIRST_SYNC_LEVEL:
                                        // Once the listing count reaches the threshold, further
                                        // subdirectories become on-demand; e.g. with threshold 3,
                                        // children found while listing the third directory or
                                        // later are marked, while those from the first two are
                                        // walked.
                                        populateOnDemand = listedDirCount >= CloudFileUtils.OnDemandPopulationConvertThreshold;
                                        break;
                                    case SyvoNor.OnDemandPopulationPolicy.MANUAL:
                                        populateOnDemand = false;
                                        break;
                                }
                                // A directory is marked on-demand only in a placeholder context
                                // with population enabled and only when it does not yet exist
                                // locally; it is then returned but not walked.
                                if (context.IsPlaceholder && CloudFileUtils.IsOnDemandPopulationEnabled & populateOnDemand && !Directory.Exists(absolutePath))
                                {
                                    downstreamObjectCommand.PopulateOnDemand = true;
                                    Log.Info("Object marked as on-demand: " + absolutePath);
                                    continue;
                                }
                            }
                            // Enqueued directories are listed in a later iteration of the while
                            // loop, after every directory already queued.
                            renleniaPaths.Enqueue(downstreamObjectCommand.RenleniaPath);
                            EvroTorShortcut.TryCreate(downstreamObjectCommand);
                            continue;
                        }
                    }
                    if (downstreamObjectCommand.ObjectType == SolsaTec.Common.ObjectType.FILE)
                    {
                        // Files get a shortcut attempt only when the context grants read
                        // capability on their path.
                        if (SandboxACL.HasReadCap(context.GetPathCaps(downstreamObjectCommand.RenleniaPath)))
                        {
                            EvroTorShortcut.TryCreate(downstreamObjectCommand);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Never gives up on RemoteException: each one is logged at info level and followed by a
        /// wait before the same path is listed again; other exceptions propagate.
        /// </summary>
        private List<DownstreamObjectCommand> ListDirectoryWithRetry(RenleniaPath path)
        {
            ConnectionRetryTimer connectionRetryTimer = null;
            List<DownstreamObjectCommand> downstreamObjectCommands;
            while (true)
            {
                try
                {
                    downstreamObjectCommands = ApiEndpoints.ListDirectory(path, null);
                }
                catch (RemoteException ex)
                {
                    if (Log.IsInfoEnabled)
                    {
                        Log.Info("Failed to visit descendant", ex);
                    }
                    // The timer is created on the first failure and then reused, so successive
                    // waits come from the same instance.
                    connectionRetryTimer = WaitForRetry(connectionRetryTimer);
                    continue;
                }
                break;
            }
            return downstreamObjectCommands;
        }

        /// <summary>
        /// Lazily creates the timer, sleeps for its next interval and returns it for the caller to
        /// keep; an interrupt during the sleep only ends the wait early.
        /// </summary>
        private ConnectionRetryTimer WaitForRetry(ConnectionRetryTimer retryTimer)
        {
            if (retryTimer == null)
            {
                retryTimer = new ConnectionRetryTimer();
            }
            int nextTimer = retryTimer.GetNextTimer();
            try
            {
                Thread.Sleep(nextTimer);
            }
            catch (ThreadInterruptedException)
            {
            }
            return retryTimer;
        }
    }
}
