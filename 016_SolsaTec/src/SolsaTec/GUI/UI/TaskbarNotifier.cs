/*
 * Shows a borderless, topmost popup that slides up from the bottom-right corner of a work area,
 * stays, then slides down and closes. InitParam must supply the area and size before the protected
 * ShowNotifier, which turns the show and hide durations into tick intervals and pixel steps and
 * then acts on the current state. One WinForms timer drives the state machine in timer1_Tick,
 * changing its interval as the popup moves from APPEARING to VISIBLE to DISAPPEARING. The mouse
 * handlers set a shared flag that keeps the popup open while the pointer is over it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SyvoNor.Utils;

namespace SolsaTec.GUI.UI
{
    public class TaskbarNotifier : Form
    {
        public enum TaskbarStates
        {
            HIDDEN,
            APPEARING,
            VISIBLE,		// waiting
            DISAPPEARING	// sliding down and hiding
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos
        (
            IntPtr hWnd,           // window handle
            int hWndInsertAfter,   // placement-order handle
            int X,                 // horizontal position
            int Y,                 // vertical position
            int cx,                // width
            int cy,                // height
            uint uFlags            // window positioning flags
        );

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int dwFlags);

        // Constants
        private const int SW_SHOWNOACTIVATE = 4;
        private const int HWND_TOPMOST = -1;
        private const uint SWP_NOACTIVATE = 0x0010;

        // movements
        private TaskbarStates state;
        /// <summary>
        /// Screen rectangle whose right and bottom edges anchor the popup.
        /// </summary>
        private Rectangle workArea;
        private int notifierWidth;
        private int notifierHeight;
        /// <summary>
        /// Pixels added per appearing tick (stepHeight) and removed per hiding tick (stepWidth);
        /// both are cut from the height.
        /// </summary>
        private int stepWidth;
        private int stepHeight;
        private int stayVisibleMillis;
        private int stepShowMillis;
        private int stepHideMillis;

        /// <summary>
        /// While true, a visible popup does not start hiding, and a hiding one turns back.
        /// </summary>
        protected bool isMouseOverPopup;
        private IContainer components;
        private System.Windows.Forms.Timer timer1;

        public TaskbarNotifier()
        {
            this.InitializeComponent();
        }

        public void InitParam(Rectangle workAreaRectangle, int notifierWidth, int notifierHeight)
        {
            this.workArea = workAreaRectangle;
            this.notifierWidth = notifierWidth;
            this.notifierHeight = notifierHeight;
        }

        protected void ShowNotifier(int timeToShow, int timeToStay, int timeToHide)
        {
            Preconditions.CheckNotNull(this.workArea);
            Preconditions.CheckState(this.notifierWidth > 0);
            Preconditions.CheckState(this.notifierHeight > 0);

            this.stayVisibleMillis = timeToStay;
            // One step per 10 ms, but no more steps than pixels of height, so steps is at least 1.
            // For 500 ms and height 100: 50 steps of 10 ms and 2 pixels; for 2000 ms: 100 steps of
            // 20 ms and 1 pixel. A remainder is possible, e.g. height 150 over 400 ms gives 40
            // steps of 3 pixels, and the tick loop simply keeps growing until the full height is
            // reached.
            if (timeToShow > 10)
            {
                int steps = Math.Min(timeToShow / 10, this.notifierHeight);
                this.stepShowMillis = timeToShow / steps;
                this.stepHeight = this.notifierHeight / steps;
            }
            else
            {
                // Durations of 10 ms or less move the whole height in one 10 ms tick.
                this.stepShowMillis = 10;
                this.stepHeight = this.notifierHeight;
            }
            if (timeToHide > 10)
            {
                int steps = Math.Min(timeToHide / 10, this.notifierHeight);
                this.stepHideMillis = timeToHide / steps;
                this.stepWidth = this.notifierHeight / steps;
            }
            else
            {
                this.stepHideMillis = 10;
                this.stepWidth = this.notifierHeight;
            }

            try
            {
                // Shows the window without activating it, then makes it topmost at its current
                // bounds, again without activation.
                ShowWindow(this.Handle, SW_SHOWNOACTIVATE);
                SetWindowPos(this.Handle, HWND_TOPMOST, this.Left, this.Top, this.Width, this.Height, SWP_NOACTIVATE);
            }
            catch (EntryPointNotFoundException)
            {
                // No user32 (not Windows): the same topmost popup through WinForms.
                this.TopMost = true;
                this.Show();
            }

            switch (this.state)
            {
                case TaskbarStates.HIDDEN:
                    {
                        // Starts at zero height on the bottom edge, right-aligned, and grows from
                        // there.
                        state = TaskbarStates.APPEARING;
                        SetBounds(
                            workArea.Right - this.notifierWidth,
                            workArea.Bottom,
                            this.notifierWidth,
                            0);
                        timer1.Interval = stepShowMillis;
                        timer1.Start();
                    }
                    break;
                case TaskbarStates.VISIBLE:
                    {
                        // A repeat call while visible restarts the stay countdown at full size.
                        timer1.Stop();
                        SetBounds(
                            workArea.Right - this.notifierWidth,
                            workArea.Bottom - this.notifierHeight,
                            this.notifierWidth,
                            this.notifierHeight);
                        timer1.Interval = stayVisibleMillis;
                        timer1.Start();
                    }
                    break;
                case TaskbarStates.APPEARING:
                    // Already sliding up; the animation carries on.
                    break;
                case TaskbarStates.DISAPPEARING:
                    {
                        // A call during hiding jumps straight back to full size and restarts the
                        // stay time.
                        timer1.Stop();
                        state = TaskbarStates.VISIBLE;
                        SetBounds(
                            workArea.Right - this.notifierWidth,
                            workArea.Bottom - this.notifierHeight,
                            this.notifierWidth,
                            this.notifierHeight);
                        timer1.Interval = stayVisibleMillis;
                        timer1.Start();
                    }
                    break;
            }
        }

        public virtual void ShowNotifier(Rectangle workingArea)
        {
            // Throws unless a subclass overrides it.
            throw new NotSupportedException();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            this.Refresh();
            switch (this.state)
            {
                case TaskbarStates.APPEARING:
                    {
                        if (Height < notifierHeight)
                        {
                            // Top moves up by the same amount the height grows, so the bottom edge
                            // stays on the work area.
                            SetBounds(Left, Top - stepHeight, Width, Height + stepHeight);
                        }
                        else
                        {
                            // Snaps to the exact rectangle, since the last step can overshoot by
                            // the rounding remainder, then waits the stay time.
                            timer1.Stop();
                            SetBounds(
                                workArea.Right - notifierWidth,
                                workArea.Bottom - notifierHeight,
                                this.notifierWidth,
                                this.notifierHeight);
                            this.Height = notifierHeight;
                            timer1.Interval = stayVisibleMillis;
                            state = TaskbarStates.VISIBLE;
                            timer1.Start();
                        }
                    }
                    break;
                case TaskbarStates.VISIBLE:
                    {
                        // This tick means the stay time has passed; while the mouse is over the
                        // popup it stays VISIBLE and is checked again every hide interval.
                        timer1.Stop();
                        timer1.Interval = stepHideMillis;
                        if (!isMouseOverPopup)
                            state = TaskbarStates.DISAPPEARING;
                        timer1.Start();
                    }
                    break;
                case TaskbarStates.DISAPPEARING:
                    {
                        if (isMouseOverPopup)
                        {
                            // APPEARING grows the popup back to full height and then restarts the
                            // stay time.
                            state = TaskbarStates.APPEARING;
                            return;
                        }
                        // Shrinks with the bottom fixed until the top reaches the work area's
                        // bottom edge, then closes the form.
                        if (Top < workArea.Bottom)
                        {
                            SetBounds(Left, Top + stepWidth, Width, Height - stepWidth);
                        }
                        else
                        {
                            this.Close();
                        }
                    }
                    break;
            }
        }

        private void TaskbarNotifier_MouseEnter(object sender, EventArgs e)
        {
            isMouseOverPopup = true;
        }

        private void TaskbarNotifier_MouseLeave(object sender, EventArgs e)
        {
            isMouseOverPopup = false;
        }

        public int NotifierWidth
        {
            get { return this.notifierWidth; }
        }

        public int NotifierHeight
        {
            get { return this.notifierHeight; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.ControlBox = false;
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TaskbarNotier";
            this.ShowInTaskbar = false;
            this.MouseEnter += new System.EventHandler(this.TaskbarNotifier_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.TaskbarNotifier_MouseLeave);
            this.ResumeLayout(false);
        }
    }
}
