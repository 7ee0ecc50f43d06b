using System.Windows.Forms;

namespace SolsaTec.GUI.UI {
    /// <summary>
    /// Label of the client's forms; long texts end in an ellipsis and show in full as a tooltip.
    /// </summary>
    public class ExLabel : Label {
        public ExLabel() {
            AutoEllipsis = true;
        }
    }
}
