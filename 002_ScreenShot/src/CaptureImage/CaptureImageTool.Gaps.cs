global using WCClient.Controls.CaptureImage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ScreenShot.CaptureImage
{
    /// <summary>
    /// Members the built CaptureImageTool files call and no file defines, written from their callers. The
    /// six one-line helpers at the end are brought in from CaptureImageTool.5.cs (not built) with their lines.
    /// </summary>
    public partial class CaptureImageTool
    {
        // hidden strings: answered by a placeholder made from the id
        private static string GetString(int id) { return "#" + id; }

        // designer helpers of InitializeComponent
        private static void ApplyResources(ComponentResourceManager rm, object value, string name) { rm.ApplyResources(value, name); }
        private static void SetControlName(Control c, string name) { c.Name = name; }
        private static void SetItemName(ToolStripItem item, string name) { item.Name = name; }
        private static void SetFormName(Form f, string name) { f.Name = name; }
        private static Control.ControlCollection GetControls(Control c) { return c.Controls; }
        private static void AddControl(Control.ControlCollection controls, Control c) { controls.Add(c); }
        private static void SetPanelBorderStyle(Panel p, BorderStyle style) { p.BorderStyle = style; }
        private static void SetTextBoxBorderStyle(TextBox t, BorderStyle style) { t.BorderStyle = style; }
        // the property is not named by the caller; the value is a hidden string, so it is shown as the title
        private static void SetSaveDialogProperty(SaveFileDialog d, string value) { d.Title = value; }
        private static void SetControlOption(Control c, bool value) { c.TabStop = value; }
        private static void SetImageScalingSize(ToolStrip menu, Size size) { menu.ImageScalingSize = size; }
        private static ToolStripItemCollection GetMenuItems(ToolStrip menu) { return menu.Items; }
        private static void AddMenuItems(ToolStripItemCollection items, ToolStripItem[] list) { items.AddRange(list); }
        private static void SuspendMenuLayout(Control c) { c.SuspendLayout(); }
        private static void SuspendFormLayout(Control c) { c.SuspendLayout(); }
        private static void ResumeMenuLayout(Control c, bool layout) { c.ResumeLayout(layout); }
        private static void ResumeFormLayout(Control c, bool layout) { c.ResumeLayout(layout); }
        private static void PerformFormLayout(Control c) { c.PerformLayout(); }
        private static void SetAutoScaleMode(ContainerControl c, AutoScaleMode mode) { c.AutoScaleMode = mode; }
        private static void AddLoadHandler(Form f, EventHandler handler) { f.Load += handler; }
        private static void DisposeComponent(IContainer c) { c.Dispose(); }
        private static void DisposeBase(CaptureImageTool f, bool disposing) { f.CallBaseDispose(disposing); }
        private void CallBaseDispose(bool disposing) { base.Dispose(disposing); }

        // control helpers
        private static Rectangle GetControlBounds(Control c) { return c.Bounds; }
        private static DrawToolsDockStyle GetDockStyle(DrawToolsControl t) { return t.DockStyle; }
        private static void SetControlLocation(Control c, Point p) { c.Location = p; }
        private static void RefreshControl(Control c) { c.Refresh(); }
        private static void SetControlBounds(Control c, Rectangle r) { c.Bounds = r; }
        private static void SetControlText(Control c, string text) { c.Text = text; }
        private static void SetControlFont(Control c, Font f) { c.Font = f; }
        private static FontFamily GetFontFamily(object font) { return ((Font)font).FontFamily; }
        private static void FocusControl(Control c) { c.Focus(); }
        private static object GetFormFont(Form f) { return f.Font; }
        private static Rectangle GetClientBounds(Control c) { return c.ClientRectangle; }
        private static int GetColorIndex(object selector) { return ((ColorSelector)selector).FontSize; }
        private static Brush GetSizeLabelBrush() { return Brushes.Black; }
        private static Color GetSizeLabelColor() { return Color.White; }
        private Image GetScreenImage() { return RenderScaledImage(); }

        // start and exit
        private static Process GetCurrentProcess() { return Process.GetCurrentProcess(); }
        private static object GetProcessName(Process p) { return p.ProcessName; }
        private static object GetProcessesByName(string name) { return Process.GetProcessesByName(name); }
        private object GetCurrentInstance() { return this; }
        private static void CloseInstance(object form) { ((Form)form).Close(); }
        private static int GetExitTarget() { return Environment.ExitCode; }
        private static void ExitTool(int code) { Environment.Exit(code); }
        private void CloseCapture() { this.Close(); }

        // selection
        private static Rectangle CreateRectangle(int x1, int y1, int x2, int y2) { return Rectangle.FromLTRB(x1, y1, x2, y2); }

        private static Rectangle NormalizeRectangle(Rectangle r)
        {
            return Rectangle.FromLTRB(Math.Min(r.Left, r.Right), Math.Min(r.Top, r.Bottom), Math.Max(r.Left, r.Right), Math.Max(r.Top, r.Bottom));
        }

        private Rectangle GetRectangleTo(Point p) { return NormalizeRectangle(CreateRectangle(mouseDownPoint.X, mouseDownPoint.Y, p.X, p.Y)); }
        private Rectangle CalculateSelection(Point p) { return GetRectangleTo(p); }
        private void HandleSelectionDoubleClick() { ResetSelection(); }

        /// <summary>Builds the eight handle squares around the selection and shows the tools for it.</summary>
        private void UpdateHandleRects()
        {
            Rectangle r = GetSelectionRectangle();
            Dictionary<CaptureHandles.DrawObject, Rectangle> d = GetObjectBounds();
            d.Clear();
            int mx = r.X + r.Width / 2, my = r.Y + r.Height / 2;
            d.Add(CaptureHandles.DrawObject.LeftTop, new Rectangle(r.Left - 2, r.Top - 2, 5, 5));
            d.Add(CaptureHandles.DrawObject.Top, new Rectangle(mx - 2, r.Top - 2, 5, 5));
            d.Add(CaptureHandles.DrawObject.RightTop, new Rectangle(r.Right - 2, r.Top - 2, 5, 5));
            d.Add(CaptureHandles.DrawObject.Left, new Rectangle(r.Left - 2, my - 2, 5, 5));
            d.Add(CaptureHandles.DrawObject.Right, new Rectangle(r.Right - 2, my - 2, 5, 5));
            d.Add(CaptureHandles.DrawObject.LeftBottom, new Rectangle(r.Left - 2, r.Bottom - 2, 5, 5));
            d.Add(CaptureHandles.DrawObject.Bottom, new Rectangle(mx - 2, r.Bottom - 2, 5, 5));
            d.Add(CaptureHandles.DrawObject.RightBottom, new Rectangle(r.Right - 2, r.Bottom - 2, 5, 5));
            UpdateSelectionTools();
        }

        /// <summary>Puts the tool bar below the selection (or above it, or inside its bottom) once it is fixed.</summary>
        private void UpdateSelectionTools()
        {
            if (!GetDrawingEnabled())
                return;
            Rectangle r = GetSelectionRectangle();
            int x = Math.Max(0, r.Right - drawTools.Width);
            if (r.Bottom + drawTools.Height + 2 <= ClientRectangle.Bottom)
            {
                drawTools.DockStyle = DrawToolsDockStyle.Bottom;
                drawTools.Location = new Point(x, r.Bottom + 2);
            }
            else if (r.Top - drawTools.Height - 2 >= 0)
            {
                drawTools.DockStyle = DrawToolsDockStyle.Top;
                drawTools.Location = new Point(x, r.Top - drawTools.Height - 2);
            }
            else
            {
                drawTools.DockStyle = DrawToolsDockStyle.BottomUp;
                drawTools.Location = new Point(x, r.Bottom - drawTools.Height - 2);
            }
            drawTools.Visible = true;
        }

        /// <summary>Sets the handle under the point (Move inside the selection) and its cursor.</summary>
        private void UpdateCursor(Point p)
        {
            SetSelectedObject(CaptureHandles.DrawObject.None);
            foreach (KeyValuePair<CaptureHandles.DrawObject, Rectangle> h in GetObjectBounds())
                if (h.Value.Contains(p)) { SetSelectedObject(h.Key); break; }
            if (GetSelectedObject() == CaptureHandles.DrawObject.None && GetSelectionRectangle().Contains(p))
                SetSelectedObject(CaptureHandles.DrawObject.Move);
            switch (GetSelectedObject())
            {
                case CaptureHandles.DrawObject.Top: case CaptureHandles.DrawObject.Bottom: this.Cursor = Cursors.SizeNS; break;
                case CaptureHandles.DrawObject.Left: case CaptureHandles.DrawObject.Right: this.Cursor = Cursors.SizeWE; break;
                case CaptureHandles.DrawObject.LeftTop: case CaptureHandles.DrawObject.RightBottom: this.Cursor = Cursors.SizeNWSE; break;
                case CaptureHandles.DrawObject.RightTop: case CaptureHandles.DrawObject.LeftBottom: this.Cursor = Cursors.SizeNESW; break;
                case CaptureHandles.DrawObject.Move: this.Cursor = Cursors.SizeAll; break;
                default: this.Cursor = this.SelectCursor; break;
            }
        }

        private void StartMove()
        {
            previousRectangle = GetSelectionRectangle();
            drawTools.Visible = false;
        }

        /// <summary>Moves or resizes the selection from where the drag started by the mouse's offset.</summary>
        private void MoveSelectedObject(Point p)
        {
            Rectangle r = previousRectangle;
            int dx = p.X - mouseDownPoint.X, dy = p.Y - mouseDownPoint.Y;
            int l = r.Left, t = r.Top, rt = r.Right, b = r.Bottom;
            switch (GetSelectedObject())
            {
                case CaptureHandles.DrawObject.Move: l += dx; rt += dx; t += dy; b += dy; break;
                case CaptureHandles.DrawObject.Left: l += dx; break;
                case CaptureHandles.DrawObject.Right: rt += dx; break;
                case CaptureHandles.DrawObject.Top: t += dy; break;
                case CaptureHandles.DrawObject.Bottom: b += dy; break;
                case CaptureHandles.DrawObject.LeftTop: l += dx; t += dy; break;
                case CaptureHandles.DrawObject.RightTop: rt += dx; t += dy; break;
                case CaptureHandles.DrawObject.LeftBottom: l += dx; b += dy; break;
                case CaptureHandles.DrawObject.RightBottom: rt += dx; b += dy; break;
            }
            SetSelectionRectangle(NormalizeRectangle(CreateRectangle(l, t, rt, b)));
        }

        private void ResetDrawing()
        {
            drawTools.Visible = false;
            drawTools.Reset();
            UpdateColorSelectorVisibility();
            GetPathPoints().Clear();
        }

        private void ResetSelection()
        {
            ResetDrawing();
            ResetTextInput();
            GetObjectList().Clear();
            GetObjectBounds().Clear();
            SetSelectedObject(CaptureHandles.DrawObject.None);
            SetSelectionRectangle(Rectangle.Empty);
            SetDrawingEnabled(false);
            this.Invalidate();
        }

        // marks
        private List<Point> GetLinePoints() { return GetPathPoints(); }
        private static Point[] ToPointArray(List<Point> points) { return points.ToArray(); }
        private static void ClearPoints(List<Point> points) { points.Clear(); }
        private static void AddDrawObject(CaptureOverlay.DrawObjectCollection list, HitTestKind.DrawOperation op, Color color, object data)
        {
            list.Add(new StrokeStyles.StrokeStyle { Operation = op, Color = color, Annotation = data });
        }
        private static int GetObjectCount(CaptureOverlay.DrawObjectCollection list) { return list.Count; }
        private static HitTestKind.DrawOperation GetOperation(StrokeStyles.StrokeStyle o) { return o.Operation; }
        private static object GetModel(StrokeStyles.StrokeStyle o) { return o.Annotation; }
        private static bool IsEmptyAnnotation(AnnotationModel.TextAnnotation a) { return a.IsCommitted; }
        private static void RemoveLastObject(CaptureOverlay.DrawObjectCollection list) { list.RemoveLast(); }
        private static void SetObjectColor(StrokeStyles.StrokeStyle o, Color c) { o.Color = c; }
        private static void SetAnnotationFont(AnnotationModel.TextAnnotation a, Font f) { a.Font = f; }
        private static void SetAnnotationText(AnnotationModel.TextAnnotation a, string text) { a.Text = text; }
        private static void SetAnnotationState(AnnotationModel.TextAnnotation a, bool committed) { a.IsCommitted = committed; }

        private void DrawShapes(Graphics g)
        {
            foreach (StrokeStyles.StrokeStyle o in GetObjectList())
                DrawMark(g, o.Operation, o.Color, o.Annotation);
        }

        /// <summary>The mark being drawn, from the press point to the mouse.</summary>
        private void DrawPreview(Graphics g, Point p)
        {
            if (!isDragging || !GetSelectionRectangle().Contains(mouseDownPoint))
                return;
            Rectangle r = NormalizeRectangle(CreateRectangle(mouseDownPoint.X, mouseDownPoint.Y, p.X, p.Y));
            switch (GetDrawStyle())
            {
                case DrawStyle.Rectangle: case DrawStyle.Text: DrawMark(g, HitTestKind.DrawOperation.Rectangle, GetSelectedColor(), r); break;
                case DrawStyle.Ellipse: DrawMark(g, HitTestKind.DrawOperation.Ellipse, GetSelectedColor(), r); break;
                case DrawStyle.Arrow: DrawMark(g, HitTestKind.DrawOperation.Arrow, GetSelectedColor(), new Point[] { mouseDownPoint, p }); break;
                case DrawStyle.Line: DrawMark(g, HitTestKind.DrawOperation.Line, GetSelectedColor(), GetPathPoints().ToArray()); break;
            }
        }

        private static void DrawMark(Graphics g, HitTestKind.DrawOperation op, Color color, object data)
        {
            using (Pen pen = new Pen(color, 2))
            {
                switch (op)
                {
                    case HitTestKind.DrawOperation.Rectangle: g.DrawRectangle(pen, (Rectangle)data); break;
                    case HitTestKind.DrawOperation.Ellipse: g.DrawEllipse(pen, (Rectangle)data); break;
                    case HitTestKind.DrawOperation.Arrow:
                        Point[] a = (Point[])data;
                        pen.CustomEndCap = new AdjustableArrowCap(4, 4);
                        g.DrawLine(pen, a[0], a[1]);
                        break;
                    case HitTestKind.DrawOperation.Line:
                        Point[] l = (Point[])data;
                        if (l.Length > 1) g.DrawLines(pen, l);
                        break;
                    case HitTestKind.DrawOperation.Text:
                        AnnotationModel.TextAnnotation t = (AnnotationModel.TextAnnotation)data;
                        if (t.IsCommitted)
                            using (SolidBrush brush = new SolidBrush(color))
                                g.DrawString(t.Text, t.Font, brush, t.Bounds);
                        break;
                }
            }
        }

        // brought in from CaptureImageTool.5.cs
		internal static bool IsControlVisible(object e) => ((Control)e).Visible;
		internal static object GetControlFont(object e) => ((Control)e).Font;
		internal static int GetPointCount(object e) => ((List<Point>)e).Count;
		internal static int GetControlHeight(object e) => ((Control)e).Height;
		internal static void SetControlForeColor(object e, Color g) => ((Control)e).ForeColor = g;
		internal static void SetControlVisible(object e, bool g) => ((Control)e).Visible = g;
    }

    /// <summary>The data WM_COPYDATA carries (written from SendCaptureToWindow).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }
}

