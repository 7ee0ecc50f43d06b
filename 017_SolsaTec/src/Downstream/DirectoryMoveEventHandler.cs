/*
 * Collects a run of commands whose event IDs fall by one each step and splits them by their
 * Deleted flag. Deleted commands go to a DirectoryContentsEventHandler and the rest go to a
 * CommandGrouper. Export then tries to join a directory's delete side and create side into one
 * Rename or Move event, and leaves all other events as they were exported.
 */
namespace Downstream
{
    using SolsaTec.Commands;
    using SolsaTec.Event;
    using SolsaTec.Event.Handler;
    using OperationType = SolsaTec.Common.OperationType;
    using System.Collections.Generic;
    using System.Linq;
    using ObjectType = SolsaTec.Common.ObjectType;

    internal class DirectoryMoveEventHandler : IEventHandler
    {
        private ServerAppCommand _previous;
        private bool _allowMultiDirMv;
        private readonly CommandGrouper _moveFile = new CommandGrouper(true);
        private readonly DirectoryContentsEventHandler _moveDir = new DirectoryContentsEventHandler(true);

        public DirectoryMoveEventHandler()
        {

        }

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            // Each new command's EventID must be exactly one less than the last accepted one, for
            // example 42 after 43. The first command skips this check.
            if (_previous != null && _previous.EventID - curCmd.EventID != 1L)
            {
                return false;
            }

            // Once a directory creation has been seen, any later directory deletion is refused.
            if (!_allowMultiDirMv)
            {
                if (IsDirectoryCreated(curCmd))
                {
                    _allowMultiDirMv = true;
                }
            }
            else if (_allowMultiDirMv)
            {
                if (IsDirectoryDeleted(curCmd))
                {
                    return false;
                }
            }

            IEventHandler handler;
            if (!curCmd.Deleted)
            {
                handler = _moveFile;
            }
            else
            {
                handler = _moveDir;
            }

            var accepted = handler.HandleEvent(curCmd);
            if (accepted)
            {
                // _previous advances only on accepted commands, so a refused command does not
                // shift the ID chain.
                _previous = curCmd;
            }

            return accepted;
        }

        public static bool IsDirectoryCreated(ServerAppCommand c)
        {
            return c.ObjectType == ObjectType.DIRECTORY
                && c.OpType == OperationType.Create
                && !c.Deleted;
        }

        public static bool IsDirectoryDeleted(ServerAppCommand c)
        {
            return c.ObjectType == ObjectType.DIRECTORY
                && c.OpType == OperationType.Delete
                && c.Deleted;
        }

        public List<DownstreamEvent> Export()
        {
            var events = new List<DownstreamEvent>();
            var e1 = _moveDir.Export();
            var e2 = _moveFile.Export();
            if (e1.Count == 1
                && 
                e2.Any())
            {
                var one = e1[0];
                var two = e2[0];
                // Merging needs exactly one delete-side event, and both first events must be
                // directories. The combined event reuses the delete-side object and takes the
                // create side's source path as its destination. For example, /a/x to /a/y gives
                // Rename, and /a/x to /b/x gives Move.
                if (one.IsDir && two.IsDir)
                {
                    var combinedOne = one;
                    combinedOne.DestPath = two.SrcPath;
                    combinedOne.IsDir = true;

                    //文件夹移动或者更名
                    combinedOne.Type = combinedOne.SrcPath.GetParent().Equals(combinedOne.DestPath.GetParent())
                        ? OperationType.Rename : OperationType.Move;
                    events.Add(combinedOne);
                    e1.Clear();
                    // The create-side event that was just merged is dropped so it is not reported
                    // twice.
                    e2 = e2.Skip(1).ToList();
                }
            }

            events.AddRange(e1);
            events.AddRange(e2);
            return events;
        }
    }
}
