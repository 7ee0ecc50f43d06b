/*
 * Reconciles a sandbox's local object records with the server's view, either from a full object
 * listing or from an event batch, and then restarts upstream processing and watching.
 * DownstreamSynchronizer loads every local record under the sandbox root into an ObjectCache and
 * walks the server commands, removing each matched record from the cache. Whatever is left goes
 * through batched metadata lookups. Commands that agree with local state run through
 * DownstreamPreambleTask, while disagreements are pushed back through ApiEndpoints replication
 * calls. Both synchronizers end the same way: queue either a root scan or the saved upstream
 * checkpoint, update the sandbox ACL, then enable watching.
 */
using Renlenia.Common;
using Renlenia.Common.Exceptions;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Exe.Downstream;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;

namespace Downstream
{
  /// <summary>
  /// Holds local records twice: the list keeps their load order and the dictionary marks which ones
  /// are still unmatched. Remove only touches the dictionary, so GetRegisteredObjects yields the
  /// leftovers in their original order.
  /// </summary>
  class ObjectCache
  {
    private readonly List<RenleniaObject> _objects;
    private readonly Dictionary<RenleniaPath, RenleniaObject> _objectsByPath;
    internal ObjectCache(List<RenleniaObject> objects)
    {
      this._objects = new List<RenleniaObject>(objects);
      this._objectsByPath = new Dictionary<RenleniaPath, RenleniaObject>(RenleniaPathComparer.Instance);
      foreach (RenleniaObject renleniaObject in objects)
      {
        // Local records must have unique paths under RenleniaPathComparer; a duplicate is fatal.
        if (!this._objectsByPath.ContainsKey(renleniaObject.NsPath))
          this._objectsByPath.Add(renleniaObject.NsPath, renleniaObject);
        else
          throw new FatalException(string.Format("two same renlenia path: {0}, {1}", renleniaObject, this._objectsByPath[renleniaObject.NsPath]));
      }
    }

    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof (ObjectCache));

    /// <summary>
    /// Filters the original list against the dictionary, e.g. loading [/a, /b, /c] and removing /b
    /// returns [/a, /c].
    /// </summary>
    internal List<RenleniaObject> GetRegisteredObjects()
    {
      List<RenleniaObject> renleniaObjectList = new List<RenleniaObject>();
      foreach (RenleniaObject renleniaObject in this._objects)
      {
        if (this._objectsByPath.ContainsKey(renleniaObject.NsPath))
          renleniaObjectList.Add(renleniaObject);
      }
      return renleniaObjectList;
    }

    /// <summary>
    /// The lookup uses RenleniaPathComparer and returns null when no record was loaded for the path
    /// or it was already removed.
    /// </summary>
    internal RenleniaObject GetByPath(RenleniaPath path)
    {
      RenleniaObject renleniaObject;
      if (this._objectsByPath.TryGetValue(path, out renleniaObject))
        return renleniaObject;
      return null;
    }

