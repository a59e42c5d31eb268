using System;
using System.Drawing;
using System.Windows.Forms;

namespace WCClient.Controls.CaptureImage
{
    /// <summary>
    /// Written from its callers (both CaptureImageTool copies): the tool bar under the selection. The shape
    /// buttons set DrawStyle (a second click turns it off); the others raise their events.
    /// </summary>
    public class DrawToolsControl : Panel
    {
        public event EventHandler ToolChanged;
        public event EventHandler UndoClick;
        public event EventHandler SaveClick;
        public event EventHandler RecaptureClick;
        public event EventHandler CancelClick;
        public event EventHandler OkClick;

        public DrawToolsControl()
        {
            Size = new Size(11 * 44 + 4, 28);
            BackColor = Color.White;
            AddStyle("Rect", DrawStyle.Rectangle);
            AddStyle("Ellipse", DrawStyle.Ellipse);
            AddStyle("Arrow", DrawStyle.Arrow);
            AddStyle("Text", DrawStyle.Text);
            AddStyle("Line", DrawStyle.Line);
            AddButton("Undo", () => UndoClick);
            AddButton("Save", () => SaveClick);
            AddButton("Again", () => RecaptureClick);
            AddButton("Cancel", () => CancelClick);
            AddButton("OK", () => OkClick);
        }

        public DrawStyle DrawStyle { get; private set; }

        /// <summary>Where the bar sits against the selection; the colour selector is placed by it.</summary>
        public DrawToolsDockStyle DockStyle { get; set; }

        /// <summary>Whether a new capture hides the main window first (read by the client's copy when it captures again).</summary>
        public bool HideMainWindow { get; set; }

        public void Reset()
        {
            DrawStyle = DrawStyle.None;
        }

        private Button NewButton(string text)
        {
            Button b = new Button();
            b.Text = text;
            b.Bounds = new Rectangle(2 + Controls.Count * 44, 2, 42, 22);
            b.Font = new Font(FontFamily.GenericSansSerif, 7f);
            Controls.Add(b);
            return b;
        }

        private void AddStyle(string text, DrawStyle style)
        {
            NewButton(text).Click += delegate
            {
                DrawStyle = DrawStyle == style ? DrawStyle.None : style;
                if (ToolChanged != null) ToolChanged(this, EventArgs.Empty);
            };
        }

        private void AddButton(string text, Func<EventHandler> handler)
        {
            NewButton(text).Click += delegate
            {
                EventHandler h = handler();
                if (h != null) h(this, EventArgs.Empty);
            };
        }
    }
}
