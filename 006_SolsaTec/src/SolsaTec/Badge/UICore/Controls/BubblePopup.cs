/*
 * Shows a popup beside its placement target and tells a BubblePopupPanel child which of its edges
 * faces that target. The constructor routes WPF's custom placement through CalculatePosition,
 * which returns two candidate positions for the current Direction, preferred first.
 * UpdateDecoratorVisibility runs on each placement pass, on each opening, and on each
 * HorizontalOffset change while the popup is open. It compares the screen positions of target and
 * child taken from GetPosition and switches on one side flag of the panel.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SolsaTec.Badge.Common.Win32Interops;

namespace SolsaTec.Badge.UICore.Controls
{
    public class BubblePopup : PopupEx
    {
        /// <summary>
        /// The default is Left. CalculatePosition reads it to order the candidates, and
        /// UpdateDecoratorVisibility reads it to choose between the horizontal and vertical pair of
        /// flags.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register(
                nameof(Direction),
                typeof(DockingDirection),
                typeof(BubblePopup),
                new PropertyMetadata(DockingDirection.Left));

        private static readonly Point PointZero = new Point(0, 0);


        public BubblePopup()
        {
            CustomPopupPlacementCallback = CalculatePosition;

            Opened += OnOpened;

            var horizontalOffsetDescriptor =
                DependencyPropertyDescriptor.FromProperty(HorizontalOffsetProperty, typeof(Popup));
            // The delegate is kept in one variable so the same instance goes to both
            // AddValueChanged and RemoveValueChanged; two separate lambdas would leave the first
            // one registered.
            EventHandler horizontalOffsetChanged = (sender, args) => UpdateDecoratorVisibility();
            // The listener is attached only between Opened and Closed, so offset changes on a
            // closed popup do nothing and the descriptor holds no handler for it while closed.
            Opened += (sender, e) => horizontalOffsetDescriptor.AddValueChanged(this, horizontalOffsetChanged);
            Closed += (sender, e) => horizontalOffsetDescriptor.RemoveValueChanged(this, horizontalOffsetChanged);

            // Animation is None while the popup is open and is reset to Fade on close, so Fade is
            // the value in place when the next opening starts.
            Opened += (sender, e) => this.PopupAnimation = PopupAnimation.None;
            Closed += (sender, e) => this.PopupAnimation = PopupAnimation.Fade;
        }

        static BubblePopup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BubblePopup),
                    new FrameworkPropertyMetadata(typeof(BubblePopup)));
        }

        public DockingDirection Direction
        {
            get => (DockingDirection)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }


        private void OnOpened(object sender, EventArgs e)
        {
            UpdateDecoratorVisibility();
        }

        /// <summary>
        /// Offsets are relative to the target's top-left corner. With a 100x40 target and a 200x80
        /// popup, both horizontal points have y = (40 - 80) / 2 = -20, which centres the popup
        /// vertically; x is -200 for the left-hand spot and 100 for the right-hand one. Left tries
        /// the right-hand spot first, Right tries the left-hand one first, Top tries below first
        /// and Bottom tries above first; any other value orders like Right.
        /// </summary>
        private CustomPopupPlacement[] CalculatePosition(Size popupSize, Size targetSize, Point offset)
        {
            UpdateDecoratorVisibility();

            var popupHorizontalPoint = new Point(-popupSize.Width, (targetSize.Height - popupSize.Height) / 2);
            var targetHorizontalPoint = new Point(targetSize.Width, (targetSize.Height - popupSize.Height) / 2);

            var popupVerticalPoint = new Point((targetSize.Width - popupSize.Width) / 2, -popupSize.Height);
            var targetVerticalPoint = new Point((targetSize.Width - popupSize.Width) / 2, targetSize.Height);

            return Direction switch
            {
                DockingDirection.Left => new[]
                {
                    new CustomPopupPlacement(targetHorizontalPoint, PopupPrimaryAxis.Horizontal),
                    new CustomPopupPlacement(popupHorizontalPoint, PopupPrimaryAxis.Horizontal),
                },

                DockingDirection.Right => new[]
                {
                    new CustomPopupPlacement(popupHorizontalPoint, PopupPrimaryAxis.Horizontal),
                    new CustomPopupPlacement(targetHorizontalPoint, PopupPrimaryAxis.Horizontal),
                },

                DockingDirection.Top => new[]
                {
                    new CustomPopupPlacement(targetVerticalPoint, PopupPrimaryAxis.Vertical),
                    new CustomPopupPlacement(popupVerticalPoint, PopupPrimaryAxis.Vertical),
                },

                DockingDirection.Bottom => new[]
                {
                    new CustomPopupPlacement(popupVerticalPoint, PopupPrimaryAxis.Vertical),
                    new CustomPopupPlacement(targetVerticalPoint, PopupPrimaryAxis.Vertical),
                },

                _ => new[]
                {
                    new CustomPopupPlacement(popupHorizontalPoint, PopupPrimaryAxis.Horizontal),
                    new CustomPopupPlacement(targetHorizontalPoint, PopupPrimaryAxis.Horizontal),
                }
            };
        }

        /// <summary>
        /// Exactly one flag of the active pair ends up true, and the other pair is cleared. For
        /// example, a target at X = 500 and a child at X = 600 give -100 &lt; 0, so IsVisibleLeft
        /// is on. With no window handles both points are (0, 0), the difference is 0, and Right or
        /// Bottom is chosen. Every value other than Left or Right uses the vertical pair.
        /// </summary>
        private void UpdateDecoratorVisibility()
        {
            var targetPosition = GetPosition(PlacementTarget);
            var position = GetPosition(Child);

            if (Child is not BubblePopupPanel panel)
            {
                return;
            }


            if (Direction == DockingDirection.Left || Direction == DockingDirection.Right)
            {
                panel.IsVisibleLeft = targetPosition.X - position.X < 0;
                panel.IsVisibleRight = targetPosition.X - position.X >= 0;

                panel.IsVisibleTop = false;
                panel.IsVisibleBottom = false;
            }
            else
            {
                panel.IsVisibleTop = targetPosition.Y - position.Y < 0;
                panel.IsVisibleBottom = targetPosition.Y - position.Y >= 0;

                panel.IsVisibleLeft = false;
                panel.IsVisibleRight = false;
            }
        }

        /// <summary>
        /// Returns the screen position of the visual's top-left corner, multiplied by the scale
        /// factor when MonitorInterop returns one; for example, origin (100, 50) with factor 1.5
        /// gives (150, 75).
        /// </summary>
        private static Point GetPosition(Visual visual)
        {
            // 如果只是创建的对象，但未立即显示，目前的设计需要使用此方案来尽量减小因计算导致的闪动
            if (visual.GetHandle() == IntPtr.Zero)
            {
                return PointZero;
            }

            var origin = visual.PointToScreen(PointZero);
            return MonitorInterop.TryGetScaleFactor(visual.GetHandle(), out var scaleFactor)
                ? new Point(origin.X * scaleFactor, origin.Y * scaleFactor)
                : origin;
        }
    }
}
