using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI.UI {
    /// <summary>
    /// Message boxes with the client's own title.
    /// </summary>
    public static class MessageBoxEx {
        public static DialogResult ShowError(string message) {
            return MessageBox.Show(message, LocalizedResources.TIPS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
