/*
 * Turns one disk change event into an upstream sync command for the sandbox that owns the path.
 * Run resolves the long path name and looks up the sandbox. A NOOP event only records journal
 * info. A change to the sandbox root unbinds the sandbox. Any other change becomes a scan or
 * file-change command that passes through a shared interceptor chain and, if it survives, is
 * queued on the sandbox's upstream queue along with the latest journal info.
 */
using Downstream;
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Interceptor;
using SyvoNor.Utils;
using System;

namespace SolsaTec.Disk
{
    [Serializable]
    public class UpstreamPreambleTask : IRunnable
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(UpstreamPreambleTask));

        /// <summary>
        /// One chain shared by every task. The static constructor fills it once, so Run can call
        /// Process without any setup.
        /// </summary>
        private static readonly InterceptorChain<ICommand> INTERCEPTORS = new InterceptorChain<ICommand>();

        /// <summary>
        /// Adds the three interceptors in this order and registers CloudFileDiscarder.ApplyDiscard
        /// as the chain's discard handler.
        /// </summary>
        static UpstreamPreambleTask()
        {
            INTERCEPTORS.AddInterceptor(new UpstreamCommandFilter());

            INTERCEPTORS.AddInterceptor(new SyncPathInterceptor());

            INTERCEPTORS.AddInterceptor(new UpstreamDirectoryChangeFilter());
            
            INTERCEPTORS.AddDiscardHandler(CloudFileDiscarder.ApplyDiscard);
        }

        private readonly String _path;

        private readonly EventType _eventType;

        private readonly ImmutableNTFSJournalInfo _journalInfo;

        /// <summary>
        /// Used only to build UpstreamScanCommand for DIR_CHANGE events. It is not part of Equals
        /// or GetHashCode.
        /// </summary>
        private readonly bool _needRecursiveScan;

        public UpstreamPreambleTask(String path, EventType eventType, ImmutableNTFSJournalInfo journalInfo,
            bool needRecursiveScan)
        {
            // Both arguments must be non-null, so instances built through this constructor never
            // hit the null journal branches in Equals and GetHashCode.
            Preconditions.CheckNotNull(path);
            var jInfo = Preconditions.CheckNotNull(journalInfo);

            this._path = path;
            this._eventType = eventType;
            this._journalInfo = journalInfo;
            this._needRecursiveScan = needRecursiveScan;
        }

        /// <summary>
        /// Invalid journal info is ignored, so the queue's latest position moves only on valid
        /// entries.
        /// </summary>
        private void UpdateSandboxJournalInfo(NSSandboxContext sandboxContext)
        {
            if (_journalInfo.IsValid)
            {
                sandboxContext.UpstreamQ.SetLatestJournalInfo(_journalInfo);
            }
        }

        private void EnqueueOnSandbox(NSSandboxContext sandboxContext,
            UpstreamCommand command)
        {
            // Run returns before reaching this for NOOP events, so the check holds on every call
            // from Run.
            Preconditions.CheckState(_eventType != EventType.NOOP, "Cannot enqueue with NOOP event");
            sandboxContext.UpstreamQ.Enqueue(command);
            // Journal info is recorded only after the command is already in the queue.
            UpdateSandboxJournalInfo(sandboxContext);
        }

        public void Run()
        {
            String longPathName;
            try
            {
                // Converts short-form names to their long form so the lookup by absolute path can
                // match a sandbox. The failure is logged and rethrown.
                longPathName = IOUtils.GetLongPathName(_path);
            }
            catch (ArgumentOutOfRangeException e)
            {
                LOG.Error("IOUtils.getLongPathName() failed for path " + _path, e);
                throw;
            }

            // When no sandbox owns the path, the event is dropped and no journal info is recorded.
            var sandboxContext = SandboxRegistry.Instance.GetSandboxContextByAbsolutePath(longPathName);
            if (sandboxContext == null)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug("sandboxContext is NULL for path: " + longPathName);
                }
                return;
            }

            if (_eventType == EventType.NOOP)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug($"NOOP event for sandbox {sandboxContext.Name} with journalInfo {_journalInfo}");
                }
                // A NOOP only advances journal info, so it must carry valid info. CheckState
                // throws otherwise.
                Preconditions.CheckState(_journalInfo.IsValid, "NOOP task should not be constructed with invalid journal indo");
                UpdateSandboxJournalInfo(sandboxContext);
                return;
            }

            var path = RenleniaPath.FromAbsolutePath(sandboxContext.Name, longPathName);
            // ROOT被删除
            if (path.IsRoot)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug("Sandbox root folder changed : " + _path);
                }
                // A change to the sandbox root unbinds the sandbox through the session's root
                // queue rather than the sandbox queue, and records no journal info.
                UpstreamCommand unbindCommand =
                    new UpstreamUnbindCommand(path.Sandbox, UpstreamCommandDestination.ExecutionQueueTail, false);
                UserSession.GetInstance().UpstreamRootQueue.Enqueue(unbindCommand);
                return;
            }

            UpstreamCommand originalCommand;
            // DIR_CHANGE becomes a scan, recursive when requested. Every other non-NOOP type
            // becomes a file-change command. Both are queued at the execution tail.
            if (_eventType == EventType.DIR_CHANGE)
            {
                originalCommand = new UpstreamScanCommand(path, UpstreamCommandDestination.ExecutionQueueTail,
                    _needRecursiveScan);
            }
            else
            {
                originalCommand =
                    new UpstreamFileChangeCommand(path, UpstreamCommandDestination.ExecutionQueueTail);
            }

            // Interceptors may replace or drop the command. A null result means it was filtered or
            // discarded, and then journal info is not updated either.
            var processedCommand = (UpstreamCommand)INTERCEPTORS.Process(originalCommand);
            if (processedCommand == null)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug(path + " dispatched failed, normal or discarded");
                }
                return;
            }

            EnqueueOnSandbox(sandboxContext, processedCommand);
        }

        public override int GetHashCode()
        {
            // Example: with hashes path=1, eventType=0, journal=0 the result is (31*23+1)=714,
            // then 714*23=16422, then 16422*23=377706. Larger values wrap in the default unchecked
            // context.
            var hash = 31;
            hash = hash * 23 + _path.GetHashCode();
            hash = hash * 23 + _eventType.GetHashCode();
            if (_journalInfo != null)
            {
                hash = hash * 23 + _journalInfo.GetHashCode();
            }
            return hash;
        }

        public override bool Equals(object obj)
        {
            // Returns false for null and for other types. The path comparison is case-sensitive,
            // and _needRecursiveScan is ignored, so tasks that differ only in that flag are equal.
            if (!(obj is UpstreamPreambleTask))
            {
                return false;
            }

            if (_journalInfo == null)
            {
                return false;
            }

            UpstreamPreambleTask p = (UpstreamPreambleTask)obj;
            return _path.Equals(p._path)
                   && _eventType.Equals(p._eventType)
                   && _journalInfo.Equals(p._journalInfo);
        }
    }
}
