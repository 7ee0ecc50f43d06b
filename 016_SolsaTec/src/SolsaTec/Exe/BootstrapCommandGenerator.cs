/*
 * Reconciles a sandbox's local object records with a full server listing at startup. The
 * constructor loads every local record under the sandbox root, and GenerateCommands matches each
 * server command against them: it queues the command, defers it, or rolls the local record back.
 * Local records the server did not list are confirmed through batched metadata queries before any
 * delete commands are queued. Directory-to-file commands are queued after those deletions. Then
 * the downstream queue is checkpointed, upstream work is queued, the event table is refilled and
 * the listener is released.
 */
using SolsaTec.Commands;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Disk;
using SolsaTec.Exe.Downstream;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;

namespace SolsaTec.Exe
{
    class BootstrapCommandGenerator
    {
        private static readonly ILog log;

        /// <summary>
        /// Full server listing for one sandbox. Its Commands must hold no deletions, and its
        /// Sequence becomes the downstream checkpoint and the base for polling events.
        /// </summary>
        private readonly GetAllObjectsResponse allObjectsResponse;

        /// <summary>
        /// Local records that no server command has matched yet. GenerateCommands removes each
        /// matched one, so whatever remains afterwards is the set of deletion candidates.
        /// </summary>
        private readonly ListMapRenleniaObjects localObjects;

        private readonly FileSystemListener listener;

        static BootstrapCommandGenerator()
        {
            BootstrapCommandGenerator.log = LogManager.GetLogger(typeof(BootstrapCommandGenerator));
        }

        public BootstrapCommandGenerator(GetAllObjectsResponse response, FileSystemListener listener)
        {
            List<RenleniaObject> renleniaObjects;
            Preconditions.CheckNotNull<GetAllObjectsResponse>(response);
            Preconditions.CheckNotNull<FileSystemListener>(listener);
            this.allObjectsResponse = response;
            this.listener = listener;
            renleniaObjects = RenleniaObjectDAO.GetSubRenleniaObjects(RenleniaPath.GetRoot(response.Sandbox));
            // Both branches build the same map. The debug branch also logs the count, treating a
            // null list as zero.
            if (!BootstrapCommandGenerator.log.IsDebugEnabled)
            {
                this.localObjects = new ListMapRenleniaObjects(renleniaObjects);
            }
            else
            {
                BootstrapCommandGenerator.log.DebugFormat("There are {0} objects in local DB", (renleniaObjects == null ? 0 : renleniaObjects.Count));
                this.localObjects = new ListMapRenleniaObjects(renleniaObjects);
            }
        }

        /// <summary>
        /// Queues a delete command for every object in list that lies under the directory parent
        /// and unlinks those nodes, so they are never queried. next is read before Remove because
        /// removing a node clears its Next link.
        /// </summary>
        private void AddDelCmdOfSubObj(LinkedList<RenleniaObject> list, Dictionary<RenleniaPath, DownstreamObjectCommand> cmds, RenleniaObject parent)
        {
            Preconditions.CheckArgument(parent.Dir);
            RenleniaPath path = parent.Path;
            LinkedListNode<RenleniaObject> next;
            for (LinkedListNode<RenleniaObject> node = list.First; node != null; node = next)
            {
                RenleniaObject value = node.Value;
                next = node.Next;
                if (path.IsAncestorOf(value.Path))
                {
                    cmds.Add(value.Path, this.GetDeleteCommand(value));
                    list.Remove(node);
                }
            }
        }

