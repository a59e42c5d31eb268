/*
 * Lets the user drag out a region over the form's background image, annotate it with drawing
 * tools, and return the result as a cropped bitmap. Mouse events move the form through its states.
 * A left release either completes the first rectangle or ends a resize or shape drag. A right
 * release clears the selection, or cancels the form when there is none. A left double-click
 * captures the image and accepts. OnPaint redraws everything from the shared selection rectangle,
 * handle position and draw style. CaptureSelectionImage merges the background and the drawn layers
 * before cropping.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
namespace WCClient.Controls.CaptureImage
{
    public partial class CaptureImageTool : Form
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // With no selection yet, releasing the left button turns the drag into the selection
            // rectangle, computed up to the release point.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (!this.HasSelection())
                {
                    this.SetSelectionRectangle(this.CalculateSelectionRectangle(e.Location));
                    Rectangle rectangle = this.GetSelectionRectangle();
                    // Only a non-empty rectangle sets the has-selection state and places the draw
                    // tools. An empty one leaves the form waiting for a new drag.
                    if (!rectangle.IsEmpty)
                    {
                        this.SetHasSelection(true);
                        this.PositionDrawTools();
                    }
                }
                else
                {
                    // endPoint is stored before Invalidate and DrawShape so both the repaint and
                    // the shape use the release point.
                    this.endPoint = e.Location;
                    base.Invalidate();
                    if (this.GetDrawStyle() != DrawStyle.None)
                    {
                        this.CaptureScreen(true);
                        this.DrawShape(e.Location);
                    }
                    else if (this.GetHandlePosition() != SelectionHandles.HandlePosition.None)
                    {
                        // After a handle drag, the resized selection is copied into
                        // currentRectangle and the tools are moved to it. The handle is then reset
                        // so the resize ends here.
                        this.currentRectangle = this.GetSelectionRectangle();
                        this.PositionDrawTools();
                        this.SetHandlePosition(SelectionHandles.HandlePosition.None);
                    }
                }
                // Every left release ends the current drag, whichever branch ran above.
                this.isSelecting = false;
                this.startPoint = Point.Empty;
                return;
            }
            // Buttons other than left and right are ignored on release.
            if (e.Button != System.Windows.Forms.MouseButtons.Right)
            {
                return;
            }
            // A right release with no selection closes the form as cancelled. With a selection, it
            // only returns to selecting: panels, the open text editor, history and the rectangle
            // are all cleared.
            if (!this.HasSelection())
            {
                this.DialogResult = DialogResult.Cancel;
                return;
            }
            this.SetHandlePosition(SelectionHandles.HandlePosition.None);
            this.HideToolPanels();
            if (this.textEditor.Visible)
            {
                this.HideTextBox();
            }
            // History is cleared together with the selection, so undo cannot act on layers of a
            // region that no longer exists.
            this.GetHistory().Clear();
            this.SetSelectionRectangle(Rectangle.Empty);
            base.Invalidate();
            this.Cursor = this.SelectCursor;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // The image must be captured before DialogResult is set. Setting DialogResult closes a
            // modal form, and OnClosing disposes buffers.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (this.HasSelection())
                {
                    this.CaptureSelectionImage();
                    this.DialogResult = DialogResult.OK;
                }
                else
                {
                    this.ResetSelection();
                }
                return;
            }
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                this.DialogResult = DialogResult.Cancel;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            // Resetting the flag whenever the rectangle is empty keeps the has-selection state in
            // step after a right-click clear.
            if (this.GetSelectionRectangle() == Rectangle.Empty)
            {
                this.SetHasSelection(false);
            }
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle rectangle = this.GetSelectionRectangle();
            // A zero width or height draws nothing at all: no mask, border, handles, layers or
            // preview.
            if (rectangle.Width == 0 || rectangle.Height == 0)
            {
                return;
            }
            CaptureImageToolColorTable colorTable = this.ColorTable;
            // The mask and size label appear only while dragging, either the first rectangle or a
            // handle resize. Alpha 90 of 255 keeps the background visible under the mask.
            if (this.isSelecting && (!this.HasSelection() || this.GetHandlePosition() != SelectionHandles.HandlePosition.None))
            {
                SolidBrush solidBrush = new SolidBrush(Color.FromArgb(90, colorTable.MaskColor));
                try
                {
                    graphics.FillRectangle(solidBrush, rectangle);
                }
                finally
                {
                    if (solidBrush != null)
                        solidBrush.Dispose();
                }
                this.DrawSizeLabel(graphics, rectangle);
            }
            Pen pen = new Pen(colorTable.CaptureFormBorder);
            try
            {
                graphics.DrawRectangle(pen, rectangle);
                SolidBrush handleBrush = new SolidBrush(colorTable.DrawFrameColor);
                try
                {
                    // A filled square is drawn at each handle rectangle in the draw frame colour.
                    foreach (Rectangle r2 in this.GetHandleRectangles().Values)
                        graphics.FillRectangle(handleBrush, r2);
                }
                finally
                {
                    if (handleBrush != null)
                        handleBrush.Dispose();
                }
            }
            finally
            {
                if (pen != null)
                    pen.Dispose();
            }
            // Layers are drawn after the border, and the preview last, so a shape still being
            // dragged shows on top.
            this.DrawLayers(graphics);
            if (this.GetDrawStyle() != DrawStyle.None)
            {
                this.DrawPreview(graphics, this.endPoint);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Closing releases the handle map, capture buffer and path points, and drops the
            // cursor references. Fields are nulled after release, so each release happens only
            // once.
            if (this.handleRects != null)
            {
                this.handleRects.Clear();
                this.handleRects = null;
            }
            if (this.captureBuffer != null)
            {
                this.captureBuffer.Dispose();
                this.captureBuffer = null;
            }
            if (this.pathPoints != null)
            {
                this.pathPoints.Clear();
                this.pathPoints = null;
            }
            this.savedCursor = null;
            this.resizeCursor = null;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DrawSizeLabel(Graphics g, Rectangle selectAreaRectangle)
        {
            // The label shows the size in pixels, for example "200 x 80".
            string text = string.Format("{0} x {1}", selectAreaRectangle.Width, selectAreaRectangle.Height);
            Size size = TextRenderer.MeasureText(text, CaptureImageTool.boldFont);
            Rectangle clientRectangle = base.ClientRectangle;
            int x, y;
            // Horizontally, the label starts 2 px inside the selection's left edge. If it would
            // pass 3 px from the client's right edge, it is right-aligned there instead.
            if (selectAreaRectangle.X + size.Width > clientRectangle.Right - 3)
            {
                x = clientRectangle.Right - size.Width - 3;
            }
            else
            {
                x = selectAreaRectangle.X + 2;
            }
            // Vertically, the label sits 2 px above the selection unless that would come within 3
            // px of the top. For example, with Y=10 and label height 20, 10-20 = -10 < 3, so y =
            // 12, inside the selection.
            if (selectAreaRectangle.Y - size.Height < clientRectangle.Y + 3)
            {
                y = selectAreaRectangle.Y + 2;
            }
            else
            {
                y = selectAreaRectangle.Y - size.Height - 2;
            }
            Rectangle rectangle = new Rectangle(x, y, size.Width, size.Height);
            g.FillRectangle(Brushes.Silver, rectangle);
            TextRenderer.DrawText(g, text, CaptureImageTool.boldFont, rectangle, Color.Black);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CaptureSelectionImage()
        {
            // The full-size bitmap lets layers be drawn in client coordinates. The selection is
            // then copied out by source rectangle. A selection of (100,50,200,80) gives a 200x80
            // image whose (0,0) is the source pixel (100,50).
            Bitmap bitmap = new Bitmap(base.Width, base.Height, PixelFormat.Format32bppArgb);
            try
            {
                Graphics graphics = Graphics.FromImage(bitmap);
                try
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.DrawImage(base.BackgroundImage, Point.Empty);
                    this.DrawLayers(graphics);
                    graphics.Flush();
                    Rectangle rectangle = this.GetSelectionRectangle();
                    Bitmap image = new Bitmap(rectangle.Width, rectangle.Height, PixelFormat.Format32bppArgb);
                    Graphics graphics2 = Graphics.FromImage(image);
                    graphics2.DrawImage(bitmap, 0, 0, this.GetSelectionRectangle(), GraphicsUnit.Pixel);
                    graphics2.Flush();
                    graphics2.Dispose();
                    // Only the cropped image is kept. The full-size bitmap is disposed in the
                    // outer finally.
                    this.capturedImage = image;
                }
                finally
                {
                    if (graphics != null)
                        graphics.Dispose();
                }
            }
            finally
            {
                if (bitmap != null)
                    bitmap.Dispose();
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void colorSelector_ColorChanged(object sender, EventArgs e)
        {
            // A colour change is applied at once only to a visible text editor while the text tool
            // is active.
            if (this.GetDrawStyle() != DrawStyle.Text || !this.textEditor.Visible)
            {
                return;
            }
            this.textEditor.ForeColor = this.GetSelectedColor();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void drawTools_ToolChanged(object sender, EventArgs e)
        {
            DrawStyle drawStyle = this.GetDrawStyle();
            // None hides the colour selector and returns. Text and the four shape styles switch
            // the selector's mode and reposition it. Any other style returns without
            // repositioning.
            switch (drawStyle)
            {
                case DrawStyle.None:
                    this.HideColorSelector();
                    return;
                case DrawStyle.Text:
                    this.colorSelector.ChangeToFontStyle();
                    break;
                case DrawStyle.Rectangle:
                case DrawStyle.Ellipse:
                case DrawStyle.Arrow:
                case DrawStyle.Line:
                    this.colorSelector.ChangeToLineStyle();
                    break;
                default:
                    return;
            }
            this.PositionColorSelector();
            // Picking a tool clears any active resize handle.
            if (this.GetHandlePosition() != SelectionHandles.HandlePosition.None)
            {
                this.SetHandlePosition(SelectionHandles.HandlePosition.None);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void drawTools_UndoClick(object sender, EventArgs e)
        {
            // Undo first removes the last history entry. Only when history is empty does it drop
            // the selection itself.
            if (this.GetHistory().Count > 0)
            {
                this.GetHistory().Undo();
                base.Invalidate();
                return;
            }
            if (this.HasSelection())
            {
                this.ResetSelection();
                base.Invalidate();
            }
        }
    }
}
