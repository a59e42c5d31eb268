/*
 * Holds static, non-inlined forwarding helpers that take loosely typed object arguments. Each
 * casts its arguments to the concrete WinForms, GDI+, string, IO or project type and performs a
 * single call or property access. Each Raise* helper pairs with a private CallBase* instance
 * method, so static code can reach the protected base Form handler for a given CaptureImageTool.
 * Reference-type results come back as object, so callers must cast them again. A wrong argument
 * type fails at the cast with InvalidCastException, and none of these helpers keep state of their
 * own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using ScreenShot.Code;

namespace ScreenShot.CaptureImage
{
	public partial class CaptureImageTool : Form
	{
		/// <summary>
		/// NoInlining keeps each helper a separate call frame rather than letting the JIT fold it
		/// into the caller; this one only reads ColorSelector.FontSize.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetColorSelectorFontSize(object e) => ((ColorSelector)e).FontSize;

		/// <summary>
		/// base.OnLoad can only be written inside instance code of a derived class, so the static
		/// helper goes through CallBaseOnLoad; the base call is non-virtual and bypasses any OnLoad
		/// override CaptureImageTool itself declares.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RaiseFormLoad(object e, object g) => ((CaptureImageTool)e).CallBaseOnLoad((EventArgs)g);

		/// <summary>
		/// Private, so only RaiseFormLoad reaches it; the same pairing repeats for mouse, key,
		/// paint and closing handlers below.
		/// </summary>
		private void CallBaseOnLoad(EventArgs e) => base.OnLoad(e);

		/// <summary>
		/// Argument order is tooltip, then target control, then the tip text.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetControlToolTip(object e, object g, object o) => ((ToolTip)e).SetToolTip((Control)g, (string)o);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RaiseMouseEnter(object e, object g) => ((CaptureImageTool)e).CallBaseOnMouseEnter((EventArgs)g);

		private void CallBaseOnMouseEnter(EventArgs e) => base.OnMouseEnter(e);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetControlCursor(object e, object g) => ((Control)e).Cursor = (Cursor)g;

		/// <summary>
		/// Runs Form.OnMouseDown, which raises the MouseDown event to its subscribers without
		/// running any override on this class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RaiseMouseDown(object e, object g) => ((CaptureImageTool)e).CallBaseOnMouseDown((MouseEventArgs)g);

		private void CallBaseOnMouseDown(MouseEventArgs e) => base.OnMouseDown(e);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsControlVisible(object e) => ((Control)e).Visible;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Point GetMouseLocation(object e) => ((MouseEventArgs)e).Location;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static MouseButtons GetMouseButton(object e) => ((MouseEventArgs)e).Button;

		/// <summary>
		/// Text comes back as object; callers must cast it to string before string helpers such as
		/// IsEmptyText or SubstringOf.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetControlText(object e) => ((Control)e).Text;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetControlFont(object e) => ((Control)e).Font;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Color GetControlForeColor(object e) => ((Control)e).ForeColor;

		/// <summary>
		/// Returns the int from zY6e1VSnBm on the DrawObjectCollection unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int InvokeHostCount(object e) => ((CaptureOverlay.DrawObjectCollection)e).zY6e1VSnBm();

		/// <summary>
		/// Returns the HitTestKind.DrawOperation that mQ7e73vDHt yields for the StrokeStyle.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static HitTestKind.DrawOperation GetHostResult(object e) => ((StrokeStyles.StrokeStyle)e).mQ7e73vDHt();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetHostValue(object e) => ((StrokeStyles.StrokeStyle)e).BYVeoNq9Nq();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool CheckSelectionFlag(object e) => ((AnnotationModel.TextAnnotation)e).jdFLkpwNJq();

		/// <summary>
		/// True for both null and ""; a non-null argument that is not a string throws at the cast
		/// instead of returning false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsEmptyText(object e)
		{
			return string.IsNullOrEmpty((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool CheckHostReady(object e) => ((CaptureOverlay.DrawObjectCollection)e).LHRetIEKDR();

		/// <summary>
		/// Passes the color straight to BDKeBeeSlv on the StrokeStyle; Color is a struct, so the
		/// callee gets its own copy.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ApplyHostColor(object e, Color g) => ((StrokeStyles.StrokeStyle)e).BDKeBeeSlv(g);

		/// <summary>
		/// The object argument must be a Font or null, or the cast throws before agxLP9b451 runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ApplySelectionFont(object e, object g) => ((AnnotationModel.TextAnnotation)e).agxLP9b451((Font)g);

		/// <summary>
		/// The object argument must be a string or null before dV2L7YIRaS is reached.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ApplySelectionText(object e, object g) => ((AnnotationModel.TextAnnotation)e).dV2L7YIRaS((string)g);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ApplySelectionFlag(object e, bool g) => ((AnnotationModel.TextAnnotation)e).dThLcjWysx(g);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RaiseMouseMove(object e, object g) => ((CaptureImageTool)e).CallBaseOnMouseMove((MouseEventArgs)g);

		private void CallBaseOnMouseMove(MouseEventArgs e) => base.OnMouseMove(e);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RaiseKeyDown(object e, object g) => ((CaptureImageTool)e).CallBaseOnKeyDown((KeyEventArgs)g);

		private void CallBaseOnKeyDown(KeyEventArgs e) => base.OnKeyDown(e);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Keys GetKeyData(object e) => ((KeyEventArgs)e).KeyData;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetExitCode() {
			return Environment.ExitCode;
		}

		/// <summary>
		/// Environment.Exit ends the process directly rather than through the message loop, so
		/// nothing after this call in the caller runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ExitApplication(int e) {
			Environment.Exit(e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RaiseMouseUp(object e, object g) => ((CaptureImageTool)e).CallBaseOnMouseUp((MouseEventArgs)g);

		private void CallBaseOnMouseUp(MouseEventArgs e) => base.OnMouseUp(e);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RunHostAction(object e) => ((CaptureOverlay.DrawObjectCollection)e).EY7eK48oKN();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RaiseMouseDoubleClick(object e, object g) => ((CaptureImageTool)e).CallBaseOnMouseDoubleClick((MouseEventArgs)g);

		private void CallBaseOnMouseDoubleClick(MouseEventArgs e) => base.OnMouseDoubleClick(e);

		/// <summary>
		/// The Config values are returned as object; callers cast them to string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetHostAppName() {
			return Config.HostAppName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetHostAppTitle() {
			return Config.HostAppTitle;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetImagePath() {
			return Config.ImagePath;
		}

		/// <summary>
		/// Directory.Exists returns false instead of throwing for null, empty or unreachable paths,
		/// so false does not distinguish those cases.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool DirectoryExists(object e) {
			return Directory.Exists((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Guid CreateNewGuid() {
			// Yields a new random Guid on every call.
			return Guid.NewGuid();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object DecodeHostValue(int e) {
			// Forwards the int unchanged to Conversion.ValueConverter.Y0rCKFOGoQ and returns its
			// result as object.
			return Conversion.ValueConverter.Y0rCKFOGoQ(e);
		}

		/// <summary>
		/// Start index g and length o; throws ArgumentOutOfRangeException when g + o exceeds the
		/// length, e.g. "shot.PNG" with (0, 4) gives "shot" but (5, 4) throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object SubstringOf(object e, int g, int o) => ((string)e).Substring(g, o);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatText(object e, object g) {
			// string.Concat treats a null part as empty, so ConcatText(null, "x") returns "x".
			return string.Concat((string)e, (string)g);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CombinePath(object e, object g) {
			// If g is already rooted, Path.Combine ignores e; combining "C:\\img" with "a.jpg"
			// gives "C:\\img\\a.jpg".
			return Path.Combine((string)e, (string)g);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetJpegFormat() {
			return ImageFormat.Jpeg;
		}

		/// <summary>
		/// Image.Save writes to path g in format o, replacing any existing file, and throws if the
		/// folder is missing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SaveImage(object e, object g, object o) => ((Image)e).Save((string)g, (ImageFormat)o);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDefaultEncoding() {
			// Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on .NET
			// Core, so byte output from EncodeTextToBytes depends on the runtime.
			return Encoding.Default;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object EncodeTextToBytes(object e, object g) => ((Encoding)e).GetBytes((string)g);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static IntPtr ToIntPointer(int e) {
			// Sign-extends the int, so -1 becomes an IntPtr of -1 on 64-bit as well.
			return (IntPtr)e;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void WriteLog(object e) {
			LogHelper.Log((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RaisePaint(object e, object g) => ((CaptureImageTool)e).CallBaseOnPaint((PaintEventArgs)g);

		private void CallBaseOnPaint(PaintEventArgs e) => base.OnPaint(e);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AreRectanglesEqual(Rectangle e, Rectangle g) {
			// Rectangle equality compares X, Y, Width and Height; two empty rectangles at
			// different positions are not equal.
			return e == g;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPaintGraphics(object e) => ((PaintEventArgs)e).Graphics;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetSmoothingMode(object e, System.Drawing.Drawing2D.SmoothingMode g) => ((Graphics)e).SmoothingMode = g;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Color GetNormalBackColor(object e) => ((CaptureImageToolColorTable)e).BackColorNormal;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Color MakeColorWithAlpha(int e, Color g) {
			// Keeps the RGB of g and replaces only its alpha; e must be 0 to 255 or Color.FromArgb
			// throws, e.g. 128 with White gives half-transparent white.
			return Color.FromArgb(e, g);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void FillRectangleWithBrush(object e, object g, Rectangle o) => ((Graphics)e).FillRectangle((Brush)g, o);

		/// <summary>
		/// Works for any IDisposable such as the pens, brushes and Graphics created elsewhere; the
		/// object must not be used afterwards.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ReleaseResource(object e) => ((IDisposable)e).Dispose();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Color GetBorderColor(object e) => ((CaptureImageToolColorTable)e).BorderColor;

		/// <summary>
		/// With a one-pixel pen, DrawRectangle covers Width + 1 by Height + 1 pixels, so
		/// Rectangle(0, 0, 10, 10) touches column and row 10.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DrawBorderRectangle(object e, object g, Rectangle o) => ((Graphics)e).DrawRectangle((Pen)g, o);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Color GetPressedBackColor(object e) => ((CaptureImageToolColorTable)e).BackColorPressed;

		/// <summary>
		/// Form.OnClosing raises the Closing event, whose handlers can set Cancel on the
		/// CancelEventArgs to keep the form open.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RaiseClosing(object e, object g) => ((CaptureImageTool)e).CallBaseOnClosing((CancelEventArgs)g);

		private void CallBaseOnClosing(CancelEventArgs e) => base.OnClosing(e);

		/// <summary>
		/// Empties the map from DrawObject to Rectangle.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ClearRectangleCache(object e) => ((Dictionary<CaptureHandles.DrawObject, Rectangle>)e).Clear();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DisposeHostHandle(object e) => ((CaptureOverlay.DrawObjectCollection)e).Dispose();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ClearPointList(object e) => ((List<Point>)e).Clear();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object FormatText(object e, object g, object o) {
			// The format string may use only {0} and {1}; a higher placeholder makes string.Format
			// throw FormatException.
			return string.Format((string)e, g, o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Size MeasureTextSize(object e, object g) {
			// TextRenderer measures with GDI, matching DrawTextWithFont; sizes from
			// Graphics.DrawString can differ slightly.
			return TextRenderer.MeasureText((string)e, (Font)g);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Rectangle GetScreenBounds(object e) {
			// Returns the bounds of the screen that holds the largest part of the control, in
			// screen coordinates.
			return Screen.GetBounds((Control)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetBlackBrush() {
			return Brushes.Black;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Color GetWhiteColor() {
			return Color.White;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DrawTextWithFont(object e, object g, object o, Rectangle s, Color x) {
			TextRenderer.DrawText((IDeviceContext)e, (string)g, (Font)o, s, x);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Rectangle CreateRectangleFromBounds(int e, int g, int o, int s) {
			// Builds from edges, not size: (10, 20, 50, 60) gives X 10, Y 20, Width 40, Height 40.
			return Rectangle.FromLTRB(e, g, o, s);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DrawEllipseOutline(object e, object g, Rectangle o) => ((Graphics)e).DrawEllipse((Pen)g, o);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetPenEndCap(object e, System.Drawing.Drawing2D.LineCap g) => ((Pen)e).EndCap = g;

		/// <summary>
		/// Assigning CustomEndCap also sets the pen's EndCap to Custom, overriding an earlier
		/// SetPenEndCap.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetPenCustomEndCap(object e, object g) => ((Pen)e).CustomEndCap = (System.Drawing.Drawing2D.CustomLineCap)g;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DrawLineSegment(object e, object g, Point o, Point s) => ((Graphics)e).DrawLine((Pen)g, o, s);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetPenDashStyle(object e, System.Drawing.Drawing2D.DashStyle g) => ((Pen)e).DashStyle = g;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetPenDashCap(object e, System.Drawing.Drawing2D.DashCap g) => ((Pen)e).DashCap = g;

		/// <summary>
		/// RuntimeHelpers.InitializeArray copies static data named by the field handle into the
		/// pre-sized array e; the array length and element type must match that data.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeArrayFromHandle(object e, RuntimeFieldHandle g) {
			System.Runtime.CompilerServices.RuntimeHelpers.InitializeArray((Array)e, g);
		}

		/// <summary>
		/// Dash lengths are in multiples of the pen width, and setting DashPattern switches
		/// DashStyle to Custom.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetPenDashPattern(object e, object g) => ((Pen)e).DashPattern = (float[])g;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetPointCount(object e) => ((List<Point>)e).Count;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPointArray(object e) => ((List<Point>)e).ToArray();

		/// <summary>
		/// Graphics.DrawLines throws ArgumentException for fewer than two points, so a
		/// GetPointCount below two means this call would fail.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DrawPolyline(object e, object g, object o) => ((Graphics)e).DrawLines((Pen)g, (Point[])o);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Color GetHostColor(object e) => ((StrokeStyles.StrokeStyle)e).JdhePKaA3q();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSelectionValue(object e) => ((AnnotationModel.TextAnnotation)e).JUrLQLWybJ();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Rectangle GetSelectionBounds(object e) => ((AnnotationModel.TextAnnotation)e).EU1LSli65t();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSelectionImage(object e) => ((AnnotationModel.TextAnnotation)e).f5lLOu9Tdp();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RectangleF ToRectangleF(Rectangle e) {
			// The implicit Rectangle to RectangleF conversion is exact for every int value.
			return e;
		}

		/// <summary>
		/// DrawString wraps text at the rectangle's width and clips what does not fit.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DrawTextInRectangle(object e, object g, object o, object s, RectangleF x) => ((Graphics)e).DrawString((string)g, (Font)o, (Brush)s, x);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetControlWidth(object e) => ((Control)e).Width;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetControlHeight(object e) => ((Control)e).Height;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateGraphicsFromImage(object e) {
			// The returned Graphics draws into the image itself and must be disposed, e.g. through
			// DisposeGraphics.
			return Graphics.FromImage((Image)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetInterpolationMode(object e, System.Drawing.Drawing2D.InterpolationMode g) => ((Graphics)e).InterpolationMode = g;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetBackgroundImage(object e) => ((Control)e).BackgroundImage;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DrawImageAtPoint(object e, object g, Point o) => ((Graphics)e).DrawImage((Image)g, o);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void FlushGraphics(object e) => ((Graphics)e).Flush();

		/// <summary>
		/// Copies only the source region x of the image to point (o, s), interpreting x in unit y,
		/// without scaling.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DrawImageRegion(object e, object g, int o, int s, Rectangle x, GraphicsUnit y) => ((Graphics)e).DrawImage((Image)g, o, s, x, y);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DisposeGraphics(object e) => ((Graphics)e).Dispose();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetControlForeColor(object e, Color g) => ((Control)e).ForeColor = g;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ResetColorSelector(object e) => ((ColorSelector)e).Reset();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ApplyFontStyleChange(object e) => ((ColorSelector)e).ChangeToFontStyle();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DialogResult ShowCommonDialog(object e) => ((CommonDialog)e).ShowDialog();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDialogFileName(object e) => ((FileDialog)e).FileName;

		/// <summary>
		/// Returns -1 when the character is absent; for "shot.PNG" and '.' it returns 4, and
		/// SubstringOf(4, 8 - 4) then yields ".PNG".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int FindLastCharIndex(object e, char g) => ((string)e).LastIndexOf(g);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetTextLength(object e) => ((string)e).Length;

		/// <summary>
		/// ToLower uses the current culture, so ".PNG" becomes ".png" but results can vary for some
		/// letters under other cultures.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToLowerText(object e) => ((string)e).ToLower();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetBmpFormat() {
			return ImageFormat.Bmp;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void WriteConsoleLine(object e) {
			Console.WriteLine((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AreTextsEqual(object e, object g) {
			// Ordinal value comparison; two nulls compare equal and null never equals "".
			return (string)e == (string)g;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPngFormat() {
			return ImageFormat.Png;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetGifFormat() {
			return ImageFormat.Gif;
		}

		/// <summary>
		/// Owner is null for a form that has no owner.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetOwnerForm(object e) => ((Form)e).Owner;

		/// <summary>
		/// SetStyle is protected, so the static helper casts to CaptureImageTool, where access to
		/// it is allowed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetControlStyle(object e, ControlStyles g, bool o) => ((CaptureImageTool)e).SetStyle(g, o);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetControlVisible(object e, bool g) => ((Control)e).Visible = g;
	}
}
