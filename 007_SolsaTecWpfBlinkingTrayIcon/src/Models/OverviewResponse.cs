namespace SolsaTec.Wpf.BlinkingTrayIcon.Models
{
    /// <summary>
    /// The gift-task status reply; Status is "HasOne" or "HasNothing" (anything else ends the program).
    /// </summary>
    public class OverviewResponse
    {
        public string Status { get; set; }
    }
}
