/*
 * Implements the capture form's mouse-release, double-click, painting and closing behaviour, and
 * hands the finished selection to another window. Releasing the left button first fixes a
 * selection rectangle and switches the form into drawing mode, after which releases finish shapes
 * or end handle drags. A left double-click or the send action renders the background plus drawn
 * shapes, crops the selection into a bitmap and passes a saved JPEG's file name by WM_COPYDATA.
 * The drawing-enabled flag, selection rectangle, selected object and drag fields are shared by all
 * these handlers and by OnPaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ScreenShot.CaptureImage
{
    public partial class CaptureImageTool : Form
    {
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            bool isLeftButton = e.Button == MouseButtons.Left;

            if (isLeftButton)
            {
                // Before drawing mode starts, a release ends the rubber-band selection; drawing
                // mode is entered only for a rectangle with both sides positive, which is what
                // lets CaptureScreenBitmap later build a non-empty bitmap.
                if (!GetDrawingEnabled())
                {
                    SetSelectionRectangle(CalculateSelection(e.Location));

                    if (GetSelectionRectangle().Width > 0 && GetSelectionRectangle().Height > 0)
                    {
                        SetDrawingEnabled(true);
                        UpdateHandleRects();
                    }
                }
                else
                {
                    currentPoint = e.Location;

                    Invalidate();

                    // With a draw style active the release completes a shape; otherwise, if a
                    // handle or the frame was being dragged, the current rectangle becomes the new
                    // baseline for the next drag.
                    if (GetDrawStyle() != DrawStyle.None)
                    {
                        ApplySelectionMode(true);
                        FinishDrawing(e.Location);
                    }
                    else if (GetSelectedObject() != CaptureHandles.DrawObject.None)
                    {
                        previousRectangle = GetSelectionRectangle();
                        UpdateHandleRects();
                        SetSelectedObject(CaptureHandles.DrawObject.None);
                    }
                }

                // Drag state is cleared on every left release, so OnPaint stops drawing the mask
                // and size label.
                isDragging = false;
                mouseDownPoint = Point.Empty;
            }
            else if (e.Button == MouseButtons.Right)
            {
                // In drawing mode a right release discards the selection, shapes and any pending
                // text entry, returning to selection mode; only a right release with no selection
                // closes the form.
                if (GetDrawingEnabled())
                {
                    SetSelectedObject(CaptureHandles.DrawObject.None);
                    ResetDrawing();

                    if (textInput.Visible)
                    {
                        ResetTextInput();
                    }

                    GetObjectList().Clear();
                    SetSelectionRectangle(Rectangle.Empty);
                    Invalidate();

                    Cursor = SelectCursor;
                }
                else
                {
                    CloseCapture();
                }
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            bool isLeftButton = e.Button == MouseButtons.Left;
            bool isRightButton = e.Button == MouseButtons.Right;

            if (isLeftButton)
            {
                // A double-click sends the capture only once a selection exists.
                if (GetDrawingEnabled())
                {
                    CaptureScreenBitmap();
                    SendCaptureToWindow();
                    CloseCapture();
                }
                else
                {
                    HandleSelectionDoubleClick();
                }
            }
            else if (isRightButton)
            {
                CloseCapture();
            }
        }

        private void SendCaptureToWindow()
        {
            try
            {
                string imageFilePath;
                int winHandle;

                // Sending is skipped silently unless the image file, target window title and an
                // existing image directory are all configured.
                if (string.IsNullOrEmpty(ScreenShot.MainForm.ImageFile)
                    || string.IsNullOrEmpty(ScreenShot.MainForm.Image1WindowTitle)
                    || string.IsNullOrEmpty(ScreenShot.MainForm.ImageDirectory)
                    || !Directory.Exists(ScreenShot.MainForm.ImageDirectory))
                {
                    return;
                }

                Guid imageGuid = Guid.NewGuid();

                // The file name is the first eight characters of a new GUID's text form, for
                // example "3f2a9c1b-…" gives "3f2a9c1b.jpg".
                string fileName = imageGuid.ToString().Substring(0, 8) + ".jpg";

                imageFilePath = Path.Combine(ScreenShot.MainForm.ImageDirectory, fileName);

                Image.Save(imageFilePath, ImageFormat.Jpeg);

                // The file is saved before the window lookup, so it stays on disk even when no
                // window with that title is found (FindWindow then yields 0).
                winHandle = FindWindow(null, ScreenShot.MainForm.Image1WindowTitle);

                if (winHandle != 0)
                {
                    byte[] data = Encoding.Default.GetBytes(fileName);

                    COPYDATASTRUCT d = new COPYDATASTRUCT();
                    d.dwData = new IntPtr(100);
                    d.lpData = fileName;   //文件名
                    // The byte count is the name's length in the default encoding plus one.
                    d.cbData = data.Length + 1;

                    SendMessage(winHandle, WM_COPYDATA, 0, ref d);
                }
            }
            catch (Exception exp)
            {
                // Any failure in saving or messaging is reported to the user rather than thrown
                // out of the handler.
                MessageBox.Show("截图发送到图像处理1失败. \r\n" + exp.ToString());
            }
        }

        private void OnSendCapture(object sender, EventArgs e)
        {
            if (GetDrawingEnabled())
            {
                CaptureScreenBitmap();
                SendCaptureToWindow();
            }

            // The form closes whether or not a capture was sent.
            CloseCapture();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // An empty selection forces drawing mode off, keeping the drawing flag consistent with
            // the rectangle after a right-click reset.
            if (GetSelectionRectangle() == Rectangle.Empty)
            {
                SetDrawingEnabled(false);
            }

            Graphics g = e.Graphics;

            g.SmoothingMode = SmoothingMode.AntiAlias;

            Rectangle selection = GetSelectionRectangle();

            if (selection.Width == 0 || selection.Height == 0)
            {
                return;
            }

            CaptureImageToolColorTable cit = ColorTable;

            // While the selection is being dragged or a handle is being moved, the selection is
            // tinted with the mask colour at alpha 90 and the size label is shown.
            if (isDragging && (!GetDrawingEnabled() || GetSelectedObject() != CaptureHandles.DrawObject.None))
            {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(90, cit.MaskColor)))
                {
                    g.FillRectangle(brush, selection);
                }

                DrawSizeLabel(g, selection);
            }

            using (Pen pen = new Pen(cit.CaptureFormBorder))
            {
                g.DrawRectangle(pen, selection);

                using (SolidBrush brush = new SolidBrush(cit.DrawFrameColor))
                {
                    // The object bounds are filled as small anchor squares on the selection frame.
                    foreach (Rectangle anchor in GetObjectBounds().Values)
                    {
                        g.FillRectangle(brush, anchor);
                    }
                }
            }

            DrawShapes(g);

            // A shape still being dragged is previewed up to the last recorded mouse point.
            if (GetDrawStyle() != DrawStyle.None)
            {
                DrawPreview(g, currentPoint);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Collections are cleared and released as the form closes.
            if (handleRects != null)
            {
                handleRects.Clear();
                handleRects = null;
            }

            if (backBuffer != null)
            {
                backBuffer.Clear();
                backBuffer = null;
            }

            if (pathPoints != null)
            {
                pathPoints.Clear();
                pathPoints = null;
            }

            savedCursor = null;

            drawCursor = null;
        }

        private void DrawSizeLabel(Graphics g, Rectangle selection)
        {
            string sizeMsg;
            Size measureSizeString;
            Rectangle bounds;
            Rectangle adjustSelection;
            int sizeTipX = 0, sizeTipY = 0;

            sizeMsg = string.Format("[{0} × {1}]",
                                            selection.Width,
                                            selection.Height);

            measureSizeString = TextRenderer.MeasureText(sizeMsg, labelFont);

            bounds = ClientRectangle;

            // The label starts 2 pixels right of the selection unless it would pass 3 pixels
            // before the client's right edge; with selection X 100, label width 80 and right edge
            // 1920, 180 is not past 1917, so X is 102.
            if (selection.X + measureSizeString.Width > bounds.Right - 3)
                sizeTipX = bounds.Right - measureSizeString.Width - 3;
            else
                sizeTipX = selection.X + 2;

            // The label sits 2 pixels above the selection, but moves inside it when there is no
            // room above; with selection Y 10 and label height 20, 10 − 20 = −10 is above the top
            // margin of 3, so Y becomes 12.
            if (selection.Y - measureSizeString.Height < bounds.Y + 3)
                sizeTipY = selection.Y + 2;
            else
                sizeTipY = selection.Y - measureSizeString.Height - 2;

            adjustSelection = new Rectangle(sizeTipX,
                                                  sizeTipY,
                                                  measureSizeString.Width,
                                                  measureSizeString.Height);

            g.FillRectangle(GetSizeLabelBrush(), adjustSelection);

            TextRenderer.DrawText(g, sizeMsg, labelFont, adjustSelection, GetSizeLabelColor());
        }

        private void CaptureScreenBitmap()
        {
            // The full form-size bitmap is rendered with the background and all shapes so that
            // annotations become part of the captured pixels.
            using (Bitmap backImage = new Bitmap(Width,
                                                       Height,
                                                       PixelFormat.Format32bppArgb))
            {
                using (Graphics mygraphics = Graphics.FromImage(backImage))
                {
                    mygraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    mygraphics.SmoothingMode = SmoothingMode.AntiAlias;

                    mygraphics.DrawImage(BackgroundImage, Point.Empty);

                    DrawShapes(mygraphics);

                    mygraphics.Flush();

                    Rectangle selection = GetSelectionRectangle();

                    // Only the selection area is copied, placed at the origin of a bitmap the size
                    // of the selection.
                    Bitmap selectionImage = new Bitmap(selection.Width, selection.Height, PixelFormat.Format32bppArgb);

                    Graphics selectionGraphics = Graphics.FromImage(selectionImage);

                    selectionGraphics.DrawImage(backImage, 0, 0, GetSelectionRectangle(), GraphicsUnit.Pixel);

                    selectionGraphics.Flush();
                    selectionGraphics.Dispose();

                    // The cropped bitmap is not disposed here; it is kept in capturedImage.
                    capturedImage = selectionImage;
                }
            }
        }
    }
}
