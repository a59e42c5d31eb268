/*
 * Holds the text, font, bounding rectangle and centering flag recorded for one control, exposed
 * through a property and paired get/set methods that store and return values as given.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;

namespace ControlState
{
    internal class ControlSettings
    {
        private string text;
        private Font font;
        private Rectangle rect;
        /// <summary>
        /// Neither constructor sets this, so it stays false until setCenter is called.
        /// </summary>
        private bool isCenter;

        public ControlSettings()
        {
        }

        /// <summary>
        /// Stores the arguments as passed; the parameterless constructor leaves text and font null
        /// and rect empty.
        /// </summary>
        public ControlSettings(string sText, Font font, Rectangle r)
        {
            text = sText;
            this.font = font;
            rect = r;
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }
        public Font GetFont()
        {
            return font;
        }

        public void SetFont(Font font)
        {
            this.font = font;
        }

        public Rectangle GetRect()
        {
            return rect;
        }

        public void setRect(Rectangle a)
        {
            rect = a;
        }
        public bool getIsCenter()
        {
            return isCenter;
        }

        public void setCenter(bool a)
        {
            isCenter = a;
        }
    }
}
