using System;
using System.Threading;
using Client.Tests.Core;
using Downstream;
using SolsaTec.Connection;
using SolsaTec.Upgrade;
using Xunit;

namespace Client.Tests.Services
{
    /// <summary>
    /// The update check of the client (017 UpgradeThread with the client's SolsaTecUpdateTask): the version
    /// list is fetched from the server's /static/exe/latestVersion and the task's entry decides.
    /// </summary>
    [Collection(Client.Tests.Core.ClientState.Name)]
    public class UpdateCheckTests
    {
        /// <summary>Runs one on-demand check against a server that lists <paramref name="versions"/>; true = Completed, false = Error.</summary>
        private static bool Check(string versions, out string askedPath)
        {
            using (var server = new LocalServer(200, "application/json; charset=utf-8", versions))
            {
                var host = new Uri(server.BaseUrl).Authority;
                var previous = ProxyEndpoints.Instance.Endpoint;
                ProxyEndpoints.Instance.UseEndPoint(new ServerEndpoint(new EpServerInfo(host, "http://"), server.BaseUrl + "S48275"));
                try
                {
                    var thread = new UpgradeThread();
                    // The updater program is not there: installing a chosen package cannot go further.
                    thread.Add(new SolsaTecUpdateTask("/nonexistent/updater.exe"));
                    bool? completed = null;
                    var done = new ManualResetEventSlim();
                    thread.Execute<SolsaTecUpdateTask>(null, () => { completed = true; done.Set(); }, () => { completed = false; done.Set(); });
                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "the check neither completed nor failed");
                    askedPath = server.Request.Result.Url.AbsolutePath;
                    return completed.Value;
                }
                finally
                {
                    ProxyEndpoints.Instance.UseEndPoint(previous);
                }
            }
        }

        [Fact]
        public void NewerVersionOfTheUsersBranchIsChosenForInstall()
        {
            const string entry = "[{{\"OS\":\"SolsaTec Update\",\"stVer\":\"{0}\",\"stUrl\":\"http://127.0.0.1:1/pack\",\"exVer\":\"{0}\",\"exUrl\":\"http://127.0.0.1:1/pack\",\"exPercent\":0}}]";

            var current = UpgradeThread.CURRENT_VERSION;

            // The version this client has: nothing to install, the check completes.
            Assert.True(Check(string.Format(entry, current), out var path));
            Assert.Equal("/static/exe/latestVersion", path);

            // Newer: the package is chosen and the install step runs (it needs the updater, so it fails here).
            var newer = new Version(current.Major + 1, 0);
            Assert.False(Check(string.Format(entry, newer), out _));

            // A trial (experimental) user is offered the experimental version, whatever the stable one is.
            var trial = string.Format(entry, current).Replace("\"exVer\":\"" + current, "\"exVer\":\"" + newer);
            Assert.True(Check(trial, out _));
            SolsaTec.Common.NsConfig.Instance.IsExperimental = true;
            try
            {
                Assert.False(Check(trial, out _));
            }
            finally
            {
                SolsaTec.Common.NsConfig.Instance.IsExperimental = false;
            }
        }
    }
}
