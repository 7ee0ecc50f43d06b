using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SolsaTec.GUI.UI {
    /// <summary>
    /// On/off switch: a rounded track in ActiveColor (on) or InActiveColor (off) with its text,
    /// and a slider at the right (on) or left (off) end. A click flips the state.
    /// </summary>
    public class ToogleSwitch : Control {
        public enum ToggleButtonState {
            OFF,
            ON
        }

        public class ToggleButtonStateEventArgs : EventArgs {
            public ToggleButtonStateEventArgs(ToggleButtonState state) {
                State = state;
            }

            public ToggleButtonState State { get; private set; }
        }

        public delegate void ToggleButtonStateChanged(object sender, ToggleButtonStateEventArgs e);

        public event ToggleButtonStateChanged ToggleStateChanged;

        private ToggleButtonState toggleState = ToggleButtonState.OFF;

        public ToogleSwitch() {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            Size = new Size(60, 24);
            Cursor = Cursors.Hand;
        }

        public ToggleButtonState ToggleState {
            get { return toggleState; }
            set {
                if (toggleState == value) {
                    return;
                }
                toggleState = value;
                Invalidate();
                ToggleStateChanged?.Invoke(this, new ToggleButtonStateEventArgs(value));
            }
        }

        public Color ActiveColor { get; set; } = Color.SteelBlue;

        public Color InActiveColor { get; set; } = Color.LightGray;

        public Color SliderColor { get; set; } = Color.DimGray;

        public Color TextColor { get; set; } = Color.White;

        public string ActiveText { get; set; } = "";

        public string InActiveText { get; set; } = "";

        /// <summary>
        /// Corner radius of the track and the slider, in pixels.
        /// </summary>
        public int SlidingAngle { get; set; } = 5;

        protected override void OnClick(EventArgs e) {
            ToggleState = toggleState == ToggleButtonState.ON ? ToggleButtonState.OFF : ToggleButtonState.ON;
            base.OnClick(e);
        }

        private GraphicsPath RoundRect(Rectangle r) {
            var d = Math.Max(1, Math.Min(SlidingAngle * 2, Math.Min(r.Width, r.Height)));
            var path = new GraphicsPath();
            path.AddArc(r.X, r.Y, d, d, 180, 90);
            path.AddArc(r.Right - d, r.Y, d, d, 270, 90);
            path.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90);
            path.AddArc(r.X, r.Bottom - d, d, d, 90, 90);
            path.CloseFigure();
            return path;
        }

        protected override void OnPaint(PaintEventArgs e) {
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(BackColor);
            var on = toggleState == ToggleButtonState.ON;
            var track = new Rectangle(0, 0, Width - 1, Height - 1);
            using (var path = RoundRect(track))
            using (var brush = new SolidBrush(on ? ActiveColor : InActiveColor)) {
                g.FillPath(brush, path);
            }
            var sliderWidth = Height - 1;
            var slider = new Rectangle(on ? Width - 1 - sliderWidth : 0, 0, sliderWidth, Height - 1);
            using (var path = RoundRect(slider))
            using (var brush = new SolidBrush(SliderColor)) {
                g.FillPath(brush, path);
            }
            var textArea = on ? new Rectangle(0, 0, Width - sliderWidth, Height)
                : new Rectangle(sliderWidth, 0, Width - sliderWidth, Height);
            TextRenderer.DrawText(g, on ? ActiveText : InActiveText, Font, textArea, TextColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
