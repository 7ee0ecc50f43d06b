using System;
using System.ComponentModel;
using System.Windows.Forms;
using log4net;

namespace SolsaTec.GUI.UI {
    /// <summary>
    /// Bit flags, so several buttons can be combined, for example Back | Next = 3.
    /// </summary>
    [Flags]
    public enum WizardButtons {
        None = 0,
        Back = 1,
        Next = 2,
        Finish = 4,
        FinishAndReadHelp = 8,
        FinishWithoutHelp = 16
    }

    public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);

    /// <summary>
    /// Arguments of a page change: the page may cancel it or name another target page, and the
    /// name wins over the index.
    /// </summary>
    public class WizardPageEventArgs : CancelEventArgs {
        public int NewPageIndex { get; set; }

        public string NewPageName { get; set; }
    }

    /// <summary>
    /// One page of a WizardSheet. The sheet calls the On* methods when its buttons are pressed;
    /// each raises the matching event for the page's own handlers.
    /// </summary>
    public class WizardPage : UserControl {
        protected readonly ILog log = LogManager.GetLogger(typeof(WizardPage));

        public event CancelEventHandler SetActive;

        public event WizardPageEventHandler WizardNext;

        public event WizardPageEventHandler WizardBack;

        public event WizardPageEventHandler WizardFinishAndViewHelp;

        public event CancelEventHandler WizardFinishWithoutHelp;

        public string Title { get; set; }

        public string BackPageName { get; set; } = "";

        public string NextPageName { get; set; } = "";

        public WizardSheet GetWizard() {
            return FindForm() as WizardSheet;
        }

        public void SetWizardButtons(WizardButtons buttons) {
            GetWizard().SetWizardButtons(buttons);
        }

        public void SetWizardButtonsEnabled(WizardButtons buttons) {
            GetWizard().SetWizardButtonsEnabled(buttons);
        }

        public void PressButtons(WizardButtons buttons) {
            GetWizard().PressButtons(buttons);
        }

        public void OnSetActive(CancelEventArgs e) {
            SetActive?.Invoke(this, e);
        }

        public void OnWizardNext(WizardPageEventArgs e) {
            WizardNext?.Invoke(this, e);
        }

        public void OnWizardBack(WizardPageEventArgs e) {
            WizardBack?.Invoke(this, e);
        }

        public void OnWizardFinishAndViewHelp(WizardPageEventArgs e) {
            WizardFinishAndViewHelp?.Invoke(this, e);
        }

        public void OnWizardFinishWithoutHelp(CancelEventArgs e) {
            WizardFinishWithoutHelp?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A page that talks to the server (sign-in, sign-up, phone check).
    /// </summary>
    public class ExternalPage : WizardPage {
    }

    /// <summary>
    /// The first guide page; while it is active the intro slide show does not start.
    /// </summary>
    public class GuidePage1 : WizardPage {
    }
}
