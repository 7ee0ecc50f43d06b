using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Downstream;
using SolsaTec.Connection;
using SolsaTec.Common;
using Xunit;

namespace Client.Tests.Engine
{
    /// <summary>
    /// A folder moved in the bound folder (DeleteQueue2, the upstream folder-move job, and the older
    /// App.Resources.UpstreamCommandHandler): the metadata writes it sends the server for the folder and
    /// everything under it.
    /// </summary>
    public class FolderMoveTests
    {
        private static readonly NSSandbox sandbox = new NSSandbox(1, 1, Path.Combine(Path.GetTempPath(), "engine-move"));
        private static readonly string longName = new string('b', 200), deepName = new string('c', 200);
        private readonly RenleniaPath src = RenleniaPath.FromRenleniaPath(sandbox, "/a");
        private readonly RenleniaPath dst = RenleniaPath.FromRenleniaPath(sandbox, "/" + longName + "/" + longName);
        private readonly RenleniaPath kept = RenleniaPath.FromRenleniaPath(sandbox, "/a/" + deepName);
        // Under dst this one's path is longer than the server takes (767 bytes), so it is not moved.
        private readonly RenleniaPath tooDeep = RenleniaPath.FromRenleniaPath(sandbox, "/a/" + deepName + "/" + deepName);

        [Fact]
        public void ASubfolderTheServerCannotTakeAtTheNewPathIsNotDeletedAtTheOldOne()
        {
            var writes = Writes(typeof(DeleteQueue2), "BuildMoveParams", new DeleteQueue2());

            Assert.Contains(writes, w => kept.Equals(w.renleniaPath));
            // Neither created at the new path nor deleted at the old one: its content stays on the server.
            Assert.DoesNotContain(writes, w => tooDeep.Equals(w.renleniaPath));
        }

        [Fact]
        public void TheOlderMoveHandlerLeavesThatSubfolderOnTheServerToo()
        {
            var handler = new App.Resources.UpstreamCommandHandler();
            var writes = Writes(handler.GetType(), "ToRenameMetaDataParameter", handler);

            Assert.Contains(writes, w => kept.Equals(w.renleniaPath));
            Assert.DoesNotContain(writes, w => tooDeep.Equals(w.renleniaPath));
        }

        private List<WriteMetaDataParams> Writes(System.Type type, string method, object handler)
        {
            var subObjs = new List<RenleniaObject>
            {
                RenleniaObject.Builder.DirectoryBuilder(src, 1).Build(),
                RenleniaObject.Builder.DirectoryBuilder(kept, 1).Build(),
                RenleniaObject.Builder.DirectoryBuilder(tooDeep, 1).Build(),
            };
            return (List<WriteMetaDataParams>)type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(handler, new object[] { src, dst, subObjs });
        }
    }
}
