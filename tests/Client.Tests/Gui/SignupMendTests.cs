using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Client.Tests.Core;
using Downstream;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.GUI;
using SolsaTec.GUI.UI;
using Xunit;

namespace Client.Tests.Gui
{
    /// <summary>
    /// The sign-up page of the welcome wizard, against a local server that answers the e-mail check.
    /// </summary>
    [Collection("Gui")]
    public class SignupMendTests
    {
        private static T Field<T>(Type type, object owner, string name)
        {
            return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static void PumpUntil(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        private static LocalServer Serve(string body)
        {
            var server = new LocalServer(200, "application/json", body);
            ProxyEndpoints.Instance.UseEndPoint(new ServerEndpoint(new EpServerInfo(new Uri(server.BaseUrl).Authority, ServerEndpoint.HttpPrefix),
                server.BaseUrl + StringPool.GetString(48275)));
            return server;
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
                    var signup = Field<SignupPage>(typeof(WelcomeWizard), wizard, "pageRegister");
                    var verify = Field<WizardPage>(typeof(WelcomeWizard), wizard, "pageVerify");
                    Func<WizardPage> active = () => Field<WizardPage>(typeof(WizardSheet), wizard, "activePage");
                    var email = Field<TextBox>(typeof(SignupPage), signup, "emailTextBox");
                    email.Text = "alice@example.invalid";
                    Field<TextBox>(typeof(SignupPage), signup, "newPassTextBox").Text = "secret1";
                    Field<TextBox>(typeof(SignupPage), signup, "confirmPassTextBox").Text = "secret1";

                    using (Serve("{\"isNotReg\":true,\"needPhone\":true}"))
                    {
                        wizard.PressButtons(WizardButtons.Next);
                        PumpUntil(() => active() == verify);
                        Assert.Same(verify, active());
                    }

                    wizard.PressButtons(WizardButtons.Back);
                    Assert.Same(signup, active());
                    email.Text = "bob@example.invalid";

                    using (var second = Serve("{\"isNotReg\":false,\"needPhone\":true}"))
                    {
                        wizard.PressButtons(WizardButtons.Next);
                        PumpUntil(() => active() != signup ||
                            second.Request.IsCompleted && !Field<BackgroundWorker>(typeof(SignupPage), signup, "bgWorker").IsBusy);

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
    }
}
