/*
 * Positions the annotation helpers, records finished drawing strokes and builds the capture
 * window's controls. Mouse handling supplies mouseDownPoint and currentPoint. FinishDrawing adds a
 * rectangle, ellipse, arrow, text or polyline object to the shared object list, but only when the
 * press began inside the selection rectangle. The Load handler wired up in InitializeComponent
 * loads the select and draw cursors.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ScreenShot.CaptureImage
{
	public partial class CaptureImageTool : Form
	{
		/// <summary>
		/// For Top and BottomUp docking, the color selector goes 2 pixels above the tool strip; for
		/// Bottom, it goes 2 pixels below. For example, a strip at Y=300 and a 30-pixel selector
		/// give Y=268. Any other dock style leaves the selector at (0,0).
		/// </summary>
		private void PositionColorSelector()
		{
			int x = 0;
			int y = 0;
			Rectangle rectangle = GetControlBounds(this.drawTools);
			DrawToolsDockStyle drawStyle = GetDockStyle(this.drawTools);
			switch (drawStyle)
			{
			case DrawToolsDockStyle.Top:
			case DrawToolsDockStyle.BottomUp:
				x = rectangle.X;
				y = rectangle.Y - GetControlHeight(this.colorSelector) - 2;
				break;
			case DrawToolsDockStyle.Bottom:
				x = rectangle.X;
				y = rectangle.Bottom + 2;
				break;
			}
			SetControlLocation(this.colorSelector, new Point(x, y));
			SetControlVisible(this.colorSelector, true);
		}

		/// <summary>
		/// Hides the color selector only when it is shown, then repaints it.
		/// </summary>
		private void UpdateColorSelectorVisibility()
		{
			bool flag = IsControlVisible(this.colorSelector);
			if (!flag)
			{
				return;
			}
			SetControlVisible(this.colorSelector, false);
			RefreshControl(this.colorSelector);
		}

		private void UpdateTextInput()
		{
			Rectangle selectionRectangle = GetSelectionRectangle();
			// Presses outside the captured region leave the text box untouched.
			if (!selectionRectangle.Contains(this.mouseDownPoint))
			{
				return;
			}
			Rectangle rectangle = NormalizeRectangle(CreateRectangle(this.mouseDownPoint.X, this.mouseDownPoint.Y, this.currentPoint.X, this.currentPoint.Y));
			// Shrinks the box by one pixel on each side so it sits inside the dragged outline;
			// (10,10) 100x50 becomes (11,11) 98x48.
			rectangle.Inflate(-1, -1);
			SetControlBounds(this.textInput, rectangle);
			SetControlText(this.textInput, "");
			SetControlForeColor(this.textInput, GetSelectedColor());
			SetControlFont(this.textInput, new Font(GetFontFamily(GetControlFont(this.textInput)), (float)GetColorIndex()));
			SetControlVisible(this.textInput, true);
			FocusControl(this.textInput);
		}

		private void ResetTextInput()
		{
			SetControlVisible(this.textInput, false);
			SetControlText(this.textInput, string.Empty);
		}

		private void FinishDrawing(Point endPoint)
		{
			Rectangle clientRectangle = GetSelectionRectangle();
			if (!clientRectangle.Contains(this.mouseDownPoint))
			{
				return;
			}
			Color color = GetSelectedColor();
			DrawStyle drawStyle = GetDrawStyle();
			switch (drawStyle)
			{
			case DrawStyle.Rectangle:
				AddDrawObject(GetObjectList(), HitTestKind.DrawOperation.Rectangle, color, NormalizeRectangle(CreateRectangle(this.mouseDownPoint.X, this.mouseDownPoint.Y, endPoint.X, endPoint.Y)));
				return;
			case DrawStyle.Ellipse:
				AddDrawObject(GetObjectList(), HitTestKind.DrawOperation.Ellipse, color, NormalizeRectangle(CreateRectangle(this.mouseDownPoint.X, this.mouseDownPoint.Y, endPoint.X, endPoint.Y)));
				return;
			case DrawStyle.Arrow:
			{
				Point[] p = new Point[]
				{
					this.mouseDownPoint,
					endPoint
				};
				AddDrawObject(GetObjectList(), HitTestKind.DrawOperation.Arrow, color, p);
				return;
			}
			case DrawStyle.Text:
			{
				// The text box is placed for typing first; an empty annotation sized to the drag
				// is then stored.
				this.UpdateTextInput();
				Rectangle rect = NormalizeRectangle(CreateRectangle(this.mouseDownPoint.X, this.mouseDownPoint.Y, endPoint.X, endPoint.Y));
				AnnotationModel.TextAnnotation annotation = new AnnotationModel.TextAnnotation(string.Empty, (Font)GetFormFont(this), rect);
				AddDrawObject(GetObjectList(), HitTestKind.DrawOperation.Text, color, annotation);
				return;
			}
			case DrawStyle.Line:
				// A polyline needs at least two collected points. Its buffer is cleared after the
				// object is added, so the next line starts empty.
				if (GetPointCount(GetLinePoints()) < 2)
				{
					return;
				}
				AddDrawObject(GetObjectList(), HitTestKind.DrawOperation.Line, color, ToPointArray(GetLinePoints()));
				ClearPoints(GetLinePoints());
				return;
			}
		}

		private void ApplySelectionMode(bool flag)
		{
			Rectangle rectangle;
			// True uses the whole client area instead of the current selection.
			if (flag)
			{
				rectangle = GetClientBounds(this);
			}
			else
			{
				rectangle = GetSelectionRectangle();
			}
			SelectionSupport.SelectionHelper.SelectionState selectionState = new SelectionSupport.SelectionHelper.SelectionState(rectangle);
			SelectionSupport.SelectionHelper.Apply(ref selectionState);
		}

		private void OnStartup(object sender, EventArgs e)
		{
			string processName = (string)GetProcessName(GetCurrentProcess());
			Process[] processesByName = (Process[])GetProcessesByName(processName);
			// When another process with the same name is running, this instance closes itself.
			if (processesByName.Length > 1)
			{
				CloseInstance(GetCurrentInstance());
			}
			this.SelectCursor = (Cursor)CursorSupport.CursorResources.SelectCursor;
			this.DrawCursor = (Cursor)CursorSupport.CursorResources.DrawCursor;
		}

		/// <summary>
		/// Runs the type warm-up before building the bold 12-point label font and the shared
		/// resource string.
		/// </summary>
		static CaptureImageTool()
		{
			InitializeEnvironment();
			CaptureImageTool.labelFont = new Font(GetString(1184), 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
			CaptureImageTool.ResourceString = GetString(1218);
		}

		internal static void InitializeEnvironment()
		{
			WarmupSupport.TypeWarmer.Warmup();
		}

		internal static object GetDefaultCursor()
		{
			return Cursors.Default;
		}

		internal static object GetCrossCursor()
		{
			return Cursors.Cross;
		}

		internal static void InvalidateControl(object control)
		{
			((Control)control).Invalidate();
		}

		internal static DrawStyle GetDrawStyle(object drawToolsControl)
		{
			return ((DrawToolsControl)drawToolsControl).DrawStyle;
		}

		internal static Color GetSelectedColor(object selector)
		{
			return ((ColorSelector)selector).SelectedColor;
		}

		protected override void Dispose(bool disposing)
		{
			// The component container is disposed only on explicit disposal; the base form is
			// disposed in every case.
			if (disposing && this.components != null)
			{
				DisposeComponent(this.components);
			}
			DisposeBase(this, disposing);
		}

		/// <summary>
		/// Creates the child controls and context menu while layout is suspended, then applies
		/// resource settings. Menu items are added in the order save, copy, separator, clear,
		/// cancel, separator, exit. Load is hooked to OnStartup before layout resumes.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(CaptureImageTool));
			this.toolTip = new ToolTip(this.components);
			this.textInput = new TextBox();
			this.contextMenu = new ContextMenuStrip(this.components);
			this.saveMenuItem = new ToolStripMenuItem();
			this.copyMenuItem = new ToolStripMenuItem();
			this.firstSeparator = new ToolStripSeparator();
			this.clearMenuItem = new ToolStripMenuItem();
			this.cancelMenuItem = new ToolStripMenuItem();
			this.secondSeparator = new ToolStripSeparator();
			this.exitMenuItem = new ToolStripMenuItem();
			this.saveDialog = new SaveFileDialog();
			this.colorSelector = new ColorSelector();
			this.drawTools = new DrawToolsControl();
			SuspendMenuLayout(this.contextMenu);
			SuspendFormLayout(this);
			SetTextBoxBorderStyle(this.textInput, BorderStyle.None);
			ApplyResources(componentResourceManager, this.textInput, GetString(736));
			SetControlName(this.textInput, GetString(736));
			SetImageScalingSize(this.contextMenu, new Size(20, 20));
			AddMenuItems(GetMenuItems(this.contextMenu), new ToolStripItem[]
			{
				this.saveMenuItem,
				this.copyMenuItem,
				this.firstSeparator,
				this.clearMenuItem,
				this.cancelMenuItem,
				this.secondSeparator,
				this.exitMenuItem
			});
			SetControlName(this.contextMenu, GetString(754));
			ApplyResources(componentResourceManager, this.contextMenu, GetString(754));
			ApplyResources(componentResourceManager, this.saveMenuItem, GetString(790));
			SetItemName(this.saveMenuItem, GetString(790));
			SetItemName(this.copyMenuItem, GetString(818));
			ApplyResources(componentResourceManager, this.copyMenuItem, GetString(818));
			SetItemName(this.firstSeparator, GetString(854));
			ApplyResources(componentResourceManager, this.firstSeparator, GetString(854));
			ApplyResources(componentResourceManager, this.clearMenuItem, GetString(896));
			SetItemName(this.clearMenuItem, GetString(896));
			ApplyResources(componentResourceManager, this.cancelMenuItem, GetString(928));
			SetItemName(this.cancelMenuItem, GetString(928));
			SetItemName(this.secondSeparator, GetString(956));
			ApplyResources(componentResourceManager, this.secondSeparator, GetString(956));
			ApplyResources(componentResourceManager, this.exitMenuItem, GetString(998));
			SetItemName(this.exitMenuItem, GetString(998));
			SetSaveDialogProperty(this.saveDialog, GetString(1026));
			ApplyResources(componentResourceManager, this.saveDialog, GetString(1036));
			SetPanelBorderStyle(this.colorSelector, BorderStyle.FixedSingle);
			ApplyResources(componentResourceManager, this.colorSelector, GetString(1068));
			SetControlName(this.colorSelector, GetString(1068));
			SetPanelBorderStyle(this.drawTools, BorderStyle.FixedSingle);
			ApplyResources(componentResourceManager, this.drawTools, GetString(1098));
			SetControlOption(this.drawTools, false);
			SetControlName(this.drawTools, GetString(1098));
			SetAutoScaleMode(this, AutoScaleMode.None);
			ApplyResources(componentResourceManager, this, GetString(1134));
			AddControl(GetControls(this), this.textInput);
			AddControl(GetControls(this), this.colorSelector);
			AddControl(GetControls(this), this.drawTools);
			SetFormName(this, GetString(1148));
			AddLoadHandler(this, new EventHandler(this.OnStartup));
			ResumeMenuLayout(this.contextMenu, false);
			ResumeFormLayout(this, false);
			PerformFormLayout(this);
		}
	}
}