        /// <summary>
        /// Settles each local record that the server listing lacks. In each pass, paths are taken
        /// in list order, except those under a directory already taken in that pass, which wait for
        /// a later pass. If the server reports such a directory deleted with a superseding version,
        /// its waiting descendants get delete commands instead of queries.
        /// </summary>
        private void ConfirmDeletedObjects(NSSandboxContext sandboxContext, List<RenleniaObject> deletedObjects)
        {
            RenleniaPath renleniaPath;
            RenleniaObject item;
            if (deletedObjects.Count == 0)
            {
                return;
            }
            Dictionary<RenleniaPath, RenleniaObject> localByPath = new Dictionary<RenleniaPath, RenleniaObject>();
            foreach (RenleniaObject deletedObject in deletedObjects)
            {
                localByPath.Add(deletedObject.Path, deletedObject);
            }
            Dictionary<RenleniaPath, DownstreamObjectCommand> commandsByPath = new Dictionary<RenleniaPath, DownstreamObjectCommand>();
            LinkedList<RenleniaObject> renleniaObjects = new LinkedList<RenleniaObject>(deletedObjects);
            List<RenleniaPath> pathsToQuery = new List<RenleniaPath>();
            // Each pass removes at least its first node, because lastDir starts null, so the loop
            // ends. Example: for /a (dir), /a/b, /c, pass one queries /a and /c; if /a comes back
            // deleted at a newer version, /a/b is resolved without a second pass.
            while (renleniaObjects.Count != 0)
            {
                pathsToQuery.Clear();
                RenleniaPath lastDir = null;
                LinkedListNode<RenleniaObject> first = renleniaObjects.First;
                while (first != null)
                {
                    RenleniaObject value = first.Value;
                    RenleniaPath path = value.Path;
                    if (lastDir != null && lastDir.IsAncestorOf(path))
                    {
                        first = first.Next;
                    }
                    else
                    {
                        LinkedListNode<RenleniaObject> next = first.Next;
                        renleniaObjects.Remove(first);
                        // A taken node leaves the list even when it is not queried, and lastDir is
                        // still set for it. With no command it fails the supersede check later and
                        // is rolled back, which deletes its local record.
                        if (SandboxACL.IsPermissionReadable(sandboxContext.GetPathPerm(path)) || sandboxContext.IsAcestorOfReadablePath(path))
                        {
                            pathsToQuery.Add(path);
                        }
                        if (value.Dir)
                        {
                            lastDir = path;
                        }
                        first = next;
                    }
                }
                foreach (DownstreamObjectCommand downstreamObjectCommand in RenleniaRequestHelper.BatchGetObjectMetaData(sandboxContext.Name, pathsToQuery))
                {
                    renleniaPath = downstreamObjectCommand.RenleniaPath;
                    commandsByPath.Add(renleniaPath, downstreamObjectCommand);
                    // The lookup is by the returned command's path, so every returned path must be
                    // one of the deleted objects.
                    item = localByPath[renleniaPath];
                    if (item.Dir && this.IsCommandSupercedeLocalObject(item, downstreamObjectCommand) && downstreamObjectCommand.Deleted)
                    {
                        this.AddDelCmdOfSubObj(renleniaObjects, commandsByPath, item);
                    }
                }
            }
            // Walks deletedObjects from the end. A missing command never supersedes and leads to a
            // rollback. A superseding command that is not a deletion is neither queued nor rolled
            // back.
            for (int i = deletedObjects.Count - 1; i >= 0; i--)
            {
                RenleniaObject renleniaObject = deletedObjects[i];
                commandsByPath.TryGetValue(renleniaObject.Path, out var downstreamObjectCommand);
                if (!this.IsCommandSupercedeLocalObject(renleniaObject, downstreamObjectCommand))
                {
                    BootstrapCommandGenerator.log.WarnFormat("Server has lost some records because the local  object is {0} while the downstream command is {1}. Let's rollback the local record", renleniaObject, downstreamObjectCommand);
                    this.RollbackLocalDBRecord(renleniaObject, downstreamObjectCommand);
                }
                else if (downstreamObjectCommand.Deleted)
                {
                    if (BootstrapCommandGenerator.log.IsDebugEnabled)
                    {
                        BootstrapCommandGenerator.log.Debug("Get downstream delete command " + downstreamObjectCommand);
                    }
                    sandboxContext.DownstreamQ.Enqueue(downstreamObjectCommand);
                }
            }
        }

