/*
 * Holds the capture form's static setup, its designer-built child controls and the drawing step
 * that turns a finished mouse gesture into an item in the history list. The static constructor
 * runs startup initialization before it sets the shared bold font and the lookup text. DrawShape
 * reads startPoint, the selection rectangle, the selected color and the draw style. It then hands
 * a rectangle, a point pair, a point path or a TextItem to AddDrawItem, and for text it first
 * places textEditor over the gesture through EditText. The internal static helpers take object
 * arguments and cast them to WinForms types, so an argument of the wrong type throws
 * InvalidCastException.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WCClient.Controls.CaptureImage
{
    public partial class CaptureImageTool : Form
    {
        static CaptureImageTool()
        {
            // LoadResources runs first, so Bootstrap.StartupInitializer.Initialize has finished
            // before GetString is called below.
            LoadResources();
            // One 12-point bold font in the named family, shared by every instance.
            boldFont = new Font("宋体", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            lookupText = GetString(57408);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is the container that owns toolTip and contextMenu, so disposing it also
            // disposes them.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CaptureImageTool));
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.ToolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.drawTools = new WCClient.Controls.CaptureImage.DrawToolsControl();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SaveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FirstSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.FontMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SecondSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.ExitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveDialog = new System.Windows.Forms.SaveFileDialog();
            this.colorSelector = new WCClient.Controls.CaptureImage.ColorSelector();
            this.textEditor = new System.Windows.Forms.TextBox();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // drawTools
            // 
            this.drawTools.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.drawTools, "JH8s22udJs");
            this.drawTools.HideMainWindow = false;
            this.drawTools.Name = "JH8s22udJs";
            // 
            // contextMenu
            // 
            this.contextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SaveMenuItem,
            this.EditMenuItem,
            this.FirstSeparator,
            this.ToolMenuItem,
            this.FontMenuItem,
            this.SecondSeparator,
            this.ExitMenuItem});
            this.contextMenu.Name = "wthsHUmwBV";
            resources.ApplyResources(this.contextMenu, "wthsHUmwBV");
            // 
            // SaveMenuItem
            // 
            this.SaveMenuItem.Name = "LAisd8y5E4";
            resources.ApplyResources(this.SaveMenuItem, "LAisd8y5E4");
            // 
            // EditMenuItem
            // 
            this.EditMenuItem.Name = "Se6sUJ4nLb";
            resources.ApplyResources(this.EditMenuItem, "Se6sUJ4nLb");
            // 
            // FirstSeparator
            // 
            this.FirstSeparator.Name = "vUxsVf03WY";
            resources.ApplyResources(this.FirstSeparator, "vUxsVf03WY");
            // 
            // ToolMenuItem
            // 
            this.ToolMenuItem.Name = "CPqsxdxml3";
            resources.ApplyResources(this.ToolMenuItem, "CPqsxdxml3");
            // 
            // FontMenuItem
            // 
            this.FontMenuItem.Name = "dSSs9Xv75j";
            resources.ApplyResources(this.FontMenuItem, "dSSs9Xv75j");
            // 
            // SecondSeparator
            // 
            this.SecondSeparator.Name = "L6QsN3qXa1";
            resources.ApplyResources(this.SecondSeparator, "L6QsN3qXa1");
            // 
            // ExitMenuItem
            // 
            this.ExitMenuItem.Name = "a9msenevnD";
            resources.ApplyResources(this.ExitMenuItem, "a9msenevnD");
            // 
            // saveDialog
            // 
            SetSaveDialogProperty(this.saveDialog, GetString(57230));
            resources.ApplyResources(this.saveDialog, GetString(57240));
            // 
            // colorSelector
            // 
            this.colorSelector.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.colorSelector, "avOsbNk4js");
            this.colorSelector.Name = "avOsbNk4js";
            // 
            // textEditor
            // 
            this.textEditor.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textEditor, "VRXsWtXKuE");
            this.textEditor.Name = "VRXsWtXKuE";
            // 
            // CaptureImageTool
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.textEditor);
            this.Controls.Add(this.colorSelector);
            this.Controls.Add(this.drawTools);
            this.Name = "CaptureImageTool";
            this.Load += new System.EventHandler(this.IgnoreEvent);
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// 根据当前绘图工具添加图形
        /// </summary>
        /// <param name="posMouse">鼠标当前的位置</param>
        private void DrawShape(System.Drawing.Point posMouse)
        {
            Color penColor;
            bool isDot;
            //获取截图框的坐标
            Rectangle rect = GetSelectionRectangle();
            Point[] points;
            //判断是否超出截图范围
            isDot = !rect.Contains(startPoint);
            // A gesture that begins outside the selection adds nothing, whatever the draw style.
            if (isDot)
            {
                return;
            }
            //设置图片编辑工具条的各项参数
            penColor = GetSelectedColor();
            DrawStyle drawStyle = GetDrawStyle();
            switch (drawStyle)
            {
                case DrawStyle.Rectangle:
                    // FromLTRB takes startPoint as the left-top corner and posMouse as the
                    // right-bottom corner. A start of (10,20) and a mouse at (50,60) give X=10,
                    // Y=20, Width=40, Height=40, while dragging up or left gives negative sizes
                    // before ClampRectangle receives the rectangle.
                    AddDrawItem(GetHistory(), ItemKind.Rectangle, penColor, ClampRectangle(Rectangle.FromLTRB(startPoint.X, startPoint.Y, posMouse.X, posMouse.Y)));
                    break;
                case DrawStyle.Ellipse:
                    AddDrawItem(GetHistory(), ItemKind.Ellipse, penColor, ClampRectangle(Rectangle.FromLTRB(startPoint.X, startPoint.Y, posMouse.X, posMouse.Y)));
                    break;
                case DrawStyle.Arrow:
                    // An arrow keeps the two raw points, start then end, without clamping.
                    points = new Point[] { startPoint, posMouse };
                    AddDrawItem(GetHistory(), ItemKind.Arrow, penColor, points);
                    break;
                case DrawStyle.Text:
                    // EditText sizes the text box from startPoint and endPoint, while the TextItem
                    // area below is built from posMouse.
                    EditText();
                    Rectangle area = ClampRectangle(Rectangle.FromLTRB(startPoint.X, startPoint.Y, posMouse.X, posMouse.Y));
                    //创建一个编辑文本对象，放到列表中
                    var obj = new TextItem(string.Empty, (Font)GetFont(this), area);
                    AddDrawItem(GetHistory(), ItemKind.Text, penColor, obj);
                    break;
                case DrawStyle.Line:
                    // Below 2, the Line case neither adds an item nor clears the path points.
                    var tooFewPoints = GetPathPoints().Count < 2;
                    if (tooFewPoints)
                    {
                        return;
                    }
                    AddDrawItem(GetHistory(), ItemKind.Line, penColor, GetPathPoints().ToArray());
                    // ToArray above already copied the points, so clearing the list lets the next
                    // line start a fresh path without changing the added item.
                    GetPathPoints().Clear();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 重新初始化
        /// </summary>
        private void HideTextBox()
        {
            // Hides the box and also drops any typed text.
            textEditor.Visible = false;
            textEditor.Text = string.Empty;
        }

        /// <summary>
        /// 显示文本编辑框
        /// </summary>
        private void EditText()
        {
            Rectangle rectArea = GetSelectionRectangle();

            // This check repeats the one in DrawShape, so EditText also stays hidden when it is
            // called with startPoint outside the selection.
            var isTextArea = rectArea.Contains(startPoint);

            if (!isTextArea)
            {
                return;
            }

            var rectangle = ClampRectangle(Rectangle.FromLTRB(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y));
            // Inflate(-1,-1) shrinks each side by one pixel, so (10,20,40,40) becomes
            // (11,21,38,38).
            rectangle.Inflate(-1, -1);
            textEditor.Bounds = rectangle;
            textEditor.Text = "";
            // The text color follows the color that is selected when editing starts.
            textEditor.ForeColor = GetSelectedColor();
            // The family is kept and only the size changes, taken from GetFontSize(colorSelector).
            textEditor.Font = new Font(textEditor.Font.FontFamily, GetFontSize(colorSelector));
            textEditor.Visible = true;
            // Visible is set before Focus because a hidden control cannot take focus.
            textEditor.Focus();
        }

        /// <summary>
        /// 截取屏幕
        /// </summary>
        private void CaptureScreen(bool isShowMessage)
        {
            Rectangle rect;
            // When isShowMessage is true, the rectangle comes from this.ClientRectangle
            // instead of the selection from GetSelectionRectangle().
            if (isShowMessage)
            {
                rect = this.ClientRectangle;
            }
            else
            {
                rect = GetSelectionRectangle();
            }
            // The chosen rectangle is wrapped in NativeMethods.ScreenCapture and passed by
            // reference to NativeMethods.ClipCursor.
            var screenshot = new NativeMethods.ScreenCapture(rect);
            NativeMethods.ClipCursor(ref screenshot);
        }

        /// <summary>
        /// 忽略事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IgnoreEvent(object sender, EventArgs e)
        {
        }

        internal static void LoadResources()
        {
            Bootstrap.StartupInitializer.Initialize();
        }

        #region 和鼠标指针形状相关的函数

        /// <summary>
        /// 默认鼠标指针形状
        /// </summary>
        internal static object GetDefaultCursor()
        {
            // The cursor is returned as object, and SetCursor casts it back to Cursor.
            return Cursors.Default;
        }

        /// <summary>
        /// 十字鼠标指针形状
        /// </summary>
        internal static object GetCrossCursor()
        {
            return Cursors.Cross;
        }

        #endregion

        internal static object GetSelectedFont()
        {
            // Returns whatever WCClient.Code.Config.SelectFont returns; SetControlFont casts that
            // value to Font.
            return WCClient.Code.Config.SelectFont();
        }

        internal static void SetControlFont(object control, object font)
        {
            ((Control)control).Font = (Font)font;
        }

        internal static void InvalidateControl(object control)
        {
            ((Control)control).Invalidate();
        }

        internal static DrawStyle GetDrawStyle(object tools)
        {
            // Throws InvalidCastException unless tools is a DrawToolsControl.
            return ((DrawToolsControl)tools).DrawStyle;
        }

        internal static Color GetSelectedColor(object selector)
        {
            // The selector must be a ColorSelector; FontSize below reads the same control.
            return ((ColorSelector)selector).SelectedColor;
        }

        internal static int GetFontSize(object selector)
        {
            return ((ColorSelector)selector).FontSize;
        }

        internal static void SetToolTipText(object toolTip, object control, object text)
        {
            ((ToolTip)toolTip).SetToolTip((Control)control, (string)text);
        }

        internal static void SetCursor(object control, object cursor)
        {
            ((Control)control).Cursor = (Cursor)cursor;
        }

        internal static bool IsVisible(object control)
        {
            return ((Control)control).Visible;
        }

        internal static Point GetMouseLocation(object e)
        {
            // The location is in the coordinates of the control that raised the event; any
            // EventArgs that is not MouseEventArgs fails the cast.
            return ((MouseEventArgs)e).Location;
        }

        internal static MouseButtons GetMouseButton(object e)
        {
            return ((MouseEventArgs)e).Button;
        }

        internal static object GetText(object control)
        {
            return ((Control)control).Text;
        }

        internal static object GetFont(object control)
        {
            return ((Control)control).Font;
        }

        internal static Color GetForeColor(object control)
        {
            return ((Control)control).ForeColor;
        }
    }
}
