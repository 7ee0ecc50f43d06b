/*
 * Draws a horizontal etched groove: a dark system-colour line on pixel row 0 and a light one on
 * row 1, each across the full width, so the default 2-pixel height shows exactly those two rows.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace SolsaTec.GUI.UI
{
    public class EtchedLine : UserControl
    {
        private IContainer components;

        public EtchedLine()
        {
            InitializeComponent();

            // Turning off Selectable keeps the line out of focus selection.
            this.SetStyle(ControlStyles.Selectable, false);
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

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Brush highlighBrush = new SolidBrush(highlight);
            SolidBrush shadowBrush = new SolidBrush(shadow);
            Pen highPen = new Pen(highlighBrush, 1);
            Pen shadowPen = new Pen(shadowBrush, 1);
            // Shadow first, with the highlight just below it; a taller control still paints only
            // the top two rows.
            e.Graphics.DrawLine(shadowPen, 0, 0, this.Width, 0);
            e.Graphics.DrawLine(highPen, 0, 1, this.Width, 1);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.Name = "EtchedLine";
            this.Size = new System.Drawing.Size(513, 2);

            this.ResumeLayout(false);
        }

        private Color shadow = System.Drawing.SystemColors.ControlDark;
        private Color highlight = System.Drawing.SystemColors.ControlLightLight;
    }
}
