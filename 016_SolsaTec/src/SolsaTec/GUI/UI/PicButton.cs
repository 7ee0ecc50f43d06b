using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaTec.GUI.UI {
    /// <summary>
    /// Flat button drawn by its pictures: NormalImage at rest, HoverImage under the mouse and
    /// PressImage while the left button is down. A null picture keeps the current background.
    /// </summary>
    public class PicButton : Button {
        private Image normalImage;

        public Image NormalImage {
            get { return normalImage; }
            set {
                normalImage = value;
                if (value != null) {
                    BackgroundImage = value;
                }
            }
        }

        public Image HoverImage { get; set; }

        public Image PressImage { get; set; }

        private void ShowImage(Image image) {
            if (image != null) {
                BackgroundImage = image;
            }
        }

        protected override void OnMouseEnter(EventArgs e) {
            ShowImage(HoverImage);
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e) {
            ShowImage(NormalImage);
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                ShowImage(PressImage);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            ShowImage(ClientRectangle.Contains(e.Location) ? HoverImage : NormalImage);
            base.OnMouseUp(e);
        }
    }
}
