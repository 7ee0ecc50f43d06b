using System.Reflection;
using Renlenia.NamespaceExt.NamedPipe;
using SolsaTec.Common;
using SolsaTec.Helpers;
using Xunit;

namespace Shell.Tests
{
    [Collection("shell pipes")]
    public class NamespaceExtPipeTests
    {
        /// <summary>
        /// 013's NsExtPipeClient asks the client's SecondaryPipeServer for the user's data path: the signed-in
        /// account's root and suffix come back. The client's servers run in this process, not in a process
        /// named SolsaTec, so the client's wake-up check (find or start SolsaTec.exe) is switched off here.
        /// </summary>
        [Fact]
        public void NamespaceExtensionRequestsReachTheClient()
        {
            var server = ClientPipeServers.NamespaceExt.Value;
            typeof(PipeClientBase).GetField("shouldWakeUpDesktopClient", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(NsExtPipeClient.Instance, false);
            var model = NsExtPipeClient.Instance.GetUserRootPath();
            Assert.Equal(SignedInUsers.Instance.UserRootPath, model.RootPath);
            Assert.Equal(SignedInUsers.Instance.GetActiveUserPathSuffix(), model.PathSuffix);
        }

        /// <summary>
        /// 013's IconOverlayPipeClient asks the client's ShellExtensionPipeServer: a path in no sync folder
        /// gets no overlay icon, and the client's sync roots come with the answer.
        /// </summary>
        [Fact]
        public void OverlayStateComesFromTheClient()
        {
            var server = ClientPipeServers.Overlay.Value;
            var info = IconOverlayPipeClient.Instance.GetItemStateInfo("/elsewhere/a.txt");
            Assert.Equal(IconOverlayPipeClient.RENLENIA_STATE_WRONG_PATH, info.ObjectState);
            Assert.Null(info.OverlayIcon);
            Assert.EndsWith(UserDataPathHelper.RENLENIA_MIRROR_DIR + "\0", info.Payload);
        }
    }
}
