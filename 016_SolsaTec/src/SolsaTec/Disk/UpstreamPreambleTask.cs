/*
 * Turns one disk change event into an upstream command for the sandbox that holds its path, or
 * into a journal-info update alone. Run expands the path to its long form, finds the sandbox by
 * that path and stops quietly if there is none. NOOP events only record journal info. A path that
 * resolves to the sandbox root queues an unbind on the session queue. Any other path becomes a
 * scan or file change command, which passes through a shared filter chain before reaching the
 * sandbox's upstream queue.
 */
using App.Resources;
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SyvoNor.Utils;
using System;
using System.Text;

namespace SolsaTec.Disk
{
   public class UpstreamPreambleTask : IRunnable
   {
      private const int MAX_PATH = 260;

      private static readonly ILog LOG = LogManager.GetLogger(typeof(UpstreamPreambleTask));
      /// <summary>
      /// Built once in the static constructor and shared by every task; its filters run in the
      /// order they are added there.
      /// </summary>
      private static readonly FilterChain<ICommand> PROCESSOR;

      private readonly string path;
      private readonly EventType eventType;
      private readonly ImmutableNTFSJournalInfo fsJournalInfo;
      static UpstreamPreambleTask()
      {
         PROCESSOR = new FilterChain<ICommand>();
         PROCESSOR.AddFilter(new TrailingCharRenamer());
         PROCESSOR.AddFilter(new NameValidationFilter());
         PROCESSOR.AddFilter(new UpstreamDirectoryFilter());
      }

      public UpstreamPreambleTask(string path, EventType eventType, ImmutableNTFSJournalInfo journalInfo)
      {
         var pathChecked = Preconditions.CheckNotNull(path);
         var journalInfoChecked = Preconditions.CheckNotNull(journalInfo);
         this.path = path;
         this.eventType = eventType;
         this.fsJournalInfo = journalInfo;
      }

      private void UpdateLatestJournalInfo(NSSandboxContext context)
      {
         if (this.fsJournalInfo.IsValid)
         {
            context.UpstreamQ.SetLatestJournalInfo(fsJournalInfo);
         }
      }

      private void EnqueueUpstreamCommand(NSSandboxContext context, UpstreamCommand command)
      {
         // Run already returns earlier for NOOP events; the command is queued before the journal
         // info is recorded.
         Preconditions.CheckState(!eventType.Equals(EventType.NOOP), "Unreachable code detected");
         context.UpstreamQ.Enqueue(command);
         UpdateLatestJournalInfo(context);
      }

      public void Run()
      {
         string longPath;
         try
         {
            // The sandbox lookup below uses this expanded form rather than the raw event path.
            longPath = GetLongPathName(path);
         }
         catch (ArgumentOutOfRangeException e)
         {
            LOG.Error("Failed to obtain true path name: " + path, e);
            throw; /* Abort task if .NET's API silently wizards our path */
         }

         // Events whose path lies in no registered sandbox end here with nothing queued.
         var sandbox = SandboxRegistry.Instance.FindContextByPath(longPath);
         if (sandbox == null)
         {
            if (LOG.IsDebugEnabled)
            {
               LOG.Debug("Renlenia sandbox was not found: " + longPath);
            }
            return;
         }

         if (eventType.Equals(EventType.NOOP))
         {
            if (LOG.IsDebugEnabled)
            {
               LOG.Debug(string.Format("Skip {0} because payload contains invalid value of journal info: {1}", sandbox.Name, fsJournalInfo));
            }
            // NOOP events must carry valid journal info; they queue no command and only advance
            // the latest journal info.
            Preconditions.CheckState(fsJournalInfo.IsValid, "Invalid journal info");
            UpdateLatestJournalInfo(sandbox);
            return;
         }

         var fullPath = RenleniaPath.FromAbsolutePath(sandbox.Name, longPath);

         // A path that resolves to the sandbox root itself sends an unbind command to the
         // session's upstream queue rather than sandbox.UpstreamQ, and the journal info is not
         // updated.
         if (fullPath.IsRoot)
         {
            if (LOG.IsDebugEnabled)
            {
               LOG.Debug("Renlenia sandbox was renamed/moved, abort current Solsatec: " + path);
            }

            UpstreamCommand command = new UpstreamUnbindCommand(fullPath.Sandbox, UpstreamCommandDestination.ExecutionQueueTail);
            SyncSession.GetInstance().UpstreamQueue.Enqueue(command);
            return;
         }

         UpstreamCommand interruptCommand;
         // DIR_CHANGE becomes a scan of the path; every other non-NOOP event type becomes a file
         // change command.
         if (eventType.Equals(EventType.DIR_CHANGE))
         {
            interruptCommand = new UpstreamScanCommand(fullPath, UpstreamCommandDestination.ExecutionQueueTail);
         }
         else
         {
            interruptCommand = new UpstreamFileChangeCommand(fullPath, UpstreamCommandDestination.ExecutionQueueTail);
         }

         // The chain may hand back a different command or null; null drops the event, and the
         // journal info is then not updated either.
         interruptCommand = (UpstreamCommand)PROCESSOR.Process(interruptCommand);
         if (interruptCommand == null)
         {
            if (LOG.IsDebugEnabled)
            {
               LOG.Debug(fullPath + " no longer need to NOTIFY the server");
            }
            return;
         }

         EnqueueUpstreamCommand(sandbox, interruptCommand);
      }

      private static string GetLongPathName(string shortPath)
      {
         if (string.IsNullOrEmpty(shortPath))
         {
            return shortPath;
         }

         var longPathBuf = new StringBuilder(MAX_PATH);

         // The loop ends only on success or failure. Example: with capacity 260, a result of 300
         // builds a new builder of capacity 300 and repeats the call. A result from 1 up to the
         // builder's length returns that prefix.
         while (true)
         {
            var longPathLength = WinAPIUtils.GetLongPathName(shortPath, longPathBuf, longPathBuf.Capacity);
            if (longPathLength > 0 && longPathLength <= longPathBuf.Length)
            {
               return longPathBuf.ToString(0, longPathLength);
            }

            // Zero or negative means failure, and the input path is returned unchanged.
            if (longPathLength <= 0)
            {
               break;
            }

            longPathBuf = new StringBuilder(longPathLength);
         }

         return shortPath; /* Fall back */
      }

      public override int GetHashCode()
      {
         var result = 31;
         result = result * 23 + path.GetHashCode();
         result = result * 23 + eventType.GetHashCode();
         if (fsJournalInfo != null)
         {
            result = result * 23 + fsJournalInfo.GetHashCode();
         }
         return result;
      }

      public override bool Equals(object obj)
      {
         if (!(obj is UpstreamPreambleTask))
         {
            return false;
         }

         // A task with null journal info is never equal to anything, itself included.
         if (fsJournalInfo == null)
         {
            return false;
         }

         UpstreamPreambleTask other = (UpstreamPreambleTask)obj;
         // string.Equals here is ordinal and case-sensitive, so the same path spelled with
         // different case gives unequal tasks.
         if (this.path.Equals(other.path))
         {
            if (this.eventType.Equals(other.eventType))
            {
               return this.fsJournalInfo.Equals(other.fsJournalInfo);
            }
         }

         return false;
      }
   }
}
