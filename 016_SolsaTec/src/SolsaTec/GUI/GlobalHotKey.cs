using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SolsaTec.GUI
{
    /// <summary>
    /// A system-wide hotkey registered on the tray form's window; pressing it sends that window
    /// WM_HOTKEY (786), which toggles the main window. Modifiers are the MOD_* bits (Alt 1,
    /// Control 2, Shift 4); Key is the key code. Where the system has no hotkeys (no user32),
    /// registering fails and is logged.
    /// </summary>
    public class GlobalHotKey
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(GlobalHotKey));

        public const int SearchHotkeyId = 0x5301;

        private const int ERROR_HOTKEY_ALREADY_REGISTERED = 1409;

        public int Id { get; set; } = SearchHotkeyId;

        public int Modifiers { get; set; }

        public Keys Key { get; set; }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// showWarning is true when another program holds the same key combination.
        /// </summary>
        public static (bool registered, bool showWarning) RegisterHotkey(int id, int modifiers, Keys key)
        {
            try
            {
                if (RegisterHotKey(RenleniaGUI.Instance.Handle, id, modifiers, (int)(key & Keys.KeyCode)))
                {
                    return (true, false);
                }
                return (false, Marshal.GetLastWin32Error() == ERROR_HOTKEY_ALREADY_REGISTERED);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                log.Warn("Global hotkeys are not available here", e);
                return (false, false);
            }
        }

        public static bool UnregisterHotkey(int id)
        {
            try
            {
                return UnregisterHotKey(RenleniaGUI.Instance.Handle, id);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                log.Warn("Global hotkeys are not available here", e);
                return false;
            }
        }

        public void Unregiser()
        {
            UnregisterHotkey(Id);
        }
    }

    /// <summary>
    /// The search hotkey the user saved: ShortcutKeys as stored, ModelKey the MOD_* bits taken
    /// from it. A key another program holds is reported on the tray.
    /// </summary>
    public class CustomShortcutKey
    {
        public RenleniaGUI RenleniaGUI { get; set; }

        public Keys ShortcutKeys { get; set; }

        public int ModelKey { get; set; }

        public void Register()
        {
            var (registered, showWarning) = GlobalHotKey.RegisterHotkey(GlobalHotKey.SearchHotkeyId, ModelKey, ShortcutKeys);
            if (!registered && showWarning)
            {
                RenleniaGUI.AsyncShowBalloonMsg(ToolTipIcon.Warning, App.Resources.LocalizedResources.TIPS_TITLE,
                    ShortcutKeys.ToString(), null);
            }
        }
    }
}
