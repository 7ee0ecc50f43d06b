/*
 * Brings a sandbox path's downstream objects into local state. A non-root command lists the tree
 * depth-first and then runs a preamble task for each object in order. A root command applies
 * events since an id stored in the sandbox's config table when the gap to the server's latest id
 * allows, and otherwise applies a full listing. Either way, event polling then starts from the
 * resulting id. Directory listing retries remote failures with waits from a ConnectionRetryTimer.
 */
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Exe.Downstream;
using System;
using System.Collections.Generic;
namespace App.Resources
{
    class SyncProcessor : DownstreamProcessor
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(SyncProcessor));
        /// <summary>
        /// The largest gap between the saved and the latest event id that SyncRootScope catches up
        /// through events; a larger gap falls back to a full listing.
        /// </summary>
        private const int MaxEventGap = 20000;
        private WatchCoordinator watchCoordinator;
        public SyncProcessor(WatchCoordinator coordinator)
        {
            watchCoordinator = coordinator;
        }
        /// <summary>
        /// All objects are listed before any preamble task runs, so an exception during listing
        /// leaves every object unprocessed.
        /// </summary>
        public void Process(SetPathCapsCommand command)
        {
            if (command.IsRootScope)
            {
                SyncRootScope(command);
                return;
            }
            NSSandbox sandbox = command.RenleniaPath.Sandbox;
            List<DownstreamObjectCommand> commands = CollectObjects(command);
            NSSandboxContext context = SandboxRegistry.Instance.GetContext(sandbox);
            foreach (DownstreamObjectCommand objectCommand in commands)
            {
                new DownstreamPreambleTask(context, objectCommand).Run();
            }
        }
        private void SyncRootScope(SetPathCapsCommand command)
        {
            NSSandbox sandbox = command.RenleniaPath.Sandbox;
            NSSandboxContext context = SandboxRegistry.Instance.GetContext(sandbox);
            string tableName = NSSandboxDAO.GetConfigTableName(sandbox);
            long savedEventId = PropertyDAO.GetLong(RenleniaDb.Instance, tableName, StringTable.DecodeString(132595), 0L);
            // A stored id of 0, which is also the default GetLong is given, or below sends the
            // first pass to a full listing.
            bool useEvents = savedEventId > 0L;
            context.SavedDownstreamEventId = savedEventId;
            long latestEventId;
            // Each pass either breaks after a response is applied or continues with useEvents
            // cleared; only the handled RequestException code can make the full-listing branch run
            // again.
            while (true)
            {
                try
                {
                    if (!useEvents)
                    {
                        latestEventId = AccountApi.GetLatestEventId(sandbox);
                        GetAllObjectsResponse response = new GetAllObjectsResponse(latestEventId, command.RenleniaPath.Sandbox);
                        CollectObjects(command, response);
                        new ObjectsApplier(response, watchCoordinator).Apply();
                        break;
                    }
                    latestEventId = AccountApi.GetLatestEventId(sandbox);
                    // For example, saved 1000 and latest 25001 give a gap of 24001, above 20000,
                    // so the stored id is removed and the next pass lists everything; a gap of
                    // exactly 20000 still uses events.
                    if (latestEventId - savedEventId > MaxEventGap)
                    {
                        LOG.Info((object)string.Concat(new object[]
                        {
                            latestEventId - savedEventId,
                            StringTable.DecodeString(132632)
                        }));
                        useEvents = false;
                        PropertyDAO.Delete(RenleniaDb.Instance, tableName, StringTable.DecodeString(132595));
                        continue;
                    }
                    DownstreamEventsResponse eventsResponse = AccountApi.GetEvents(sandbox, savedEventId);
                    // Polling then starts from the sequence the events response reports rather
                    // than the earlier latest id, matching the point the applied events reached.
                    latestEventId = eventsResponse.Sequence;
                    new EventsApplier(eventsResponse, watchCoordinator).Apply();
                }
                catch (RequestException ex)
                {
                    // Any other RequestException, or any other exception, leaves the method
                    // without enabling polling; the handled code clears the stored id and retries
                    // with a full listing.
                    if (StringTable.DecodeString(46880).Equals(ex.ErrorCode))
                    {
                        LOG.Info(StringTable.DecodeString(132733), ex);
                        useEvents = false;
                        PropertyDAO.Delete(RenleniaDb.Instance, tableName, StringTable.DecodeString(132595));
                    }
                    else
                    {
                        throw;
                    }
                    continue;
                }
                break;
            }
            // Reached only after a response has been applied, so latestEventId holds the id from
            // that successful pass.
            context.EnableEventPolling(latestEventId);
        }
        /// <summary>
        /// Resets TargetPath to the root before listing, because ListRecursive moves it to each
        /// directory it descends into.
        /// </summary>
        private void CollectObjects(SetPathCapsCommand command, GetAllObjectsResponse response)
        {
            command.TargetPath = command.RenleniaPath;
            response.AddCommands(ListRecursive(command, command.RenleniaPath));
        }
        private List<DownstreamObjectCommand> CollectObjects(SetPathCapsCommand command)
        {
            List<DownstreamObjectCommand> result = new List<DownstreamObjectCommand>();
            command.TargetPath = command.RenleniaPath;
            result.AddRange(ListRecursive(command, command.RenleniaPath));
            return result;
        }
        /// <summary>
        /// Depth-first, with each child added before its own subtree: a root holding directory A
        /// (containing file b) and then file c yields A, b, c. TargetPath ends on the last
        /// directory entered. A path for which CanReadPath returns true contributes nothing and is
        /// not listed.
        /// </summary>
        private List<DownstreamObjectCommand> ListRecursive(SetPathCapsCommand command, RenleniaPath path)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug(StringTable.DecodeString(132852) + path);
            }
            List<DownstreamObjectCommand> result = new List<DownstreamObjectCommand>();
            NSSandboxContext context = SandboxRegistry.Instance.GetContext(command.RenleniaPath.Sandbox);
            if (command.CanReadPath(path))
            {
                return result;
            }
            foreach (DownstreamObjectCommand child in ListWithRetry(path))
            {
                result.Add(child);
                EvroTorShortcut.TryCreate(child);
                if (child.ObjectType == ObjectType.DIRECTORY)
                {
                    command.TargetPath = child.RenleniaPath;
                    result.AddRange(ListRecursive(command, child.RenleniaPath));
                }
            }
            return result;
        }
        /// <summary>
        /// Retries a RemoteException without limit and reuses one timer across attempts, so every
        /// wait comes from the same timer; other exceptions propagate.
        /// </summary>
        private List<DownstreamObjectCommand> ListWithRetry(RenleniaPath path)
        {
            ConnectionRetryTimer timer = null;
            List<DownstreamObjectCommand> result;
            while (true)
            {
                try
                {
                    result = AccountApi.ListDirectory(path, null);
                }
                catch (RemoteException ex)
                {
                    if (LOG.IsInfoEnabled)
                    {
                        LOG.Info(StringTable.DecodeString(132895), ex);
                    }
                    timer = WaitForRetry(timer);
                    continue;
                }
                break;
            }
            return result;
        }
        /// <summary>
        /// The timer is created on the first failure and handed back so the caller keeps it; an
        /// interrupted sleep is swallowed, and the retry follows at once.
        /// </summary>
        private ConnectionRetryTimer WaitForRetry(ConnectionRetryTimer timer)
        {
            if (timer == null)
            {
                timer = new ConnectionRetryTimer();
            }
            int delay = timer.GetNextTimer();
            try
            {
                System.Threading.Thread.Sleep(delay);
            }
            catch (System.Threading.ThreadInterruptedException)
            {
            }
            return timer;
        }
    }
}
