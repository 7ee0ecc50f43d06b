using System.Windows;

namespace SolsaTec.Badge.UICore.Controls
{
    /// <summary>A display: whether it is the primary one, its work area and its full bounds.</summary>
    public sealed class MonitorInfo
    {
        public MonitorInfo(bool isPrimary, Rect workArea, Rect bounds)
        {
            IsPrimary = isPrimary;
            WorkArea = workArea;
            Bounds = bounds;
        }

        public bool IsPrimary { get; }

        public Rect WorkArea { get; }

        public Rect Bounds { get; }
    }
}
