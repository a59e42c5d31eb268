using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WCClient.Controls.CaptureImage
{
    /// <summary>
    /// Members the built CaptureImageTool files call and no file defines, written from their callers:
    /// the fields of InitializeComponent, the constructor, the Image the dialog returns, the selection
    /// state, and the mouse-down/move half of the selection and drawing.
    /// </summary>
    public partial class CaptureImageTool
    {
        private System.ComponentModel.IContainer components;
        private ToolTip toolTip;
        private DrawToolsControl drawTools;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem SaveMenuItem;
        private ToolStripMenuItem EditMenuItem;
        private ToolStripSeparator FirstSeparator;
        private ToolStripMenuItem ToolMenuItem;
        private ToolStripMenuItem FontMenuItem;
        private ToolStripSeparator SecondSeparator;
        private ToolStripMenuItem ExitMenuItem;
        private SaveFileDialog saveDialog;
        private ColorSelector colorSelector;
        private TextBox textEditor;

        private static Font boldFont;
        private static string lookupText;

        private Image capturedImage;
        private CaptureImageToolColorTable colorTable;
        private Cursor savedCursor = (Cursor)GetDefaultCursor();
        private Cursor resizeCursor = (Cursor)GetCrossCursor();
        private Point startPoint;
        private Point endPoint;
        private bool isSelecting;
        private bool hasSelection;
        private Rectangle selectionRectangle;
        private Rectangle currentRectangle;
        private SelectionHandles.HandlePosition hitPosition = SelectionHandles.HandlePosition.HitNothing;
        private SelectionHandles.HandlePosition handlePosition;
        private Dictionary<SelectionHandles.HandlePosition, Rectangle> handleRects;
        private DrawItemList captureBuffer;
        private List<Point> pathPoints;

        public CaptureImageTool()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it uses the designer-created controls.
            InitializeCapture();
        }

        public CaptureImageToolColorTable ColorTable
        {
            get
            {
                if (colorTable == null)
                    colorTable = new CaptureImageToolColorTable();
                return colorTable;
            }
        }

        /// <summary>The selected area with its drawings; made from the selection when nothing has kept it yet.</summary>
        public Image Image
        {
            get
            {
                if (capturedImage == null && HasSelection())
                    CaptureSelectionImage();
                return capturedImage;
            }
        }

        public Cursor SelectCursor
        {
            get { return savedCursor; }
            set { savedCursor = value; }
        }

        private bool HasSelection() { return hasSelection; }
        private void SetHasSelection(bool value) { hasSelection = value; }
        private Rectangle GetSelectionRectangle() { return selectionRectangle; }

        private void SetSelectionRectangle(Rectangle value)
        {
            selectionRectangle = value;
            if (!value.IsEmpty)
                BuildHandleRectangles();
        }

        // what is under the mouse (set by UpdateHoverCursor) and what a press is dragging
        private SelectionHandles.HandlePosition GetHitPosition() { return hitPosition; }
        private void SetHitPosition(SelectionHandles.HandlePosition value) { hitPosition = value; }
        private SelectionHandles.HandlePosition GetHandlePosition() { return handlePosition; }
        private void SetHandlePosition(SelectionHandles.HandlePosition value) { handlePosition = value; }

        private Dictionary<SelectionHandles.HandlePosition, Rectangle> GetHandleRectangles()
        {
            if (handleRects == null)
                handleRects = new Dictionary<SelectionHandles.HandlePosition, Rectangle>();
            return handleRects;
        }

        /// <summary>The drawings on the selection, in the order drawn (undo takes the last).</summary>
        private DrawItemList GetHistory()
        {
            if (captureBuffer == null)
                captureBuffer = new DrawItemList();
            return captureBuffer;
        }

        private List<Point> GetPathPoints()
        {
            if (pathPoints == null)
                pathPoints = new List<Point>();
            return pathPoints;
        }

        private DrawStyle GetDrawStyle() { return GetDrawStyle(drawTools); }
        private Color GetSelectedColor() { return GetSelectedColor(colorSelector); }
        private void CommitText() { textBox_Leave(textEditor, EventArgs.Empty); }

        // hidden strings: answered by a placeholder made from the id
        private static string GetString(int id) { return "#" + id; }

        // the property is not named by the caller; the value is a hidden string, so it is shown as the title
        private static void SetSaveDialogProperty(SaveFileDialog d, string value) { d.Title = value; }

        private static void AddDrawItem(DrawItemList list, ItemKind kind, Color color, object data)
        {
            list.Add(new DrawItem { Kind = kind, Color = color, Data = data });
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            // A press while text is being typed only ends the typing.
            if (this.textEditor.Visible)
            {
                this.CommitText();
                return;
            }
            this.startPoint = e.Location;
            if (!this.HasSelection())
            {
                this.isSelecting = true;
                return;
            }
            if (this.GetDrawStyle() != DrawStyle.None)
            {
                // Shapes start only inside the selection, and the mouse is kept inside it while drawing.
                if (!this.GetSelectionRectangle().Contains(e.Location))
                    return;
                this.isSelecting = true;
                if (this.GetDrawStyle() == DrawStyle.Line)
                    this.GetPathPoints().Add(e.Location);
                this.CaptureScreen(false);
            }
            else if (this.GetHitPosition() != SelectionHandles.HandlePosition.HitNothing && this.GetHitPosition() != SelectionHandles.HandlePosition.None)
            {
                // A press on a handle or inside the selection resizes or moves it; the tools come back on release.
                this.isSelecting = true;
                this.SetHandlePosition(this.GetHitPosition());
                this.HideToolPanels();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!this.isSelecting)
            {
                if (this.HasSelection() && this.GetDrawStyle() == DrawStyle.None)
                    this.UpdateHoverCursor(e.Location);
                return;
            }
            if (!this.HasSelection())
            {
                this.SetSelectionRectangle(this.CalculateSelectionRectangle(e.Location));
            }
            else if (this.GetDrawStyle() != DrawStyle.None)
            {
                this.endPoint = e.Location;
                if (this.GetDrawStyle() == DrawStyle.Line)
                    this.GetPathPoints().Add(e.Location);
            }
            else if (this.GetHandlePosition() != SelectionHandles.HandlePosition.None)
            {
                this.DragSelection(e.Location);
            }
            this.Invalidate();
        }

        private void DrawLayers(Graphics g)
        {
            foreach (DrawItem item in GetHistory())
                DrawItemShape(g, item.Kind, item.Color, item.Data);
        }

        /// <summary>The shape being drawn, from the press point to the mouse.</summary>
        private void DrawPreview(Graphics g, Point p)
        {
            if (!isSelecting || !GetSelectionRectangle().Contains(startPoint))
                return;
            Rectangle r = ClampRectangle(Rectangle.FromLTRB(startPoint.X, startPoint.Y, p.X, p.Y));
            switch (GetDrawStyle())
            {
                case DrawStyle.Rectangle: case DrawStyle.Text: DrawItemShape(g, ItemKind.Rectangle, GetSelectedColor(), r); break;
                case DrawStyle.Ellipse: DrawItemShape(g, ItemKind.Ellipse, GetSelectedColor(), r); break;
                case DrawStyle.Arrow: DrawItemShape(g, ItemKind.Arrow, GetSelectedColor(), new Point[] { startPoint, p }); break;
                case DrawStyle.Line: DrawItemShape(g, ItemKind.Line, GetSelectedColor(), GetPathPoints().ToArray()); break;
            }
        }

        private static void DrawItemShape(Graphics g, ItemKind kind, Color color, object data)
        {
            using (Pen pen = new Pen(color, 2))
            {
                switch (kind)
                {
                    case ItemKind.Rectangle: g.DrawRectangle(pen, (Rectangle)data); break;
                    case ItemKind.Ellipse: g.DrawEllipse(pen, (Rectangle)data); break;
                    case ItemKind.Arrow:
                        Point[] a = (Point[])data;
                        pen.CustomEndCap = new AdjustableArrowCap(4, 4);
                        g.DrawLine(pen, a[0], a[1]);
                        break;
                    case ItemKind.Line:
                        Point[] l = (Point[])data;
                        if (l.Length > 1) g.DrawLines(pen, l);
                        break;
                    case ItemKind.Text:
                        TextItem t = (TextItem)data;
                        if (t.Completed)
                            using (SolidBrush brush = new SolidBrush(color))
                                g.DrawString(t.Text, t.Font, brush, t.Area);
                        break;
                }
            }
        }
    }

    public enum ItemKind { Rectangle, Ellipse, Arrow, Text, Line }

    /// <summary>One drawing on the capture: its kind, colour and data (Rectangle, Point[] or TextItem).</summary>
    public class DrawItem
    {
        public ItemKind Kind { get; set; }
        public Color Color { get; set; }
        public object Data { get; set; }
    }

    /// <summary>A text drawing: its area, text and font; completed once the text box is left.</summary>
    public class TextItem
    {
        public TextItem(string text, Font font, Rectangle area)
        {
            Text = text;
            Font = font;
            Area = area;
        }
        public string Text { get; set; }
        public Font Font { get; set; }
        public Rectangle Area { get; set; }
        public bool Completed { get; set; }
    }

    public class DrawItemList : List<DrawItem>, IDisposable
    {
        public DrawItem[] GetItems() { return ToArray(); }
        public void Undo() { if (Count > 0) RemoveAt(Count - 1); }
        public void Dispose() { Clear(); }
    }

    internal static class NativeMethods
    {
        public enum RasterOperation : uint { SRCCOPY = 0x00CC0020 }

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, RasterOperation rop);

        /// <summary>The area the mouse is kept in (the selection while a shape is drawn, the whole window after).</summary>
        public struct ScreenCapture
        {
            public ScreenCapture(Rectangle bounds) { Bounds = bounds; }
            public Rectangle Bounds;
        }

        public static void ClipCursor(ref ScreenCapture capture)
        {
            Cursor.Clip = capture.Bounds;
        }
    }
}

namespace WCClient.Controls.CaptureImage.SelectionHandles
{
    /// <summary>The eight handles and the inside of the selection; None = no drag, HitNothing = nothing under the mouse.</summary>
    public enum HandlePosition { None, HitNothing, leftup, rightup, leftdown, rightdown, upMiddle, downMiddle, leftMiddle, rightMiddle, inRect }
}
