using System;
using System.Drawing;
using System.Windows.Forms;

namespace WCClient.Controls.CaptureImage
{
    /// <summary>
    /// Written from its callers (both CaptureImageTool copies): the pen colour swatches, and the font size
    /// for the text tool.
    /// </summary>
    public class ColorSelector : Panel
    {
        private static readonly Color[] colors = { Color.Red, Color.Yellow, Color.Lime, Color.Blue, Color.Black, Color.White };
        private readonly ComboBox sizeBox = new ComboBox();

        public event EventHandler ColorChanged;

        public ColorSelector()
        {
            Size = new Size(colors.Length * 20 + 60, 24);
            for (int i = 0; i < colors.Length; i++)
            {
                ColorLabel label = new ColorLabel();
                label.BackColor = colors[i];
                label.Location = new Point(4 + i * 20, 4);
                label.Click += delegate(object sender, EventArgs e)
                {
                    SelectedColor = ((Control)sender).BackColor;
                    if (ColorChanged != null) ColorChanged(this, EventArgs.Empty);
                };
                Controls.Add(label);
            }
            sizeBox.DropDownStyle = ComboBoxStyle.DropDownList;
            sizeBox.Items.AddRange(new object[] { 9, 12, 16, 20 });
            sizeBox.Bounds = new Rectangle(colors.Length * 20 + 8, 1, 48, 20);
            Controls.Add(sizeBox);
            Reset();
        }

        public Color SelectedColor { get; set; }

        public int FontSize
        {
            get { return sizeBox.SelectedItem == null ? 12 : (int)sizeBox.SelectedItem; }
        }

        public void ChangeToFontStyle()
        {
            sizeBox.Visible = true;
        }

        public void ChangeToLineStyle()
        {
            sizeBox.Visible = false;
        }

        public void Reset()
        {
            SelectedColor = Color.Red;
            sizeBox.SelectedIndex = 1;
        }
    }
}
