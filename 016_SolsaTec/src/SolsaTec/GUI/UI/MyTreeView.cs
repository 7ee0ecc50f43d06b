/*
 * Rewrites each left double-click message as a plain left button press before the base tree view
 * handles it.
 */
using System.Windows.Forms;

namespace SolsaTec.GUI.UI
{
    /// <summary>
    /// 去掉了treeview双击双击checkbox就取消的问题
    /// </summary>
    class MyTreeView : TreeView
    {
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)MouseMessages.WM_LBUTTONDBLCLK)
            {
                m.Msg = (int)MouseMessages.WM_LBUTTONDOWN;
            }
            base.WndProc(ref m);
        }
    }
}