namespace ScreenShot.CaptureImage.CaptureHandles
{
    /// <summary>What a press on the selection drags: a handle, the whole selection (Move), or nothing.</summary>
    public enum DrawObject { None, LeftTop, Top, RightTop, Left, Right, LeftBottom, Bottom, RightBottom, Move }
}

namespace ScreenShot.CaptureImage.HitTestKind
{
    public enum DrawOperation { Rectangle, Ellipse, Arrow, Text, Line }
}

namespace ScreenShot.CaptureImage.AnnotationModel
{
    /// <summary>A text mark: its text box area, text and font; committed once the text box is left.</summary>
    public class TextAnnotation
    {
        public TextAnnotation(string text, System.Drawing.Font font, System.Drawing.Rectangle bounds)
        {
            Text = text;
            Font = font;
            Bounds = bounds;
        }
        public string Text { get; set; }
        public System.Drawing.Font Font { get; set; }
        public System.Drawing.Rectangle Bounds { get; set; }
        public bool IsCommitted { get; set; }
    }
}

namespace ScreenShot.CaptureImage.StrokeStyles
{
    /// <summary>One mark on the capture: its kind, colour and data (Rectangle, Point[] or TextAnnotation).</summary>
    public class StrokeStyle
    {
        public HitTestKind.DrawOperation Operation { get; set; }
        public System.Drawing.Color Color { get; set; }
        public object Annotation { get; set; }
    }
}

