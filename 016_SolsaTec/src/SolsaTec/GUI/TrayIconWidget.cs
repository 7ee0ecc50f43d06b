namespace SolsaTec.GUI
{
    /// <summary>
    /// The tray side of pausing: the menu item offers the opposite action and the icon shows
    /// the new state at once, before the next periodic refresh.
    /// </summary>
    public sealed class TrayIconWidget
    {
        public static TrayIconWidget Instance { get; } = new TrayIconWidget();

        private TrayIconWidget()
        {
        }

        public void EvokePauseThread()
        {
            RenleniaGUI.Instance.ShowPauseState(true);
        }

        public void EvokeResumeThread()
        {
            RenleniaGUI.Instance.ShowPauseState(false);
        }
    }
}
