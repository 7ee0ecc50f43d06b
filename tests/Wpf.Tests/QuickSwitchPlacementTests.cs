using System.Drawing;
using App.Screenshots;
using Vanara.PInvoke;
using Xunit;

namespace Wpf.Tests
{
    /// <summary>
    /// 015: where the "jump to sync folder" button goes over a file dialog (job H1).
    /// </summary>
    public class QuickSwitchPlacementTests
    {
        private static readonly Rectangle Dialog = new Rectangle(100, 100, 800, 600);
        private static readonly Size Bubble = new Size(200, 40);

        [Fact]
        public void ButtonSitsBottomLeftWhenFree_AndClimbsAboveAnOccupiedRegion()
        {
            var free = PopupPlacement.FindPlacement(Dialog, Bubble, null);
            Assert.True(free.ShouldShow);
            Assert.Equal(new Point(130, 610), free.Location);

            // A control across the bottom pushes the button above it, with the gap.
            var occupied = new[] { new Rectangle(100, 600, 800, 60) };
            var moved = PopupPlacement.FindPlacement(Dialog, Bubble, occupied);
            Assert.Equal(new Point(130, 540), moved.Location);
        }

        [Fact]
        public void NoRoomAnywhere_FallsBackToTheBottom_AndEmptySizesHide()
        {
            var everywhere = new[] { new Rectangle(0, 0, 2000, 2000) };
            Assert.Equal(new Point(130, 610), PopupPlacement.FindPlacement(Dialog, Bubble, everywhere).Location);
            Assert.False(PopupPlacement.FindPlacement(Dialog, Size.Empty, null).ShouldShow);
        }

        [Fact]
        public void TrackerMovesTheCachedPlacementWithTheWindow_AndDropsItOnResize()
        {
            var tracker = new WindowSnapTracker();
            var hwnd = new HWND((System.IntPtr)42);
            var placement = PopupPlacement.FindPlacement(Dialog, Bubble, null);
            tracker.Update(hwnd, Dialog, Bubble, placement, new[] { new Rectangle(150, 150, 10, 10) }, true);

            var moved = Dialog;
            moved.Offset(50, -20);
            Assert.True(tracker.TryGetPlacement(hwnd, moved, Bubble, out var follow));
            Assert.Equal(new Point(180, 590), follow.Location);

            Assert.False(tracker.TryGetPlacement(hwnd, new Rectangle(100, 100, 700, 600), Bubble, out _));
        }
    }
}
