using System.Windows.Forms;

namespace SolsaTec.GUI.UI {
    /// <summary>
    /// List view of the error lists; double buffered so refreshing many rows does not flicker.
    /// </summary>
    public class ExListView : ListView {
        public ExListView() {
            DoubleBuffered = true;
        }
    }
}
