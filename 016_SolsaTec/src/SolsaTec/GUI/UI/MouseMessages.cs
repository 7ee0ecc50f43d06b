namespace SolsaTec.GUI.UI
{
    /// <summary>
    /// Window messages of the left mouse button (winuser.h).
    /// </summary>
    public enum MouseMessages
    {
        WM_LBUTTONDOWN = 0x0201,
        WM_LBUTTONDBLCLK = 0x0203
    }
}
