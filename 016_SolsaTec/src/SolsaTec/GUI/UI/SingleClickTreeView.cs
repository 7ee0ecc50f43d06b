using System.Windows.Forms;

namespace SolsaTec.GUI.UI {
    /// <summary>
    /// Tree view whose check boxes react to single clicks only: a double click is taken as one
    /// click, so it does not toggle a box twice (as MyTreeView does).
    /// </summary>
    public class SingleClickTreeView : TreeView {
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONDBLCLK = 0x0203;

        protected override void WndProc(ref Message m) {
            if (m.Msg == WM_LBUTTONDBLCLK) {
                m.Msg = WM_LBUTTONDOWN;
            }
            base.WndProc(ref m);
        }
    }
}
