using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaTec.GUI.UI {
    /// <summary>
    /// Shows one of its pictures at a time, scaled to its size; moving to another picture fades
    /// it in over DurationTime milliseconds.
    /// </summary>
    public class SlideShow : Panel {
        private const int FadeStep = 40;

        private readonly List<Image> images = new List<Image>();
        private readonly Timer fadeTimer;
        private int curPos;
        private float fade = 1f;
        private DateTime fadeStart;

        public SlideShow() {
            DoubleBuffered = true;
            fadeTimer = new Timer { Interval = FadeStep };
            fadeTimer.Tick += OnFadeTick;
        }

        public Color BackgroundColor {
            get { return BackColor; }
            set { BackColor = value; }
        }

        /// <summary>
        /// Milliseconds a change of picture takes.
        /// </summary>
        public long DurationTime { get; set; }

        public int ImageNum {
            get { return images.Count; }
        }

        public int CurPos {
            get { return curPos; }
        }

        public bool CanNext {
            get { return curPos + 1 < images.Count; }
        }

        public bool CanPrev {
            get { return curPos > 0; }
        }

        public void AddImage(Image image) {
            images.Add(image);
            Invalidate();
        }

        public void Clear() {
            fadeTimer.Stop();
            images.Clear();
            curPos = 0;
            Invalidate();
        }

        public void NextPic() {
            if (CanNext) {
                GoTo(curPos + 1);
            }
        }

        public void PrevPic() {
            if (CanPrev) {
                GoTo(curPos - 1);
            }
        }

        public void GoTo(int index) {
            if (index < 0 || index >= images.Count || index == curPos) {
                return;
            }
            curPos = index;
            if (DurationTime > 0) {
                fade = 0f;
                fadeStart = DateTime.Now;
                fadeTimer.Start();
            }
            Invalidate();
        }

        private void OnFadeTick(object sender, EventArgs e) {
            fade = (float)Math.Min(1.0, (DateTime.Now - fadeStart).TotalMilliseconds / DurationTime);
            if (fade >= 1f) {
                fadeTimer.Stop();
            }
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            base.OnPaintBackground(e);
            if (curPos >= images.Count || images[curPos] == null) {
                return;
            }
            var image = images[curPos];
            if (fade >= 1f) {
                e.Graphics.DrawImage(image, ClientRectangle);
                return;
            }
            using (var attributes = new System.Drawing.Imaging.ImageAttributes()) {
                var matrix = new System.Drawing.Imaging.ColorMatrix { Matrix33 = fade };
                attributes.SetColorMatrix(matrix);
                e.Graphics.DrawImage(image, ClientRectangle, 0, 0, image.Width, image.Height,
                    GraphicsUnit.Pixel, attributes);
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                fadeTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
