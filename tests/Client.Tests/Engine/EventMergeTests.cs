using System.Collections.Generic;
using System.Linq;
using System.Text;
using Downstream;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.DAO;
using Xunit;

namespace Client.Tests.Engine
{
    /// <summary>
    /// The recent-updates list as StatusPipeServer builds it: EventCollector reads the stored server
    /// events batch by batch and merges the events of each sync folder, editor and machine
    /// (EventCursor over App.Resources.EventCoordinator) into downstream events.
    /// </summary>
    [Collection(Client.Tests.Core.ClientState.Name)]
    public class EventMergeTests
    {
        private readonly SignedInClient client = SignedInClient.Current;

        /// <summary>Stores one event from another machine and lists the events of its path.</summary>
        private List<SolsaTec.Event.DownstreamEvent> StoreAndList(long id, string path, string objectType, string opType)
        {
            var sandbox = client.Context.Name;
            var bean = new ServerAppCommand.EntityBean
            {
                id = id,
                path = Encoding.UTF8.GetBytes(path),
                objectType = objectType,
                opType = opType,
                deleted = opType == "DELETE",
                editorAccount = SignedInClient.User,
                srcMachineName = "other-machine",
                timestamp = 1700000000
            };
            EventDAO.AddEvents(new List<ServerAppCommand> { new ServerAppCommand(sandbox, bean) });

            var collector = new EventCollector(EventDAO.GetLastId(), new List<NSSandbox> { sandbox });
            return collector.GetPathEvents(10, RenleniaPath.FromRenleniaPath(sandbox, path)).ToList();
        }

        [Fact]
        public void AnEventStoredOnceIsListedOnce()
        {
            var listed = StoreAndList(7001, "/listed-once.txt", "file", "EDIT");

            // The batch's merge hands out the edit; the flush after the last batch adds nothing more.
            Assert.Single(listed);
            Assert.Equal(7001, listed[0].EventId);
        }

        [Fact]
        public void AFolderDeleteWithNothingAfterItIsListed()
        {
            // A folder delete is held back in case a move of its contents follows; the last one
            // is listed all the same.
            Assert.Single(StoreAndList(7002, "/removed-folder", "directory", "DELETE"));
        }
    }
}
