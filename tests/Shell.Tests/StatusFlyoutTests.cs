using System;
using System.Linq;
using System.Text;
using System.Threading;
using Renlenia.COMLocalServer.ShellServices.ProviderStatusUI;
using ShellIntegration;
using SyvoNor.NamedPipe;
using Windows.Storage.Provider;
using Xunit;

namespace Shell.Tests
{
    [Collection("shell pipes")]
    public class StatusFlyoutTests
    {
        private sealed class StatusPeer : AbstractNamedPipeServer
        {
            public StatusPeer() : base(Renlenia.COMLocalServer.ShellServices.ShellService.StringConstants.ShellServiceName, 2)
            {
            }

            protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
            {
                switch (request.Code)
                {
                    case 0x01:
                        return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, Encoding.UTF8.GetString(request.Body) == "Renlenia!sid!a" ? (byte)0xA2 : (byte)0xA4);
                    case 0x02:
                        return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 2);
                    case 0x0C:
                        return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 0xB3);
                    default:
                        return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 0xE1);
                }
            }
        }

        private sealed class Notifier : AbstractNamedPipeClient
        {
            public Notifier() : base(@"\\.\pipe\Renlenia.COMLocalServer.ProviderStatusUIPipe")
            {
            }

            public NamedPipeFrame StatusUpdated() => SendRequest(NamedPipeFrame.NewEmptyFrame(0xEE, 0x01), true);
        }

        /// <summary>Explorer asks the flyout of a sync root; the client is asked over its status pipe.</summary>
        [Fact]
        public void FlyoutShowsTheClientsStateAndCommands()
        {
            new StatusPeer().Start();
            Thread.Sleep(200);
            var source = new StatusUISourceFactory().GetStatusUISource("Renlenia!sid!a");
            var ui = source.GetStatusUI();

            Assert.Equal(StorageProviderState.Syncing, ui.ProviderState);
            Assert.Equal("StatusUI_Syncing", ui.ProviderStateLabel);
            Assert.Equal("StatusUI_Usage", ui.ProviderPrimaryCommand.Label);
            // This machine counts as the legacy shell: the more-info panel is the account one.
            Assert.Equal("StatusUI_MoreInfo_Account_Message", ui.MoreInfoUI.Message);
            Assert.Equal(new[] { "StatusUI_OpenWeb", "StatusUI_ViewSetting" }, ui.ProviderSecondaryCommands.Select(c => c.Label));
        }

        /// <summary>The client tells the COM server that the status changed; the flyout is told to refresh.</summary>
        [Fact]
        public void StatusChangeFromTheClientRefreshesTheFlyout()
        {
            ComServerHost.StartStatusUi();
            Thread.Sleep(200);
            var source = new StatusUISourceFactory().GetStatusUISource("Renlenia!sid!b");
            var raised = new ManualResetEventSlim();
            source.StatusUIChanged += (sender, args) => raised.Set();

            Assert.Equal(0xE1, new Notifier().StatusUpdated().Code);
            Assert.True(raised.Wait(2000));
        }
    }
}
