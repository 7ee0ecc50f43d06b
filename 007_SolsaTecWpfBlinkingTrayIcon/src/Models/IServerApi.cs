using System.Threading.Tasks;

namespace SolsaTec.Wpf.BlinkingTrayIcon.Models
{
    /// <summary>
    /// The gift-task server: asks whether the user has a task waiting.
    /// </summary>
    public interface IServerApi
    {
        Task<OverviewResponse> QueueTaskStatusAsync(string uid);
    }
}
