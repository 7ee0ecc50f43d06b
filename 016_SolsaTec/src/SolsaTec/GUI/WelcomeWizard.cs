using System.Collections.Generic;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.GUI.UI;

namespace SolsaTec.GUI {
    /// <summary>
    /// The sign-in and sign-up wizard shown when nobody is signed in: the intro with its sign-in
    /// and sign-up buttons, then pageLogin, pageRegister and pageVerify, which hand the account's
    /// sync folders to pageComplete.
    /// </summary>
    public class WelcomeWizard : WizardSheet {
        private readonly LoginPage pageLogin;
        private readonly SignupPage pageRegister;
        private readonly PhoneVerificationPage pageVerify;
        private readonly CompletePage pageComplete;

        public WelcomeWizard() : this(false) {
        }

        /// <param name="showIntro">true opens the wizard on the intro page.</param>
        public WelcomeWizard(bool showIntro) {
            pageLogin = new LoginPage { Name = "pageLogin" };
            pageRegister = new SignupPage { Name = "pageRegister" };
            pageVerify = new PhoneVerificationPage(pageRegister) { Name = "pageVerify" };
            pageComplete = new CompletePage { Name = "pageComplete" };

            Pages.Add(pageLogin);
            Pages.Add(pageRegister);
            Pages.Add(pageVerify);
            Pages.Add(pageComplete);

            // A signed-in account goes straight on to choosing where its folders sync.
            pageLogin.SandboxInfoLoaded += OnSandboxInfoLoaded;
            pageLogin.WizardNext += (sender, e) => {
                if (!e.Cancel) {
                    e.NewPageName = pageComplete.Name;
                }
            };
            pageVerify.SignupCompleted += OnSandboxInfoLoaded;

            Text = LocalizedResources.WIZARD_PREVIEW_BANNER;
            if (showIntro) {
                SetActivePage(0);
            }
        }

        private void OnSandboxInfoLoaded(List<SandboxInfo> sandboxInfoList) {
            pageComplete.SetSyncFolderInfoList(sandboxInfoList);
        }
    }
}
