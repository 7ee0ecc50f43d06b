using System;
using System.Collections.Generic;
using System.IO;
using SolsaTec.Common;
using SolsaTec.Connection;
using Xunit;

namespace Client.Tests.Core
{
    /// <summary>
    /// The metadata of several files (ApiEndpoints.GetBatchMetaData, used by sync) is asked for
    /// with one newline-separated path list, which goes to the batch call, not the one-path call.
    /// </summary>
    [Collection(ClientState.Name)]
    public class BatchMetaDataRequestTests
    {
        [Fact]
        public void PathListGoesToTheBatchCall()
        {
            var sandbox = new NSSandbox(12, 77, Path.Combine(TestHome.Root, "sync12"));
            var paths = new List<RenleniaPath>
            {
                RenleniaPath.FromRenleniaPath(sandbox, "/a.txt"),
                RenleniaPath.FromRenleniaPath(sandbox, "/b.txt"),
            };

            var request = RenleniaRequest.MakeBatchGetMetaDataRequest(sandbox, paths, "header");

            Assert.Equal("/cmd/batchGetMetaDataV2", new Uri(request.URL).AbsolutePath);
        }
    }
}
