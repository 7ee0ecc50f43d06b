using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Client.Tests.Core;
using Downstream;
using Newtonsoft.Json;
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
        /// <summary>A private field of the owner's class or of a base class (the wizard's pages are WizardSheet's).</summary>
        private static T Field<T>(object owner, string name)
        {
            var type = owner.GetType();
            while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) == null)
            {
                type = type.BaseType;
            }
            return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>Points the client's endpoint at a local server giving this answer.</summary>
        private static LocalServer Serve(int status, string body)
        {
            var server = new LocalServer(status, "application/json", body);
            ProxyEndpoints.Instance.UseEndPoint(new ServerEndpoint(new EpServerInfo(new Uri(server.BaseUrl).Authority, ServerEndpoint.HttpPrefix),
                server.BaseUrl + StringPool.GetString(48275)));
            return server;
        }

        private static SandboxInfo Folder(long id, string name)
        {
            var json = "{\"sandboxId\":" + id + ",\"magic\":1,\"name\":\"" + name + "\",\"caps\":3}";
            return JsonConvert.DeserializeObject<SandboxInfo>(json,
                new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });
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
            var server = Serve(401, "{\"errorCode\":\"AuthenticationFailed\",\"detailMsg\":\"wrong password\"}");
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
        public void ReturningToTheLoginPageChecksTheCredentialsAgain()
        {
            using (var wizard = new WelcomeWizard(true))
            {
                wizard.Show();
                wizard.SetActivePage("pageLogin");
                var loginPage = Field<LoginPage>(wizard, "pageLogin");
                // The account's folders arrive after a sign-in; the wizard moves on to the last page.
                typeof(LoginPage).GetMethod("BackgroundSandboxesFetched", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(loginPage, new object[] { new List<SandboxInfo> { Folder(7, "Docs") } });
                Assert.IsType<CompletePage>(Field<WizardPage>(wizard, "activePage"));

                wizard.SetActivePage("pageLogin");
                Field<TextBox>(loginPage, "emailCt").Text = "alice@example.invalid";
                Field<TextBox>(loginPage, "passwordCt").Text = "";
                wizard.PressButtons(WizardButtons.Next);

                Assert.Same(loginPage, Field<WizardPage>(wizard, "activePage"));
                Assert.True(Field<Control>(loginPage, "linkPanelContainer").Visible);
            }
        }

        [Fact]
        public void EachSyncFolderIsPlacedUnderTheSyncParentByItsName()
        {
            var docs = Folder(7, "Docs");
            var photos = Folder(8, "Photos");

            using (var page = new CompletePage())
            {
                page.SetSyncFolderInfoList(new List<SandboxInfo> { docs, photos });
            }

            var parent = App.Resources.SandboxManager.ResolveSyncPath();
            Assert.Equal(Path.Combine(parent, "Docs"), docs.Sandbox?.LocalAbsPath);
            Assert.Equal(Path.Combine(parent, "Photos"), photos.Sandbox?.LocalAbsPath);
        }

        [Fact]
        public void AChangedEmailIsCheckedAgainAfterGoingBackFromTheVerifyPage()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var previousEndpoint = ProxyEndpoints.Instance.Endpoint;
            try
            {
                using (var wizard = new WelcomeWizard(true))
                {
                    wizard.Show();
                    wizard.SetActivePage("pageRegister");
                    var signup = Field<SignupPage>(wizard, "pageRegister");
                    var verify = Field<WizardPage>(wizard, "pageVerify");
                    Func<WizardPage> active = () => Field<WizardPage>(wizard, "activePage");
                    var email = Field<TextBox>(signup, "emailTextBox");
                    email.Text = "alice@example.invalid";
                    Field<TextBox>(signup, "newPassTextBox").Text = "secret1";
                    Field<TextBox>(signup, "confirmPassTextBox").Text = "secret1";

                    using (Serve(200, "{\"isNotReg\":true,\"needPhone\":true}"))
                    {
                        wizard.PressButtons(WizardButtons.Next);
                        PumpUntil(() => active() == verify);
                        Assert.Same(verify, active());
                    }

                    wizard.PressButtons(WizardButtons.Back);
                    Assert.Same(signup, active());
                    email.Text = "bob@example.invalid";

                    using (var second = Serve(200, "{\"isNotReg\":false,\"needPhone\":true}"))
                    {
                        wizard.PressButtons(WizardButtons.Next);
                        PumpUntil(() => active() != signup ||
                            second.Request.IsCompleted && !Field<BackgroundWorker>(signup, "bgWorker").IsBusy);

                        Assert.Same(signup, active());
                        Assert.True(second.Request.IsCompleted);
                        Assert.Equal("bob@example.invalid", signup.SignupParam.Email);
                    }
                }
            }
            finally
            {
                ProxyEndpoints.Instance.UseEndPoint(previousEndpoint);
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

        [Fact]
        public void PausingSyncFromTheTrayHoldsTheSyncThread()
        {
            Assert.NotNull(Client.Tests.Engine.SignedInClient.Current); // the signed-in session
            var session = UserSession.GetCurrent();
            try
            {
                RenleniaContext.Instance.PauseSync(false);

                // The sync thread's loop fetches no command while this is set.
                Assert.True(session.IsPaused);
            }
            finally
            {
                session.IsPaused = false;
                App.Resources.SyncSession.GetInstance().TelemetryEnabled = false;
            }
        }
    }
}
