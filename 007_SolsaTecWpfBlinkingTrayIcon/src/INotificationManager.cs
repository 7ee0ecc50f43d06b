using System.Threading.Tasks;

namespace SolsaTec.Wpf.BlinkingTrayIcon
{
    /// <summary>
    /// Decides, from the server's answer, whether the tray icon is shown blinking, still, or not at all.
    /// </summary>
    public interface INotificationManager
    {
        Controls.BlinkingTrayIcon TrayIcon { get; }

        Task Run();
    }
}