    internal void Remove(RenleniaObject renleniaObject)
    {
      this._objectsByPath.Remove(renleniaObject.NsPath);
    }
  }

  internal class DownstreamSynchronizer
  {
    private readonly GetAllObjectsResponse _response;
    private readonly ObjectCache _objectCache;
    private readonly JournalWatchCoordinator _watchCoordinator;
    /// <summary>
    /// Both arguments must be non-null. The local records are read from the DB here, so the cache
    /// reflects local state at construction time, not at the time Synchronize runs.
    /// </summary>
    public DownstreamSynchronizer(GetAllObjectsResponse response, JournalWatchCoordinator watchCoordinator)
    {
      GetAllObjectsResponse objectsResponse = Preconditions.CheckNotNull<GetAllObjectsResponse>(response);
      JournalWatchCoordinator checkedCoordinator = Preconditions.CheckNotNull<JournalWatchCoordinator>(watchCoordinator);
      this._response = response;
      this._watchCoordinator = watchCoordinator;
      List<RenleniaObject> subRenleniaObjects = RenleniaObjectDAO.GetSubRenleniaObjects(RenleniaPath.GetRoot(response.Sandbox));
      if (DownstreamSynchronizer._log.IsDebugEnabled)
        DownstreamSynchronizer._log.Debug(string.Format("{0} objects in local DB", subRenleniaObjects?.Count ?? 0));
      this._objectCache = new ObjectCache(subRenleniaObjects);
    }

    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof (DownstreamSynchronizer));

    /// <summary>
    /// Returns true when local state needs no correction: a newer server version, or the same
    /// version describing the same live object (a matching file, or a directory on both sides).
    /// Returns false for a null command, an older server version, a same-version deletion or a type
    /// mismatch. At equal version, object types other than FILE and DIRECTORY count as matching.
    /// </summary>
    private static bool VerifyReplication(RenleniaObject local, DownstreamObjectCommand command)
    {
      Preconditions.CheckNotNull<RenleniaObject>(local);
      if (command == null)
        return false;
      // Throws when the two paths differ after ToRenleniaPath, so callers must pair a record with
      // the command for its own path.
      Preconditions.CheckArgument(local.NsPath.ToRenleniaPath().Equals(command.RenleniaPath.ToRenleniaPath()), "relicate: path not equals, {0} != {0}", local.NsPath, command.RenleniaPath);
      // Example: with local version 4, command version 5 gives true and 3 gives false, while 4
      // goes on to the deletion and type checks.
      if (command.Version > local.Version)
        return true;
      if (command.Version < local.Version)
        return false;
      if (command.Deleted)
        return false;
      switch (command.ObjectType)
      {
        case ObjectType.FILE:
          if (local.Dir)
            return false;
          return command.IsSameFile(local);
        case ObjectType.DIRECTORY:
          if (local.Dir)
            return true;
          return false;
      }
      return true;
    }

    /// <summary>
    /// Pushes the server's state onto a local record that VerifyReplication rejected. A null or
    /// deleted command replicates a deletion; otherwise the local metadata is replaced with a file
    /// or directory object built from the command's path and version.
    /// </summary>
    private static void HandleModifiedObject(RenleniaObject local, DownstreamObjectCommand command)
    {
      Preconditions.CheckArgument(!DownstreamSynchronizer.VerifyReplication(local, command));
      if (command == null || command.Deleted)
      {
        ApiEndpoints.ReplicateDeletion(local);
      }
      else
      {
        switch (command.ObjectType)
        {
          case ObjectType.FILE:
            // Both time arguments are fixed at a hundred years before the current UTC time rather
            // than taken from the command.
            DateTime dateTime = DateTime.UtcNow.AddYears(-100);
            string hash = command.SHA256HashBase64;
            long size = command.Size;
            LocalNSExAttribute localExAttr = null;
            // When the local record is a file with a hash and the command matches it through its
            // ExAttr, the original hash and size from ExAttr become the object's main values. The
            // command's own size and hash are kept in LocalNSExAttribute instead.
            if (!local.Dir && local.SHA256HashBase64 != null && command.IsSameFileAsExAttr(local))
            {
              ExAttribute exAttr = command.ExAttr;
              hash = exAttr.OrigSHA256HashBase64;
              size = exAttr.OrigSize;
              localExAttr = new LocalNSExAttribute(command.Size, command.SHA256HashBase64);
            }
            RenleniaObject replicatedObject = RenleniaObject.Builder.FileBuilder(command.RenleniaPath, dateTime.Ticks, dateTime.Ticks, size, command.Version, hash).LocalExAttr(localExAttr).Build();
            ApiEndpoints.ReplicateMetadata(local, replicatedObject);
            break;
          case ObjectType.DIRECTORY:
            RenleniaObject.Builder builder = RenleniaObject.Builder.DirectoryBuilder(command.RenleniaPath, command.Version);
            ApiEndpoints.ReplicateMetadata(local, builder.Build());
            break;
          default:
            // Reached, for example, with an older server version of any type other than FILE or
            // DIRECTORY.
            throw new ArgumentException("Unknown ObjectType" + command.ObjectType.ToString());
        }
      }
    }

    /// <summary>
    /// Resolves local records that the full listing did not mention by fetching their metadata in
    /// rounds. Each round walks the pending list once and takes every entry except descendants of
    /// the directory taken most recently in that round. Example: [/a dir, /a/x, /b] takes /a and /b
    /// first. If /a comes back as a newer deletion, /a/x gets a synthetic delete command and is
    /// never fetched; otherwise it is fetched in the next round.
    /// </summary>
    private static void ResolveObjectsNotUpdated(NSSandboxContext ctx, List<RenleniaObject> objectsNotUpdated)
    {
      if (objectsNotUpdated.Count == 0)
        return;
      // Input paths come from ObjectCache and are unique, so Add does not collide. This map lets
      // each returned command find its local record.
      Dictionary<RenleniaPath, RenleniaObject> objectsByPath = new Dictionary<RenleniaPath, RenleniaObject>(RenleniaPathComparer.Instance);
      foreach (RenleniaObject renleniaObject in objectsNotUpdated)
        objectsByPath.Add(renleniaObject.NsPath, renleniaObject);
      // Accumulates fetched commands and synthetic deletions across all rounds; Add throws if a
      // path gets a second command.
      Dictionary<RenleniaPath, DownstreamObjectCommand> commandsByPath = new Dictionary<RenleniaPath, DownstreamObjectCommand>(RenleniaPathComparer.Instance);
      LinkedList<RenleniaObject> linkedList = new LinkedList<RenleniaObject>(objectsNotUpdated);
      // Ends once every pending record has been taken or turned into a deletion. Each round takes
      // at least the first node, because takenDirectory starts null.
      for (List<RenleniaPath> renleniaPathList = new List<RenleniaPath>(); linkedList.Count != 0; renleniaPathList.Clear())
      {
        RenleniaPath takenDirectory = null;
        LinkedListNode<RenleniaObject> linkedListNode = linkedList.First;
        while (linkedListNode != null)
        {
          RenleniaObject renleniaObject = linkedListNode.Value;
          RenleniaPath nsPath = renleniaObject.NsPath;
          // Skipped nodes stay in the list for a later round.
          if (takenDirectory != null)
          {
            if (takenDirectory.IsAncestorOf(nsPath))
            {
              linkedListNode = linkedListNode.Next;
              continue;
            }
          }
          LinkedListNode<RenleniaObject> next = linkedListNode.Next;
          linkedList.Remove(linkedListNode);
          // Records failing IsAncestorOfReadablePath are still removed from the list but are not
          // requested, so they end without a command.
          if (ctx.IsAncestorOfReadablePath(nsPath, true))
            renleniaPathList.Add(nsPath);
          if (renleniaObject.Dir)
            takenDirectory = nsPath;
          linkedListNode = next;
        }
        // Every returned command's path must be one that was requested; otherwise the
        // objectsByPath lookup throws.
        foreach (DownstreamObjectCommand downstreamObjectCommand in ApiEndpoints.GetBatchMetaData(ctx.Name, renleniaPathList))
        {
          RenleniaPath commandPath = downstreamObjectCommand.RenleniaPath;
          commandsByPath.Add(commandPath, downstreamObjectCommand);
          RenleniaObject lhs = objectsByPath[commandPath];
          // VerifyReplication returning true together with Deleted means the server deleted this
          // directory at a higher version. Its pending descendants are therefore resolved as
          // deletions without being fetched.
          if (lhs.Dir && DownstreamSynchronizer.VerifyReplication(lhs, downstreamObjectCommand) && downstreamObjectCommand.Deleted)
            DownstreamSynchronizer.MakeDeletedCommands(ctx, linkedList, commandsByPath, lhs);
        }
      }
      // Final pass, from last record to first. With read capability, a record whose command is
      // missing or disagrees is corrected through HandleModifiedObject, and a missing command
      // replicates a deletion. Otherwise a deleted command, fetched or synthetic, runs as a normal
      // downstream command.
      for (int index = objectsNotUpdated.Count - 1; index >= 0; --index)
      {
        RenleniaObject renleniaObject = objectsNotUpdated[index];
        DownstreamObjectCommand dd;
        commandsByPath.TryGetValue(renleniaObject.NsPath, out dd);
        if (SandboxACL.HasReadCap(ctx.GetPathCaps(renleniaObject.NsPath)) && !DownstreamSynchronizer.VerifyReplication(renleniaObject, dd))
        {
          if (DownstreamSynchronizer._log.IsWarnEnabled)
            DownstreamSynchronizer._log.WarnFormat("object {0} != dd {1}", renleniaObject, dd);
          DownstreamSynchronizer.HandleModifiedObject(renleniaObject, dd);
        }
        else if (dd != null && dd.Deleted)
        {
          if (DownstreamSynchronizer._log.IsDebugEnabled)
            DownstreamSynchronizer._log.Debug("replicate " + dd?.ToString());
          new DownstreamPreambleTask(ctx, (DownstreamCommand) dd).Run();
        }
      }
    }

    /// <summary>
    /// Removes every pending record under dir from the list and gives each one a synthetic delete
    /// command. commands.Add throws if one of those paths already has a command.
    /// </summary>
    private static void MakeDeletedCommands(NSSandboxContext ctx, LinkedList<RenleniaObject> objectsNotUpdated, Dictionary<RenleniaPath, DownstreamObjectCommand> commands, RenleniaObject dir)
    {
      Preconditions.CheckArgument(dir.Dir);
      RenleniaPath nsPath = dir.NsPath;
      LinkedListNode<RenleniaObject> next;
      for (LinkedListNode<RenleniaObject> first = objectsNotUpdated.First; first != null; first = next)
      {
        RenleniaObject o = first.Value;
        next = first.Next;
        if (nsPath.IsAncestorOf(o.NsPath))
        {
          commands.Add(o.NsPath, CreateDeleteCommand(ctx, o));
          objectsNotUpdated.Remove(first);
        }
      }
    }

    /// <summary>
    /// Builds a deletion one past the local version, with an op-order stamp one past the most
    /// recent for its path, and the current session's machine name. Example: local version 7 and
    /// stamp 41 give version 8 and stamp 42.
    /// </summary>
    private static DownstreamObjectCommand CreateDeleteCommand(NSSandboxContext ctx, RenleniaObject local)
    {
      AuxInfoBean aux = new AuxInfoBean(ctx.GetMostRecentOpOrderStamp(local.NsPath) + 1L);
      RenleniaPath renleniaPath = local.NsPath;
      ObjectType objectType;
      if (!local.Dir)
      {
        objectType = ObjectType.FILE;
      }
      else
        objectType = ObjectType.DIRECTORY;
      
      return new DownstreamObjectCommand.Builder(renleniaPath, objectType, local.Version + 1L, true, UserSession.GetCurrent().MachineName, aux).Build();
    }

    /// <summary>
    /// Drops the stored events for the sandbox and fetches again from 500 before the sequence,
    /// floored at zero: sequence 1200 fetches from 700, and sequence 300 fetches from 0.
    /// </summary>
    private void RefetchDownstreamEvents(NSSandbox sandbox, long sequence)
    {
      EventDAO.ClearEventsOfSandbox(sandbox.ID);
      long stamp = sequence < 500L ? 0L : sequence - 500L;
      DownstreamEventsResponse eventsResponse = ApiEndpoints.FetchDownstreamEvents(sandbox, stamp);
    }

    /// <summary>
    /// Processes the full listing in order, and any deleted command aborts the whole run with
    /// ServerException. Commands with no local record, or whose path differs from the record the
    /// comparer found, run as normal downstream commands.
    /// </summary>
    public void Synchronize()
    {
      List<DownstreamObjectCommand> downstreamObjectCommandList = new List<DownstreamObjectCommand>();
      NSSandboxContext ctx = SandboxRegistry.SandboxRegistry.Instance.GetSandboxContext(this._response.Sandbox);
      foreach (DownstreamObjectCommand downstreamObjectCommand in this._response.Commands)
      {
        if (downstreamObjectCommand.Deleted)
          throw new ServerException("failed to resolve upstream downstream caused of a deleted server event");
        RenleniaObject local = this._objectCache.GetByPath(downstreamObjectCommand.RenleniaPath);
        if (local == null)
          new DownstreamPreambleTask(ctx, (DownstreamCommand) downstreamObjectCommand).Run();
        else if (!local.NsPath.ToRenleniaPath().Equals(downstreamObjectCommand.RenleniaPath.ToRenleniaPath()))
        {
          new DownstreamPreambleTask(ctx, (DownstreamCommand) downstreamObjectCommand).Run();
        }
        else
        {
          // A local directory that the server now reports as a file more than one version ahead is
          // deferred until the unmatched local records are resolved. For example, local 3 with
          // server 5 is deferred, but server 4 is not.
          if (local.Version + 1L < downstreamObjectCommand.Version && local.Dir && downstreamObjectCommand.ObjectType == ObjectType.FILE)
          {
            if (DownstreamSynchronizer._log.IsDebugEnabled)
              DownstreamSynchronizer._log.DebugFormat("LOCAL_FILE_COLLISION_DETECTED\t{0}", downstreamObjectCommand.RenleniaPath);
            downstreamObjectCommandList.Add(downstreamObjectCommand);
          }
          else if (!DownstreamSynchronizer.VerifyReplication(local, downstreamObjectCommand))
          {
            if (DownstreamSynchronizer._log.IsWarnEnabled)
              DownstreamSynchronizer._log.WarnFormat("object {0} != dd {1}", local, downstreamObjectCommand);
            DownstreamSynchronizer.HandleModifiedObject(local, downstreamObjectCommand);
          }
          else
            new DownstreamPreambleTask(ctx, (DownstreamCommand) downstreamObjectCommand).Run();
        }
        // Removal marks the record as matched, so it is not treated as missing from the server
        // below.
        if (local != null)
          this._objectCache.Remove(local);
      }
      List<RenleniaObject> renleniaObjectList = this._objectCache.GetRegisteredObjects();
      if (DownstreamSynchronizer._log.IsDebugEnabled)
        DownstreamSynchronizer._log.DebugFormat("treeObjectsNotUpdated.Count={0}", renleniaObjectList.Count);
      DownstreamSynchronizer.ResolveObjectsNotUpdated(ctx, renleniaObjectList);
      // Deferred collisions run only after the unmatched local records have been resolved.
      foreach (DownstreamObjectCommand downstreamObjectCommand in downstreamObjectCommandList)
      {
        DownstreamObjectCommand x = downstreamObjectCommand;
        DownstreamSynchronizer._log.DebugFormat("process deprecating file {0} that has a deleted version on the other side", x);
        new DownstreamPreambleTask(ctx, (DownstreamCommand) x).Run();
      }
      // The event id is checkpointed at the listing's sequence before upstream work is queued and
      // events are refetched.
      ctx.DownstreamQ.CheckPointEventId(this._response.Sequence);
      // When the watch coordinator asks for the root path, a full root scan goes to the queue tail
      // and the saved checkpoint is deleted. Otherwise the checkpoint read from the DB must be
      // valid and is queued; CheckState throws if it is not.
      bool shouldWatchRoot = this._watchCoordinator.ShouldWatchPath(ctx.Name.LocalAbsPath);
      if (shouldWatchRoot)
      {
        DownstreamSynchronizer._log.DebugFormat("Local path {0} is missing, remove cpc.", ctx.Name);
        UpstreamCommand command = new UpstreamScanCommand(RenleniaPath.GetRoot(ctx.Name), UpstreamCommandDestination.ExecutionQueueTail);
        ctx.UpstreamQ.Enqueue(command);
        ctx.DeleteSavedUpstreamCheckPoint();
      }
      else
      {
        UpstreamCheckPoint checkPoint = ctx.ReadUpstreamCheckPointFromDb();
        Preconditions.CheckState(checkPoint.IsValid, "the upstream check point is not valid");
        ctx.UpstreamQ.Enqueue(checkPoint);
      }
      this.RefetchDownstreamEvents(ctx.Name, this._response.Sequence);
      // The second argument is true only when the saved checkpoint was queued instead of a root
      // scan.
      SandboxManager.UpdateSandboxAcl(ctx, !shouldWatchRoot, false);
      this._watchCoordinator.EnableWatch(ctx);
    }
  }

  /// <summary>
  /// Applies an incremental event batch in one DownstreamPreambleTask run. It then makes the same
  /// checkpoint-or-root-scan choice as DownstreamSynchronizer, without reconciling local records or
  /// refetching events.
  /// </summary>
  internal class DownstreamEventSynchronizer
  {
    private readonly DownstreamEventsResponse _response;
    private readonly JournalWatchCoordinator _watchCoordinator;
    public DownstreamEventSynchronizer(DownstreamEventsResponse response, JournalWatchCoordinator watchCoordinator)
    {
      DownstreamEventsResponse eventsResponse = Preconditions.CheckNotNull<DownstreamEventsResponse>(response);
      JournalWatchCoordinator checkedCoordinator = Preconditions.CheckNotNull<JournalWatchCoordinator>(watchCoordinator);
      this._response = response;
      this._watchCoordinator = watchCoordinator;
    }

    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof (DownstreamEventSynchronizer));

    public void Synchronize()
    {
      NSSandbox sandbox = this._response.Sandbox;
      NSSandboxContext ctx = SandboxRegistry.SandboxRegistry.Instance.GetSandboxContext(sandbox);
      new DownstreamPreambleTask(ctx, this._response).Run();
      bool shouldWatchRoot = this._watchCoordinator.ShouldWatchPath(sandbox.LocalAbsPath);
      if (shouldWatchRoot)
      {
        if (DownstreamEventSynchronizer._log.IsDebugEnabled)
          DownstreamEventSynchronizer._log.Debug(string.Format("Local path {0} is missing, remove cpc.", ctx.Name));
        UpstreamCommand command = new UpstreamScanCommand(RenleniaPath.GetRoot(sandbox), UpstreamCommandDestination.ExecutionQueueTail);
        ctx.UpstreamQ.Enqueue(command);
        ctx.DeleteSavedUpstreamCheckPoint();
      }
      else
      {
        UpstreamCheckPoint checkPoint = ctx.ReadUpstreamCheckPointFromDb();
        Preconditions.CheckState(checkPoint.IsValid, "the upstream check point is not valid");
        ctx.UpstreamQ.Enqueue(checkPoint);
      }
      // Same ACL update as the full synchronizer, except that the last argument is true here.
      SandboxManager.UpdateSandboxAcl(ctx, !shouldWatchRoot, true);
      this._watchCoordinator.EnableWatch(ctx);
    }
  }
}
