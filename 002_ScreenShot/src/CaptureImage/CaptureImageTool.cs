/*
 * A Windows Forms screen-capture form that turns mouse and key input into a selected screen area
 * and annotations drawn inside it. While drawing is off, a left-button drag defines the selection
 * rectangle; once it is on, a press either moves the selected handle object or starts a shape for
 * the current draw style. The mouse handlers share the isDragging flag, mouseDownPoint,
 * currentPoint and pathPoints: a press sets them and each later move reads them. A visible text
 * box takes the next click, which commits or drops the pending text annotation. Escape leaves the
 * tool.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace ScreenShot.CaptureImage
{
	/// <summary>
	/// CaptureImageTool 屏幕截图窗体
	/// </summary>
	public partial class CaptureImageTool : System.Windows.Forms.Form
	{
		#region 成员变量

		/// <summary>
		/// 截屏图片
		/// </summary>
		private System.Drawing.Image capturedImage = null;

		/// <summary>
		/// CaptureImageToolColorTable
		/// </summary>
		private CaptureImageToolColorTable colorTable = null;

		/// <summary>
		/// 选择光标
		/// </summary>
		private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;

		/// <summary>
		/// 绘图光标
		/// </summary>
		private System.Windows.Forms.Cursor drawCursor = System.Windows.Forms.Cursors.Cross;

		/// <summary>
		/// 鼠标点下时的位置
		/// </summary>
		private System.Drawing.Point mouseDownPoint;

		/// <summary>
		/// 定义鼠标移动时的位置
		/// </summary>
		private System.Drawing.Point currentPoint;

		/// <summary>
		/// 是否处于绘图状态
		/// </summary>
		private bool isDragging = false;

		/// <summary>
		/// 选中区域矩形 
		/// </summary>
		private System.Drawing.Rectangle selectionRectangle;

		/// <summary>
		/// 移动前的区域
		/// </summary>
		private System.Drawing.Rectangle previousRectangle;

		/// <summary>
		/// 是否拖动矩形
		/// </summary>
		private bool drawingEnabled = false;

		/// <summary>
		/// 当前图形操作
		/// </summary>
		private CaptureHandles.DrawObject selectedObject;

		/// <summary>
		/// 标记矩形集合
		/// </summary>
		private Dictionary<CaptureHandles.DrawObject, System.Drawing.Rectangle> handleRects = null;

		/// <summary>
		/// 图形管理器
		/// </summary>
		private CaptureOverlay.DrawObjectCollection backBuffer = null;

		/// <summary>
		/// 一次移动的集合
		/// </summary>
		private List<System.Drawing.Point> pathPoints = null;

		/// <summary>
		/// 文字默认字体
		/// </summary>
		private readonly static System.Drawing.Font labelFont = new Font("Verdana", 10, System.Drawing.FontStyle.Regular);

		/// <summary>
		/// 工具提示
		/// </summary>
		private readonly static string ResourceString = "Screen shot: Left button to choose area, right button to undo, space key to save screen to clipboard, [Ctrl] + [S] to save modification，[ESC] to exit.\nModified by Lin Qiao (QQ 10000001).";

        #endregion

		#region DllImport

		/// <summary>
		/// WM_COPYDATA = 74
		/// </summary>
		public const int WM_COPYDATA = 74;

		/// <summary>
		/// 发送消息
		/// </summary>
		/// <param name="hWnd"></param>
		/// <param name="Msg"></param>
		/// <param name="wParam"></param>
		/// <param name="lParam"></param>
		/// <returns></returns>
		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		public static extern int SendMessage(
			int hWnd,      // handle to destination window 
			int Msg,       // message 
			int wParam,    // first message parameter 
			ref COPYDATASTRUCT lParam   // second message parameter 
			);

		/// <summary>
		/// 查找窗口
		/// </summary>
		/// <param name="lpClassName"></param>
		/// <param name="lpWindowName"></param>
		/// <returns></returns>
		[DllImport("user32.dll", EntryPoint = "FindWindow")]
		public static extern int FindWindow(
			string lpClassName,      // window class name 
			string lpWindowName       // window name 
			);

		#endregion

		#region 构造函数和属性

		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.ToolTip toolTip;
		private DrawToolsControl drawTools;
		private System.Windows.Forms.SaveFileDialog saveDialog;
		private ColorSelector colorSelector;
		private System.Windows.Forms.TextBox textInput;
		private System.Windows.Forms.ContextMenuStrip contextMenu;
		private System.Windows.Forms.ToolStripMenuItem saveMenuItem;
		private System.Windows.Forms.ToolStripMenuItem copyMenuItem;
		private System.Windows.Forms.ToolStripSeparator firstSeparator;
		private System.Windows.Forms.ToolStripMenuItem clearMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cancelMenuItem;
		private System.Windows.Forms.ToolStripSeparator secondSeparator;
		private System.Windows.Forms.ToolStripMenuItem exitMenuItem;

		/// <summary>
		/// CaptureImageTool
		/// </summary>
		public CaptureImageTool()
		{
			// InitializeComponent runs first, following the Windows Forms designer pattern, so the
			// child control fields are assigned before any further setup runs.
			InitializeComponent(); // 初始化组件

            InitializeControls();
		}

		/// <summary>
		/// ColorTable
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CaptureImageToolColorTable ColorTable
		{
			get
			{
				// Created on first read, so ColorTable never returns null.
				if (colorTable == null)
				{
					colorTable = new CaptureImageToolColorTable();
				}
				return colorTable;
			}
		}

		/// <summary>
		/// Image
		/// </summary>
		public System.Drawing.Image Image
		{
			// Read-only; returns the captured image field, which starts as null.
			get { return capturedImage; }
		}

		/// <summary>
		/// 选择光标
		/// </summary>
		public System.Windows.Forms.Cursor SelectCursor
		{
			// A new cursor takes effect at the next OnMouseEnter or hover move, not at once.
			get { return savedCursor; }
			set { savedCursor = value; }
		}

		/// <summary>
		/// 绘图光标
		/// </summary>
		public System.Windows.Forms.Cursor DrawCursor
		{
			get { return drawCursor; }
			set { drawCursor = value; }
		}

        #endregion

        #region 私有属性

        /// <summary>
        /// 是否拖动矩形
        /// </summary>
        internal bool GetDrawingEnabled()
        {
            // False means the mouse is still choosing the area: a left-button drag in OnMouseDown
            // and OnMouseMove reshapes selectionRectangle. True means the area is fixed and clicks
            // act on handles or draw shapes.
            return drawingEnabled;
        }

        /// <summary>
        /// 是否拖动矩形
        /// </summary>
        internal void SetDrawingEnabled(bool value)
        {
            drawingEnabled = value;
        }

        /// <summary>
        /// 选中区域矩形 
        /// </summary>
        internal System.Drawing.Rectangle GetSelectionRectangle()
        {
            return selectionRectangle;
        }

        /// <summary>
        /// 选中区域矩形 
        /// </summary>
        internal void SetSelectionRectangle(System.Drawing.Rectangle value)
        {
            selectionRectangle = value;

            // An empty rectangle is still stored, but only a non-empty one refreshes the selection
            // tools and repaints the form.
            if (!selectionRectangle.IsEmpty)
            {
                UpdateSelectionTools();
                this.Invalidate();
            }
        }

        /// <summary>
        /// 当前图形操作
        /// </summary>
        internal CaptureHandles.DrawObject GetSelectedObject()
        {
            return selectedObject;
        }

        /// <summary>
        /// 当前图形操作
        /// </summary>
        internal void SetSelectedObject(CaptureHandles.DrawObject value)
        {
            selectedObject = value;
        }

        /// <summary>
        /// 标记矩形集合
        /// </summary>
        internal Dictionary<CaptureHandles.DrawObject, System.Drawing.Rectangle> GetObjectBounds()
        {
            if (handleRects == null)
            {
                // Created on first use, so callers always get a usable dictionary.
                handleRects = new Dictionary<CaptureHandles.DrawObject, System.Drawing.Rectangle>();
            }
            return handleRects;
        }

        /// <summary>
        /// 图形管理器
        /// </summary>
        internal CaptureOverlay.DrawObjectCollection GetObjectList()
        {
            if (backBuffer == null)
            {
                // Created on first use, so the annotation collection is never null for callers.
                backBuffer = new CaptureOverlay.DrawObjectCollection();
            }
            return backBuffer;
        }

        /// <summary>
        /// 当前图形样式
        /// </summary>
        private DrawStyle GetDrawStyle()
        {
            return GetDrawStyle(drawTools);
        }

        /// <summary>
        /// 当前画笔颜色
        /// </summary>
        private System.Drawing.Color GetSelectedColor()
        {
            return GetSelectedColor(colorSelector);
        }

        /// <summary>
        /// 当前画笔线条宽度
        /// </summary>
        private int GetColorIndex()
        {
            return GetColorIndex(colorSelector);
        }

        /// <summary>
        /// 一次移动的集合
        /// </summary>
        private List<System.Drawing.Point> GetPathPoints()
        {
            if (pathPoints == null)
            {
                // Starts with room for 100 points so a typical line stroke rarely reallocates. The
                // list still grows past that.
                pathPoints = new List<System.Drawing.Point>(100);
            }
            return pathPoints;
        }

        #endregion

        #region 事件处理

        /// <summary>
        /// OnLoad
        /// </summary>
        protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Set once on load and applied again on each hover move while the area is being
			// chosen.
			this.toolTip.SetToolTip(this, CaptureImageTool.ResourceString);
		}

		/// <summary>
		/// OnMouseEnter
		/// </summary>
		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);

			// 选择光标
			this.Cursor = this.SelectCursor;
		}

		/// <summary>
		/// OnMouseDown
		/// </summary>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// While the text box is shown, a click only ends text input and never starts a drag or
			// drawing.
			if (this.textInput.Visible)
			{
				#region 结束文字输入

				System.Drawing.Rectangle selection = this.GetSelectionRectangle();
				// Text is committed on any left click, or on a click of another button inside the
				// selection. A right click outside the selection leaves the text box open and only
				// repaints.
				if (selection.Contains(e.Location) || e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					// Text, font and color are read before ResetTextInput, so their values are
					// kept even if the reset changes the text box.
					string text = this.textInput.Text;
					System.Drawing.Font font = this.textInput.Font;
					System.Drawing.Color color = this.textInput.ForeColor;
					this.ResetTextInput();

					if (GetObjectCount(this.GetObjectList()) > 0)
					{
						// Only the newest object is examined, and it is updated only if its
						// operation is Text.
						var lastObject = this.GetObjectList().GetItems()[GetObjectCount(this.GetObjectList()) - 1];
						if (GetOperation(lastObject) == HitTestKind.DrawOperation.Text)
						{
							AnnotationModel.TextAnnotation annotation = GetModel(lastObject) as AnnotationModel.TextAnnotation;
							if (!IsEmptyAnnotation(annotation))
							{
								// Empty text removes the marker, so an abandoned text box leaves
								// nothing behind. Otherwise the box's color, font and text are
								// copied onto the annotation, and its state is set to true.
								if (string.IsNullOrEmpty(text))
								{
									// 移除标记
									RemoveLastObject(this.GetObjectList());
								}
								else
								{
									SetObjectColor(lastObject, color);
									SetAnnotationFont(annotation, font);
									SetAnnotationText(annotation, text);
									SetAnnotationState(annotation, true);
								}
							}
						}
					}
				}
				// Repaints in every case, including when nothing was committed.
				this.Invalidate();

				#endregion
				return;
			}

			// With no text box shown, only the left button starts anything.
			if (e.Button != System.Windows.Forms.MouseButtons.Left)
			{
				return;
			}

			if (!this.GetDrawingEnabled())
			{
				// 拖动矩形区域
				this.isDragging = true;
				// The press point anchors the selection; OnMouseMove builds the rectangle from it
				// with GetRectangleTo.
				this.mouseDownPoint = e.Location;
				return;
			}

			// There is no return after starting a move, so the draw-style check below can still
			// start drawing on the same press.
			if (this.GetSelectedObject() != CaptureHandles.DrawObject.None)
			{
				this.isDragging = true;
				// 鼠标按下时的位置
				this.mouseDownPoint = e.Location;
				this.StartMove();
				this.Invalidate();
			}

            // 绘图状态
			if (this.GetDrawStyle() != DrawStyle.None)
			{
				System.Drawing.Rectangle selection = this.GetSelectionRectangle();
				// Drawing starts only inside the selection. For Line style the press point is the
				// first path point, and each drag move adds another.
				if (selection.Contains(e.Location))
				{
					this.isDragging = true;
					this.mouseDownPoint = e.Location;
					if (this.GetDrawStyle() == DrawStyle.Line)
					{
						this.GetPathPoints().Add(this.mouseDownPoint);
					}
					this.ApplySelectionMode(false);
				}
			}
		}

		/// <summary>
		/// OnMouseMove
		/// </summary>
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// During a drag, choosing the area takes precedence, then drawing, then moving a
			// handle object. So when a draw style is active, a handle drag started in OnMouseDown
			// is not moved here.
			if (this.isDragging)
			{
				#region 移动标记

				if (!this.GetDrawingEnabled())
				{
					this.SetSelectionRectangle(this.GetRectangleTo(e.Location));
				}
				else if (this.GetDrawStyle() != DrawStyle.None)
				{
					this.currentPoint = e.Location;
					if (this.GetDrawStyle() == DrawStyle.Line)
					{
						this.GetPathPoints().Add(this.currentPoint);
					}
					this.Invalidate();
				}
				else if (this.GetSelectedObject() != CaptureHandles.DrawObject.None)
				{
					this.MoveSelectedObject(e.Location);
				}

				#endregion
				// Returns so that the hover cursor and tooltip logic below is skipped while
				// dragging.
				return;
			}

			#region 移动鼠标

			if (!this.GetDrawingEnabled())
			{
				// Refreshed on every move while the area is being chosen.
				this.toolTip.SetToolTip(this, CaptureImageTool.ResourceString);
			}
			else if (this.GetDrawStyle() == DrawStyle.None)
			{
				// Hover feedback over handles is given only while no annotation exists.
				if (GetObjectCount(this.GetObjectList()) == 0)
				{
					// 图形操作
					this.UpdateCursor(e.Location);
				}
			}
			else
			{
				System.Drawing.Rectangle selection = this.GetSelectionRectangle();
				// The draw cursor shows inside the selection and the select cursor outside it,
				// matching where OnMouseDown will start a shape.
				if (selection.Contains(e.Location))
				{
					this.Cursor = this.DrawCursor;
				}
				else
				{
					// 改光标
					this.Cursor = this.SelectCursor;
				}
			}

			#endregion
        }

		/// <summary>
		/// OnKeyDown
		/// </summary>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			base.OnKeyDown(e);

			// Escape calls ExitTool with the target from GetExitTarget. Other keys go only to the
			// base handler.
			if (e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				ExitTool(GetExitTarget());
			}
		}

        #endregion
    }
}