        public void GenerateCommands()
        {
            List<DownstreamObjectCommand> dirToFileCommands = new List<DownstreamObjectCommand>();
            NSSandboxContext sandboxContext = NSSandboxContainer.Instance.GetOrThrow(this.allObjectsResponse.Sandbox);
            RenleniaObject localObject;
            foreach (DownstreamObjectCommand command in this.allObjectsResponse.Commands)
            {
                // Deletions here are derived only from unmatched local records, so a deleted
                // command in the listing is rejected.
                if (command.Deleted)
                {
                    throw new ServerException("Server should not return delete commands here.");
                }
                localObject = this.localObjects.GetObject(command.RenleniaPath);
                if (localObject == null)
                {
                    sandboxContext.DownstreamQ.Enqueue(command);
                }
                else if (!localObject.Path.ToRenleniaPath().Equals(command.RenleniaPath.ToRenleniaPath()))
                {
                    // The record was found under this key but its path differs after
                    // ToRenleniaPath. It is queued without comparing versions, and this test must
                    // come before IsCommandSupercedeLocalObject, whose precondition needs the
                    // paths equal.
                    sandboxContext.DownstreamQ.Enqueue(command);
                }
                else if (localObject.Version + 1L < command.Version && localObject.Dir && command.ObjectType == ObjectType.FILE)
                {
                    if (BootstrapCommandGenerator.log.IsDebugEnabled)
                    {
                        BootstrapCommandGenerator.log.DebugFormat("Directory to file transition on {0}. Add it to queue only after the deletion of sub-items are enqueued. ", command.RenleniaPath);
                    }
                    // This branch runs only when the server is at least two versions ahead. With
                    // local 3, command 5 is deferred, while command 4 falls through and, being
                    // newer, is queued at once.
                    dirToFileCommands.Add(command);
                }
                else if (!this.IsCommandSupercedeLocalObject(localObject, command))
                {
                    if (BootstrapCommandGenerator.log.IsWarnEnabled)
                    {
                        BootstrapCommandGenerator.log.WarnFormat("Server has lost some records because the local  object is {0} while the downstream command is {1}. Let's rollback the local record", localObject, command);
                    }
                    // The local record is not superseded, so it is rewritten to the server's state
                    // and nothing is queued.
                    this.RollbackLocalDBRecord(localObject, command);
                }
                else
                {
                    sandboxContext.DownstreamQ.Enqueue(command);
                }
                // Every matched record leaves the map whichever branch ran, so only unlisted
                // records reach ConfirmDeletedObjects.
                if (localObject != null)
                {
                    this.localObjects.RemoveObject(localObject);
                }
            }
            List<RenleniaObject> deletedObjects = this.localObjects.GetAllObjects();
            if (BootstrapCommandGenerator.log.IsDebugEnabled)
            {
                BootstrapCommandGenerator.log.DebugFormat("There are {0} objects to be deleted", deletedObjects.Count);
            }
            this.ConfirmDeletedObjects(sandboxContext, deletedObjects);
            // Deferred until now so that any deletions queued by ConfirmDeletedObjects sit ahead
            // of these file commands.
            foreach (DownstreamObjectCommand dirToFileCommand in dirToFileCommands)
            {
                BootstrapCommandGenerator.log.DebugFormat("Add directory to file command: {0}", dirToFileCommand);
                sandboxContext.DownstreamQ.Enqueue(dirToFileCommand);
            }
            // The checkpoint comes only after every downstream command from this listing is
            // queued.
            sandboxContext.DownstreamQ.CheckPointEventId(this.allObjectsResponse.Sequence);
            bool needRootScan = this.listener.NeedUpstreamRootScan(sandboxContext.Name.LocalAbsPath);
            // A root scan replaces the stored upstream checkpoint, which is deleted. Otherwise the
            // checkpoint is read back and queued.
            if (needRootScan)
            {
                BootstrapCommandGenerator.log.DebugFormat("Sandbox {0} needs full upstream scan", sandboxContext.Name);
                UpstreamCommand scanCommand = new UpstreamScanCommand(RenleniaPath.GetRoot(sandboxContext.Name), UpstreamCommandDestination.ExecutionQueueTail);
                sandboxContext.UpstreamQ.Enqueue(scanCommand);
                UpstreamCheckPoint.DeleteFromDB(sandboxContext);
            }
            else
            {
                UpstreamCheckPoint checkPoint = UpstreamCheckPoint.ReadFromDB(sandboxContext);
                sandboxContext.UpstreamQ.Enqueue(checkPoint);
            }
            this.reInitLocalEventsDB(sandboxContext.Name, this.allObjectsResponse.Sequence);
            NSSandboxHelper.DetectPathPermsChanged(sandboxContext, !needRootScan, false);
            this.listener.RootReadyToWatch(sandboxContext.Name.LocalAbsPath);
        }

        /// <summary>
        /// Builds a deleted command one version past the local record, with the same path and type
        /// and this machine's name.
        /// </summary>
        private DownstreamObjectCommand GetDeleteCommand(RenleniaObject o)
        {
            return (new DownstreamObjectCommand.Builder(o.Path, (o.Dir ? ObjectType.DIRECTORY : ObjectType.FILE), o.Version + 1L, true, RuntimeContext.GetContext().MachineName, null)).Build();
        }

