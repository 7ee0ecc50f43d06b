using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using App.Resources;
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.GUI;
using SolsaTec.GUI.UI;
using Xunit;

namespace Client.Tests.Gui
{
    /// <summary>
    /// The sign-in wizard: the login page hands the account's sync folders to the last page, which
    /// places them on disk.
    /// </summary>
    [Collection("Gui")]
    public class SignInWizardMendTests
    {
        private static SandboxInfo Folder(long id, string name)
        {
            var json = "{\"sandboxId\":" + id + ",\"magic\":1,\"name\":\"" + name + "\",\"caps\":3}";
            return JsonConvert.DeserializeObject<SandboxInfo>(json,
                new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });
        }

        private static object Field(object owner, System.Type type, string name)
        {
            return type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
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

            var parent = SandboxManager.ResolveSyncPath();
            Assert.Equal(Path.Combine(parent, "Docs"), docs.Sandbox?.LocalAbsPath);
            Assert.Equal(Path.Combine(parent, "Photos"), photos.Sandbox?.LocalAbsPath);
        }

        [Fact]
        public void ReturningToTheLoginPageChecksTheCredentialsAgain()
        {
            using (var wizard = new WelcomeWizard(true))
            {
                wizard.Show();
                wizard.SetActivePage("pageLogin");
                var loginPage = (LoginPage)Field(wizard, typeof(WelcomeWizard), "pageLogin");
                // The account's folders arrive after a sign-in; the wizard moves on to the last page.
                typeof(LoginPage).GetMethod("BackgroundSandboxesFetched", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(loginPage, new object[] { new List<SandboxInfo> { Folder(7, "Docs") } });
                Assert.IsType<CompletePage>(Field(wizard, typeof(WizardSheet), "activePage"));

                wizard.SetActivePage("pageLogin");
                ((TextBox)Field(loginPage, typeof(LoginPage), "emailCt")).Text = "alice@example.invalid";
                ((TextBox)Field(loginPage, typeof(LoginPage), "passwordCt")).Text = "";
                wizard.PressButtons(WizardButtons.Next);

                Assert.Same(loginPage, Field(wizard, typeof(WizardSheet), "activePage"));
                Assert.True(((Control)Field(loginPage, typeof(LoginPage), "linkPanelContainer")).Visible);
            }
        }
    }
}
