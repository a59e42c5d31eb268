/*
 * Handles the toolbar actions of the screenshot form and the screen grabs behind them.
 * InitializeCapture sizes the form to its screen, uses a desktop grab as the background image and
 * wires the text editor, color selector and toolbar events to the handlers here. Recapture repeats
 * the grab after making the form transparent. Ok and Save first commit pending text, then either
 * capture the selection and report OK, or write the composed Image to disk and report Cancel.
 * getDpi and CaptureWithDpi give a DPI-scaled grab, and captureScreen copies any screen region
 * into a new bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Win32;
using WCClient.Forms;

namespace WCClient.Controls.CaptureImage
{
    /// <summary>
    /// 截图工具
    /// </summary>
    public partial class CaptureImageTool : System.Windows.Forms.Form
    {
        #region Private functions
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void drawTools_SaveClick(object sender, EventArgs e)
        {
            string fileName, ext;
            int index;
            bool ok;
            string exten;
            ImageFormat imageFormat;
            // Without a selection there is nothing to save, so the dialog is never shown.
            if (!HasSelection())
                return;
            ok = saveDialog.ShowDialog() == DialogResult.OK;
            if (ok)
            {
                // Pending text is committed before the image is read, so typed text can be part of
                // the saved file.
                CommitText();
                fileName = saveDialog.FileName;
                // When the name has no dot, index is -1 and the substring below is the whole file
                // name, which then falls through to JPEG.
                index = fileName.LastIndexOf('.');
                // 获取后缀名并转换为小写
                ext = fileName.Substring(index + 1, fileName.Length - index - 1);
                // The match ignores case, so "Shot.PNG" gives "png" and is saved as PNG.
                exten = ext.ToLower();

                // 依据后缀决定使用哪种类型
                if (exten == (@"jpg"))
                {
                    imageFormat = ImageFormat.Jpeg;
                }
                else if (exten == @"jpeg")
                {
                    imageFormat = ImageFormat.Jpeg;
                }
                else if (exten == @"png")
                {
                    imageFormat = ImageFormat.Png;
                }
                else if (exten == (@"bmp"))
                {
                    imageFormat = ImageFormat.Bmp;
                }
                else
                {
                    // Any other or missing extension, such as "gif" or no dot at all, is saved as
                    // JPEG data under the name the user typed.
                    imageFormat = ImageFormat.Jpeg;
                }

                Image img = Image;

                img.Save(saveDialog.FileName, imageFormat);
                // A successful save reports Cancel, so the caller does not take it as an OK
                // capture to process further.
                this.DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void drawTools_OkClick(object sender, EventArgs e)
        {
            // Ok without a selection is treated the same as Cancel.
            if (!HasSelection())
            {
                this.DialogResult = DialogResult.Cancel;
                return;
            }
            CommitText();
            // The selection is captured only after CommitText, so finished text is drawn into it
            // before the form reports OK.
            CaptureSelectionImage();
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// 重新截屏：按需隐藏主窗体，刷新背景截图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void drawTools_RecaptureClick(object sender, EventArgs e)
        {
            // Recapture needs an owner, because the owner is cast to frmMain below to change its
            // opacity; with no owner the click does nothing.
            bool noOwner = this.Owner == null;
            if (noOwner)
                return;
            ResetSelection();
            // The form is made transparent and its old background is dropped before the grab, so
            // the previous screenshot does not appear in the new one.
            this.Opacity = 0;
            this.BackgroundImage = null;
            frmMain mainForm = (frmMain)this.Owner;
            // The main window is passed 0 when the toolbar asks to hide it and 100 otherwise, so
            // it can be kept out of the capture.
            mainForm.SetOpacity(drawTools.HideMainWindow ? 0 : 100);
            // Pending window messages are handled here, so the opacity changes can repaint before
            // the desktop is copied.
            Application.DoEvents();
            // Bounds are set before CaptureDesktop, which uses the form's Width and Height as the
            // copy size.
            this.Bounds = Screen.GetBounds(this);
            this.BackgroundImage = CaptureDesktop();
            this.Invalidate();
            this.Cursor = this.SelectCursor;
            this.Opacity = 100;
            this.TopMost = true;
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void drawTools_CancelClick(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// 有选区时清除选区
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnClearSelection(object sender, EventArgs e)
        {
            bool hasSelection = HasSelection();
            if (!hasSelection)
                return;
            ResetSelection();
        }

        /// <summary>
        /// 输入框结束输入时，把文字写入最后一个文字绘图项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void textBox_Leave(object sender, EventArgs e)
        {
            string textStr;
            Font font;
            Color color;
            DrawItem actDraw;
            TextItem drawTxt;
            // A hidden editor means the text was already handled, so repeated Leave events change
            // nothing.
            if (!textEditor.Visible)
                return;
            // Text, font and color are read before the editor is hidden, then applied to the
            // drawing item.
            textStr = textEditor.Text;
            font = textEditor.Font;
            color = textEditor.ForeColor;
            HideTextBox();
            // Only the newest history item is updated, and only when it is a text item that is not
            // yet Completed.
            if (GetHistory().Count > 0)
            {
                actDraw = GetHistory().GetItems()[GetHistory().Count - 1];
                if (actDraw.Kind == ItemKind.Text)
                {
                    drawTxt = actDraw.Data as TextItem;
                    if (!drawTxt.Completed)
                    {
                        if (string.IsNullOrEmpty(textStr))
                        {
                            // An empty entry removes the unfinished text item, so no blank text is
                            // left in the history.
                            GetHistory().Undo();
                        }
                        else
                        {
                            actDraw.Color = color;
                            drawTxt.Font = font;
                            drawTxt.Text = textStr;
                            // Completed marks the item as done, so later Leave events leave it
                            // alone.
                            drawTxt.Completed = true;
                        }
                    }
                }
            }
            this.Invalidate();
        }

        /// <summary>
        /// 初始化截图窗体
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeCapture()
        {
            // User painting with optimized double buffering lets the full-screen background
            // repaint without flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);//防闪烁双缓冲绘制
            // The toolbar, color selector and text editor stay hidden until the other code of the
            // form shows them.
            drawTools.Visible = false;
            colorSelector.Visible = false;
            textEditor.Visible = false;
            // KeyPreview lets the form see key presses before its child controls do.
            this.KeyPreview = true;
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.None;
            // The form covers the whole screen it is on, and that size sets the size of the
            // background grab.
            this.Bounds = Screen.GetBounds(this);
            this.BackgroundImage = CaptureDesktop();
            this.Cursor = this.SelectCursor;

            this.textEditor.Leave += new EventHandler(textBox_Leave);
            this.colorSelector.ColorChanged += new EventHandler(colorSelector_ColorChanged);
            this.drawTools.CancelClick += new EventHandler(drawTools_CancelClick);
            this.drawTools.OkClick += new EventHandler(drawTools_OkClick);
            this.drawTools.SaveClick += new EventHandler(drawTools_SaveClick);
            this.drawTools.UndoClick += new EventHandler(drawTools_UndoClick);
            this.drawTools.ToolChanged += new EventHandler(drawTools_ToolChanged);
            this.drawTools.RecaptureClick += new EventHandler(drawTools_RecaptureClick);
        }

        /// <summary>
        /// 获取屏幕dpi
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private float getDpi()
        {
            float result;
            // 96 DPI is the 100% scale and the fallback when no registry value can be read.
            const float originalGraphicsDpiX = 96.00f;
            result = originalGraphicsDpiX;
            try
            {
                var regView = Registry.CurrentUser;
                // AppliedDPI is tried first. If this key exists but has no AppliedDPI value, the
                // result stays 96 and LogPixels is not checked.
                var key = regView.OpenSubKey(@"Control Panel\Desktop\WindowMetrics");
                if (key != null)
                {
                    object val1 = key.GetValue("AppliedDPI");
                    if (val1 != null)
                        result = float.Parse(val1.ToString());
                    key.Close();
                }
                else
                {
                    // LogPixels under Control Panel\Desktop is read only when the WindowMetrics
                    // key itself is missing.
                    key = regView.OpenSubKey(@"Control Panel\Desktop");
                    if (key != null)
                    {
                        object val2 = key.GetValue("LogPixels");
                        if (val2 != null)
                            result = float.Parse(val2.ToString());
                        key.Close();
                    }
                }
            }
            catch
            {
                // Any registry or parse failure, such as a non-numeric value, gives 96 again.
                result = originalGraphicsDpiX;
            }
            return result;
        }

        /// <summary>
        /// 按dpi缩放截图为图像
        /// </summary>
        /// <returns>输出运行后截下来的图像</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Image CaptureWithDpi()
        {
            float ratioTmp, ratio;
            Rectangle rect;
            Size dpiScaledSize;
            Bitmap bmp;
            Graphics graphics;

            ratioTmp = getDpi();
            // The ratio to 96 scales the screen rectangle; an AppliedDPI of 144 gives 1.5, so a
            // 1920x1080 screen becomes a 2880x1620 bitmap.
            ratio = ratioTmp / 96.0f;
            rect = Screen.GetBounds(this);
            dpiScaledSize = default(Size);
            dpiScaledSize.Width = (int)(rect.Size.Width * ratio);
            dpiScaledSize.Height = (int)(rect.Size.Height * ratio);

            bmp = new Bitmap(dpiScaledSize.Width, dpiScaledSize.Height, PixelFormat.Format32bppArgb);
            // The bitmap is tagged with the read DPI, so its stored resolution matches the scale
            // used.
            bmp.SetResolution(ratioTmp, ratioTmp);
            graphics = Graphics.FromImage(bmp);
            // The copy starts at the scaled origin of the screen that holds this form.
            graphics.CopyFromScreen((int)(rect.X * ratio), (int)(rect.Y * ratio), 0, 0, dpiScaledSize);
            return bmp;
        }

        /// <summary>
        /// 截取整个桌面
        /// </summary>
        /// <returns>桌面图像</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Image CaptureDesktop()
        {
            Rectangle rect;
            Bitmap bmp;
            Graphics graphics;
            IntPtr hMem, hDesktop, hScrDC;

            // The bitmap matches the bounds of the screen that holds the form, in screen
            // coordinates.
            rect = Screen.GetBounds(this);
            bmp = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
            graphics = Graphics.FromImage(bmp);
            hMem = graphics.GetHdc();

            hDesktop = NativeMethods.GetDesktopWindow();
            hScrDC = NativeMethods.GetWindowDC(hDesktop);

            // The copy starts at the screen's origin in the desktop DC and fills the bitmap from
            // 0,0; its size is the form's Width and Height, which callers set to these same bounds
            // first.
            NativeMethods.BitBlt(hMem, 0, 0, Width, Height, hScrDC, rect.X, rect.Y, NativeMethods.RasterOperation.SRCCOPY);
            // The desktop DC is released right after the copy, and the bitmap's HDC after that, so
            // GDI+ can use the bitmap again.
            NativeMethods.ReleaseDC(hDesktop, hScrDC);

            graphics.ReleaseHdc(hMem);
            return bmp;
        }

        /// <summary>
        /// 截取区域
        /// </summary>
        /// <param name="x">点的x轴</param>
        /// <param name="y">点的y轴</param>
        /// <param name="width">区域宽度</param>
        /// <param name="height">区域高度</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bitmap captureScreen(int x, int y, int width, int height)
        {
            Bitmap bitmap;
            Graphics g;
            // The new bitmap belongs to the caller. A zero or negative width or height makes the
            // Bitmap constructor throw before any copy.
            bitmap = new Bitmap(width, height);

            g = Graphics.FromImage(bitmap);
            try
            {
                // The region at x,y on the screen is copied to the top-left corner of the bitmap.
                g.CopyFromScreen(new Point(x, y), new Point(0, 0), bitmap.Size);
            }
            finally
            {
                // The Graphics is disposed even when the copy throws, but the bitmap is returned
                // only when the copy succeeds.
                if (g != null) g.Dispose();
            }
            return bitmap;
        }
        #endregion
    }
}