        /// <summary>
        /// Compares versions first: newer wins and older loses. At equal versions, a deleted
        /// command loses, a directory command wins only over a local directory, a file command
        /// loses to a local directory and otherwise needs IsSameFile, and any other type wins. A
        /// null command never wins.
        /// </summary>
        private bool IsCommandSupercedeLocalObject(RenleniaObject localObject, DownstreamObjectCommand command)
        {
            Preconditions.CheckNotNull<RenleniaObject>(localObject);
            if (command == null)
            {
                return false;
            }
            Preconditions.CheckArgument(localObject.Path.ToRenleniaPath().Equals(command.RenleniaPath.ToRenleniaPath()), string.Format("{0} vs {1}. Did you handled the case conflict?", localObject.Path, command.RenleniaPath));
            if (command.Version > localObject.Version)
            {
                return true;
            }
            if (command.Version < localObject.Version)
            {
                return false;
            }
            if (command.Deleted)
            {
                return false;
            }
            ObjectType objectType = command.ObjectType;
            if (objectType == ObjectType.DIRECTORY)
            {
                if (!localObject.Dir)
                {
                    return false;
                }
                return true;
            }
            if (objectType != ObjectType.FILE)
            {
                return true;
            }
            if (localObject.Dir)
            {
                return false;
            }
            return command.IsSameFile(localObject);
        }

        /// <summary>
        /// Clears the sandbox's stored events and polls again from 500 before latestEventId,
        /// floored at zero: 1200 polls from 700, and 300 polls from 0.
        /// </summary>
        private void reInitLocalEventsDB(SolsaTec.Common.NSSandbox sandbox, long latestEventId)
        {
            EventDAO.ClearEventsOfSandbox(sandbox.ID);
            RenleniaRequestHelper.PollAndSaveEvents(sandbox, latestEventId < 500 ? 0L : latestEventId - 500);
        }

        /// <summary>
        /// A null or deleted command removes the local record, and a directory command replaces it
        /// with a directory at the command's version. A file command replaces it with a file
        /// record, and any other type throws.
        /// </summary>
        private void RollbackLocalDBRecord(RenleniaObject localObject, DownstreamObjectCommand command)
        {
            Preconditions.CheckArgument(!this.IsCommandSupercedeLocalObject(localObject, command));
            if (command == null || command.Deleted)
            {
                _ = localObject.Dir;
                RenleniaRequestHelper.DeleteFromLocalDB(localObject);
                return;
            }
            ObjectType objectType = command.ObjectType;
            if (objectType == ObjectType.DIRECTORY)
            {
                RenleniaObject renleniaObject = RenleniaObject.Builder.DirectoryBuilder(command.RenleniaPath, command.Version).Build();
                RenleniaRequestHelper.ReplaceDBRecord(localObject, renleniaObject);
                return;
            }
            if (objectType != ObjectType.FILE)
            {
                throw new ArgumentException(string.Concat("Unknown object type ", command.ObjectType));
            }
            // Both timestamp fields get the ticks of a UTC time a hundred years before now.
            DateTime dateTime = DateTime.Now.ToUniversalTime().AddYears(-100);
            string sHA256HashBase64 = command.SHA256HashBase64;
            long size = command.Size;
            LocalNSExAttribute localNSExAttribute = null;
            // When the local file has a hash and matches the command's extended attributes, the
            // record takes the original hash and size from ExAttr. It keeps the command's own size
            // and hash as the local extended attribute.
            if (!localObject.Dir && localObject.SHA256HashBase64 != null && command.IsSameFileAsExAttr(localObject))
            {
                ExAttribute exAttr = command.ExAttr;
                sHA256HashBase64 = exAttr.OrigSHA256HashBase64;
                size = exAttr.OrigSize;
                localNSExAttribute = new LocalNSExAttribute(command.Size, command.SHA256HashBase64);
            }
            RenleniaObject rollbackRecord = RenleniaObject.Builder.FileBuilder(command.RenleniaPath, dateTime.Ticks, dateTime.Ticks, size, command.Version, sHA256HashBase64).LocalExAttr(localNSExAttribute).Build();
            RenleniaRequestHelper.ReplaceDBRecord(localObject, rollbackRecord);
        }
    }
}
