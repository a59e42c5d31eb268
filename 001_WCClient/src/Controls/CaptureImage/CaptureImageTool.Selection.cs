/*
 * Manages the selection rectangle of a screen-capture form. It grabs the whole virtual desktop,
 * builds the selection from a drag, and hit-tests the eight handles and the interior to choose a
 * cursor. It then resizes or moves the selection by the part that was hit, and places the drawing
 * toolbar and color selector next to the result. Two rectangles are kept: currentRectangle holds
 * the raw, possibly inverted edges, and the normalized one is stored through
 * SetSelectionRectangle. UpdateHoverCursor records the hit and copies the normalized rectangle
 * into currentRectangle, and DragSelection then edits currentRectangle relative to startPoint,
 * which it advances on every call. Hit testing reads whatever handle squares BuildHandleRectangles
 * last built.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace WCClient.Controls.CaptureImage
{
    /// <summary>
    /// 截图控件对象
    /// </summary>
    public partial class CaptureImageTool : Form
    {
        #region 类函数

        /// <summary>
        /// 获取桌面的完整屏幕图像
        /// 
        /// 注意：此函数主要是在多屏幕扩展时获取整个屏幕的图像
        /// </summary>
        /// <returns></returns>
        public static Bitmap GetDestopImage2()
        {
            // VirtualScreen spans all monitors, and its location can be negative. With monitors at
            // X -1920 and X 0, each 1920 wide, rc2 starts at X -1920 with width 3840, and copying
            // from that location to (0,0) fills the bitmap left to right.
            Rectangle rc2 = System.Windows.Forms.SystemInformation.VirtualScreen;
            Size fullSize = rc2.Size;
            // Only the Graphics is disposed here, so the returned bitmap belongs to the caller.
            Bitmap image2 = new Bitmap(fullSize.Width, fullSize.Height);
            using (Graphics g = Graphics.FromImage(image2))
            {
                g.CopyFromScreen(rc2.Location, new Point(0, 0), fullSize);
            }
            return image2;
        }

        #endregion

        #region 函数

        /// <summary>
        /// 根据指定始末坐标生成矩形区域
        /// </summary>
        /// <param name="newPoint"></param>
        /// <returns></returns>
        private Rectangle CalculateSelectionRectangle(Point newPoint)
        {
            // currentRectangle keeps the raw, possibly inverted rectangle until the next hover
            // normalizes it; only the caller gets the normalized copy.
            currentRectangle = Rectangle.FromLTRB(startPoint.X, startPoint.Y, newPoint.X, newPoint.Y);

            //将该矩形规范化后返回
            return ClampRectangle(currentRectangle);
        }

        /// <summary>
        /// 生成选择区域四周八个控制点的矩形区域
        /// </summary>
        private void BuildHandleRectangles()
        {
            Rectangle rect = GetSelectionRectangle();

            int leftX = rect.X;
            int topY = rect.Y;

            //上中、下中的横坐标
            int middleX = leftX + rect.Width / 2;

            //左中、右中的纵坐标
            int middleY = topY + rect.Height / 2;

            // The same dictionary is emptied and refilled, and Clear is needed because Add throws
            // on a key that is already present.
            Dictionary<SelectionHandles.HandlePosition, Rectangle> dict = GetHandleRectangles();
            dict.Clear();

            //左上
            dict.Add(SelectionHandles.HandlePosition.leftup, new Rectangle(leftX - 2, topY - 2, 5, 5));

            //右上
            dict.Add(SelectionHandles.HandlePosition.rightup, new Rectangle(rect.Right - 2, topY - 2, 5, 5));

            //左下
            dict.Add(SelectionHandles.HandlePosition.leftdown, new Rectangle(leftX - 2, rect.Bottom - 2, 5, 5));

            //右下
            dict.Add(SelectionHandles.HandlePosition.rightdown, new Rectangle(rect.Right - 2, rect.Bottom - 2, 5, 5));

            //上中
            dict.Add(SelectionHandles.HandlePosition.upMiddle, new Rectangle(middleX - 2, topY - 2, 5, 5));

            //下中
            dict.Add(SelectionHandles.HandlePosition.downMiddle, new Rectangle(middleX - 2, rect.Bottom - 2, 5, 5));

            //左中
            dict.Add(SelectionHandles.HandlePosition.leftMiddle, new Rectangle(leftX - 2, middleY - 2, 5, 5));

            //右中
            dict.Add(SelectionHandles.HandlePosition.rightMiddle, new Rectangle(rect.Right - 2, middleY - 2, 5, 5));
        }

        /// <summary>
        /// 改变当前的鼠标形状为指定的类型
        /// </summary>
        /// <param name="point"></param>
        private void UpdateHoverCursor(Point point)
        {
            // The hit is reset first, so a point that matches nothing ends in the default branch
            // of the switch and gets the select cursor.
            SetHitPosition(SelectionHandles.HandlePosition.HitNothing);

            // The hit is found against the normalized selection, so a following drag starts from it too.
            currentRectangle = GetSelectionRectangle();

            // Handles are tested before the interior, so a handle square lying partly inside the
            // selection wins over inRect. The loop stops at the first key whose square contains
            // the point.
            foreach (SelectionHandles.HandlePosition enumValue in GetHandleRectangles().Keys)
            {
                //如果鼠标指针位置处于指定矩形区域
                if (GetHandleRectangles()[enumValue].Contains(point))
                {
                    SetHitPosition(enumValue);
                    //跳出
                    break;
                }
            }

            //如果不在控制点上，且鼠标指针位置处于矩形内
            if (GetHitPosition() == SelectionHandles.HandlePosition.HitNothing)
            {
                Rectangle rect = GetSelectionRectangle();
                // Rectangle.Contains excludes the Right and Bottom edges, so points on those lines
                // count as inside only if they fall on a handle square.
                if (rect.Contains(point))
                {
                    SetHitPosition(SelectionHandles.HandlePosition.inRect);
                }
            }

            // Opposite corners share one diagonal cursor, and opposite middles share one straight
            // cursor.
            switch (GetHitPosition())
            {
                case SelectionHandles.HandlePosition.upMiddle:
                case SelectionHandles.HandlePosition.downMiddle:
                    this.Cursor = Cursors.SizeNS;
                    break;
                case SelectionHandles.HandlePosition.leftMiddle:
                case SelectionHandles.HandlePosition.rightMiddle:
                    this.Cursor = Cursors.SizeWE;
                    break;
                case SelectionHandles.HandlePosition.leftup:
                case SelectionHandles.HandlePosition.rightdown:
                    this.Cursor = Cursors.SizeNWSE;
                    break;
                case SelectionHandles.HandlePosition.rightup:
                case SelectionHandles.HandlePosition.leftdown:
                    this.Cursor = Cursors.SizeNESW;
                    break;
                case SelectionHandles.HandlePosition.inRect:
                    this.Cursor = Cursors.SizeAll;
                    break;
                default:
                    //设置光标形状当前的光标形状为选择工具
                    this.Cursor = this.SelectCursor;
                    break;
            }
        }

        /// <summary>
        /// 根据鼠标位置拖动或调整选择区域
        /// </summary>
        /// <param name="point"></param>
        private void DragSelection(Point point)
        {
            // The edits work on currentRectangle rather than the normalized copy. Dragging a
            // handle past the opposite edge therefore just produces a negative size, which
            // ClampRectangle flips for display. For example, with left 100 and right 300, dragging
            // leftMiddle to x 350 gives width -50, which is shown as X 300 with width 50.
            Rectangle rect = currentRectangle;
            int left = rect.Left;
            int top = rect.Top;
            int right = rect.Right;
            int bottom = rect.Bottom;
            bool isMoved = false;

            switch (GetHitPosition())
            {
                case SelectionHandles.HandlePosition.upMiddle:
                    top = point.Y;
                    break;
                case SelectionHandles.HandlePosition.downMiddle:
                    bottom = point.Y;
                    break;
                case SelectionHandles.HandlePosition.leftMiddle:
                    left = point.X;
                    break;
                case SelectionHandles.HandlePosition.rightMiddle:
                    right = point.X;
                    break;
                case SelectionHandles.HandlePosition.leftup:
                    left = point.X;
                    top = point.Y;
                    break;
                case SelectionHandles.HandlePosition.rightup:
                    right = point.X;
                    top = point.Y;
                    break;
                case SelectionHandles.HandlePosition.leftdown:
                    left = point.X;
                    bottom = point.Y;
                    break;
                case SelectionHandles.HandlePosition.rightdown:
                    right = point.X;
                    bottom = point.Y;
                    break;
                case SelectionHandles.HandlePosition.inRect:
                    //整体移动矩形
                    rect.Offset(point.X - startPoint.X, point.Y - startPoint.Y);
                    isMoved = true;
                    break;
            }

            // For resizes the rectangle is rebuilt from its four edges. For HitNothing no edge
            // changed, so the rectangle stays the same.
            if (!isMoved)
            {
                rect.X = left;
                rect.Y = top;
                rect.Width = right - left;
                rect.Height = bottom - top;
            }

            // Without this step a move would add the whole distance from the press again on every
            // mouse event, and the rectangle would speed away from the pointer.
            startPoint = point;
            currentRectangle = rect;
            SetSelectionRectangle(ClampRectangle(rect));
        }

        /// <summary>
        /// 规范化矩形区域，保证起点在左上且宽高为正
        /// </summary>
        /// <param name="rect">要处理的矩形区域</param>
        private Rectangle ClampRectangle(Rectangle rect)
        {
            // Taking the smaller of X and Right gives the true left edge whether the width is
            // positive or negative.
            int x0 = Math.Min(rect.X, rect.Right);
            int y0 = Math.Min(rect.Y, rect.Bottom);

            rect.X = x0;
            rect.Y = y0;

            // Width and height are at least 1, so a click without movement gives a 1x1 rectangle
            // at that point instead of an empty one.
            rect.Width = Math.Max(1, Math.Abs(rect.Width));
            rect.Height = Math.Max(1, Math.Abs(rect.Height));

            return rect;
        }

        /// <summary>
        /// 清空选择区域，并隐藏工具栏、颜色选择及文字编辑框
        /// </summary>
        private void ResetSelection()
        {
            currentRectangle = Rectangle.Empty;

            //清空选择的区域
            SetSelectionRectangle(Rectangle.Empty);

            SetHitPosition(SelectionHandles.HandlePosition.HitNothing);

            HideToolPanels();

            //如果文字编辑框可见则隐藏
            if (textEditor.Visible)
            {
                HideTextBox();
            }

            // Drawing history is cleared so that edits made on the old selection do not carry over
            // to a new one.
            GetHistory().Clear();

            // The form is repainted so the cleared selection and its handles disappear from the
            // screen.
            this.Invalidate();
        }

        /// <summary>
        /// 设置绘图工具栏的位置及停靠方式
        /// </summary>
        private void PositionDrawTools()
        {
            Rectangle rect = GetSelectionRectangle();
            Rectangle bounds = this.ClientRectangle;

            // The toolbar is right-aligned with the selection's right edge, 2 pixels in. The
            // vertical position is chosen below.
            int x = rect.Right - drawTools.Width - 2;
            int y = 0;
            DrawToolsDockStyle dockStyle = DrawToolsDockStyle.None;

            // The toolbar is placed below the selection if it fits, otherwise above it, otherwise
            // inside along the selection's bottom. With a client bottom of 1080, a toolbar 30 high
            // and a selection bottom of 1060, 1060+30+2 exceeds 1080, so the space above is tried
            // next.
            if (rect.Bottom + drawTools.Height + 2 <= bounds.Bottom)
            {
                //放在选择区域下方
                y = rect.Bottom + 2;
                dockStyle = DrawToolsDockStyle.Bottom;
            }
            else if (rect.Y - drawTools.Height - 2 >= bounds.Top)
            {
                //放在选择区域上方
                y = rect.Y - drawTools.Height - 2;
                dockStyle = DrawToolsDockStyle.Top;
            }
            else
            {
                //放在选择区域内部底端
                y = rect.Bottom - drawTools.Height - 2;
                dockStyle = DrawToolsDockStyle.BottomUp;
            }

            drawTools.DockStyle = dockStyle;
            drawTools.Location = new Point(x, y);
            drawTools.Visible = true;
        }

        /// <summary>
        /// 隐藏绘图工具栏及颜色选择控件
        /// </summary>
        private void HideToolPanels()
        {
            // The toolbar is reset as well as hidden, so its state starts fresh when it is shown
            // again.
            drawTools.Visible = false;
            drawTools.Reset();
            HideColorSelector();
        }

        /// <summary>
        /// 根据绘图工具栏的停靠方式设置颜色选择控件的位置
        /// </summary>
        private void PositionColorSelector()
        {
            int x = 0;
            int y = 0;
            Rectangle toolsBounds = drawTools.Bounds;

            // For Top and BottomUp the color selector sits just above the toolbar, and for Bottom
            // it sits just below. DockStyle None matches no case and leaves it at (0,0).
            switch (drawTools.DockStyle)
            {
                case DrawToolsDockStyle.Top:
                case DrawToolsDockStyle.BottomUp:
                    x = toolsBounds.X;
                    y = toolsBounds.Y - colorSelector.Height - 2;
                    break;
                case DrawToolsDockStyle.Bottom:
                    x = toolsBounds.X;
                    y = toolsBounds.Bottom + 2;
                    break;
            }

            colorSelector.Location = new Point(x, y);
            colorSelector.Visible = true;
        }

        /// <summary>
        /// 隐藏颜色选择控件
        /// </summary>
        private void HideColorSelector()
        {
            // When the selector is already hidden, Reset is skipped.
            if (!colorSelector.Visible)
            {
                return;
            }

            colorSelector.Visible = false;
            colorSelector.Reset();
        }

        #endregion
    }
}
