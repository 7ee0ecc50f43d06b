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

        [Fact]
        public void AnEventStoredOnceIsListedOnce()
        {
            var sandbox = client.Context.Name;
            var bean = new ServerAppCommand.EntityBean
            {
                id = 7001,
                path = Encoding.UTF8.GetBytes("/listed-once.txt"),
                objectType = "file",
                size = 12,
                opType = "EDIT",
                editorAccount = SignedInClient.User,
                srcMachineName = "other-machine",
                timestamp = 1700000000
            };
            EventDAO.AddEvents(new List<ServerAppCommand> { new ServerAppCommand(sandbox, bean) });

            var collector = new EventCollector(EventDAO.GetLastId(), new List<NSSandbox> { sandbox });
            var listed = collector.GetPathEvents(10, RenleniaPath.FromRenleniaPath(sandbox, "/listed-once.txt")).ToList();

            // The batch's merge hands out the edit; the flush after the last batch adds nothing more.
            Assert.Single(listed);
            Assert.Equal(7001, listed[0].EventId);
        }

        [Fact]
        public void AFolderDeleteWithNothingAfterItIsListed()
        {
            // A folder delete is held back in case a move of its contents follows; the last one
            // is listed all the same.
            var sandbox = client.Context.Name;
            var bean = new ServerAppCommand.EntityBean
            {
                id = 7002,
                path = Encoding.UTF8.GetBytes("/removed-folder"),
                objectType = "directory",
                opType = "DELETE",
                deleted = true,
                editorAccount = SignedInClient.User,
                srcMachineName = "other-machine",
                timestamp = 1700000000
            };
            EventDAO.AddEvents(new List<ServerAppCommand> { new ServerAppCommand(sandbox, bean) });

            var collector = new EventCollector(EventDAO.GetLastId(), new List<NSSandbox> { sandbox });
            var listed = collector.GetPathEvents(10, RenleniaPath.FromRenleniaPath(sandbox, "/removed-folder")).ToList();

            Assert.Single(listed);
        }
    }
}
