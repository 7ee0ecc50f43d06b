using System;
using System.Windows.Forms;

namespace SolsaTec.GUI.UI {
    /// <summary>
    /// Button that tells its owner when the mouse moves on (HoverMouse) and off (NormalMouse) it,
    /// and keeps the current visual State for owner drawing.
    /// </summary>
    public class ExButton : Button {
        public event EventHandler HoverMouse;

        public event EventHandler NormalMouse;

        public HoverState State { get; private set; }

        /// <summary>
        /// A flat button with or without its one-pixel frame.
        /// </summary>
        public bool HasBorder
        {
            get { return FlatAppearance.BorderSize > 0; }
            set
            {
                FlatStyle = FlatStyle.Flat;
                FlatAppearance.BorderSize = value ? 1 : 0;
            }
        }

        private void SetState(HoverState state) {
            if (State == state) {
                return;
            }
            var wasNormal = State == HoverState.Normal;
            State = state;
            if (state == HoverState.Normal) {
                NormalMouse?.Invoke(this, EventArgs.Empty);
            } else if (wasNormal) {
                HoverMouse?.Invoke(this, EventArgs.Empty);
            }
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e) {
            SetState(HoverState.Hover);
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e) {
            SetState(HoverState.Normal);
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                SetState(HoverState.Press);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            SetState(ClientRectangle.Contains(e.Location) ? HoverState.Hover : HoverState.Normal);
            base.OnMouseUp(e);
        }
    }
}
