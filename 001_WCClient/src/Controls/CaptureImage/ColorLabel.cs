/*
 * Draws a small colour swatch: it fills its client area with BackColor, then draws a one-pixel
 * BorderColor frame with a white frame just inside it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WCClient.Controls.CaptureImage
{
    public class ColorLabel : Control
    {
        private Color borderColor;

        public ColorLabel()
        {
            borderColor = Color.FromArgb(65, 173, 236);
            Invalidate();
            InitializeStyles();
        }

        /// <summary>
        /// The designer default must match the colour set in the constructor so that the initial
        /// value is not serialized.
        /// </summary>
        [System.ComponentModel.DefaultValue(typeof(Color), "65, 173, 236")]
        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                Invalidate();
            }
        }

        protected override System.Drawing.Size DefaultSize
        {
            get
            {
                return new System.Drawing.Size(16, 16);
            }
        }

        private void InitializeStyles()
        {
            // ResizeRedraw repaints on every size change, so the frames follow the new edges.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Rectangle rectangle = ClientRectangle;
            using (SolidBrush solidBrush = new SolidBrush(BackColor))
            {
                g.FillRectangle(solidBrush, rectangle);
            }
            ControlPaint.DrawBorder(g, rectangle, borderColor, ButtonBorderStyle.Solid);
            // Shrinking by one pixel puts the white frame inside the coloured one: on a 16x16
            // control it spans 14x14, starting at (1,1).
            rectangle.Inflate(-1, -1);
            ControlPaint.DrawBorder(g, rectangle, Color.White, ButtonBorderStyle.Solid);
        }
    }
}