namespace ScreenShot.CaptureImage.CaptureOverlay
{
    /// <summary>The marks in the order drawn.</summary>
    public class DrawObjectCollection : System.Collections.Generic.List<StrokeStyles.StrokeStyle>, System.IDisposable
    {
        public StrokeStyles.StrokeStyle[] GetItems() { return ToArray(); }
        public void RemoveLast() { if (Count > 0) RemoveAt(Count - 1); }
        public void Dispose() { Clear(); }
    }
}

namespace ScreenShot.CaptureImage.SelectionSupport
{
    /// <summary>Written from ApplySelectionMode: the mouse is kept inside the given rectangle (the selection while a mark is drawn, the whole window after).</summary>
    public static class SelectionHelper
    {
        public struct SelectionState
        {
            public SelectionState(System.Drawing.Rectangle bounds) { Bounds = bounds; }
            public System.Drawing.Rectangle Bounds;
        }

        public static void Apply(ref SelectionState state)
        {
            System.Windows.Forms.Cursor.Clip = state.Bounds;
        }
    }
}

namespace ScreenShot.CaptureImage.CursorSupport
{
    /// <summary>The tool's cursors (no cursor resources are in the repository: the system ones).</summary>
    public static class CursorResources
    {
        public static object SelectCursor { get { return System.Windows.Forms.Cursors.Default; } }
        public static object DrawCursor { get { return System.Windows.Forms.Cursors.Cross; } }
    }
}

namespace ScreenShot.CaptureImage.WarmupSupport
{
    /// <summary>The start-up call of the static constructor; nothing is left to prepare, so it does nothing.</summary>
    public static class TypeWarmer
    {
        public static void Warmup() { }
    }
}
