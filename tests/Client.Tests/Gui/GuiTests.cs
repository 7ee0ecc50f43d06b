using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Client.Tests.Core;
using Downstream;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.GUI;
using SolsaTec.GUI.ConflictProcess;
using SolsaTec.GUI.UI;
using Xunit;

namespace Client.Tests.Gui
{
    /// <summary>
    /// The WinForms GUI driven through its own classes (run under Xvfb). They change the client's server endpoint,
    /// so they run alone, after the other tests.
    /// </summary>
    [CollectionDefinition("Gui", DisableParallelization = true)]
    public class GuiCollection
    {
    }

    [Collection("Gui")]
    public class GuiTests
    {
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static void PumpUntil(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void SignInPageStaysOnTheLoginPageWhenThePasswordIsMissingOrRefused()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var previousEndpoint = ProxyEndpoints.Instance.Endpoint;
            var server = new LocalServer(401, "application/json", "{\"errorCode\":\"AuthenticationFailed\",\"detailMsg\":\"wrong password\"}");
            ProxyEndpoints.Instance.UseEndPoint(new ServerEndpoint(new EpServerInfo(new Uri(server.BaseUrl).Authority, ServerEndpoint.HttpPrefix),
                server.BaseUrl + StringPool.GetString(48275)));
            try
            {
                using (var wizard = new WelcomeWizard(true))
                {
                    wizard.Show();
                    wizard.SetActivePage("pageLogin");
                    var loginPage = Field<LoginPage>(wizard, "pageLogin");
                    var status = Field<Control>(loginPage, "linkPanelContainer");
                    Field<TextBox>(loginPage, "emailCt").Text = "alice@example.invalid";

                    wizard.PressButtons(WizardButtons.Next);

                    Assert.False(server.Request.IsCompleted);
                    Assert.True(status.Visible);

                    Field<TextBox>(loginPage, "passwordCt").Text = "wrong";
                    status.Visible = false;
                    wizard.PressButtons(WizardButtons.Next);
                    PumpUntil(() => status.Visible);

                    Assert.Equal("/cmd/loginV2", server.Request.Result.Url.AbsolutePath);
                    Assert.True(status.Visible);
                    Assert.False(wizard.IsFinish());
                }
            }
            finally
            {
                ProxyEndpoints.Instance.UseEndPoint(previousEndpoint);
                server.Dispose();
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public void ASecondTrayNoticeWaitsUntilTheFirstIsClosed()
        {
            var manager = new TaskbarNotifierMgr(new Rectangle(0, 0, 1024, 768));
            manager.ShowNotify(new TaskbarNotifierMgr.NotifyMsg(TaskbarNotifierMgr.NotifyMsg.MsgKind.UPGRADE_SUCCESS));
            manager.ShowNotify(new TaskbarNotifierMgr.NotifyMsg(TaskbarNotifierMgr.NotifyMsg.MsgKind.RATE_EXHAUSTED));
            var first = Field<Form>(manager, "currentNotifier");

            first.Close();

            var second = Field<Form>(manager, "currentNotifier");
            Assert.NotSame(first, second);
            Assert.IsType<UpgradeRechargeNotifier>(second);
            second.Close();
            Assert.Null(Field<Form>(manager, "currentNotifier"));
        }

        [Fact]
        public void TheLastConflictCopyKeptTakesTheOriginalName()
        {
            // (Keeping one of several copies sends the others to the Windows recycle bin, which is not here.)
            var dir = Path.Combine(TestHome.Root, "conflict");
            Directory.CreateDirectory(dir);
            var original = Path.Combine(dir, "a.txt");
            var copy = Path.Combine(dir, "a" + SolsaTec.Context.ConflictsProcessor.ConflictSymbols[0] + "1.txt");
            File.WriteAllText(copy, "theirs");

            using (var dialog = new SingleConflictFileProcessDialog(
                       new KeyValuePair<string, ConflictFileEntry>(original, new ConflictFileEntry(original)), false))
            {
                dialog.Show();
                ((IButtonControl)dialog.AcceptButton).PerformClick();

                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            Assert.Equal("theirs", File.ReadAllText(original));
            Assert.False(File.Exists(copy));
        }
    }
}
