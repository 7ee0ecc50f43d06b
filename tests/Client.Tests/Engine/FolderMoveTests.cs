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
    /// A folder moved in the bound folder (DeleteQueue2, the upstream folder-move job): the metadata
    /// writes it sends the server for the folder and everything under it.
    /// </summary>
    public class FolderMoveTests
    {
        [Fact]
        public void ASubfolderTheServerCannotTakeAtTheNewPathIsNotDeletedAtTheOldOne()
        {
            var sandbox = new NSSandbox(1, 1, Path.Combine(Path.GetTempPath(), "engine-move"));
            string longName = new string('b', 200), deepName = new string('c', 200);
            var src = RenleniaPath.FromRenleniaPath(sandbox, "/a");
            var dst = RenleniaPath.FromRenleniaPath(sandbox, "/" + longName + "/" + longName);
            var kept = RenleniaPath.FromRenleniaPath(sandbox, "/a/" + deepName);
            // Under dst this one's path is longer than the server takes (767 bytes), so it is not moved.
            var tooDeep = RenleniaPath.FromRenleniaPath(sandbox, "/a/" + deepName + "/" + deepName);
            var subObjs = new List<RenleniaObject>
            {
                RenleniaObject.Builder.DirectoryBuilder(src, 1).Build(),
                RenleniaObject.Builder.DirectoryBuilder(kept, 1).Build(),
                RenleniaObject.Builder.DirectoryBuilder(tooDeep, 1).Build(),
            };

            var writes = (List<WriteMetaDataParams>)typeof(DeleteQueue2)
                .GetMethod("BuildMoveParams", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new DeleteQueue2(), new object[] { src, dst, subObjs });

            Assert.Contains(writes, w => kept.Equals(w.renleniaPath));
            // Neither created at the new path nor deleted at the old one: its content stays on the server.
            Assert.DoesNotContain(writes, w => tooDeep.Equals(w.renleniaPath));
        }
    }
}
