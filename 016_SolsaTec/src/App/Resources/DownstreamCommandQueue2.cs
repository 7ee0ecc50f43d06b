/*
 * Keeps downstream commands sorted by ascending Size, with deleted commands after all sized ones,
 * and at most one command per path. Both inherited enqueue methods throw, so InsertSorted is the
 * only way to add a command here.
 */
using SolsaTec.Commands;

namespace App.Resources
{
    internal class DownstreamCommandQueue2 : CommandQueue<DownstreamObjectCommand>
    {
        public DownstreamCommandQueue2() : base() { }

        public override void EnqueueHead(DownstreamObjectCommand c)
        {
            throw new System.NotSupportedException("No head for executing downstream commands, add to tail instead");
        }

        public override void EnqueueTail(DownstreamObjectCommand c)
        {
            throw new System.NotSupportedException("No head for executing downstream commands, add to tail instead");
        }

        /// <summary>
        /// The first pass compares normalized paths. If the new Version is equal or higher, it
        /// removes the stored command and goes on to insert. If it is lower, it returns and the
        /// queue is left unchanged.
        /// </summary>
        public void InsertSorted(DownstreamObjectCommand c)
        {
            var node = items.First;
            while (node != null)
            {
                var cmd = node.Value;
                if (cmd.RenleniaPath.ToRenleniaPath().Equals(c.RenleniaPath.ToRenleniaPath()))
                {
                    // found
                    if (c.Version >= cmd.Version)
                    {
                        // discard older command 
                        items.Remove(node);
                        SyncSession.GetInstance().GetUploadCount(cmd.RenleniaPath);
                        break;
                    }
                    else
                    {
                        // no need to add for too old
                        return;
                    }
                }
                node = node.Next;
            }

            // Deleted commands get the largest key, so they sort after every sized command.
            long sizeKey = long.MaxValue;

            if (!c.Deleted)
            {
                sizeKey = c.Size;
            }

            // Scans back from the tail and inserts after the first node whose key is at most the
            // new one, so equal keys keep arrival order. For example, sizes [10, 50, deleted] plus
            // 30 skip the deleted node and 50, then place it after 10.
            node = items.Last;
            while (node != null)
            {
                if (sizeKey >= (node.Value.Deleted ? long.MaxValue : node.Value.Size))
                {
                    var newNode = items.AddAfter(node, c);
                    int sliceLength = SyncSession.GetInstance().TrackUploadPath(c.RenleniaPath);
                    return;
                }
                node = node.Previous;
            }

            // Reached only when the list is empty or every stored key is larger than the new one.
            var toAdd = items.AddFirst(c);
            int sliceLength2 = SyncSession.GetInstance().TrackUploadPath(c.RenleniaPath);
        }
    }
}
