using System;
using System.Windows.Forms;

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
}
